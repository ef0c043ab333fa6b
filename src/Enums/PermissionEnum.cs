/*
 * Features gated by VersionHelper.IsEnabled. In the Express edition of the first application, all
 * features except Layers are refused. The Normal editions and the second application's Pro edition
 * allow all of them.
 */
namespace Common.Licensing.Enums
{
    public enum PermissionEnum
    {
        LoadRAWImages,
        Load32bitImages,
        LoadMore3ImgesToHDR,
        Plugins,
        LuminosityMask,
        LinearGradientMask,
        RadialGradientMask,
        FeatherDensity,
        DodgeBurn,
        ChromaticAbberationReduction,
        Transform,
        LensCorrection,

        History,
        Layers,
        NorlaRioPresets,
        CaptainKimoPresets,
        SergeRamelliPresets,
        ExportNotOnlysRGB,
        ResizeSharpenOnExport,
        BatchProcessing,
        LoadBracketsAsNewLayer,
        LoadHDRImageFormats,
    }
}
