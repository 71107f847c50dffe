/*
 * Text helpers for base64 decoding and hex digests. Two decoders turn base64 into UTF-8 text: one
 * returns an empty string on any failure and the other rethrows. The MD5 and SHA-1 helpers hash
 * the UTF-8 bytes of a string and write the digest as lowercase hex, the SHA-1 one through
 * ObterHexDeByteArray.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace DalteLix.Fiscal.Util
{
    public static class CriptografiaU
    {
        /// <summary>
        /// Bad base64 or null input gives an empty string, so an empty result can't be told apart
        /// from valid input that decodes to empty text.
        /// </summary>
        public static string DescriptografarBase64_2(this string texto)
        {
            string resultado = string.Empty;
            try
            {
                byte[] imageBytes = Convert.FromBase64String(texto);
                resultado = Encoding.UTF8.GetString(imageBytes);
                imageBytes = null;
            }
            catch
            {
                resultado = string.Empty;
            }
            return resultado;
        }
        /// <summary>
        /// Decodes the same way as DescriptografarBase64_2, but bad input surfaces as an exception.
        /// </summary>
        public static string DescriptografarBase64(string texto)
        {
            string resultado = string.Empty;
            try
            {
                byte[] data = Convert.FromBase64String(texto);
                resultado = Encoding.UTF8.GetString(data);
                data = null;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return resultado;
        }
        /// <summary>
        /// Returns 32 lowercase hex characters for any input. A null source fails inside GetBytes
        /// and is rethrown.
        /// </summary>
        public static string GeraHashMD5(string source)
        {
            string str = string.Empty;
            try
            {
                using (MD5 md5Hash = MD5.Create())
                {
                    str = CapturarMd5Hash(md5Hash, source);
                    md5Hash.Dispose();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return str;
        }
        private static string CapturarMd5Hash(MD5 md5Hash, string input)
        {
            // Convert the input string to a byte array and compute the hash.
            byte[] data = md5Hash.ComputeHash(Encoding.UTF8.GetBytes(input));

            // Create a new Stringbuilder to collect the bytes and create a string.
            StringBuilder sBuilder = new StringBuilder();

            // Loop through each byte of the hashed data and format each one as a hexadecimal string.
            for (int i = 0; i < data.Length; i++)
            {
                sBuilder.Append(data[i].ToString("x2"));
            }
            data = null;
            // Return the hexadecimal string.
            return sBuilder.ToString();
        }

        /// <summary>
        /// Returns 40 lowercase hex characters.
        /// </summary>
        public static string CriarHexSha1(this string s)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(s);
            SHA1 hashstring = SHA1.Create();
            byte[] hash = hashstring.ComputeHash(bytes);
            return hash.ObterHexDeByteArray();
        }

        /// <summary>
        /// Writes two lowercase hex digits per byte, so { 0x0A, 0xFF } gives "0aff" and an empty
        /// array gives an empty string.
        /// </summary>
        public static string ObterHexDeByteArray(this byte[] bytes)
        {
            StringBuilder builder = new StringBuilder();
            foreach (byte b in bytes)
            {
                string hex = b.ToString("x2");
                builder.Append(hex);
            }
            return builder.ToString();
        }
    }
}
