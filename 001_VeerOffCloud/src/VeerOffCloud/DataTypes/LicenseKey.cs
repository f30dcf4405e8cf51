/*
 * Pairs a private and a public key string, both set once at construction.
 */
using System.Collections.Immutable;
using System.Reflection;
using System.Security.Cryptography;
using System.Text.Json;
using VeerOff.App;

namespace VeerOffCloud.DataTypes
{
    [Obfuscation(Exclude = true)]
    internal class LicenseKey
    {
        public string PrivateKey_PEM { get; init; } = StaticVariables.VeerTypes.Base64EncodeFromString(string.Empty);
        public string PublicKey_PEM { get; init; } = StaticVariables.VeerTypes.Base64EncodeFromString(string.Empty);
    }
}
