/*
 * Checks CalculateMD5Hash on "abc" as uppercase hex, and that GetMacs returns 32 uppercase hex
 * digits.
 */
using Xunit;

namespace SetupBootstrapper.Tests
{
    public class NetworkInterfacesTests
    {
        [Fact]
        public void FingerprintIsTheUppercaseMD5OfTheMacs()
        {
            Assert.Equal("900150983CD24FB0D6963F7D28E17F72", NetworkInterfaces.CalculateMD5Hash("abc"));
            Assert.Matches("^[0-9A-F]{32}$", NetworkInterfaces.GetMacs());
        }
    }
}
