/*
 * Base for Java runtime descriptions shared by remote and local entries. Validate checks the
 * common string fields and fills in a default executable path.
 */
using System;
using JavaLauncher.DTO;
using Newtonsoft.Json;

namespace JavaLauncher.DTO {
    public abstract class JavaMeta : Jsonable {
        public static readonly int METAVERSION = 1;

        [JsonProperty] public int metaVersion;
        [JsonProperty] public string name;
        [JsonProperty] public string version;
        [JsonProperty] public string displayVersion;
        [JsonProperty] public string vendor;
        [JsonProperty] public string platform;
        [JsonProperty] public string executable;

        protected JavaMeta() {
        }

        /// <summary>
        /// Only empty strings are rejected here, so a null name, version, displayVersion, vendor or
        /// platform passes.
        /// </summary>
        public virtual void Validate() {
            if(name == string.Empty) throw new ArgumentException("name is empty");
            if(version == string.Empty) throw new ArgumentException("version is empty");
            if(displayVersion == string.Empty) throw new ArgumentException("displayVersion is empty");
            if(vendor == string.Empty) throw new ArgumentException("vendor is empty");
            if(platform == string.Empty) throw new ArgumentException("platform is empty");
            // A missing executable becomes bin\\javaw.exe before the empty check, so null never
            // throws but an explicit empty string does. This call changes the object, so run it
            // before reading executable.
            if(executable == null) executable = "bin\\javaw.exe";
            if(executable == string.Empty) throw new ArgumentException("executable not null but empty");
        }
    }
}
