// Stand-in for UnityEngine.Profiling.Profiler: the managed heap size comes from the .NET garbage collector.
using System;

namespace UnityEngine.Profiling
{
    public static class Profiler
    {
        public static long GetMonoUsedSizeLong() => GC.GetTotalMemory(false);
    }
}
