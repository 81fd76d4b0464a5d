/*
 * Exception that keeps its message a second time in the public KeyMessage field, set once at
 * construction.
 */
using System;

namespace JavaLauncher
{
    public class AppInterruptor : System.Exception
    {

        public readonly string KeyMessage;

        public AppInterruptor(string message) : base(message)
        {
            KeyMessage = message;
        }
    }
}
