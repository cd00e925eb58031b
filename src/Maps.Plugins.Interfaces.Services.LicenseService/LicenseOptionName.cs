/*
 * Licence options, whose names are used as text. CurrentOptionNames returns names such as
 * "OfflineViewer", and the internal options file is read back by name.
 */
namespace Maps.Plugins.Interfaces.Services.LicenseService
{
    public enum LicenseOptionName
    {
        Maps,
        BigSnapshot,
        XtOnline,
        LaOnline,
        TemOnline,
        ExternalImageImport,
        StageCorrelation,
        ColorCorrelation,
        Stitching,
        ArrayTomography,
        Analytics,
        Annotations,
        Mineralogy,
        OfflineViewer,
        PerseusProServer,
        SAR,
        GridSampling,
        Forest,
        TimeSeries,
        Hydrology
    }
}
