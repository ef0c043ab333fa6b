/*
 * Works out the running application and edition from the WPF resource assembly name, once, in the
 * static constructor, and answers feature-permission queries from that. IsEnabled dispatches on
 * the application, then on the edition, to a rule for that combination. The properties have only
 * getters, set in the static constructor, so the answers are fixed for the life of the process.
 */
using Common.Licensing.Enums;
using System.Windows;

namespace Common.Licensing.Helpers
{
    static class VersionHelper
    {
        internal static string AppName { get; }
        internal static ApplicationIDEnum ApplicationID { get; }
        internal static ApplicationVersionEnum ApplicationVersion { get; }

        /// <summary>
        /// The checks are ordered and not exclusive. A name containing both family markers ends up
        /// as the second family, and one containing both Express and Pro ends up as Pro. Contains
        /// is a case-sensitive substring test, so a name holding "Project" also selects Pro. A name
        /// matching nothing keeps the enum defaults, None and Normal.
        /// </summary>
        static VersionHelper()
        {
            AppName = Application.ResourceAssembly.GetName().Name;
            if (AppName.Contains("Aurora"))
            {
                ApplicationID = ApplicationIDEnum.Aurora2018;
            }
            if (AppName.Contains("Luminar"))
            {
                ApplicationID = ApplicationIDEnum.Luminar2018;
            }
            if (AppName.Contains("Express"))
            {
                ApplicationVersion = ApplicationVersionEnum.Express;
            }
            if (AppName.Contains("Pro"))
            {
                ApplicationVersion = ApplicationVersionEnum.Pro;
            }
        }
        internal static bool IsEnabled(PermissionEnum permission)
        {
            switch (ApplicationID)
            {
                case ApplicationIDEnum.Aurora2018: return IsEnabledAurora(permission);
                case ApplicationIDEnum.Luminar2018: return IsEnabledLuminar(permission);
                // None, or any other ID, denies every permission.
                default: return false;
            }
        }
        private static bool IsEnabledAurora(PermissionEnum permission)
        {
            switch (ApplicationVersion)
            {
                // Only Normal and Express are handled; Pro falls to the default, and every
                // permission returns false.
                case ApplicationVersionEnum.Normal: return IsEnabledAuroraNormal(permission);
                case ApplicationVersionEnum.Express: return IsEnabledAuroraBasic(permission);
                default: return false;
            }
        }

        private static bool IsEnabledAuroraNormal(PermissionEnum permission) => true;

        /// <summary>
        /// Lists the features refused in Express. Layers is not listed, so it stays enabled, as
        /// does any enum member later added without a case here.
        /// </summary>
        private static bool IsEnabledAuroraBasic(PermissionEnum permission)
        {
            switch (permission)
            {
                case PermissionEnum.LoadRAWImages:
                case PermissionEnum.Load32bitImages:
                case PermissionEnum.LoadMore3ImgesToHDR:
                case PermissionEnum.Plugins:
                case PermissionEnum.LuminosityMask:
                case PermissionEnum.LinearGradientMask:
                case PermissionEnum.RadialGradientMask:
                case PermissionEnum.FeatherDensity:
                case PermissionEnum.DodgeBurn:
                case PermissionEnum.ChromaticAbberationReduction:
                case PermissionEnum.Transform:
                case PermissionEnum.LensCorrection:
                case PermissionEnum.History:
                case PermissionEnum.NorlaRioPresets:
                case PermissionEnum.CaptainKimoPresets:
                case PermissionEnum.SergeRamelliPresets:
                case PermissionEnum.ExportNotOnlysRGB:
                case PermissionEnum.ResizeSharpenOnExport:
                case PermissionEnum.BatchProcessing:
                case PermissionEnum.LoadBracketsAsNewLayer:
                case PermissionEnum.LoadHDRImageFormats:
                    return false;
            }
            return true;
        }

        private static bool IsEnabledLuminar(PermissionEnum permission)
        {
            // Express has no case here, falls to the default and denies every permission.
            switch (ApplicationVersion)
            {
                case ApplicationVersionEnum.Normal: return IsEnabledLuminarNormal(permission);
                case ApplicationVersionEnum.Pro: return IsEnabledLuminarPro(permission);
                default: return false;
            }
        }

        private static bool IsEnabledLuminarNormal(PermissionEnum permission) => true;

        private static bool IsEnabledLuminarPro(PermissionEnum permission) => true;
    }
}
