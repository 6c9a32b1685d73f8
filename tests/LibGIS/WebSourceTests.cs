/*
 * Starts the GisServer on a free loopback port with the map.txt beside its assembly, then builds
 * GISMap instances whose WMS, WFS or tile sources point at it, and checks pixels of the printed or
 * shown bitmap along with the map's error log. The static constructor runs before any test. It
 * sets Server, which every Map and Add call puts in front of the service path. It also sets the
 * two tile address variables before any tile source is built. The libGIS collection keeps these
 * tests from running in parallel with the others in it.
 */
using System;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using libGIS;
using Xunit;
using static Tests.LibGIS.MapFiles;

namespace Tests.LibGIS
{
    // Web sources against the stand-in server, started here on a free port with its map file: a lake (0,0)-(10,10), a
    // road from (-15,15) to (-5,15) and towns at (10,-10) and (-12.5,-7.25).
    [Collection("libGIS")]
    public class WebSourceTests
    {
        /// <summary>
        /// Source type codes handed to SetType; they must stay constants because
        /// TilesAreFetchedForTheBox receives two of them through InlineData.
        /// </summary>
        const int WMS = 1, WFS = 2, VIRTUALEARTH = 7, OPENSTREET = 8;
        /// <summary>
        /// FromArgb with three parts gives alpha 255, so these never equal Color.FromArgb(0), the
        /// fully transparent black the tests expect where nothing is drawn.
        /// </summary>
        static readonly Color Blue = Color.FromArgb(0, 0, 255), Black = Color.FromArgb(0, 0, 0), Red = Color.FromArgb(255, 0, 0);
        static readonly Color Green = Color.FromArgb(0, 255, 0);
        static readonly string Server;

        static WebSourceTests()
        {
            // Binding port 0 makes the system choose a free port; its number is read from
            // LocalEndpoint and the probe is stopped so the server can bind the same number.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            new GisServer.Server(port, Path.Combine(Path.GetDirectoryName(typeof(GisServer.Server).Assembly.Location), "map.txt"));
            Server = "http://127.0.0.1:" + port + "/";
            Environment.SetEnvironmentVariable("CARBONTOOLS_OPENSTREET_ADDRESS", Server + "osm/");
            Environment.SetEnvironmentVariable("CARBONTOOLS_VIRTUALEARTH_ADDRESS", Server + "ve/r");
        }

        /// <summary>
        /// Clears the error log first, so Errors and Message in a test see only what that test's
        /// calls logged.
        /// </summary>
        static GISMap Map(int type, string service, params string[] layers)
        {
            GISMap map = new GISMap();
            map.ClearAllErrors();
            Add(map, "web", type, service, layers);
            return map;
        }

        /// <summary>
        /// Each layer gets the title "Title of water (water)" and so on; the address is always
        /// Server plus the service path, so an empty service means the server root.
        /// </summary>
        static void Add(GISMap map, string source, int type, string service, params string[] layers)
        {
            map.AddGISSource(source);
            map.SetType(source, type);
            map.SetSource(source, Server + service);
            foreach (string layer in layers)
            {
                map.AddGISLayer(source, layer);
                map.SetLayer(layer, "Title of " + layer + " (" + layer + ")");
            }
        }

        [Fact]
        public void WMSMapIsPrintedForTheBoxAndItsErrorsAreLogged()
        {
            GISMap map = Map(WMS, "wms", "water", "roads");
            Bitmap printed = Print(map);
            // The asserted pixels fit 100 + 5x across and 100 − 5y down: the lake's middle (5,5)
            // lands on (125,75), the road at (-10,15) lands on (50,25), and (75,75) is the empty
            // point (-5,5).
            Assert.True(Shows(printed, 125, 75, Blue) && Shows(printed, 50, 25, Black));
            Assert.True(Shows(printed, 150, 150, Color.FromArgb(0)) && Shows(printed, 75, 75, Color.FromArgb(0)));
            Assert.Equal(0, Errors(map));
            // Once the version is changed, the next print logs the unsupported-version message
            // instead of drawing.
            map.SetVersion("web", "1.2.5");
            Print(map);
            Assert.Equal("  WMS version 1.2.5 is not supported", Message(map, 0, true));

            // An address without http:// is not taken: each print logs it once and waits for no request.
            map = new GISMap();
            map.ClearAllErrors();
            MapFiles.Add(map, "web", WMS, "127.0.0.1/wms", "water");
            Print(map);
            Print(map);
            Assert.Equal(1, Errors(map));
            Assert.Equal("Invalid URL specified for web", Message(map, 0, false));
        }

        [Fact]
        public void WMSMapArrivesInTheHostWindow()
        {
            GISMap map = Map(WMS, "wms", "water");
            using (Form form = Window(map))
                Assert.True(Shows(Shown(form, s => Shows(s, 125, 75, Blue)), 125, 75, Blue));
        }

