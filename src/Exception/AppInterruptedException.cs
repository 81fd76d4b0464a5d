using System;

namespace JavaLauncher.Exception
{
    /// <summary>
    /// Well, treated as an controlled interrupt...
    /// </summary>
    public class AppInterruptedException : AppInterruptor
    {
        public AppInterruptedException()
            : base("Cancelled")
        {
        }
    }
}
