/*
 * Pairs license data with its signature, both kept as Base64 strings and set once at construction.
 * Empty is a shared instance holding the initial values of both.
 */
using System.Collections.Immutable;
using System.Reflection;
using System.Security.Cryptography;
using System.Text.Json;
using VeerOff.App;

namespace VeerOffCloud.DataTypes
{
    [Obfuscation(Exclude = true)]
    internal class SignedLicense
    {
        static internal SignedLicense Empty = new SignedLicense();
        public string Data_Base64 { get; init; } = StaticVariables.VeerTypes.Base64EncodeFromString(string.Empty);
        public string Signature_Base64 { get; init; } = StaticVariables.VeerTypes.Base64EncodeFromString(string.Empty);

    }
}
