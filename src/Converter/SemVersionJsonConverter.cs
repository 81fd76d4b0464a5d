/*
 * Converts SemVersion to and from a JSON string.
 */
using System;
using JavaLauncher.DTO;
using JavaLauncher.Semver;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace JavaLauncher.Converter {

    public class SemVersionJsonConverter : JsonConverter<SemVersion> {

        public override SemVersion ReadJson(JsonReader reader, Type objectType, SemVersion existingValue, bool hasExistingValue, JsonSerializer serializer) {
            // A JSON null gives a null version. Any token other than a string, such as a number,
            // is rejected before parsing.
            if (reader.TokenType == JsonToken.Null) {
                return null;
            }
            if (reader.TokenType != JsonToken.String) {
                throw new JsonReaderException("SemVersion must be a string");
            }
            // The string is handed to SemVersion.Parse, and its exceptions propagate out of
            // deserialization.
            return SemVersion.Parse(serializer.Deserialize<string>(reader), false);
        }

        public override void WriteJson(JsonWriter writer, SemVersion value, JsonSerializer serializer) {
            // Written as the ToString text, a string token as ReadJson expects.
            writer.WriteValue(value.ToString());
        }

    }

}
