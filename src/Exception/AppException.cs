using System;

namespace JavaLauncher.Exception
{
    /// <summary>
    /// An exception used to express what went wrong in user-friendly manner.
    /// </summary>
    public class AppException : System.SystemException
    {
        public readonly String LocaleKey;
        public readonly String AppendMessage;

        public AppException(String localeKey, String appendMessage, String message)
            : base(message)
        {
            this.LocaleKey = localeKey;
            this.AppendMessage = appendMessage;
        }

        public AppException(String localeKey, String message)
            : this(localeKey, null, message)
        {
        }
    }
}
