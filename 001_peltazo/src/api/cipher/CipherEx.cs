using System;
using System.Security.Cryptography;
using System.Text;

namespace peltazo.api.cipher
{
    /// <summary>
    /// The MFP's encrypted fields: Base64 text of Triple DES (CBC, PKCS7) over UTF-8.
    /// </summary>
    public sealed class CipherEx
    {
        private static CipherEx instance = new CipherEx();

        public static CipherEx INSTANCE
        {
            get { return instance; }
        }

        private CipherEx()
        {
        }

        public byte[] Decode(string text)
        {
            return Convert.FromBase64String(text);
        }

        /// <summary>
        /// key: 24 characters, iv: 8 characters.
        /// </summary>
        public string Decrypt(byte[] data, string key, string iv)
        {
            using (TripleDESCryptoServiceProvider des = new TripleDESCryptoServiceProvider())
            using (ICryptoTransform decryptor = des.CreateDecryptor(Encoding.ASCII.GetBytes(key), Encoding.ASCII.GetBytes(iv)))
            {
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, 0, data.Length));
            }
        }
    }
}
