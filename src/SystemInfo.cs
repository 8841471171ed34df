/*
 * Builds a one-line Windows description from four values under the NT CurrentVersion registry key,
 * read through RegistryAccess.GetRegKey64 and joined with the caller's separator.
 */
using System;
using System.Management;

namespace SetupBootstrapper
{
    internal class SystemInfo
    {
        public static String GetSystemDescription(Char separator)
        {
            String result = RegistryAccess.GetRegKey64(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "ProductName", false);

            // With '|' the result reads ProductName|CSDVersion|CurrentVersion|CurrentBuildNumber.
            result += separator + RegistryAccess.GetRegKey64(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "CSDVersion", false);
            result += separator + RegistryAccess.GetRegKey64(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "CurrentVersion", false);
            result += separator + RegistryAccess.GetRegKey64(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "CurrentBuildNumber", false);

            return result;
        }
    }
}
