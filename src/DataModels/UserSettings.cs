/*
 * Holds the licence data kept between runs: an email, an activation code and a hash. The object
 * writes itself as XML to a file in the per-user settings folder, whose path is resolved once
 * through SettingsHelper. Load succeeds only when the file exists, parses and passes IsValid.
 * Reset and ReadSettings overwrite the three fields in place, so anyone holding a reference to
 * this instance sees the change.
 */
using Common.Licensing.Helpers;
using System;
using System.IO;

namespace Common.Licensing.DataModels
{
    [Serializable]
    public class UserSettings
    {
        /// <summary>
        /// This initializer triggers SettingsHelper's static constructor, which creates the
        /// settings folder if it is missing. _settingsFileName is a const, so it already has its
        /// value here even though it is declared after this field.
        /// </summary>
        private static string _settingsFilePath = SettingsHelper.GetSettingsFilePath(_settingsFileName);
        const string _settingsFileName = "UserSettings.xml";

        public string Email { get; set; }
        public string ActivationCode { get; set; }
        public string Hash { get; set; }
        /// <summary>
        /// Fields start empty rather than null, so CopyTo and IsValid work on a fresh instance, and
        /// IsValid returns false for it.
        /// </summary>
        public UserSettings()
        {
            Email = string.Empty;
            ActivationCode = string.Empty;
            Hash = string.Empty;
        }

        public void CopyTo(UserSettings userSettings)
        {
            userSettings.Email  = Email;
            userSettings.ActivationCode = ActivationCode;
            userSettings.Hash = Hash;
        }

        /// <summary>
        /// Requires a well-formed email and a 24-character code in five groups of four, and accepts
        /// any non-empty hash; whether the hash matches is checked elsewhere.
        /// </summary>
        public bool IsValid() => SettingsHelper.IsValidEmail(Email) 
                              && SettingsHelper.IsValidActivationCode(ActivationCode) 
                              && !string.IsNullOrEmpty(Hash);

        public bool IsSettingsExists() => File.Exists(_settingsFilePath);
        public bool Load() => IsSettingsExists() && LoadFromFile(_settingsFilePath);        
        public void Save() => SaveToFile(_settingsFilePath);
        /// <summary>
        /// Copies the empty fields of a new instance into this one, so the object keeps its
        /// identity.
        /// </summary>
        public void Reset() => ReadSettings(new UserSettings());
        
        /// <summary>
        /// Any serialization or I/O exception is swallowed and reported as false.
        /// </summary>
        private bool SaveToFile(string fileName)
        {
            try
            {
                var data = Common.Infrastructure.Common.EncodingHelper.ToXmlString(this);
                File.WriteAllText(fileName, data);
                return true;
            }
            catch (Exception)
            {
            }
            return false;
        }

        private bool LoadFromFile(string fileName)
        {
            try
            {
                var data = File.ReadAllText(fileName);
                UserSettings userSettings = new UserSettings();
                Common.Infrastructure.Common.EncodingHelper.FromXmlString(ref userSettings, data);
                // Fields are overwritten before validation, so a file that parses but fails
                // IsValid still leaves its values here while Load returns false.
                ReadSettings(userSettings);
                return IsValid();
            }
            catch (Exception)
            {

            }
            return false;
        }

        private void ReadSettings(UserSettings userSettings)
        {
            Email = userSettings.Email;
            ActivationCode = userSettings.ActivationCode;
            Hash = userSettings.Hash;
        }
    }
}
