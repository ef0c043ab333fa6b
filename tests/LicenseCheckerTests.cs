/*
 * xUnit tests of the license checker singleton, which check its return values and what it leaves
 * in the stored user settings. Parallel runs are switched off for the whole assembly because every
 * test shares the one singleton and the settings it stores. Several tests first save an activation
 * with a fixed foreign hash, so the checker meets settings that are not this machine's.
 */
using Common.Licensing.DataModels;
using Common.Licensing.Enums;
using Common.Licensing.Helpers;
using Common.Licensing.Models;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Common.Licensing.Tests
{
    // Run under stubs/licence-server.py, which refuses every serial and gives 0 trial days.
    public class LicenseCheckerTests
    {
        public const string Serial = "AAAA-BBBB-CCCC-DDDD-EEEE";
        public const string Email = "me@example.com";
        public const string OtherMachinesHash = "0123456789abcdef0123456789abcdef";

        /// <summary>
        /// xUnit builds a new instance for each test, so this sets Application.ResourceAssembly to
        /// the test assembly before every test.
        /// </summary>
        public LicenseCheckerTests() => Application.ResourceAssembly = typeof(LicenseCheckerTests).Assembly;

        private static UserSettings Stored()
        {
            var settings = new UserSettings();
            settings.Load();
            return settings;
        }

        /// <summary>
        /// The sample activation that the tests here and in SettingsTests save and compare against.
        /// </summary>
        public static UserSettings OtherMachinesActivation() =>
            new UserSettings { Email = Email, ActivationCode = Serial, Hash = OtherMachinesHash };

        [Fact]
        public void CheckWithNothingStoredPassesAndReportsTheRefusedReCheck()
        {
            // Deleting the file makes Check start with nothing stored. It must still return true,
            // and the refused re-check must call the callback within 30 seconds.
            File.Delete(SettingsHelper.GetSettingsFilePath("UserSettings.xml"));
            var reCheckFailed = new ManualResetEventSlim();

            Assert.True(LicenseChecker.Instance.Check(reCheckFailed.Set));
            Assert.True(reCheckFailed.Wait(TimeSpan.FromSeconds(30)));
        }

        [Fact]
        public void CheckWithAnotherMachinesHashFailsAndResetsTheStoredSettings()
        {
            OtherMachinesActivation().Save();

            // No callback is passed here. The foreign hash makes Check return false and clears the
            // stored email to an empty string.
            Assert.False(LicenseChecker.Instance.Check(null));
            Assert.Equal(string.Empty, Stored().Email);
        }

        [Fact]
        public async Task RefusedActivationLeavesTrialAndEmptySettings()
        {
            OtherMachinesActivation().Save();

            // Even a well-formed serial is refused, and the checker then reports trial mode and
            // empties the stored activation code.
            Assert.Equal(SerialValidationResultEnum.InvalidSerialNumberError, await LicenseChecker.Instance.CheckAsync(Serial, Email));
            Assert.True(LicenseChecker.Instance.IsTrial);
            Assert.Equal(string.Empty, Stored().ActivationCode);
        }

        [Fact]
        public async Task TrialGivesTheServersDays()
        {
            // The trial request counts as validated even though it grants 0 days.
            Assert.Equal(SerialValidationResultEnum.SuccessfullyValidated, await LicenseChecker.Instance.CheckTrial());
            Assert.Equal(0, LicenseChecker.Instance.TrialDays);
        }

        [Fact]
        public void ExpressEditionLacksRestrictedPermissions()
        {
            Assert.False(LicenseChecker.Instance.IsEnabled(PermissionEnum.LoadRAWImages));
            Assert.True(LicenseChecker.Instance.IsEnabled(PermissionEnum.Layers));
        }
    }
}
