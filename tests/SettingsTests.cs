/*
 * xUnit tests of settings storage and input checks. They cover saving, loading and resetting
 * UserSettings, and a round trip through SettingsHelper with CryptHelper under a fixed key. They
 * also cover CryptHelper's null results for a wrong key or empty text, and the email and
 * activation-code format rules.
 */
using Common.Licensing.DataModels;
using Common.Licensing.Helpers;
using System.Windows;
using Xunit;

namespace Common.Licensing.Tests
{
    public class SettingsTests
    {
        /// <summary>
        /// Any fixed text works, because the tests only need Encrypt and Decrypt to share one key,
        /// while the wrong-key case uses a different one.
        /// </summary>
        private const string Key = "settings-key";

        public SettingsTests() => Application.ResourceAssembly = typeof(SettingsTests).Assembly;

        private static void AssertSample(UserSettings settings)
        {
            Assert.Equal(LicenseCheckerTests.Email, settings.Email);
            Assert.Equal(LicenseCheckerTests.Serial, settings.ActivationCode);
            Assert.Equal(LicenseCheckerTests.OtherMachinesHash, settings.Hash);
        }

        [Fact]
        public void UserSettingsSaveLoadAndReset()
        {
            LicenseCheckerTests.OtherMachinesActivation().Save();
            var loaded = new UserSettings();

            Assert.True(loaded.Load());
            AssertSample(loaded);
            loaded.Reset();
            // Joining the three fields lets one assertion cover all of them after Reset.
            Assert.Equal(string.Empty, loaded.Email + loaded.ActivationCode + loaded.Hash);
        }

        [Fact]
        public void SettingsHelperRoundTripsEncryptedSettings()
        {
            var loaded = new UserSettings();

            // Each delegate gets the serialized settings text, and AssertSample can only pass if
            // Decrypt with the same Key undoes Encrypt.
            Assert.True(SettingsHelper.SaveUserSettings(LicenseCheckerTests.OtherMachinesActivation(), data => CryptHelper.Encrypt(data, Key)));
            Assert.True(SettingsHelper.LoadUserSettings(loaded, data => CryptHelper.Decrypt(data, Key)));
            AssertSample(loaded);
        }

        [Fact]
        public void CryptHelperRefusesWrongKeyAndEmptyInput()
        {
            var encrypted = CryptHelper.Encrypt("text", Key);

            Assert.Equal("text", CryptHelper.Decrypt(encrypted, Key));
            Assert.Null(CryptHelper.Decrypt(encrypted, "wrong-key"));
            // Empty input gives null both ways, not an empty string.
            Assert.Null(CryptHelper.Encrypt(string.Empty, Key));
            Assert.Null(CryptHelper.Decrypt(string.Empty, Key));
        }

        [Fact]
        public void IsValidEmailAcceptsOnlyAddresses()
        {
            Assert.True(SettingsHelper.IsValidEmail("first.last+tag@mail.example.com"));
            Assert.False(SettingsHelper.IsValidEmail(string.Empty));
            // "me@example" is refused, so a domain without a dot fails, while a plus tag and a
            // subdomain pass.
            Assert.False(SettingsHelper.IsValidEmail("me@example"));
            Assert.False(SettingsHelper.IsValidEmail("me example@example.com"));
        }

        [Fact]
        public void IsValidActivationCodeAcceptsOnlyFiveGroupsOfFour()
        {
            // Mixed-case letters and digits pass. A last group of three characters or underscores
            // instead of dashes fail.
            Assert.True(SettingsHelper.IsValidActivationCode("a1b2-C3D4-0000-ZZZZ-9999"));
            Assert.False(SettingsHelper.IsValidActivationCode(string.Empty));
            Assert.False(SettingsHelper.IsValidActivationCode("AAAA-BBBB-CCCC-DDDD-EEE"));
            Assert.False(SettingsHelper.IsValidActivationCode("AAAA_BBBB_CCCC_DDDD_EEEE"));
        }
    }
}
