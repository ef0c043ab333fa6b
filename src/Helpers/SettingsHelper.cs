/*
 * Resolves the per-user settings folder under the roaming application data folder, named after the
 * WPF resource assembly, and creates it the first time the class is used. Reads and writes
 * UserSettings as XML in that folder, optionally passing the file text through a decrypt or
 * encrypt function supplied by the caller. Also checks the email and activation-code formats used
 * by UserSettings.IsValid. File and parse errors in load and save become a false result.
 */
using Common.Licensing.DataModels;
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows;

namespace Common.Licensing.Helpers
{
    public static class SettingsHelper
    {
        static readonly string _settingsDirectory;
        static readonly string _userDataFilePath;
        
        static string _userDataFileName => "UserSettings.xml";

        /// <summary>
        /// Runs once before any member is used, so GetSettingsFilePath, which UserSettings also
        /// calls from a static field, always sees the folder set. _settingsDirectory must be
        /// assigned before _userDataFilePath, because that path is built from it.
        /// </summary>
        static SettingsHelper()
        {
            _settingsDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Application.ResourceAssembly.GetName().Name);
            _userDataFilePath = GetSettingsFilePath(_userDataFileName);

            if (!Directory.Exists(_settingsDirectory))
            {
                Directory.CreateDirectory(_settingsDirectory);
            }
        }

        /// <summary>
        /// Returns false when the file is missing or cannot be read or parsed. userData is changed
        /// only after the whole file has parsed, through CopyTo.
        /// </summary>
        public static bool LoadUserSettings(UserSettings userData, Func<string, string> decrypt)
        {
            var status = false;
            if (!File.Exists(_userDataFilePath))
            {
                return false;
            }
            try
            {
                var encodedData = File.ReadAllText(_userDataFilePath);
                // A null decrypt means the file is read as plain XML.
                var xmlData = decrypt!=null?decrypt.Invoke(encodedData):encodedData;
                var serializable = new UserSettings();
                Common.Infrastructure.Common.EncodingHelper.FromXmlString(ref serializable, xmlData);
                serializable.CopyTo(userData);
                status = true;
            }
            catch (Exception)
            {
                status = false;
            }
            return status;
        }

        public static bool SaveUserSettings(UserSettings userData, Func<string, string> encrypt)
        {
            bool status;
            try
            {
                var encodedData = Common.Infrastructure.Common.EncodingHelper.ToXmlString(userData);
                // A null encrypt writes the XML unchanged.
                var fileData = encrypt != null?encrypt.Invoke(encodedData):encodedData;
                File.WriteAllText(_userDataFilePath, fileData);
                status = true;
            }
            catch (Exception)
            {
                status = false;
            }
            return status;
        }

        public static bool IsValidEmail(string email)
        {
            if (string.IsNullOrEmpty(email))
            {
                return false;
            }
            Regex rx = new Regex(@"\A(?:[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?)\Z",
                                RegexOptions.IgnoreCase | RegexOptions.Compiled);
            return rx.IsMatch(email);
        }

        public static bool IsValidActivationCode(string activationCode)
        {
            // The length check comes first. Five groups of four plus four hyphens make 24
            // characters, so a single unanchored match of the pattern must cover the whole string.
            if (string.IsNullOrEmpty(activationCode) || activationCode.Length != 24)
            {
                return false;
            }
            Regex rx = new Regex("[A-Z0-9]{4}-[A-Z0-9]{4}-[A-Z0-9]{4}-[A-Z0-9]{4}-[A-Z0-9]{4}",
                                RegexOptions.IgnoreCase | RegexOptions.Compiled);
            return rx.Matches(activationCode).Count == 1;
        }

        public static string GetSettingsFilePath(string settingsFileName) => Path.Combine(_settingsDirectory, settingsFileName);
    }
}
