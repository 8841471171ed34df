/*
 * Exercises RegistryAccess's read, write and delete calls, and SystemInfo.GetSystemDescription,
 * against a stub registry kept in a temporary folder. xUnit builds a new instance for each test,
 * so the constructor points STUB_REGISTRY_ROOT at a new random folder holding
 * HKEY_LOCAL_MACHINE\SOFTWARE\Test, and Dispose deletes the whole tree. Keys appear as nested
 * folders, so a test that needs another key creates its folder first.
 */
using System;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace SetupBootstrapper.Tests
{
    /// <summary>
    /// Runs RegistryAccess against stubs/advapi32.c, whose registry is a fresh folder for each test.
    /// </summary>
    public class RegistryTests : IDisposable
    {
        private const string Key = @"HKEY_LOCAL_MACHINE\SOFTWARE\Test";
        /// <summary>
        /// A random name per instance keeps tests from seeing each other's keys and values.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public RegistryTests()
        {
            // The variable is process-wide, so it must be set before any RegistryAccess call in
            // the test.
            Environment.SetEnvironmentVariable("STUB_REGISTRY_ROOT", root);
            Directory.CreateDirectory(Path.Combine(root, "HKEY_LOCAL_MACHINE", "SOFTWARE", "Test"));
        }

        public void Dispose()
        {
            Directory.Delete(root, true);
        }

        [Fact]
        public void WrittenValuesReadBack()
        {
            Assert.True(RegistryAccess.SetRegValue64(Key, "Folder", @"C:\Program Files\Test", RegistryValueKind.String));
            Assert.True(RegistryAccess.SetRegValue64(Key, "Count", 42, RegistryValueKind.DWord));

            Assert.Equal(@"C:\Program Files\Test", RegistryAccess.GetRegKey64(Key, "Folder"));
            // With the third argument true, the DWORD 42 reads back as the string "42".
            Assert.Equal("42", RegistryAccess.GetRegKey64(Key, "Count", true));
        }

        [Fact]
        public void MissingKeyOrValueReadsNull()
        {
            Assert.Null(RegistryAccess.GetRegKey64(Key, "Missing"));
            Assert.Null(RegistryAccess.GetRegKey64(Key, "Missing", true));
            Assert.Null(RegistryAccess.GetRegKey64(@"HKEY_LOCAL_MACHINE\SOFTWARE\Missing", "Folder"));
            // Writing does not create the key: a missing key makes SetRegValue64 return false.
            Assert.False(RegistryAccess.SetRegValue64(@"HKEY_LOCAL_MACHINE\SOFTWARE\Missing", "Folder", "x", RegistryValueKind.String));
        }

        [Fact]
        public void DeletedKeyIsGoneAndCannotBeDeletedAgain()
        {
            RegistryAccess.SetRegValue64(Key, "Folder", "x", RegistryValueKind.String);

            Assert.True(RegistryAccess.DeleteKey64(Key));
            Assert.Null(RegistryAccess.GetRegKey64(Key, "Folder"));
            // Deleting a key that is already gone returns false rather than throwing.
            Assert.False(RegistryAccess.DeleteKey64(Key));
        }

        [Fact]
        public void CurrentUserPathLandsInThatHive()
        {
            // The constructor only makes the HKEY_LOCAL_MACHINE key, so the HKEY_CURRENT_USER one
            // is created here.
            Directory.CreateDirectory(Path.Combine(root, "HKEY_CURRENT_USER", "SOFTWARE", "Test"));

            Assert.True(RegistryAccess.SetRegValue64(@"HKEY_CURRENT_USER\SOFTWARE\Test", "Folder", "user", RegistryValueKind.String));
            Assert.Equal("user", RegistryAccess.GetRegKey64(@"HKEY_CURRENT_USER\SOFTWARE\Test", "Folder"));
            // The same path under HKEY_LOCAL_MACHINE stays empty, showing the hive prefix picks
            // the hive.
            Assert.Null(RegistryAccess.GetRegKey64(Key, "Folder"));
        }

        [Fact]
        public void SystemDescriptionJoinsTheWindowsVersionValues()
        {
            const string version = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion";
            Directory.CreateDirectory(Path.Combine(root, "HKEY_LOCAL_MACHINE", "SOFTWARE", "Microsoft", "Windows NT", "CurrentVersion"));
            RegistryAccess.SetRegValue64(version, "ProductName", "Windows 10 Pro", RegistryValueKind.String);
            RegistryAccess.SetRegValue64(version, "CurrentVersion", "6.3", RegistryValueKind.String);
            RegistryAccess.SetRegValue64(version, "CurrentBuildNumber", "19045", RegistryValueKind.String);

            // Three values are written, yet four '|'-separated fields are expected, the second one
            // empty.
            Assert.Equal("Windows 10 Pro||6.3|19045", SystemInfo.GetSystemDescription('|'));
        }
    }
}
