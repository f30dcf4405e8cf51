/*
 * Groups a user's signed license with any organization licenses. Empty and a newly built set both
 * start with SignedLicense.Empty and an empty list.
 */
using System.Collections.Immutable;
using System.Reflection;
using System.Security.Cryptography;
using System.Text.Json;
using VeerOff.App;

namespace VeerOffCloud.DataTypes
{
    [Obfuscation(Exclude = true)]
    internal class SignedLicenseSet
    {
        static internal SignedLicenseSet Empty = new SignedLicenseSet();
        /// <summary>
        /// Refers to the shared SignedLicense.Empty object, so every default set holds that same
        /// instance.
        /// </summary>
        public SignedLicense UserLicense { get; init; } = SignedLicense.Empty;
        public ImmutableList<SignedLicense> OrganizationLicenses { get; init; } = ImmutableList<SignedLicense>.Empty;
    }
}
