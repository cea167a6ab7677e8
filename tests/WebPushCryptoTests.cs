/*
 * Checks that a web push key pair and auth secret survive export to a config and reading back,
 * with their raw bytes, EC parameters and export strings compared.
 */
using Org.BouncyCastle.Crypto.Parameters;
using VelveNex;
using Xunit;

namespace Tests
{
    public class WebPushCryptoTests
    {
        [Fact]
        public void ExportedKeysReadBackGiveTheSameKeyPairAndAuthSecret()
        {
            var keys = WebPushCrypto.CreateKeys();
            var read = WebPushCrypto.CreateKeysFromExports(WebPushCrypto.KeysToExportConfig(keys));

            Assert.Equal(keys.PublicKeyBytes, read.PublicKeyBytes);
            Assert.Equal(keys.PrivateKeyBytes, read.PrivateKeyBytes);
            Assert.Equal(keys.AuthSecretBytes, read.AuthSecretBytes);
            Assert.Equal(16, read.AuthSecretBytes.Length);
            // D is the private scalar and Q the public point, so the parsed key pair must match
            // beyond the raw bytes.
            Assert.Equal(((ECPrivateKeyParameters)keys.KeyPair.Private).D, ((ECPrivateKeyParameters)read.KeyPair.Private).D);
            Assert.Equal(((ECPublicKeyParameters)keys.KeyPair.Public).Q, ((ECPublicKeyParameters)read.KeyPair.Public).Q);
            // The exported strings must carry no '=' padding characters.
            Assert.DoesNotContain('=', keys.PublicKey + keys.AuthSecret + keys.PrivateKey);
        }
    }
}
