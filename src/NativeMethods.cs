/*
 * Declares the Win32 entry points the bootstrapper calls. From advapi32 it takes the registry
 * open, query, set, delete and close functions, and from user32 it takes window-message posting
 * and registration. RegistryAccess wraps the registry calls, passing hive handles and access masks
 * and treating a return of zero as success. A broadcast handle constant and a registered message
 * id sit alongside them.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32;

namespace SetupBootstrapper
{
    internal static class NativeMethods
    {
        /// <summary>
        /// Passing this handle to PostMessage sends the message to every top-level window instead
        /// of to a single one.
        /// </summary>
        public const int HWND_BROADCAST = 0xffff;

        /// <summary>
        /// Strings are marshalled explicitly as LPWStr, so the wide entry point gets UTF-16 text
        /// even though CharSet is None.
        /// </summary>
        [DllImport("Advapi32.dll", EntryPoint = "RegOpenKeyExW", CharSet = CharSet.None, ExactSpelling = false, SetLastError = true)]
        internal static extern Int32 RegOpenKeyEx(
            UIntPtr hKey,
            [In, MarshalAs(UnmanagedType.LPWStr)] String lpSubKey,
            UInt32 ulOptions,
            Int32 samDesired,
            out UIntPtr phkResult);

        [DllImport("Advapi32.dll", EntryPoint = "RegCloseKey", SetLastError = true)]
        internal static extern Int32 RegCloseKey(
            UIntPtr hKey);

        /// <summary>
        /// This overload reads string data straight into a StringBuilder, and lpcbData carries the
        /// buffer size in bytes in and the data size out.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "RegQueryValueExW", SetLastError = true, CharSet = CharSet.Unicode)]
        internal static extern Int32 RegQueryValueEx(
            UIntPtr hKey,
            [In, MarshalAs(UnmanagedType.LPWStr)] String lpValueName,
            IntPtr lpReserved,
            ref UInt32 lpType,
            StringBuilder lpData,
            ref UInt32 lpcbData);

        /// <summary>
        /// This overload takes a raw pointer, so IntPtr.Zero can be passed to learn the needed size
        /// before a buffer is allocated.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "RegQueryValueExW", SetLastError = true, CharSet = CharSet.Unicode)]
        internal static extern UInt32 RegQueryValueEx(
            UIntPtr hKey,
            [In] string lpValueName,
            Int32 lpReserved,
            ref RegistryValueKind lpType,
            IntPtr lpData,
            ref Int32 lpcbData);

        /// <summary>
        /// Writes from an unmanaged buffer that the caller allocates and frees, with cbData as its
        /// length in bytes.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "RegSetValueExW", SetLastError = true)]
        internal static extern Int32 RegSetValueEx(
            UIntPtr hKey,
            [In, MarshalAs(UnmanagedType.LPWStr)] String lpValueName,
            UInt32 Reserved,
            RegistryValueKind dwType,
            IntPtr lpData,
            UInt32 cbData);

        [DllImport("advapi32.dll", EntryPoint = "RegSetValueExW", SetLastError = true)]
        internal static extern Int32 RegSetValueEx(
            UIntPtr hKey,
            [In, MarshalAs(UnmanagedType.LPWStr)] String lpValueName,
            Int32 Reserved,
            RegistryValueKind dwType,
            [In, MarshalAs(UnmanagedType.LPWStr)] String lpData,
            Int32 cbData);

        [DllImport("advapi32.dll", EntryPoint = "RegDeleteKeyW", SetLastError = true)]
        internal static extern Int32 RegDeleteKey(
            UIntPtr hKey,
            [In, MarshalAs(UnmanagedType.LPWStr)] String lpSubKey);

        [DllImport("user32")]
        public static extern bool PostMessage(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam);

        [DllImport("user32")]
        public static extern int RegisterWindowMessage(string message);

        /// <summary>
        /// Registered once at type initialisation, and the same string yields the same message id
        /// in every process of the session.
        /// </summary>
        public static readonly int WM_SHOWME = RegisterWindowMessage("PrilariaInstallationMessage");
    }
}
