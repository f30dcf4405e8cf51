using System;
using System.Security.Cryptography;
using System.Text;

namespace VeerOff.App
{
    internal static class StaticVariables
    {
        internal static class VeerTypes
        {
            /// <summary>Base64 of the text's UTF-8 bytes; the empty string gives the empty string.</summary>
            internal static string Base64EncodeFromString(string text)
            {
                return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
            }
        }
    }

    internal static class StaticCryptography
    {
        /// <summary>A new 256-bit key from the system's secure random generator on every call, as Base64.</summary>
        internal static string CreateCryptographicallySecureEncryptionKeyAsBase64()
        {
            return Convert.ToBase64String(RandomNumberGenerator.GetBytes(32));
        }
    }
}