        [Fact]
        public void WFSFeaturesAreDrawnWithTheLayerStyle()
        {
            GISMap map = Map(WFS, "wfs", "towns");
            // 0x00FF00 is the same colour as Green, so town symbols are found by that colour.
            map.SetFillColor("towns", 0x00FF00);
            Bitmap printed = Print(map);
            // By the same scale, the town at (10,-10) lands on (150,150) and the town at
            // (-12.5,-7.25) on (37.5,136.25), read as (37,136).
            Assert.True(Shows(printed, 150, 150, Green) && Shows(printed, 37, 136, Green));
            Assert.True(Shows(printed, 125, 75, Color.FromArgb(0)));
            Assert.Equal(0, Errors(map));
        }

        [Theory]
        [InlineData(OPENSTREET)]
        [InlineData(VIRTUALEARTH)]
        public void TilesAreFetchedForTheBox(int type)
        {
            GISMap map = Map(type, "", "tiles");
            Bitmap printed = Print(map);
            Assert.True(Shows(printed, 125, 75, Blue) && Shows(printed, 50, 25, Black) && Shows(printed, 150, 150, Red));
            // (190,190) maps to (18,-18), away from every feature, so the tile background shows;
            // colours are compared through ToArgb because Color equality also compares names.
            Assert.Equal(Color.FromArgb(240, 240, 230).ToArgb(), printed.GetPixel(190, 190).ToArgb());
            Assert.Equal(0, Errors(map));
        }

        [Fact]
        public void WindowRepaintsAsTilesArrive()
        {
            GISMap map = Map(OPENSTREET, "", "tiles");
            Add(map, "wms", WMS, "wms", "water");
            Add(map, "wfs", WFS, "wfs", "towns");
            map.SetFillColor("towns", 0x00FF00);
            using (Form form = Window(map))
            {
                // Paints while the tiles, the WMS image and the WFS towns load ask for them again; once they are in,
                // the "Retrieving data from server..." label, white and black text from (10,10), is gone.
                form.Refresh();
                form.Refresh();
                // The condition waits for both the WFS towns and the label's disappearance, so the
                // later assertions don't race the loads.
                Bitmap shown = Shown(form, s => Shows(s, 150, 150, Green) && !Label(s));
                Assert.True(Shows(shown, 125, 75, Blue) && Shows(shown, 150, 150, Green));
                Assert.False(Label(shown));
            }
        }

        /// <summary>
        /// Samples every fourth pixel from x 10 to 58 on row 16; any white or black pixel there is
        /// taken as label text still painted.
        /// </summary>
        static bool Label(Bitmap shown)
        {
            for (int x = 10; x < 60; x += 4)
                if (Shows(shown, x, 16, Color.White) || Shows(shown, x, 16, Black))
                    return true;
            return false;
        }

        [Fact]
        public void ServiceLayersAreListedAsTitleAndName()
        {
            GISMap map = new GISMap();
            int count = 0;
            string name = null;
            // Adding a source for the wizard fetches the service's layer list; index 2 of the four
            // WMS layers is the roads layer, listed as "Title (name)".
            map.AddGISSourceForWizard("wms", WMS, Server + "wms", "1.1.1", "", "", "");
            map.GetLayerCount("wms", ref count);
            map.GetLayerExternalName("wms", 2, ref name);
            Assert.Equal(4, count);
            Assert.Equal("Main roads (roads)", name);
            map.AddGISSourceForWizard("wfs", WFS, Server + "wfs", "1.0.0", "", "", "");
            map.GetLayerCount("wfs", ref count);
            map.GetLayerExternalName("wfs", 0, ref name);
            Assert.Equal(3, count);
            Assert.Equal("Lakes (water)", name);
            // A service address that is not taken lists no layers.
            map.AddGISSourceForWizard("other", WMS, "127.0.0.1/wms", "1.1.1", "", "", "");
            map.GetLayerCount("other", ref count);
            map.GetLayerExternalName("other", 0, ref name);
            Assert.Equal(0, count);
            // The unaccepted address lists nothing, and the name keeps the value from the earlier
            // WFS call because GetLayerExternalName leaves it untouched.
            Assert.Equal("Lakes (water)", name);
        }

        [Fact]
        public void GeocoderFindsKnownPlacesOnly()
        {
            GISMap map = new GISMap();
            double latitude = 1, longitude = 1;
            // Success returns 0; the town at (-12.5,-7.25) comes back as latitude -7.25 and
            // longitude -12.5, so latitude is the map's y. The trailing '/' is trimmed from the
            // address.
            Assert.Equal(0, map.GeoFindCoordinatesUri("Shelbyville", ref latitude, ref longitude, "", Server.TrimEnd('/')));
            Assert.Equal(-7.25, latitude);
            Assert.Equal(-12.5, longitude);
            // An unknown place returns 1 and resets both coordinates to 0.
            Assert.Equal(1, map.GeoFindCoordinatesUri("Atlantis", ref latitude, ref longitude, "", Server.TrimEnd('/')));
            Assert.Equal(0, latitude);
            Assert.Equal(0, longitude);
            map.ClearAllErrors();
            // Port 1 on loopback has no listener; the failed request returns 1 and logs three
            // errors, the first starting with "Error geocoding address".
            Assert.Equal(1, map.GeoFindCoordinatesUri("Shelbyville", ref latitude, ref longitude, "", "http://127.0.0.1:1"));
            Assert.StartsWith("Error geocoding address", Message(map, 0, false));
            Assert.Equal(3, Errors(map));
        }
    }
}
