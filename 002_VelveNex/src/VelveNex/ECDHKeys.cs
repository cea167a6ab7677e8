/*
 * Holds one key set in three forms: raw byte arrays, strings, and a BouncyCastle asymmetric key
 * pair.
 */
using Org.BouncyCastle.Crypto;

namespace VelveNex
{
    public class ECDHKeys
    {
        public byte[] PrivateKeyBytes;
        public byte[] PublicKeyBytes;
        public byte[] AuthSecretBytes;
        public string PrivateKey;
        public string PublicKey;
        public string AuthSecret;
        public AsymmetricCipherKeyPair KeyPair;
    }
}
