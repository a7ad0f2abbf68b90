using System;

namespace Helpers
{
    public static class MemoryHelper
    {
        /// <summary>Collects garbage now, finalizers included, so a long-running timer does not let memory grow.</summary>
        public static void ForceGCcollect()
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
        }
    }
}
