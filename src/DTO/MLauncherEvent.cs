/*
 * Root of incoming launcher events; the attached converter picks the subclass from type.
 */
using JavaLauncher.Converter;
using Newtonsoft.Json;

namespace JavaLauncher.DTO {
    [JsonConverter(typeof(MLauncherEventJsonConverter))]
    public class MLauncherEvent {

        [JsonProperty]
        public MLauncherEventType type;

    }
}
