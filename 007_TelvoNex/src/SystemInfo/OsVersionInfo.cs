using System;

namespace TelvoNex.SystemInfo
{
    /// <summary>
    /// The operating system version, as logged with each sign-in.
    /// </summary>
    public static class OsVersionInfo
    {
        public static string GetString()
        {
            return string.Format("{0} {1}", Environment.OSVersion.VersionString, Environment.Is64BitOperatingSystem ? "64-bit" : "32-bit");
        }
    }
}
