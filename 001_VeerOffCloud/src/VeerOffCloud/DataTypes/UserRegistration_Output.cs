/*
 * Carries a registration reply: a status, error text and the signed licenses granted.
 */
using System.Collections.Immutable;
using System.Reflection;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;
using VeerOff.App;

namespace VeerOffCloud.DataTypes
{
    [Obfuscation(Exclude = true)]
    internal class UserRegistration_Output
    {
        /// <summary>
        /// The converter writes the status as its name, such as "ValidationEmailSent", rather than
        /// its number; Error is 0, so an unset Result reads as Error.
        /// </summary>
        [JsonConverter(typeof(JsonStringEnumConverter))]
        [Obfuscation(Exclude = true)]

        public enum ResultStatus
        {
            Error,
            IncorrectOrExpiredValidationCode,
            ValidationRequired,
            ValidationEmailSent,
            LicensesGranted,
        }

        public ResultStatus Result { get; init; }
        public string ErrorText { get; init; } = StaticVariables.VeerTypes.Base64EncodeFromString(string.Empty);
        /// <summary>
        /// Defaults to a new set rather than the shared SignedLicenseSet.Empty, so each output owns
        /// its own instance.
        /// </summary>
        public SignedLicenseSet Licenses { get; init; } = new SignedLicenseSet();
    }
}
