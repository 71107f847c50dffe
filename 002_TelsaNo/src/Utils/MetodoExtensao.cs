/*
 * Decodes Base64 text to bytes, dropping any prefix through the first comma and null characters.
 */
using System;

namespace TelsaNo.Utils
{
    public static class MetodoExtensao
    {
        public static byte[] ConverterBase64ParaArrayBytes(this String imgBaseb4)
        {
            return Convert.FromBase64String(imgBaseb4.Substring(imgBaseb4.IndexOf(',') + 1).Trim('\0'));
        }
    }
}
