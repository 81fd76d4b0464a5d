/*
 * Defines a parameterless exception derived directly from SystemException, carrying no message.
 */
using System;

namespace JavaLauncher.Exception
{
    public class CancelledException : System.SystemException
    {
        public CancelledException()
        {
        }
    }
}
