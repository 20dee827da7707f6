// Stand-in for UnityEngine.SystemInfo: the machine this process runs on.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public static class SystemInfo
    {
        static string s_Id;

        // Stable per machine: a hash of the OS machine id (or the host name where there is none).
        public static string deviceUniqueIdentifier => s_Id ??= MakeId();

        static string MakeId()
        {
            string seed = null;
            foreach (string p in new[] { "/etc/machine-id", "/var/lib/dbus/machine-id" })
                if (File.Exists(p)) { seed = File.ReadAllText(p).Trim(); break; }
            if (string.IsNullOrEmpty(seed)) seed = Environment.MachineName;
            byte[] h = SHA1.HashData(Encoding.UTF8.GetBytes("device:" + seed));
            return Convert.ToHexString(h).ToLowerInvariant();
        }

        public static string deviceModel => "PC (" + RuntimeInformation.OSArchitecture + ")";
        public static string operatingSystem => RuntimeInformation.OSDescription;
        public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));
        public static string graphicsDeviceName => "Null Device";
    }
}
