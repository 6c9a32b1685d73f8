/*
 * Declares the COM-visible enums that GISMap converts ints into: parse modes for feature sources
 * and the source types used when adding sources or setting a source's type.
 */
using CarbonTools.Core;
using CarbonTools.Drawing;
using CarbonTools.Content.ESRI;
using CarbonTools.Content.OGC;
using CarbonTools.Content.Microsoft;
using CarbonTools.Content.OpenStreet;

namespace libGIS
{
    [System.Runtime.InteropServices.ComVisible(true)]
    public enum ParseModes
    {
        PARSEMODE_NONE = 1,
        PARSEMODE_GML2 = 2,
        PARSEMODE_GML3 = 3,
        /// <summary>
        /// Only a bound: SetParseMode accepts numbers below it, and the named modes start at 1.
        /// </summary>
        PARSEMODE_MAX = 4,
    };

    [System.Runtime.InteropServices.ComVisible(true)]
    public enum CarbonToolsModes
    {
        CARBONTOOLS_MODE_NONE = 0,
        CARBONTOOLS_MODE_WMS = 1,
        CARBONTOOLS_MODE_WFS = 2,
        CARBONTOOLS_MODE_GML = 3,
        CARBONTOOLS_MODE_ESRI = 4,
        CARBONTOOLS_MODE_FILE = 5,
        CARBONTOOLS_MODE_YAHOO = 6,
        CARBONTOOLS_MODE_VIRTUALEARTH = 7,
        CARBONTOOLS_MODE_OPENSTREET = 8,
        CARBONTOOLS_MODE_INVALID = -1
    };
}
