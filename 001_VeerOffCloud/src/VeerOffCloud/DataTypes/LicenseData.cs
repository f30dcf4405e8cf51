/*
 * Describes one license as data: who it is for, which organization and machines it covers, its
 * type, privacy settings, expiry fields and feature flags. Every property is init-only, so a value
 * is fixed once built. The shared Empty instance stands for no license by having IsSet false.
 */
using System;
using System.Collections.Immutable;
using System.Reflection;
using System.Security.Cryptography;
using System.Text.Json;
using VeerOff.App;

namespace VeerOffCloud.DataTypes
{
    [Obfuscation(Exclude = true)]
    internal class LicenseData
    {
        /// <summary>
        /// IsSet defaults to true, so any instance built normally counts as set; only this instance
        /// turns it off.
        /// </summary>
        static internal LicenseData Empty = new LicenseData { IsSet = false };
        public bool IsSet { get; init; } = true;
        public string RegistrationUUID { get; init; } = StaticVariables.VeerTypes.Base64EncodeFromString(string.Empty);
        public bool IsUserInternalToGALBEVIK { get; init; }
        public string UserName { get; init; } = StaticVariables.VeerTypes.Base64EncodeFromString(string.Empty);
        public string UserEmail { get; init; } = StaticVariables.VeerTypes.Base64EncodeFromString(string.Empty);
        public string UserOrganization { get; init; } = StaticVariables.VeerTypes.Base64EncodeFromString(string.Empty);
        public string OrganizationID { get; init; } = StaticVariables.VeerTypes.Base64EncodeFromString(string.Empty);
        public ImmutableList<OrganizationMachines> Machines { get; init; } = ImmutableList<OrganizationMachines>.Empty;
        public LicenseType Type { get; init; } = LicenseType.None;
        /// <summary>
        /// Has no initializer, so it holds PrivacySetting value 0, UsagePlusModelData, unless
        /// assigned.
        /// </summary>
        public PrivacySetting DataPrivacy { get; init; }
        public bool AnonymizeUsageData { get; init; }
        /// <summary>
        /// Defaults to the moment the instance is created, not to a fixed or minimum date.
        /// </summary>
        public DateTime LicenseExpirationUTC { get; init; } = DateTime.UtcNow;
        public bool HasLicenseExpiration { get; init; }

        public bool HasAssemblyExpirationOverride { get; init; }
        public bool AssemblyExpirationIsOverriddenToNeverExpire { get; init; }
        /// <summary>
        /// Like the license expiry, this defaults to the creation time when not assigned.
        /// </summary>
        public DateTime AssemblyExpirationOverrideDateUTC { get; init; } = DateTime.UtcNow;

        public ImmutableDictionary<string, string> FeatureFlags { get; init; } = ImmutableDictionary<string, string>.Empty;

        /// <summary>
        /// None is declared last, so its value is 2, not the default(LicenseType) of 0
        /// (Commercial); the Type initializer sets None explicitly.
        /// </summary>
        public enum LicenseType
        {
            Commercial,
            NonCommercial,
            None,
        }

    }
}
