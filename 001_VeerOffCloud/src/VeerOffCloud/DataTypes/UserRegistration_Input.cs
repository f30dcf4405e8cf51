/*
 * Carries a registration request: user details, install and registration identifiers, an
 * encryption key and validation fields, all set once at construction.
 */
using System.Collections.Immutable;
using System.Reflection;
using System.Security.Cryptography;
using System.Text.Json;
using VeerOff.App;

namespace VeerOffCloud.DataTypes
{
    [Obfuscation(Exclude = true)]
    internal class UserRegistration_Input
    {
        public string Name { get; init; }
        string _Email = StaticVariables.VeerTypes.Base64EncodeFromString(string.Empty);
        /// <summary>
        /// The setter stores the raw value; the getter trims and lowercases on every read, so " AbC
        /// " reads as "abc", and null reads back as null.
        /// </summary>
        public string Email { get => _Email?.Trim().ToLowerInvariant(); init => _Email = value; }
        public string Organization { get; init; }
        public string InstallUUID { get; init; }
        public string RegistrationUUID { get; init; }
        public string EncryptionKeyAsBase64 { get; init; }
        public string ValidationCode { get; init; }
        public bool ValidationEmailRequested { get; init; }
    }
}
