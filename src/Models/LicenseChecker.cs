/*
 * Decides whether the running copy is licensed by pairing an offline hash check of the saved email
 * and activation code with online checks against a licensing server. Also gives out the trial
 * state, store links and update locations for the detected application. A lazily created singleton
 * owns one UserSettings: successful online validations store the code, email and a machine-bound
 * hash there, and rejections reset and save it. The hash mixes a hardware ID from WMI baseboard
 * and processor data with the code, email and a fixed key, using CryptHelper and MD5. Requests are
 * form-encoded POSTs signed by an md5 field built the same way.
 */
using Common.Licensing.DataModels;
using Common.Licensing.Enums;
using Common.Licensing.Helpers;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading.Tasks;

namespace Common.Licensing.Models
{
    public class LicenseChecker
    {
        private static object syncRoot = new Object();
        private static LicenseChecker _instance = null;
        /// <summary>
        /// Double-checked locking. The outer test skips the lock once the instance exists; the
        /// inner test stops two threads that both saw null from each building an instance.
        /// </summary>
        public static LicenseChecker Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (syncRoot)
                    {
                        if (_instance == null)
                        {
                            _instance = new LicenseChecker();
                        }
                    }
                }
                return _instance;
            }
        }

        private readonly string _registrationURL = "http://auth.vendor.example/registration";
        private readonly string _checkURL = "http://auth.vendor.example/check_mac_via_application";
        private readonly string _trialURL = "http://auth.vendor.example/trial_mac";
        #region [Data]

        private readonly UserSettings _settings;

        /// <summary>
        /// Fixed key appended to every hashed and signed string. Changing it changes every hash, so
        /// saved settings would no longer pass the offline check.
        /// </summary>
        private readonly string _md5HashKey = "<md5-hash-key>";
        private const string _appNameAurora = "AuroraHDR2018";
        private const string _appNameLuminar = "Luminar2018";
        private const string _appNameAuroraExpress = "AuroraHDR2018Express";

        private bool _isAurora => VersionHelper.ApplicationID == ApplicationIDEnum.Aurora2018;
        private bool _isAuroraExpress => _isAurora && VersionHelper.ApplicationVersion == ApplicationVersionEnum.Express;
        /// <summary>
        /// Chooses the appName sent to the server: the Express name first, then the first family's
        /// name, and the second family's name for anything else, including ApplicationIDEnum.None.
        /// </summary>
        private string _appName => _isAurora ? _isAuroraExpress ? _appNameAuroraExpress : _appNameAurora : _appNameLuminar;
        private string _urlBuy => _isAurora ? IsNorlaRio ? "http://fx.vendor.example/C0" : "http://fx.vendor.example/BU" : "http://fx.vendor.example/C8";
        private string _urlOnFirstTrial => _isAurora ? IsNorlaRio ? "http://fx.vendor.example/C0?c_url=1" : "http://fx.vendor.example/BU?c_url=1" : "http://fx.vendor.example/C8?c_url=1";
        private string _urlOnActivated => _isAurora ? IsNorlaRio ? "http://fx.vendor.example/C0?c_url=2" : "http://fx.vendor.example/BU?c_url=2" : "http://fx.vendor.example/C8?c_url=2";
        private string _urlPurchase => _isAurora ? IsNorlaRio ? "http://fx.vendor.example/C0" : "https://hdr.vendor.example/splash/buy/aurora-hdr-2018-win-in-app" : "https://store.vendor.example/splash/buy/luminar-2018-in-app-win?product=luminar_2018_main_win_imageedit_buy";
        private string _urlUpgrade => _isAurora ? "https://hdr.vendor.example/upgrade" : "https://store.vendor.example/luminar-discount?product=luminar_2018_main_win_imageedit_buy";
        private string _urlUpdateServer => _isAurora ? "https://s3-us-west-1.amazonaws.com/aurorahdr2018" : "https://s3-us-west-1.amazonaws.com/luminar2018";
        private string _urlUpdateInstaller => _isAurora ? "Aurora_Setup.exe" : "Luminar_2018_Setup.exe";

        /// <summary>
        /// Set only by a trial reply, to the number in the server's result field.
        /// </summary>
        public int TrialDays { get; private set; }
        /// <summary>
        /// Cleared after a successful validation or a passing offline check. Set true when the
        /// server rejects a code.
        /// </summary>
        public bool IsTrial { get; private set;  }
        

        #endregion [Data]

        private LicenseChecker()
        {
            _settings = new UserSettings();
            IsTrial = false;
            IsNorlaRio = false;
        }

        public bool IsNorlaRio { get; }
        public bool IsEnabled(PermissionEnum permission) => VersionHelper.IsEnabled(permission);

        public bool IsAuroraExpress { get=> _isAuroraExpress;}
        public bool IsAurora { get => _isAurora; }

        /// <summary>
        /// Returns false, and saves emptied settings, only when a saved file loads, is valid and
        /// its hash does not match this machine. In every other case (no file, invalid data or a
        /// matching hash) it starts the online recheck and returns that call's result. A later
        /// server rejection is reported through onOnlineReCheckFailed.
        /// </summary>
        public bool Check(Action onOnlineReCheckFailed)
        {
            if (CheckOffline())
            {
                IsTrial = false;
                return CheckOnline(_settings, onOnlineReCheckFailed);
            }
            _settings.Reset();
            _settings.Save();
            return false;
        }

        /// <summary>
        /// Posts the machine ID and appName to the trial endpoint. On a success reply it stores the
        /// result in TrialDays and returns SuccessfullyValidated; with no connection it returns
        /// ConnectionToServerFailed.
        /// </summary>
        public async Task<SerialValidationResultEnum> CheckTrial()
        {
            if (!await IsOnline())
            {
                return SerialValidationResultEnum.ConnectionToServerFailed;
            }
            var requestData = GetTrialRequestData();
            return await GetServerResult(_trialURL, requestData, true);
        }

        /// <summary>
        /// Registers when no valid settings are saved yet, and otherwise uses the recheck endpoint.
        /// The outcome updates and saves _settings.
        /// </summary>
        public async Task<SerialValidationResultEnum> CheckAsync(string serial, string email) =>
            await CheckAsync(serial, email, !_settings.IsValid());

        public string GetPurchaseUrl() => _urlPurchase;
        public string GetUpgradeUrl() => _urlUpgrade;

        #region Update
        public string GetUpdateServer() => _urlUpdateServer;
        public string GetUpdateInstaller() => _urlUpdateInstaller;
        public string GetUpdateVersionFile() => "version.txt";
        public string GetUpdateDescriptionFile() => "description.txt";

        #endregion

        #region Online methods

        public void Buy() => Process.Start(_urlBuy);
        public void OnActivated() => Process.Start(_urlOnActivated);

        /// <summary>
        /// Expects "email%code"; any other number of % separators is ignored, so "a%b%c" splits
        /// into three parts and returns. The temporary settings are only passed to the check, and
        /// on success CheckAsync copies the pair into _settings.
        /// </summary>
        public void OnActivationResult(string s)
        {
            var arg = s.Split('%');
            if (arg.Length != 2)
            {
                return;
            }
            var userSettings = new UserSettings { ActivationCode = arg[1], Email = arg[0] };
            if (CheckOnline(userSettings))
            {
                OnActivated();
            }
        }

        public void OnFirstTrial() => Process.Start(_urlOnFirstTrial);


        /// <summary>
        /// True when settings are missing, invalid, or have a hash that matches this machine; false
        /// only for a loaded, valid file whose hash differs. As a side effect, Load fills _settings
        /// from the file.
        /// </summary>
        private bool CheckOffline() => 
            !_settings.Load() || !_settings.IsValid() || CheckOffline(_settings.ActivationCode, _settings.Email, _settings.Hash);


        /// <summary>
        /// Runs the server check on a thread-pool task. SuccessfullyValidated and
        /// ConnectionToServerFailed leave things as they are. Any other result invokes
        /// onOnlineReCheckFailed on that background thread, so a UI callback must marshal itself.
        /// </summary>
        private bool CheckOnline(UserSettings settings, Action onOnlineReCheckFailed = null)
        {
            var result = true;
            Task.Run( async () =>
            {
                // isFirstRun is true when these settings fail IsValid, which sends the pair to the
                // registration endpoint rather than the recheck one.
                var validationResult = await CheckAsync(settings.ActivationCode, settings.Email, !settings.IsValid());
                switch (validationResult)
                {
                    case SerialValidationResultEnum.SuccessfullyValidated:
                        break;
                    case SerialValidationResultEnum.ConnectionToServerFailed:
                        break;
                    default:
                        {
                            onOnlineReCheckFailed?.Invoke();
                            result = false;
                        }
                        break;
                }

            });
            return result;
        }

        /// <summary>
        /// Side effects on _settings: success saves the serial, the email and a new machine hash,
        /// and clears IsTrial. Any other result except ConnectionToServerFailed (including
        /// ResultUndefined and ConnectionToDBFailed) resets and saves empty settings and sets
        /// IsTrial. No connection changes nothing.
        /// </summary>
        private async Task<SerialValidationResultEnum> CheckAsync(string serial, string email, bool isFirstRun)
        {
            var validationResult = await CheckOnlineAsync(serial, email, isFirstRun);
            switch (validationResult)
            {
                case SerialValidationResultEnum.ConnectionToServerFailed:
                    break;
                case SerialValidationResultEnum.SuccessfullyValidated:
                    _settings.ActivationCode = serial;
                    _settings.Email = email;
                    _settings.Hash = GetHash(serial, email);
                    _settings.Save();
                    IsTrial = false;
                    return validationResult;
                default:
                    _settings.Reset();
                    _settings.Save();
                    IsTrial = true;
                    break;
            }
            return validationResult;
        }

        /// <summary>
        /// The connectivity probe runs first, so an offline machine gets ConnectionToServerFailed
        /// without building the hardware ID or the request.
        /// </summary>
        private async Task<SerialValidationResultEnum> CheckOnlineAsync(string serial, string email, bool isFirstRun)
        {
            if (!await IsOnline())
            {
                return SerialValidationResultEnum.ConnectionToServerFailed;
            }
            var url = isFirstRun ? _registrationURL : _checkURL;
            var requestData = GetRequestData(serial, email, isFirstRun);
            return await GetServerResult(url, requestData);
        }

        /// <summary>
        /// Exceptions from the request, such as the WebException thrown for an HTTP error status,
        /// reach the caller. An empty body becomes ResultUndefined in GetResponseResult.
        /// </summary>
        private async Task<SerialValidationResultEnum> GetServerResult(
            string url,
            string requestData,
            bool isTrialResponse = false)
        {
            var request = GetHttpWebRequest(url, requestData);
            string responseData = string.Empty;
            using (var response = await request.GetResponseAsync())
            {
                var stream = response?.GetResponseStream();
                if (stream != null)
                {
                    responseData = new System.IO.StreamReader(stream).ReadToEnd();
                }
            }
            return GetResponseResult(responseData, isTrialResponse);
        }

        /// <summary>
        /// Probes by posting an empty body to the registration address and requiring HTTP 200. Any
        /// exception, including a non-success status thrown as a WebException, counts as offline.
        /// </summary>
        private async Task<bool> IsOnline()
        {
            if (!NetworkInterface.GetIsNetworkAvailable())
            {
                return false;
            }
            var isOnline = false;
            try
            {
                HttpWebResponse response;
                using (response = (await GetHttpWebRequest(_registrationURL, string.Empty).GetResponseAsync()) as HttpWebResponse)
                {
                    isOnline = response != null && response.StatusCode == HttpStatusCode.OK;
                }
            }
            catch { }
            return isOnline;
        }

        #endregion Online methods

        #region Offline Methods

        /// <summary>
        /// Recomputes the hash for this machine and compares it ordinally and case-sensitively, so
        /// settings copied from a machine with different hardware fail.
        /// </summary>
        bool CheckOffline(string serial, string email, string hash) => hash.Equals(GetHash(serial, email));

        /// <summary>
        /// Calls CryptHelper.Encrypt with the hardware digest as the value and the joined code,
        /// email and fixed key as the password, then MD5-hashes the Base64 result. If Encrypt
        /// returns null, GetMd5Hash gives an empty string.
        /// </summary>
        private string GetHash(string activationCode, string email)
        {
            var key = GetHwId();
            var textToEncrypt = Aggregate(new[] { activationCode, email, _md5HashKey });
            var encryptedValue = CryptHelper.Encrypt(key, textToEncrypt);
            return GetMd5Hash(encryptedValue);
        }

        /// <summary>
        /// The hardware string is encrypted with itself plus the fixed key as the password, then
        /// reduced to an MD5 string. With an empty hardware string, Encrypt returns null and the
        /// result is empty. Fixed salt and IV make the output deterministic, so one machine always
        /// yields the same ID.
        /// </summary>
        private string GetHwId()
        {
            string key = GetHardwareId();
            var encKey = Aggregate(new[] { key, _md5HashKey });
            var encryptedValue = CryptHelper.Encrypt(key, encKey);
            return GetMd5Hash(encryptedValue);
        }

        /// <summary>
        /// Null or empty input gives an empty string rather than a hash of nothing.
        /// </summary>
        static string GetMd5Hash(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return string.Empty;
            }
            // byteArray represents the original string.
            var byteArray = Encoding.UTF8.GetBytes(input);

            // md5Hasher represents the object used to calculate the hash value
            // for the original string.
            using (var md5Hasher = System.Security.Cryptography.MD5.Create())
            {
                // Hash is the byte array that is returned by the
                // MD5 hashing algorithm.
                var hash = md5Hasher.ComputeHash(byteArray);

                // Return the MD5 hash, returned as a string.
                return Common.Infrastructure.Common.EncodingHelper.ByteArrayToString(hash);
            }
        }



        /// <summary>
        /// Joins every baseboard serial, then every processor ID, with no separator. If WMI yields
        /// nothing for both, the ID is the empty string.
        /// </summary>
        private string GetHardwareId()
        {
            List<string> baseboardList = GetDevicePropertyList("Win32_BaseBoard", "SerialNumber");
            List<string> procList = GetDevicePropertyList("Win32_Processor", "ProcessorId");
            string board = Aggregate(baseboardList);
            string proc = Aggregate(procList);
            return Aggregate(new[] { board, proc });
        }

        /// <summary>
        /// Plain concatenation without separators, so ["ab","c"] and ["a","bc"] both give "abc".
        /// </summary>
        private string Aggregate(IEnumerable<string> stringList)
        {
            var result = new StringBuilder();
            foreach (var value in stringList)
            {
                result.Append(value);
            }
            return result.ToString();
        }

        /// <summary>
        /// Queries every instance of the class. A missing property or a WMI error ends the loop,
        /// and whatever was collected so far is returned.
        /// </summary>
        private List<string> GetDevicePropertyList(string fromWIN32Class, string classItemAdd)
        {
            List<string> stringList = new List<string>();
            ManagementObjectSearcher mos =
                new ManagementObjectSearcher("SELECT * FROM " + fromWIN32Class);
            try
            {
                foreach (ManagementObject mo in mos.Get())
                {
                    stringList.Add(mo[classItemAdd].ToString().Trim());
                }
            }
            catch (Exception)
            { }
            return stringList;
        }
        #endregion
        /// <summary>
        /// The body is written here, so the connection is opened before the caller asks for the
        /// response. ContentLength must be set before GetRequestStream is called.
        /// </summary>
        private WebRequest GetHttpWebRequest(string url, string data)
        {
            var encoding = Encoding.UTF8;
            var byte1 = encoding.GetBytes(data);
            var webRequest = WebRequest.CreateHttp(url);

            webRequest.Method = "POST";
            webRequest.ContentType = "application/x-www-form-urlencoded";
            webRequest.ContentLength = byte1.Length;

            using (var newStream = webRequest.GetRequestStream())
            {
                newStream.Write(byte1, 0, byte1.Length);
                newStream.Close();
            }
            return webRequest;
        }

        /// <summary>
        /// A first run sends the serial, an empty userName, the email, the hardware ID and appName;
        /// later runs send only the serial, the hardware ID and appName. In both cases md5 covers
        /// the same values joined in that order, plus the fixed key.
        /// </summary>
        private string GetRequestData(string serial, string email, bool isFirstRun)
        {
            string data;
            var hwId = GetHwId();
            if (isFirstRun)
            {
                string userName = string.Empty;
                var md5 = GetMd5Hash(Aggregate(new[] { serial, userName, email, hwId, _appName, _md5HashKey }));
                data = string.Format("serial={0}&userName={1}&email={2}", serial, userName, email)
                     + string.Format("&addres={0}&appName={1}&md5={2}", hwId, _appName, md5);
                return data;
            }
            else
            {
                var md5 = GetMd5Hash(Aggregate(new[] { serial, hwId, _appName, _md5HashKey }));
                data = string.Format("serial={0}&addres={1}&appName={2}&md5={3}", serial, hwId, _appName, md5);
            }

            return data;
        }

        /// <summary>
        /// Uses the field name address, unlike addres in GetRequestData. email, userName and
        /// serviceName are sent empty but still take part in the md5.
        /// </summary>
        private string GetTrialRequestData()
        {
            var hwId = GetHwId();
            var email = String.Empty;
            var userName=String.Empty;
            var serviceName = String.Empty;
            var md5 = GetMd5Hash(Aggregate(new[] { hwId, email, userName, _appName, serviceName, _md5HashKey }));
            return string.Format("address={0}&email={1}&userName={2}", hwId, email, userName)
                 + string.Format("&appName={0}&serviceName={1}&md5={2}", _appName, serviceName, md5);

        }

        /// <summary>
        /// Parses a flat JSON-like reply by trimming quotes and braces from both ends and splitting
        /// on commas and colons. For example {"status":"success","result":3} trims to
        /// status":"success","result":3, giving the tokens status", "success", "result" and 3. That
        /// is why the status key is matched without its leading quote and the result key with both
        /// quotes.
        /// </summary>
        private SerialValidationResultEnum GetResponseResult(string responseData, bool isTrialResponse=false)
        {
            if (string.IsNullOrEmpty(responseData))
            {
                return SerialValidationResultEnum.ResultUndefined;
            }
            var token = responseData.Trim(new[] { '\"', '{', '}' }).Split(new[] { ',', ':' });
            var statusPos = Array.IndexOf(token, "status\"");
            if (statusPos < 0 || token[statusPos + 1] != "\"success\"")
            {
                return SerialValidationResultEnum.ConnectionToDBFailed;
            }

            var resultPos = Array.IndexOf(token, "\"result\"");
            if (resultPos < 0)
            {
                return SerialValidationResultEnum.ResultUndefined;
            }
            // Convert.ToInt32 throws on non-numeric text, and that exception leaves
            // GetServerResult.
            var result =  System.Convert.ToInt32(token[resultPos + 1]);
            if (!isTrialResponse)
            {
                // Any integer is cast, even one with no matching enum member.
                return (SerialValidationResultEnum)result;
            }
            TrialDays = result;
            return SerialValidationResultEnum.SuccessfullyValidated;            
        }
    }
}
