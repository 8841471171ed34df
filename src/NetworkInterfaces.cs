/*
 * Builds an identifier from the machine's network hardware. GetMacs joins the physical address of
 * each adapter that has one, and CalculateMD5Hash turns that string into an uppercase hex digest.
 */
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;

namespace SetupBootstrapper
{
    internal class NetworkInterfaces
    {
        /// <summary>
        /// Hashes the ASCII bytes of input, and the 16-byte digest becomes 32 uppercase hex
        /// characters, two per byte through X2.
        /// </summary>
        public static string CalculateMD5Hash(string input)
        {
            var md5 = MD5.Create();
            var inputBytes = Encoding.ASCII.GetBytes(input);
            var hash = md5.ComputeHash(inputBytes);
            var sb = new StringBuilder();
            for (var i = 0; i < hash.Length; i++)
            {
                sb.Append(hash[i].ToString("X2"));
            }
            return sb.ToString();
        }

        public static string GetMacs()
        {
            var MacString = "";

            var adapters = NetworkInterface.GetAllNetworkInterfaces();
            if (adapters == null || adapters.Length < 1)
            {
                return "";
            }

            foreach (var adapter in adapters)
            {
                var address = adapter.GetPhysicalAddress();
                // Adapters without a hardware address are skipped, so they add nothing to the
                // string.
                if (address.Equals(PhysicalAddress.None))
                {
                    continue;
                }

                MacString += address.ToString();
            }

            // The digest depends on the order the adapters were returned in, and if every adapter
            // was skipped it is the hash of an empty string.
            return CalculateMD5Hash(MacString);
        }
    }
}
