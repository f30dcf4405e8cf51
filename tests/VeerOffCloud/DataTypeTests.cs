/*
 * Checks the cloud data types' JSON shape and defaults with System.Text.Json: a machine list round
 * trip, the registration result enum written by name, fresh identifiers and key on each settings
 * construction, and empty-string or None defaults on license types. Every test builds its objects
 * directly, and no state is shared between tests.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using VeerOff.App;
using VeerOffCloud.DataTypes;
using Xunit;

namespace Tests.VeerOffCloud
{
    public class DataTypeTests
    {
        [Fact]
        public void OrganizationMachinesRoundTripThroughJson()
        {
            // The second, default-built entry shows how unset fields serialise: an empty name and
            // zero numbers.
            var machines = new List<OrganizationMachines> { new OrganizationMachines { Name = "bWlsbA==", InternalID = 7, Version = 2 }, new OrganizationMachines() };

            string json = OrganizationMachines.ToJSON(machines);
            var back = OrganizationMachines.FromJSON(json);

            // The exact text pins property order as Name, InternalID, Version.
            Assert.Equal("[{\"Name\":\"bWlsbA==\",\"InternalID\":7,\"Version\":2},{\"Name\":\"\",\"InternalID\":0,\"Version\":0}]", json);
            Assert.Equal(("bWlsbA==", 7, 2), (back[0].Name, back[0].InternalID, back[0].Version));
            Assert.Equal("", back[1].Name);
            // JSON null yields a null list rather than an empty one, and truncated text throws a
            // JsonException subtype.
            Assert.Null(OrganizationMachines.FromJSON("null"));
            Assert.ThrowsAny<JsonException>(() => OrganizationMachines.FromJSON("[{\"Name\":"));
        }

        [Fact]
        public void RegistrationStatusTravelsByName()
        {
            // The enum is written as its member name rather than its number, and is read back from
            // a name.
            string json = JsonSerializer.Serialize(new UserRegistration_Output { Result = UserRegistration_Output.ResultStatus.ValidationEmailSent });

            Assert.Contains("\"Result\":\"ValidationEmailSent\"", json);
            var back = JsonSerializer.Deserialize<UserRegistration_Output>("{\"Result\":\"LicensesGranted\"}");
            Assert.Equal(UserRegistration_Output.ResultStatus.LicensesGranted, back.Result);
            // Licenses missing from the input fall back to the shared Empty instance, the same
            // reference.
            Assert.Same(SignedLicense.Empty, back.Licenses.UserLicense);
        }

        [Fact]
        public void SettingsGetFreshIdsAndASecureKeyOnEachConstruction()
        {
            var first = new SettingsData();
            var second = new SettingsData();

            Assert.NotEqual(first.InstallUUID, second.InstallUUID);
            Assert.NotEqual(first.RegistrationUUID, second.RegistrationUUID);
            Assert.NotEqual(first.EncryptionKeyAsBase64, second.EncryptionKeyAsBase64);
            // The key is 32 random bytes (256 bits) stored as Base64.
            Assert.Equal(32, Convert.FromBase64String(first.EncryptionKeyAsBase64).Length);
            Assert.True(Guid.TryParse(first.InstallUUID, out _));
            Assert.Equal("", first.UserEmail);
        }

        [Fact]
        public void TextDefaultsAreTheBase64OfAnEmptyStringAndEmailsAreNormalised()
        {
            // The string's bytes are encoded, so the accented letters take more than one byte
            // each: eight Base64 characters hold five bytes for three letters.
            Assert.Equal("w6l0w6k=", StaticVariables.VeerTypes.Base64EncodeFromString("été"));
            Assert.Equal(("", ""), (new LicenseKey().PrivateKey_PEM, new LicenseKey().PublicKey_PEM));
            Assert.Equal(("", ""), (SignedLicense.Empty.Data_Base64, SignedLicense.Empty.Signature_Base64));
            Assert.False(LicenseData.Empty.IsSet);
            Assert.Equal(LicenseData.LicenseType.None, new LicenseData().Type);
            Assert.Empty(SignedLicenseSet.Empty.OrganizationLicenses);

            // Setting Email trims surrounding spaces and lowercases it; null stays null, and an
            // unset email is empty.
            Assert.Equal("ada@example.org", new UserRegistration_Input { Email = "  Ada@Example.ORG " }.Email);
            Assert.Null(new UserRegistration_Input { Email = null }.Email);
            Assert.Equal("", new UserRegistration_Input().Email);
        }
    }
}
