using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using libGIS;
using NetTopologySuite.Features;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO.Esri;
using Point = System.Drawing.Point;

namespace Tests.LibGIS
{
    // The data the maps show, made once: a shape file with the square (0,0)-(10,10), a GML file with a point at
    // (10,-10) (GML2 coordinates) and a line from (-15,15) to (-5,15) (GML3 posList), images, and a shape file whose
    // .shp does not read. Maps are printed for the box (-20,-20)-(20,20) at 200 x 200 pixels, 5 pixels a unit, y up.
    static class MapFiles
    {
        public static readonly string Folder = Path.Combine(Path.GetTempPath(), "libgis-tests-" + Guid.NewGuid().ToString("N"));
        public static readonly string Shapes = Path.Combine(Folder, "square.shp");
        public static readonly string Places = Path.Combine(Folder, "places.gml");
        public static readonly string Green = Path.Combine(Folder, "green.png");
        public static readonly string HalfGreen = Path.Combine(Folder, "halfgreen.png");
        public static readonly string Broken = Path.Combine(Folder, "broken.shp");

        public const int ESRI = 4, GML = 3, FILE = 5;

        static MapFiles()
        {
            Directory.CreateDirectory(Folder);
            Polygon square = new GeometryFactory().CreatePolygon(new[] { new Coordinate(0, 0), new Coordinate(0, 10), new Coordinate(10, 10), new Coordinate(10, 0), new Coordinate(0, 0) });
            Shapefile.WriteAllFeatures(new[] { new Feature(square, new AttributesTable { { "id", 1 } }) }, Shapes);
            File.WriteAllText(Places,
                "<wfs:FeatureCollection xmlns:wfs='http://www.opengis.net/wfs' xmlns:gml='http://www.opengis.net/gml' xmlns:app='urn:app'>" +
                "<gml:featureMember><app:place><app:at><gml:Point><gml:coordinates>10,-10</gml:coordinates></gml:Point></app:at></app:place></gml:featureMember>" +
                "<gml:featureMember><app:road><app:on><gml:LineString><gml:posList>-15 15 -5 15</gml:posList></gml:LineString></app:on></app:road></gml:featureMember>" +
                "</wfs:FeatureCollection>");
            Image(Green, Color.FromArgb(255, 0, 160, 0));
            File.WriteAllText(Broken, "not a shape file");
            foreach (string part in new[] { ".dbf", ".shx" })
                File.Copy(Path.ChangeExtension(Shapes, part), Path.ChangeExtension(Broken, part));
            Image(HalfGreen, Color.FromArgb(128, 0, 160, 0));
        }

        static void Image(string file, Color color)
        {
            using (Bitmap image = new Bitmap(10, 10))
            {
                using (Graphics g = Graphics.FromImage(image))
                    g.Clear(color);
                image.Save(file, ImageFormat.Png);
            }
        }

        public static void Add(IGISMap map, string source, int type, string file, string layer)
        {
            map.AddGISSource(source);
            map.SetType(source, type);
            map.SetSource(source, file);
            map.AddGISLayer(source, layer);
        }

        // Prints the box to a PNG and reads it back; null when Print wrote nothing.
        public static Bitmap Print(IGISMap map, double x0 = -20, double y0 = -20, double x1 = 20, double y1 = 20)
        {
            string file = Path.Combine(Folder, Guid.NewGuid().ToString("N") + ".png");
            map.Print(file, x0, y0, x1, y1, 0, 0, 200, 200, 200, 200);
            if (!File.Exists(file))
                return null;
            using (Bitmap printed = new Bitmap(file))
                return new Bitmap(printed);
        }

        // True when a pixel within two of (x, y) has that colour.
        public static bool Shows(Bitmap image, int x, int y, Color color)
        {
            for (int i = x - 2; i <= x + 2; i++)
                for (int j = y - 2; j <= y + 2; j++)
                    if (image.GetPixel(i, j).ToArgb() == color.ToArgb())
                        return true;
            return false;
        }

        // A window that draws the box on each paint, as the host does.
        public static Form Window(IGISMap map)
        {
            Form form = new Form();
            form.StartPosition = FormStartPosition.Manual;
            form.Location = new Point(0, 0);
            form.ClientSize = new Size(200, 200);
            form.Paint += (sender, e) =>
            {
                IntPtr hdc = e.Graphics.GetHdc();
                map.Draw(hdc, form.Handle, -20, -20, 20, 20, 0, 0, 200, 200, 200, 200);
                e.Graphics.ReleaseHdc(hdc);
            };
            form.Show();
            return form;
        }

        // Lets the window paint until what it shows passes the check (ten seconds at most), and returns what it shows.
        public static Bitmap Shown(Form form, Func<Bitmap, bool> check)
        {
            Bitmap shown = new Bitmap(200, 200);
            for (int i = 0; i < 200; i++)
            {
                Application.DoEvents();
                Thread.Sleep(50);
                using (Graphics g = Graphics.FromImage(shown))
                    g.CopyFromScreen(form.PointToScreen(Point.Empty), Point.Empty, shown.Size);
                if (check(shown))
                    break;
            }
            return shown;
        }

        public static int Errors(IGISMap map)
        {
            int count = 0;
            map.GetErrorCount(ref count);
            return count;
        }

        public static string Message(IGISMap map, int index, bool reformat)
        {
            string message = null;
            map.GetErrorMessage(index, ref message, reformat);
            return message;
        }
    }
}
