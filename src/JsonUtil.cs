using JavaLauncher.DTO;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Text;

namespace JavaLauncher
{
    public static class JsonUtil
    {
        private static log4net.ILog LOGGER = log4net.LogManager.GetLogger(typeof(JsonUtil));

        /// <summary>
        /// Loads and validates a JSON.
        /// </summary>
        /// <exception cref="System.ArgumentException"/>
        /// <exception cref="System.ArgumentNullException"/>
        /// <exception cref="Newtonsoft.Json.JsonReaderException"/>
        public static T Load<T>(FileInfo file) where T : Jsonable
        {
            LOGGER.Debug("Loading " + typeof(T) + " from " + file.FullName);
            try
            {
                T result;
                using (var stream = file.OpenRead())
                using (var reader = new StreamReader(stream, Encoding.UTF8))
                {
                    result = (T)new JsonSerializer().Deserialize(reader, typeof(T));
                }
                if (result == null)
                {
                    throw new ArgumentNullException("result");
                }
                // Validation runs after deserialization, so a well-formed but invalid file fails
                // here instead of later at use.
                if (result is ValidatableJson)
                {
                    ((ValidatableJson)result).Validate();
                }
                return result;
            }
            catch (System.Exception e)
            {
                LOGGER.Error("Could not load " + typeof(T) + " from " + file.FullName, e);
                // Every failure is logged once here and rethrown to the caller; nothing is
                // swallowed.
                throw Util.PreserveStackTrace(e);
            }
        }

        /// <summary>
        /// Saves and validates a JSON object.
        /// If validation fails, then it means you have bug in your code.
        /// </summary>
        public static void Save<T>(T obj, FileInfo file) where T : Jsonable
        {
            LOGGER.Debug("Saving " + obj + " to " + file.FullName);
            try
            {
                // Validation happens before the file is opened, so an invalid object leaves the
                // file untouched.
                if (obj is ValidatableJson)
                {
                    ((ValidatableJson)obj).Validate();
                }
                // Create truncates an existing file, so no bytes of a longer old content remain.
                using (var stream = file.Create())
                using (var writer = new StreamWriter(stream, Encoding.UTF8))
                {
                    new JsonSerializer().Serialize(writer, obj, typeof(T));
                }
            }
            catch (System.Exception e)
            {
                LOGGER.Error("Failed to save " + obj + " to " + file.FullName, e);
                throw Util.PreserveStackTrace(e);
            }
        }
    }
}
