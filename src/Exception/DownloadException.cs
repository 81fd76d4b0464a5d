/*
 * Defines an IOException subtype whose message is the given task name.
 */
using System;
using System.IO;

namespace JavaLauncher.Exception
{
    public class DownloadException : IOException
    {
        public DownloadException(String taskName)
            : base(taskName)
        {
        }
    }
}
