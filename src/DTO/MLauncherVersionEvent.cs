/*
 * Version event carrying bootstrap and launcher version strings.
 */
using Newtonsoft.Json;

namespace JavaLauncher.DTO {
    public class MLauncherVersionEvent : MLauncherEvent {
        [JsonProperty] public string bootstrapVersion;
        [JsonProperty] public string launcherVersion;
    }
}
