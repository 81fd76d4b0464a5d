/*
 * Java runtime entry as listed in update metadata, adding download URLs and a checksum to the
 * shared fields. Save stores it as a LocalJavaMeta.
 */
using System;
using System.IO;
using log4net;
using Newtonsoft.Json;

namespace JavaLauncher.DTO {
    public class RemoteJavaMeta : JavaMeta {

        private static ILog LOGGER = LogManager.GetLogger(typeof(RemoteJavaMeta));

        [JsonProperty] public Uri[] url;
        [JsonProperty] public string checksum;

        public RemoteJavaMeta() {
        }

        public void Save(FileInfo file) {
            LOGGER.Debug($"Creating LocalJavaMeta to save {name}");
            // The conversion drops url and checksum, so the saved file holds only the shared
            // fields.
            var localJavaMeta = new LocalJavaMeta(this);
            localJavaMeta.Save(file);
        }

        public override void Validate() {
            // Base checks run first, so the executable default is set even if a later check
            // throws.
            base.Validate();

            // The url array must exist, hold at least one entry and contain no null. The checksum
            // must then pass Sha256Hash.IsSha256Hash.
            if(url == null) throw new ArgumentNullException(nameof(url));
            if(url.Length == 0) throw new ArgumentException("url is empty");
            foreach(var u in url) {
                if(u == null) throw new ArgumentNullException("url list contains null");
            }
            if(!Sha256Hash.IsSha256Hash(checksum)) throw new ArgumentException("checksum is not sha256 hash");
        }
    }
}
