/*
 * Encoding and decoding return null for any input, and both registry methods have empty bodies, so
 * none of them stores or produces data.
 */
using Microsoft.Win32;
using System.Windows.Forms;

namespace Bratetia
{
    public class StringCodificator
    {
        public StringCodificator()
        {
        }

        public byte[] EncodeString(string key, string data)
        {
            return null;
        }

        public string DecodeString(string key, byte[] data)
        {
            return null;
        }

        public void SetCodeRegistryEntry(string key, string data, string registryPath)
        {
        }

        public void CreateRegistryEntry(string registryPath)
        {
        }
    }
}
