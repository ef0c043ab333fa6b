/*
 * Holds constant link strings and file names for the buy, first-trial and activation follow-up
 * pages, the purchase and upgrade pages, and the update server, its installer and its version and
 * description files. Most come in one variant per application, and some have a third, prefixed
 * variant.
 */
namespace Common.Licensing.Consts
{
    static class OnlineUrl
    {
        public const string BuyAurora = "http://fx.vendor.example/BU";
        public const string BuyLuminar = "http://fx.vendor.example/C8";
        public const string NorlaRioBuyAurora = "http://fx.vendor.example/C0";

        /// <summary>
        /// Each of these is the matching buy address with a c_url query value added: 1 for the
        /// first trial, and 2 for the activation entries below.
        /// </summary>
        public const string OnFirstTrialAurora = "http://fx.vendor.example/BU?c_url=1";
        public const string OnFirstTrialLuminar = "http://fx.vendor.example/C8?c_url=1";
        public const string NorlaRioOnFirstTrialAurora = "http://fx.vendor.example/C0?c_url=1";

        public const string OnActivatedAurora = "http://fx.vendor.example/BU?c_url=2";
        public const string OnActivatedLuminar = "http://fx.vendor.example/C8?c_url=2";
        public const string NorlaRioOnActivatedAurora = "http://fx.vendor.example/C0?c_url=2";

        public const string PurchaseAurora = "https://hdr.vendor.example/splash/buy/aurora-hdr-2018-win-in-app";
        public const string PurchaseLuminar = "https://store.vendor.example/splash/buy/luminar-2018-in-app-win?product=luminar_2018_main_win_imageedit_buy";
        public const string NorlaRioPurchaseAurora = "http://fx.vendor.example/C0";

        public const string UpgradeAurora = "https://hdr.vendor.example/upgrade";
        public const string UpgradeLuminar = "https://store.vendor.example/luminar-discount?product=luminar_2018_main_win_imageedit_buy";

        /// <summary>
        /// Update installers and the two shared text files are looked up relative to one of these
        /// server bases.
        /// </summary>
        public const string UpdateServerAurora = "https://s3-us-west-1.amazonaws.com/aurorahdr2018";
        public const string UpdateServerLuminar = "https://s3-us-west-1.amazonaws.com/luminar2018";

        public const string UpdateInstallerAurora = "Aurora_Setup.exe";
        public const string UpdateInstallerLuminar = "Luminar_2018_Setup.exe";

        public const string UpdateVersionFile = "version.txt";
        public const string UpdateDescriptionFile = "description.txt";
    }
}
