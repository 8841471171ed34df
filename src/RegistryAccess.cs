/*
 * Reads, writes and deletes registry data in the 64-bit view, so a 32-bit process reaches the same
 * keys a 64-bit one would. The string-path methods first pass the full path through
 * ProcessKeyPath, which splits off the hive name into a predefined handle, and then call a
 * handle-based method. Each of those opens the key with RegOpenKeyEx, does one operation, and
 * closes the key in a finally block along with any unmanaged buffer. Win32 failures come back as
 * null from the reads and false from the writes.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Text;

namespace SetupBootstrapper
{
    internal class RegistryAccess
    {
        /// <summary>
        /// These are the predefined root handles as their fixed Win32 values, passed as the parent
        /// key to RegOpenKeyEx.
        /// </summary>
        public static UIntPtr HKEY_CLASSES_ROOT = new UIntPtr(0x80000000u);
        public static UIntPtr HKEY_CURRENT_USER = new UIntPtr(0x80000001u);
        public static UIntPtr HKEY_LOCAL_MACHINE = new UIntPtr(0x80000002u);
        public static UIntPtr HKEY_USERS = new UIntPtr(0x80000003u);
        public static UIntPtr HKEY_PERFORMANCE_DATA = new UIntPtr(0x80000004u);
        public static UIntPtr HKEY_CURRENT_CONFIG = new UIntPtr(0x80000005u);
        public static UIntPtr HKEY_DYN_DATA = new UIntPtr(0x80000006u);

        /// <summary>
        /// Access mask bits for samDesired, where WOW64_64Key selects the 64-bit registry view and
        /// is OR-ed into every open in this class.
        /// </summary>
        public enum RegSAM
        {
            QueryValue = 0x00000001,
            SetValue = 0x00000002,
            CreateSubKey = 0x00000004,
            EnumerateSubKeys = 0x00000008,
            Notify = 0x00000010,
            CreateLink = 0x00000020,
            WOW64_32Key = 0x00000200,
            WOW64_64Key = 0x00000100,
            WOW64_Res = 0x00000300,
            Read = 0x00020019,
            Write = 0x00020006,
            Execute = 0x00020019,
            AllAccess = 0x000f003f
        }

        /// <summary>
        /// Picks the string reader or the DWORD reader, and since a DWORD comes back as its decimal
        /// text both paths return a string or null.
        /// </summary>
        public static string GetRegKey64(string inKeyName, string inPropertyName, bool isDWORD = false)
        {
            UIntPtr rootKey;
            var path = ProcessKeyPath(inKeyName, out rootKey);
            if (!isDWORD)
            {
                return GetRegKey64(rootKey, path, inPropertyName);
            }

            return GetRegKey64DWORD(rootKey, path, inPropertyName);
        }

        public static string GetRegKey64(UIntPtr inHive, String inKeyName, String inPropertyName)
        {
            var hkey = UIntPtr.Zero;
            try
            {
                int result = NativeMethods.RegOpenKeyEx(inHive, inKeyName, 0, (int)(RegSAM.QueryValue | RegSAM.WOW64_64Key), out hkey);

                if (result != 0)
                    return null;

                UInt32 lpType = 0;
                UInt32 lpcbData = 1024;
                var lpData = new StringBuilder(1024);
                result = NativeMethods.RegQueryValueEx(hkey, inPropertyName, IntPtr.Zero, ref lpType, lpData, ref lpcbData);

                if (result != 0)
                    return null;

                return lpData.ToString();
            }
            finally
            {
                // The handle is closed only when the open produced one, and this finally runs on
                // every return path, including the early null returns.
                if (hkey != UIntPtr.Zero)
                {
                    NativeMethods.RegCloseKey(hkey);
                }
            }
        }

        public static string GetRegKey64DWORD(UIntPtr inHive, string inKeyName, string inPropertyName)
        {
            var hkey = UIntPtr.Zero;
            var lpData = IntPtr.Zero;
            try
            {
                var result = NativeMethods.RegOpenKeyEx(inHive, inKeyName, 0, (int)(RegSAM.QueryValue | RegSAM.WOW64_64Key), out hkey);

                if (result != 0)
                    return null;

                var sizeInBytes = 0;

                var lpType = RegistryValueKind.DWord;

                // The first query passes no buffer, so it only reports the data size in
                // sizeInBytes.
                if (NativeMethods.RegQueryValueEx(hkey, inPropertyName, 0, ref lpType, IntPtr.Zero, ref sizeInBytes) != 0)
                    return null;

                // A size of zero means there is no data, so null is returned before anything is
                // allocated.
                if (sizeInBytes == 0)
                    return null;

                lpData = Marshal.AllocHGlobal(sizeInBytes); // this will contain the int.
                NativeMethods.RegQueryValueEx(hkey, inPropertyName, 0, ref lpType, lpData, ref sizeInBytes);

                // Reads the first four bytes as an int, so a stored DWORD of 5 gives "5".
                return Marshal.ReadInt32(lpData).ToString();
            }
            finally
            {
                if (hkey != UIntPtr.Zero)
                {
                    NativeMethods.RegCloseKey(hkey);
                }
                if (lpData != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(lpData);
                }
            }
        }

        /// <summary>
        /// Splits the hive from the path and forwards to SetValue64, so the key must already exist
        /// because it is only opened, never created.
        /// </summary>
        public static bool SetRegValue64(string inKeyName, string valName, object value, RegistryValueKind type)
        {
            UIntPtr rootKey;
            var path = ProcessKeyPath(inKeyName, out rootKey);
            return SetValue64(rootKey, path, valName, value, type);
        }

        /// <summary>
        /// Opens the key with set-value access, then calls RegDeleteKey on that handle with an
        /// empty subkey name, returning true only when that call reports zero.
        /// </summary>
        public static bool DeleteKey64(string regPath)
        {
            var hKey = UIntPtr.Zero;
            UIntPtr rootKeyPtr;
            var path = ProcessKeyPath(regPath, out rootKeyPtr);
            try
            {
                if (NativeMethods.RegOpenKeyEx(rootKeyPtr, path, 0, (int)(RegSAM.SetValue | RegSAM.WOW64_64Key), out hKey) != 0)
                {
                    return false;
                }

                return NativeMethods.RegDeleteKey(hKey, "") == 0;
            }
            finally
            {
                if (hKey != UIntPtr.Zero)
                    NativeMethods.RegCloseKey(hKey);
            }
        }

        /// <summary>
        /// Copies value into an unmanaged buffer chosen by kind, writes it with RegSetValueEx, and
        /// returns true only when both the open and the write return zero.
        /// </summary>
        public static bool SetValue64(UIntPtr rootKey, string regPath, string valName, object value, RegistryValueKind type)
        {
            var hKey = UIntPtr.Zero;
            var dataPtr = IntPtr.Zero;

            try
            {
                if (NativeMethods.RegOpenKeyEx(rootKey, regPath, 0, (int)(RegSAM.SetValue | RegSAM.WOW64_64Key), out hKey) != 0)
                {
                    return false;
                }

                int size = 0;

                switch (type)
                {
                    case RegistryValueKind.String:
                        {
                            // The byte count covers the UTF-16 characters plus the terminating
                            // null, so "abc" gives (3 + 1) * 2 = 8.
                            size = (((string)value).Length + 1) * sizeof(char);
                            dataPtr = Marshal.StringToHGlobalUni((string)value);
                        }

                        break;
                    case RegistryValueKind.DWord:
                        {
                            size = Marshal.SizeOf(typeof(int));
                            dataPtr = Marshal.AllocHGlobal(size);
                            // This unboxes, so value must be a boxed int, and a boxed long or any
                            // other type throws InvalidCastException.
                            Marshal.WriteInt32(dataPtr, (int)value);
                        }

                        break;
                    case RegistryValueKind.QWord:
                        {
                            size = Marshal.SizeOf(typeof(long));
                            dataPtr = Marshal.AllocHGlobal(size);
                            Marshal.WriteInt64(dataPtr, (long)value);
                        }

                        break;
                }

                // Kinds not handled above reach this call with a null pointer and a size of zero.
                if (NativeMethods.RegSetValueEx(hKey, valName, 0u, type, dataPtr, (uint)size) != 0)
                {
                    return false;
                }
            }
            finally
            {
                if (hKey != UIntPtr.Zero)
                    NativeMethods.RegCloseKey(hKey);
                // Freed in finally so that early returns and exceptions from the casts above still
                // release the buffer.
                if (dataPtr != IntPtr.Zero)
                    Marshal.FreeHGlobal(dataPtr);
            }

            return true;
        }

        /// <summary>
        /// Maps a leading hive name to its handle and strips that name and its backslash, so
        /// "HKEY_CURRENT_USER\Software\App" gives HKEY_CURRENT_USER and "Software\App".
        /// </summary>
        private static string ProcessKeyPath(string keyPath, out UIntPtr rootKey)
        {
            string destPath = string.Empty;
            // An unrecognised prefix leaves HKEY_LOCAL_MACHINE with an empty path, and a null
            // keyPath throws at the first StartsWith.
            rootKey = HKEY_LOCAL_MACHINE;
            if (keyPath.StartsWith("HKEY_LOCAL_MACHINE"))
            {
                rootKey = HKEY_LOCAL_MACHINE;
                destPath = keyPath.Replace("HKEY_LOCAL_MACHINE\\", "");
            }
            else if (keyPath.StartsWith("HKEY_CURRENT_USER"))
            {
                rootKey = HKEY_CURRENT_USER;
                destPath = keyPath.Replace("HKEY_CURRENT_USER\\", "");
            }
            else if (keyPath.StartsWith("HKEY_CLASSES_ROOT"))
            {
                rootKey = HKEY_CLASSES_ROOT;
                destPath = keyPath.Replace("HKEY_CLASSES_ROOT\\", "");
            }
            else if (keyPath.StartsWith("HKEY_USERS"))
            {
                rootKey = HKEY_USERS;
                destPath = keyPath.Replace("HKEY_USERS\\", "");
            }
            else if (keyPath.StartsWith("HKEY_CURRENT_CONFIG"))
            {
                rootKey = HKEY_CURRENT_CONFIG;
                destPath = keyPath.Replace("HKEY_CURRENT_CONFIG\\", "");
            }

            return destPath;
        }
    }
}
