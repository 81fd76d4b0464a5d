/*
 * Describes one file by name, SHA-256 digest and size.
 */
using System;
using Newtonsoft.Json;

namespace JavaLauncher.DTO {
    public class JavaDigestMeta : ValidatableJson, Jsonable {
        [JsonProperty]
        public string name;

        [JsonProperty]
        public string sha256;

        [JsonProperty]
        public long size;

        public JavaDigestMeta() {
        }

        /// <summary>
        /// Rejects a null or empty name, a sha256 value failing Sha256Hash.IsSha256Hash, and a
        /// negative size; a size of zero passes.
        /// </summary>
        public void Validate() {
            if(string.IsNullOrEmpty(name)) throw new ArgumentException(nameof(name));
            if(!Sha256Hash.IsSha256Hash(sha256)) throw new ArgumentException(nameof(sha256));
            if(size < 0) throw new ArgumentException(nameof(size));
        }
    }
}
