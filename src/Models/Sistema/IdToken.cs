using System.Linq;
using System.Security.Cryptography;

namespace Indicadores.Models.Sistema
{
    /// <summary>
    /// The integrity part of the id tokens that the controllers' EncryptString and DecryptString
    /// make: a token is IV, ciphertext and an HMAC-SHA256 of both, keyed by a hash of the AES key.
    /// </summary>
    public static class IdToken
    {
        /// <summary>Appends the HMAC to the IV and ciphertext.</summary>
        public static byte[] Sign(byte[] key, byte[] ivAndCiphertext)
        {
            using (HMACSHA256 hmac = new HMACSHA256(SHA256.Create().ComputeHash(key)))
            {
                return ivAndCiphertext.Concat(hmac.ComputeHash(ivAndCiphertext)).ToArray();
            }
        }

        /// <summary>Refuses a changed or forged token before anything is decrypted.</summary>
        public static void Check(byte[] key, byte[] token)
        {
            using (HMACSHA256 hmac = new HMACSHA256(SHA256.Create().ComputeHash(key)))
            {
                if (token.Length < 48) throw new CryptographicException("Token no válido");
                byte[] mac = hmac.ComputeHash(token, 0, token.Length - 32);
                int diff = 0;
                for (int i = 0; i < 32; i++) diff |= mac[i] ^ token[token.Length - 32 + i];
                if (diff != 0) throw new CryptographicException("Token no válido");
            }
        }
    }
}
