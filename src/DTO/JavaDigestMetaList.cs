using System.Collections.Generic;
using JavaLauncher.Converter;
using Newtonsoft.Json;

namespace JavaLauncher.DTO {
    /// <summary>
    /// The digests of a runtime's files, saved beside its meta.json. The converter validates every
    /// entry it reads.
    /// </summary>
    [JsonConverter(typeof(JavaDigestMetaListConverter))]
    public class JavaDigestMetaList : Jsonable {
        public readonly List<JavaDigestMeta> list = new List<JavaDigestMeta>();
    }
}
