/*
 * Tests libGIS.GISMap through the MapFiles helpers. Adding, hiding, reassigning and removing
 * sources and layers changes what the next Print writes. Other tests cover where each kind of data
 * lands in pixels, drawing into a window, source property equality, layer styles, the error log
 * and its reformatting, clamping of the print area, and merging of repeated layers. The error log
 * is shared state, so most tests clear it first and then count from zero.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using libGIS;
using Xunit;
using static Tests.LibGIS.MapFiles;

namespace Tests.LibGIS
{
    /// <summary>
    /// In xUnit, classes in one collection do not run in parallel, which keeps the shared libGIS
    /// state from being used by two tests at once.
    /// </summary>
    [Collection("libGIS")]
    public class GISMapTests
    {
        /// <summary>
        /// Clear is ARGB 0, a fully transparent pixel where nothing was drawn.
        /// </summary>
        static readonly Color Red = Color.FromArgb(255, 0, 0), Black = Color.FromArgb(0, 0, 0), Clear = Color.FromArgb(0);

        [Fact]
        public void SourcesAndLayersReachTheNextPrint()
        {
            GISMap map = new GISMap();
            map.ClearAllErrors();
            Add(map, "shapes", ESRI, Shapes, "squares");
            Add(map, "places", GML, Places, "points");
            // Refused because it matches the existing source shapes apart from case.
            Assert.Equal(-1, map.AddGISSource("Shapes"));
            // A layer name is refused even on another source when it matches points apart from
            // case.
            Assert.Equal(-1, map.AddGISLayer("shapes", "Points"));
            Assert.Equal(-1, map.AddGISLayer("nowhere", "roads"));
            Assert.True(map.ExistsGISSource("places") && map.ExistsGISLayer("squares") && !map.ExistsGISLayer("roads"));
            // Layers are indexed from 0 in the order they were added: squares 0, points 1.
            Assert.Equal(1, map.GetGISLayerIndex("points"));
            Bitmap both = Print(map);
            // At 5 pixels a unit with y up, the square (0,0)-(10,10) covers x 100–150 and y
            // 50–100, so (125,75) is its centre. The point (10,-10) falls at (150,150).
            Assert.True(Shows(both, 125, 75, Red) && Shows(both, 150, 150, Red));

            map.SetVisibility("squares", false);
            Bitmap points = Print(map);
            Assert.True(!Shows(points, 125, 75, Red) && Shows(points, 150, 150, Red));

            // The points layer now draws the shape source, so the square comes back and the point
            // is gone.
            map.SetLayerSource("points", "shapes");
            Bitmap squares = Print(map);
            Assert.True(Shows(squares, 125, 75, Red) && !Shows(squares, 150, 150, Red));

            map.RemoveAllGISLayers();
            map.AddGISLayer("shapes", "hidden");
            map.SetVisibility("hidden", false);
            Assert.False(Shows(Print(map), 125, 75, Red));

            map.RemoveAllGISSources();
            Assert.False(map.ExistsGISSource("shapes") || map.ExistsGISLayer("hidden"));
            // With no sources Print writes no file, so the helper returns null.
            Assert.Null(Print(map));
            Assert.Equal(0, Errors(map));
        }

        [Fact]
        public void PrintsImageShapesAndGMLAtTheirPlaces()
        {
            GISMap map = new GISMap();
            map.ClearAllErrors();
            Add(map, "image", FILE, Green, "background");
            // The image at (-20,-20)-(-10,-10) covers pixels x 0–50 and y 150–200, centred on
            // (25,175).
            map.SetImageCoordinates("image", -20, -20, -10, -10);
            Add(map, "shapes", ESRI, Shapes, "squares");
            Add(map, "places", GML, Places, "points");
            Bitmap printed = Print(map);
            Assert.True(Shows(printed, 25, 175, Color.FromArgb(0, 160, 0)));
            // (100,75) lies on the square's left edge, which is drawn in black.
            Assert.True(Shows(printed, 125, 75, Red) && Shows(printed, 100, 75, Black));
            // (50,25) maps to (-10,15), on the GML line from (-15,15) to (-5,15).
            Assert.True(Shows(printed, 150, 150, Red) && Shows(printed, 50, 25, Black));
            // (125,175) and (25,75) map to (5,-15) and (-15,5), where nothing is drawn.
            Assert.True(Shows(printed, 125, 175, Clear) && Shows(printed, 25, 75, Clear));
            Assert.Equal(0, Errors(map));

            // A box of zero size, and one with x0 above x1, each print nothing and each log one
            // message.
            Assert.Null(Print(map, 0, 0, 0, 0));
            Assert.Null(Print(map, 10, -20, -10, 20));
            Assert.Equal("No area specified (see the Network and/or Bounds tab).", Message(map, 0, false));
            Assert.Equal("Empty area specified (see the Network and/or Bounds tab).", Message(map, 1, false));
        }

        [Fact]
        public void DrawsIntoTheHostWindowAndRepaintsWhenALayerIsHidden()
        {
            GISMap map = new GISMap();
            Add(map, "shapes", ESRI, Shapes, "squares");
            using (Form form = Window(map))
            {
                // Shown polls until the check passes or time runs out, and the outer Shows checks
                // the final capture.
                Assert.True(Shows(Shown(form, s => Shows(s, 125, 75, Red)), 125, 75, Red));
                // The test itself never invalidates the form, so the change shown comes from
                // SetVisibility.
                map.SetVisibility("squares", false);
                Assert.False(Shows(Shown(form, s => !Shows(s, 125, 75, Red)), 125, 75, Red));
            }
        }

        [Fact]
        public void SourcePropertiesCompareWithNullAndHashAsTheyCompare()
        {
            BravozaSourceProperties plain = new BravozaSourceProperties(), versioned = new BravozaSourceProperties();
            versioned.Version = "1.3.0";
            // The objects are equal though their Version differs. A comparison with null on either
            // side is false.
            Assert.True(plain == versioned && plain != null && !(null == plain) && !plain.Equals(null));
            // Equal objects must hash alike, so Version is left out of the hash as well.
            Assert.Equal(plain.GetHashCode(), versioned.GetHashCode());
        }

        [Fact]
        public void LayerStylesChangeWhatIsDrawn()
        {
            GISMap map = new GISMap();
            Add(map, "shapes", ESRI, Shapes, "squares");
            Add(map, "places", GML, Places, "points");
            Bitmap plain = Print(map);
            // With the default styles, (98,75) is 2 pixels outside the square's edge and (163,163)
            // is 13 pixels from the point's centre, and both are empty.
            Assert.Equal(Clear.ToArgb(), plain.GetPixel(98, 75).ToArgb());
            Assert.Equal(Clear.ToArgb(), plain.GetPixel(163, 163).ToArgb());

            map.SetFillColor("squares", 0x563412);
            map.SetLineColor("squares", 0x0000FF);
            map.SetLineWidth("squares", 6);
            map.SetPointSize("points", 30);
            map.SetPointStyle("points", (int)PointStyles.POINTSTYLE_SQUARE);
            Bitmap styled = Print(map);
            // The fill 0x563412 is read with its low byte as red, so it gives red 0x12, green 0x34
            // and blue 0x56.
            Assert.Equal(Color.FromArgb(0x12, 0x34, 0x56).ToArgb(), styled.GetPixel(125, 75).ToArgb());
            // By the same reading, line colour 0x0000FF is red, and width 6 reaches pixel 98. A
            // square point of size 30 reaches 163.
            Assert.Equal(Red.ToArgb(), styled.GetPixel(98, 75).ToArgb());
            Assert.Equal(Red.ToArgb(), styled.GetPixel(163, 163).ToArgb());
        }

        [Fact]
        public void ErrorLogReportsMissingFilesUntilCleared()
        {
            GISMap map = new GISMap();
            map.ClearAllErrors();
            Add(map, "shapes", ESRI, Shapes + ".gone.shp", "squares");
            Add(map, "places", GML, Places + ".gone", "points");
            Add(map, "image", FILE, Green + ".gone", "background");
            map.SetImageCoordinates("image", -20, -20, -10, -10);
            Add(map, "broken", ESRI, Broken, "unread");
            Print(map);
            // One error for each of the two missing files, the missing image and the unreadable
            // shape file.
            Assert.Equal(4, Errors(map));
            Assert.Equal("File not found (" + Shapes + ".gone.shp)", Message(map, 0, false));
            Assert.Equal("Error retrieving data from " + Places + ".gone", Message(map, 1, false));
            Assert.Equal("  Error retrieving data from " + Green + ".gone", Message(map, 2, true));
            // An index past the last message gives an empty string.
            Assert.Equal("", Message(map, 4, false));
            Print(map);
            // Printing the same map again leaves the count at 4.
            Assert.Equal(4, Errors(map));
            map.ClearAllErrors();
            Assert.Equal(0, Errors(map));
        }

        [Theory]
        [InlineData("<?xml version=\"1.0\"?>\n<ServiceExceptionReport><ServiceException><![CDATA[\nLayer roads\nis unknown ]]></ServiceException></ServiceExceptionReport>", "  Layer roads is unknown")]
        [InlineData(" Server\r\nanswered 404\n", "  Server  answered 404")]
        public void MessagesAreReformattedOnRequest(string logged, string shown)
        {
            GISMap map = new GISMap();
            map.ClearAllErrors();
            // GISMap reads its messages from this log, so an entry added here shows up as error 0.
            CarbonTools.MessagesLog.Add(logged);
            // The second case shows \r\n inside the text becoming two spaces, and both results
            // start with two spaces.
            Assert.Equal(shown, Message(map, 0, true));
            Assert.Equal(logged, Message(map, 0, false));
        }

        [Fact]
        public void PrintAreaIsClampedToTheWorld()
        {
            GISMap map = new GISMap();
            map.ClearAllErrors();
            Add(map, "shapes", ESRI, Shapes, "squares");
            // (-180,-90)-(160,90) puts the square at x 106-112; the box as given would put it at 111-117.
            Bitmap printed = Print(map, -200, -100, 160, 90);
            // (108,95) lies inside the square's clamped position of x 106–112.
            Assert.True(Shows(printed, 108, 95, Red));
            Assert.Equal("Map area adjusted to be included in [-180,180] x [-90,90].", Message(map, 0, false));
        }

        [Fact]
        public void ConsecutiveLayersOfOneSourceAndStyleAreDrawnOnce()
        {
            // One draw of the 128-alpha image gives about 128. Two separate draws give about 128 +
            // 128 × (1 − 128/255) ≈ 192.
            Assert.InRange(Print(HalfGreenTwice(1)).GetPixel(25, 175).A, 120, 136);
            Assert.InRange(Print(HalfGreenTwice(2)).GetPixel(25, 175).A, 180, 200);
        }

        // A half transparent image as two layers; the second layer's line width, when not 1, gives it a style of its own.
        static GISMap HalfGreenTwice(int lineWidth)
        {
            GISMap map = new GISMap();
            Add(map, "image", FILE, HalfGreen, "first");
            map.AddGISLayer("image", "second");
            map.SetLineWidth("second", lineWidth);
            map.SetImageCoordinates("image", -20, -20, -10, -10);
            return map;
        }
    }
}
