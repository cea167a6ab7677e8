/*
 * Derives keys with HMAC-SHA256. Extract condenses the input key material under a salt into a
 * 32-byte pseudorandom key. Expand stretches that key to the requested length by chaining HMAC
 * blocks. GetBytes runs the two in that order.
 */
using System;
using System.Security.Cryptography;

namespace VelveNex
{
  /// <summary>
  /// Adapted from https://tools.ietf.org/html/rfc5869
  /// </summary>
  public static class HKDF
  {
        /// Extracts a pseudorandom key from the input key material.
        public static byte[] Extract(byte[] salt, byte[] inputKeyMaterial)
        {
            // The salt is the HMAC key, so the result is always 32 bytes, which meets Expand's
            // minimum key length.
            using (var hmac = new HMACSHA256(salt)) {
                return hmac.ComputeHash(inputKeyMaterial, 0, inputKeyMaterial.Length);
            }
        }
        
        /// Stretches the pseudorandom key to the desired length.
        public static byte[] Expand(byte[] key, byte[] info, int length)
        {
            if(key == null || key.Length < 32) {
                throw new ArgumentOutOfRangeException("Key should be 32 bytes or greater.");
            }

            // The block counter is a single byte and starts at 1, so at most 255 blocks of 32
            // bytes can be made.
            if (length > 255*32) {
                throw new ArgumentOutOfRangeException("Output length must 8160 bytes or less which is 255 * the SHA256 block site of 32 bytes.");
            }


            int offset = 0;
            byte[] infoBuffer;
            byte[] digest = new byte[0];
            byte[] output = new byte[length];
            int chunkIndex = 1;

            using (var hmac = new HMACSHA256(key)) {
                // A length of 0 skips the loop and returns an empty array.
                while (offset < length) {
                    // Block n is HMAC(key, previous block, info, n), where block 0 is empty. For
                    // length 40, the first block fills bytes 0 to 31 and 8 bytes of the second
                    // block fill the rest.
                    infoBuffer = new byte[digest.Length + info.Length + 1];
                    Buffer.BlockCopy(digest, 0, infoBuffer, 0, digest.Length);
                    Buffer.BlockCopy(info, 0, infoBuffer, digest.Length, info.Length);
                    // The cast to byte is exact, because the length check keeps chunkIndex at 255
                    // or below.
                    infoBuffer[infoBuffer.Length - 1] = (byte)chunkIndex++;
                    digest = hmac.ComputeHash(infoBuffer, 0, infoBuffer.Length);

                    var count = Math.Min(length - offset, digest.Length);
                    Buffer.BlockCopy(digest, 0, output, offset, count);

                    offset += count;
                }
            }

            return output;
        }
        
        public static byte[] GetBytes(byte[] salt, byte[] inputKeyMaterial, byte[] info, int length)
        {
            return HKDF.Expand(HKDF.Extract(salt, inputKeyMaterial), info, length);
        }
  }
}
