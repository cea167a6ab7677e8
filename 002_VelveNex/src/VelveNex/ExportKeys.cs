/*
 * Carries a private key, public key and auth secret as three settable strings.
 */
namespace VelveNex
{
    public class ExportKeys
    {
        public string privateKey { get; set; }
        public string publicKey { get; set; }
        public string authSecret { get; set; }
    }
}
