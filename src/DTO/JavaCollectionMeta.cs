/*
 * Holds the Java builds from update metadata by name, with the win64 and win86 entries, which the
 * attached converter requires, also held directly.
 */
using System.Collections.Generic;
using JavaLauncher.Converter;
using Newtonsoft.Json;

namespace JavaLauncher.DTO {
    [JsonConverter(typeof(JavaCollectionMetaJsonConverter))]
    public class JavaCollectionMeta {
        public RemoteJavaMeta win64;
        public RemoteJavaMeta win86;
        public Dictionary<string, RemoteJavaMeta> list;
    }
}
