/*
 * Task event with a task name, its localized name and a progress value.
 */
using Newtonsoft.Json;

namespace JavaLauncher.DTO {
    public class MLauncherTaskEvent : MLauncherEvent {

        [JsonProperty] public string taskName;
        [JsonProperty] public string localizedTaskName;
        [JsonProperty] public double progress;

    }
}
