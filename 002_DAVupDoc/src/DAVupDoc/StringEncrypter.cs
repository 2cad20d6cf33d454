/*
 * Offers three stateless string transforms: an uppercase hex MD5 digest of a string's ASCII bytes,
 * and a DES encrypt and decrypt pair driven by the CryptoKey constant. Encrypt turns UTF-16 text
 * into Base64 ciphertext, and Decrypt undoes those steps in reverse order. Text therefore
 * round-trips only while both calls read the same CryptoKey.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.IO;

namespace DAVupDoc
{
    class StringEncrypter
    {
        /// <summary>
        /// Its ASCII bytes serve as both key and IV. DES needs exactly 8 bytes for each, so a value
        /// of any other length makes the Key setter throw.
        /// </summary>
        internal const string CryptoKey = "CHANGEME";

        public StringEncrypter()
        {
        }

        #region Encrypt Decrypt
        public string CreateMD5Hash(string input)
        {
            // Use input string to calculate MD5 hash
            MD5 md5 = System.Security.Cryptography.MD5.Create();
            // Non-ASCII characters encode as '?', so inputs that differ only in such characters
            // produce the same hash.
            byte[] inputBytes = System.Text.Encoding.ASCII.GetBytes(input);
            byte[] hash = md5.ComputeHash(inputBytes);

            // Convert the byte array to hexadecimal string


            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < hash.Length; i++)
            {
                // X2 writes each byte as two uppercase hex digits, e.g. 10 becomes "0A", which
                // turns the 16-byte digest into 32 characters.
                sb.Append(hash[i].ToString("X2"));
            }
            return sb.ToString();
        }

        //Encrypt String
        public string Encrypt(string strData)
        {
            string returnValue;
            DESCryptoServiceProvider descsp = new DESCryptoServiceProvider();
            descsp.Key = System.Text.Encoding.ASCII.GetBytes(CryptoKey);
            descsp.IV = System.Text.Encoding.ASCII.GetBytes(CryptoKey);
            ICryptoTransform desEncrypt = descsp.CreateEncryptor();

            MemoryStream msInner = new MemoryStream();
            CryptoStream msEncrypt = new CryptoStream(msInner, desEncrypt, CryptoStreamMode.Write);
            byte[] bytDataToStream = System.Text.Encoding.Unicode.GetBytes(strData);

            try
            {
                msEncrypt.Write(bytDataToStream, 0, bytDataToStream.Length);
            }
            catch (Exception)
            {
            }
            // Writes the final block with the default PKCS7 padding. For example, "abc" is 6
            // bytes, padded to 8, and Base64 then gives 12 characters.
            msEncrypt.FlushFinalBlock();

            if (msInner.Length == 0)
            {
                returnValue = "";
            }
            else
            {
                byte[] arrBuffer = msInner.ToArray();
                returnValue = Convert.ToBase64String(arrBuffer, 0, arrBuffer.Length);
            }
            try
            {
                msEncrypt.Close();
            }
            catch (Exception)
            {
            }
            return returnValue;
        }

        //Decrypt String
        public string Decrypt(string strData)
        {
            string returnValue;
            DESCryptoServiceProvider descsp = new DESCryptoServiceProvider();
            descsp.Key = System.Text.Encoding.ASCII.GetBytes(CryptoKey);
            descsp.IV = System.Text.Encoding.ASCII.GetBytes(CryptoKey);
            ICryptoTransform desDecrypt = descsp.CreateDecryptor();

            MemoryStream msInner = new MemoryStream();
            CryptoStream msDecrypt = new CryptoStream(msInner, desDecrypt, CryptoStreamMode.Write);

            char[] dataChars = strData.ToCharArray();
            // Throws FormatException on text that is not valid Base64, before any decryption
            // starts.
            byte[] arrBuffer = Convert.FromBase64CharArray(dataChars, 0, dataChars.Length);
            try
            {
                msDecrypt.Write(arrBuffer, 0, arrBuffer.Length);
            }
            catch (Exception)
            {
            }
            // Checks and removes the padding. A different key or altered ciphertext typically
            // throws CryptographicException here, outside the try above.
            msDecrypt.FlushFinalBlock();

            UnicodeEncoding ue = new UnicodeEncoding();
            returnValue = ue.GetString(msInner.ToArray());

            try
            {
                msDecrypt.Close();
            }
            catch (Exception)
            {
            }
            return returnValue;
        }
        #endregion
    }
}
