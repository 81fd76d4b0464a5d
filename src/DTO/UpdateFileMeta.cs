/*
 * Describes one downloadable update file by version, checksum and URLs. Deserialize parses without
 * checks, so the static Validate must be called separately.
 */
using System;
using JavaLauncher.Converter;
using JavaLauncher.Semver;
using Newtonsoft.Json;

namespace JavaLauncher.DTO {
    public class UpdateFileMeta {
        /// <summary>
        /// The version must be a JSON string or null and is read by SemVersionJsonConverter.
        /// </summary>
        [JsonConverter(typeof(SemVersionJsonConverter))]
        [JsonProperty]
        public SemVersion version;

        [JsonProperty]
        public string checksum;

        [JsonProperty]
        public Uri[] url;

        public static UpdateFileMeta Deserialize(string json) {
            return JsonConvert.DeserializeObject<UpdateFileMeta>(json);
        }

        /// <summary>
        /// Static, so it can itself report a null object with ArgumentNullException.
        /// </summary>
        public static void Validate(UpdateFileMeta fileMeta) {
            if(fileMeta == null) throw new ArgumentNullException("UpdateFileMeta is null");
            // The empty check comes first, so a missing checksum is reported as checksum rather
            // than as a hash failure.
            if(string.IsNullOrEmpty(fileMeta.checksum)) throw new ArgumentException("checksum");
            if(!Sha256Hash.IsSha256Hash(fileMeta.checksum)) throw new ArgumentException("not a sha256 hash");
            if(fileMeta.version == null) throw new ArgumentNullException("version");
            if(fileMeta.url == null) throw new ArgumentNullException("url");
            // As with RemoteJavaMeta, there must be at least one URL and no null entry.
            if(fileMeta.url.Length == 0) throw new ArgumentException("url list empty");
            foreach(var u in fileMeta.url) {
                if(u == null) throw new ArgumentNullException("invalid url in url list");
            }
        }
    }
}
