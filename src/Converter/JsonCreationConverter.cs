/*
 * Base for read-only converters that pick a concrete instance from the loaded JSON object and then
 * fill it. Subclasses implement Create, and ReadJson loads the object, calls Create, and populates
 * the result from a fresh reader over the same JObject.
 */
using System;
using JavaLauncher.DTO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace JavaLauncher.Converter {

    public abstract class JsonCreationConverter<T> : JsonConverter {

        protected abstract T Create(Type objectType, JObject jObject, JsonSerializer serializer);

        /// <summary>
        /// Writing is off, so the serializer uses its default writing for matched types and does
        /// not call WriteJson.
        /// </summary>
        public override bool CanWrite => false;

        public override bool CanConvert(Type objectType) {
            // Matches T and every type assignable to it, so subclasses of T also go through this
            // converter.
            return typeof(T).IsAssignableFrom(objectType);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue,
            JsonSerializer serializer) {
            // Load JObject from stream
            var jObject = JObject.Load(reader);

            // Create target object based on JObject
            var target = Create(objectType, jObject, serializer);

            // Populate the object properties
            serializer.Populate(jObject.CreateReader(), target);

            return target;
        }

    }

}
