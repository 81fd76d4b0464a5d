/*
 * Chooses the MLauncherEvent subclass for an incoming event from its type property. The base
 * converter then fills that instance's fields, including type itself, from the same JSON.
 */
using System;
using JavaLauncher.DTO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace JavaLauncher.Converter {

    class MLauncherEventJsonConverter : JsonCreationConverter<MLauncherEvent> {

        protected override MLauncherEvent Create(Type objectType, JObject jObject, JsonSerializer serializer) {
            var type = jObject.GetValue("type").ToObject<MLauncherEventType>(serializer);

            // For example, an object with type TASK becomes an MLauncherTaskEvent whose taskName,
            // localizedTaskName and progress are then populated. Any enum value not listed here
            // gives null.
            switch(type) {
                case MLauncherEventType.VERSION:
                    return new MLauncherVersionEvent();
                case MLauncherEventType.TASK:
                    return new MLauncherTaskEvent();
                case MLauncherEventType.ALERT:
                    return new MLauncherAlertEvent();
                case MLauncherEventType.DISPOSE:
                    return new MLauncherDisposeEvent();
                default:
                    return null;
            }
        }

        /// <summary>
        /// Since CanWrite is false, normal serialization does not reach this method; a direct call
        /// throws.
        /// </summary>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) {
            throw new NotSupportedException("MLauncherEvent cannot be written");
        }

    }
}
