/*
 * Reads a JSON array of digest entries into a JavaDigestMetaList, validating each entry, and
 * writes the list back through the serializer.
 */
using System;
using JavaLauncher.DTO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace JavaLauncher.Converter {

    class JavaDigestMetaListConverter : JsonConverter<JavaDigestMetaList> {

        public override JavaDigestMetaList ReadJson(JsonReader reader, Type objectType, JavaDigestMetaList existingValue, bool hasExistingValue,
            JsonSerializer serializer) {

            var newList = new JavaDigestMetaList();

            var jDigestArray = JArray.Load(reader);

            // Entries are added in array order. The first entry that fails JavaDigestMeta.Validate
            // aborts the whole read with its ArgumentException, so no partial list is returned.
            foreach(var jDigest in jDigestArray.Children()) {
                var javaDigestMeta = jDigest.ToObject<JavaDigestMeta>(serializer);
                javaDigestMeta.Validate();
                newList.list.Add(javaDigestMeta);
            }
            
            return newList;
        }

        public override void WriteJson(JsonWriter writer, JavaDigestMetaList value, JsonSerializer serializer) {
                serializer.Serialize(writer, value.list);
        }

    }
}
