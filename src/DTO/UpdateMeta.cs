/*
 * Downloads update metadata to a file, reads it back, deserializes it and validates it, in that
 * order, logging and rethrowing on failure. The java section is parsed by
 * JavaCollectionMetaJsonConverter, so its entries and the win64 and win86 requirement are checked
 * during deserialization. Validate covers the bootstrap and launcher file entries.
 */
using System;
using log4net;
using Newtonsoft.Json;

namespace JavaLauncher.DTO {

    public class UpdateMeta {

        private static ILog LOGGER = LogManager.GetLogger(typeof(UpdateMeta));

        [JsonProperty]
        public UpdateFileMeta bootstrap_win;

        [JsonProperty]
        public UpdateFileMeta launcher;

        [JsonProperty]
        public JavaCollectionMeta java;

        /// <summary>
        /// Saves the download to file and returns that file's text, so the file stays on disk even
        /// if later parsing fails.
        /// </summary>
        private static string DoFetchUnsigned(string file, Uri uri) {
            using(var downloader = new System.Net.WebClient()) {
                downloader.DownloadFile(uri.AbsoluteUri, file);
            }

            return System.IO.File.ReadAllText(file);
        }

        public static UpdateMeta Fetch(Uri uri, string filePath) {
            LOGGER.Debug($"Fetching: {uri}");
            
            string content;
            
            //1. Download
            try {
                // Any download or read error is logged with the URI and rethrown through
                // Util.PreserveStackTrace.
                content = DoFetchUnsigned(filePath, uri);
            } catch(System.Exception e) {
                LOGGER.Error($"Failed to fetch{uri}", e);
                throw Util.PreserveStackTrace(e);
            }

            //2. Deserialize
            UpdateMeta updateMeta;
            try {
                updateMeta = JsonConvert.DeserializeObject<UpdateMeta>(content);
            } catch(System.Exception e) {
                // The raw content is logged to show what failed to parse.
                LOGGER.Error($"Failed to deserialize: {uri}");
                LOGGER.Error($"Content: {content}");
                LOGGER.Error(e);
                throw Util.PreserveStackTrace(e);
            }

            // A parsed object that fails these checks throws out of Fetch without being logged
            // here.
            Validate(updateMeta);
            
            return updateMeta;
        }

        public static void Validate(UpdateMeta updateMeta) {
            // Checks bootstrap_win, then java for null, then launcher; the first failure is the
            // one thrown. The contents of java are not checked again here.
            if(updateMeta == null) throw new ArgumentNullException(nameof(updateMeta));
            
            var bootstrapMeta = updateMeta.bootstrap_win;
            if(bootstrapMeta == null) throw new ArgumentNullException("bootstrapWin");
            UpdateFileMeta.Validate(bootstrapMeta);

            if(updateMeta.java == null) throw new ArgumentNullException("java");

            var launcherMeta = updateMeta.launcher;
            if(launcherMeta == null) throw new ArgumentNullException("mlauncher_java");
            UpdateFileMeta.Validate(launcherMeta);
        }
    }
}
