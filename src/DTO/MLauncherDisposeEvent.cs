/*
 * Carries no fields beyond type; receiving it is the whole signal.
 */
using Newtonsoft.Json;

namespace JavaLauncher.DTO {
    public class MLauncherDisposeEvent : MLauncherEvent {

    }
}
