/*
 * Alert event whose alertType, message and appendMessage are filled from the incoming JSON.
 */
using Newtonsoft.Json;

namespace JavaLauncher.DTO {
    public class MLauncherAlertEvent : MLauncherEvent {

        [JsonProperty] public MLauncherAlertType alertType;
        [JsonProperty] public string message;
        [JsonProperty] public string appendMessage;
    }
}
