/*
 * Creates, exports and restores the client's push keys, and decrypts payloads with them.
 * CreateKeys and CreateKeysFromExports both end in FromKeyPair, which fixes the byte forms: a
 * 32-byte private scalar and a 65-byte uncompressed public point. FromKeyPair also stores their
 * unpadded URL-safe base64 strings. KeysToExportConfig copies those strings out, and
 * CreateKeysFromExports rebuilds the same ECDHKeys from them. Decrypt relies on the KeyPair,
 * PublicKeyBytes and AuthSecretBytes set there. The curve, domain and random source are static and
 * shared by every call.
 */
using System;
using System.Linq;
using System.Text;
using Org.BouncyCastle.Asn1.X9;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Agreement;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Utilities;

namespace VelveNex
{
    /// <summary>
    /// The client's web-push keys (a P-256 key pair and a 16-byte auth secret, kept as URL-safe
    /// base64) and the decryption of messages sent in the "aesgcm" content encoding.
    /// </summary>
    public static class WebPushCrypto
    {
        private static readonly X9ECParameters Curve = ECNamedCurveTable.GetByName("P-256");
        private static readonly ECDomainParameters Domain = new ECDomainParameters(Curve.Curve, Curve.G, Curve.N, Curve.H);
        private static readonly SecureRandom Random = new SecureRandom();

        public static ECDHKeys CreateKeys()
        {
            var generator = new ECKeyPairGenerator();
            generator.Init(new ECKeyGenerationParameters(Domain, Random));
            var authSecret = new byte[16];
            Random.NextBytes(authSecret);
            return FromKeyPair(generator.GenerateKeyPair(), authSecret);
        }

        public static ExportKeys KeysToExportConfig(ECDHKeys keys)
        {
            return new ExportKeys { privateKey = keys.PrivateKey, publicKey = keys.PublicKey, authSecret = keys.AuthSecret };
        }

        public static ECDHKeys CreateKeysFromExports(ExportKeys keys)
        {
            // Exports hold unpadded URL-safe base64, so DecodeBase64 restores the standard form
            // first. Sign 1 reads the bytes as a positive big-endian scalar even when the top bit
            // is set.
            var d = new BigInteger(1, Convert.FromBase64String(DecodeBase64(keys.privateKey)));
            var q = Curve.Curve.DecodePoint(Convert.FromBase64String(DecodeBase64(keys.publicKey)));
            var pair = new AsymmetricCipherKeyPair(new ECPublicKeyParameters(q, Domain), new ECPrivateKeyParameters(d, Domain));
            return FromKeyPair(pair, Convert.FromBase64String(DecodeBase64(keys.authSecret)));
        }

        private static ECDHKeys FromKeyPair(AsymmetricCipherKeyPair pair, byte[] authSecret)
        {
            // AsUnsignedByteArray left-pads D to exactly 32 bytes, so a scalar with leading zero
            // bytes still exports at full width.
            var privateKey = BigIntegers.AsUnsignedByteArray(32, ((ECPrivateKeyParameters)pair.Private).D);
            // false asks for the uncompressed encoding, 0x04 followed by X and Y, which is 65
            // bytes on P-256.
            var publicKey = ((ECPublicKeyParameters)pair.Public).Q.GetEncoded(false);
            return new ECDHKeys
            {
                PrivateKeyBytes = privateKey,
                PublicKeyBytes = publicKey,
                AuthSecretBytes = authSecret,
                PrivateKey = EncodeBase64(privateKey),
                PublicKey = EncodeBase64(publicKey),
                AuthSecret = EncodeBase64(authSecret),
                KeyPair = pair,
            };
        }

        private static string EncodeBase64(byte[] data)
        {
            // For example, a 65-byte public key gives 88 base64 characters ending in one '=',
            // stored as 87.
            return Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        /// <summary>
        /// URL-safe base64, with or without padding, into the standard form Convert.FromBase64String takes.
        /// </summary>
        public static string DecodeBase64(string value)
        {
            var standard = value.Replace('-', '+').Replace('_', '/');
            // Padding rounds the length up to a multiple of four. The 22 characters of a 16-byte
            // secret get (4 - 22 % 4) % 4 = 2 '=' signs, and a length already divisible by four
            // gets (4 - 0) % 4 = 0.
            return standard.PadRight(standard.Length + (4 - standard.Length % 4) % 4, '=');
        }

        /// <summary>
        /// Decrypts one "aesgcm" record: the ECDH secret of the sender's public key and this client's
        /// private key, mixed with the auth secret, gives the content key and nonce for AES-128-GCM; the
        /// plaintext starts with a two-byte padding length and that much padding.
        /// </summary>
        public static byte[] Decrypt(byte[] rawData, byte[] senderPublicKey, byte[] salt, ECDHKeys keys)
        {
            var agreement = new ECDHBasicAgreement();
            agreement.Init(keys.KeyPair.Private);
            var senderKey = new ECPublicKeyParameters(Curve.Curve.DecodePoint(senderPublicKey), Domain);
            // The agreement yields the shared point's X coordinate. Fixing it at 32 bytes keeps
            // any leading zero bytes, so both sides feed identical bytes into the derivation.
            var sharedSecret = BigIntegers.AsUnsignedByteArray(32, agreement.CalculateAgreement(senderKey));

            var ikm = HKDF.GetBytes(keys.AuthSecretBytes, sharedSecret, Encoding.ASCII.GetBytes("Content-Encoding: auth\0"), 32);
            // Each public key is preceded by a two-byte big-endian length, this client's key first
            // and then the sender's. With two 65-byte keys the context is 6 + 2 + 65 + 2 + 65 =
            // 140 bytes. Only the low length byte is written, so the high byte is always 0.
            var context = Encoding.ASCII.GetBytes("P-256\0")
                .Concat(new byte[] { 0, (byte)keys.PublicKeyBytes.Length }).Concat(keys.PublicKeyBytes)
                .Concat(new byte[] { 0, (byte)senderPublicKey.Length }).Concat(senderPublicKey).ToArray();
            // The key and nonce come from the same salt and keying material and differ only by
            // their info strings. The 16 bytes suit AES-128, and the 12 bytes form the GCM nonce.
            var contentKey = HKDF.GetBytes(salt, ikm, Encoding.ASCII.GetBytes("Content-Encoding: aesgcm\0").Concat(context).ToArray(), 16);
            var nonce = HKDF.GetBytes(salt, ikm, Encoding.ASCII.GetBytes("Content-Encoding: nonce\0").Concat(context).ToArray(), 12);

            var cipher = new GcmBlockCipher(new AesEngine());
            // DoFinal checks the 128-bit tag and throws InvalidCipherTextException on a wrong key,
            // wrong salt or altered data, so a failed check returns nothing.
            cipher.Init(false, new AeadParameters(new KeyParameter(contentKey), 128, nonce));
            var plain = new byte[cipher.GetOutputSize(rawData.Length)];
            var length = cipher.ProcessBytes(rawData, 0, rawData.Length, plain, 0);
            length += cipher.DoFinal(plain, length);

            // Plaintext 00 02 00 00 68 69 has length 6 and padding 2, so Skip(4) and Take(6 - 2 -
            // 2) leave "hi". Fewer than two plaintext bytes make this index throw.
            var padding = (plain[0] << 8) | plain[1];
            return plain.Skip(2 + padding).Take(length - 2 - padding).ToArray();
        }
    }
}
