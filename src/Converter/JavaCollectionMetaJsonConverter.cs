/*
 * Reads a JSON array of remote Java entries into a JavaCollectionMeta keyed by each entry's name.
 * It requires entries named win64 and win86, and writes the collection back as a plain array.
 * Because win64 and win86 are not written separately, they are derived again from the list on each
 * read.
 */
using System;
using System.Collections.Generic;
using JavaLauncher.DTO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace JavaLauncher.Converter {
    public class JavaCollectionMetaJsonConverter : JsonConverter<JavaCollectionMeta> {

        public override JavaCollectionMeta ReadJson(JsonReader reader, Type objectType, JavaCollectionMeta existingValue,
            bool hasExistingValue, JsonSerializer serializer) {
            
            var meta = new JavaCollectionMeta {
                list = new Dictionary<string, RemoteJavaMeta>()
            };

            foreach(var jMeta in JArray.Load(reader).Children()) {
                var remoteMeta = jMeta.ToObject<RemoteJavaMeta>(serializer);
                remoteMeta.Validate();
                // Each entry is validated before it is stored. A later entry with the same name
                // replaces an earlier one, and a null name, which Validate lets through, makes the
                // dictionary indexer throw.
                meta.list[remoteMeta.name] = remoteMeta;
            }
            
            // For example, an array with entries win64, win86 and linux gives three keys, and
            // win64 and win86 point at the same objects held in list. If either entry is missing,
            // the read throws.
            meta.win64 = meta.list.ContainsKey("win64") ? meta.list["win64"] : throw new ArgumentNullException("no win64");
            meta.win86 = meta.list.ContainsKey("win86") ? meta.list["win86"] : throw new ArgumentNullException("no win86");

            return meta;
        }

        public override void WriteJson(JsonWriter writer, JavaCollectionMeta value, JsonSerializer serializer) {
            // Writes the entries as the array this converter reads.
            JToken.FromObject(value.list.Values, serializer).WriteTo(writer);
        }

    }
}
