/*
 * Holds one install's settings: identifiers, user details kept as encoded strings, an encryption
 * key, a logging flag and feature flags. The initializers run on every construction, so each new
 * instance starts with fresh identifiers and a fresh key.
 */
using System;
using System.Collections.Immutable;
using System.Text.Json;
using VeerOffCloud.DataTypes;
using System.Reflection;

namespace VeerOff.App
{
    [Obfuscation(Exclude = true)]
    internal class SettingsData
    {
        /// <summary>
        /// A new GUID is made each time an instance is built, so a value read from stored data
        /// replaces it only if the data carries this property.
        /// </summary>
        public string InstallUUID { get; set; } = Guid.NewGuid().ToString();
        /// <summary>
        /// Being init-only, it can change after construction only by building a new instance.
        /// </summary>
        public string RegistrationUUID { get; init; } = Guid.NewGuid().ToString();
        public string License_Agreed { get; set; } = StaticVariables.VeerTypes.Base64EncodeFromString(string.Empty);
        public string UserName { get; set; } = StaticVariables.VeerTypes.Base64EncodeFromString(string.Empty);
        public string UserOrganization { get; set; } = StaticVariables.VeerTypes.Base64EncodeFromString(string.Empty);
        public string UserEmail { get; set; } = StaticVariables.VeerTypes.Base64EncodeFromString(string.Empty);
        public string SelectedOrganizationID { get; set; } = StaticVariables.VeerTypes.Base64EncodeFromString(string.Empty);

        /// <summary>
        /// Each construction generates a new key, even when stored data then overwrites it.
        /// </summary>
        public string EncryptionKeyAsBase64 { get; set; } = StaticCryptography.CreateCryptographicallySecureEncryptionKeyAsBase64();
        public bool IsLoggingCurrentlyAnonymized { get; set; }
        /// <summary>
        /// Immutable, so changing flags means assigning a new dictionary rather than editing this
        /// one.
        /// </summary>
        public ImmutableDictionary<string, string> FeatureFlags { get; init; } = ImmutableDictionary<string, string>.Empty;
        public bool EnableFeatureFlags { get; set; } = true;
    }
}
