// Stands in for the web services libGIS reaches: a WMS and WFS service, the OpenStreetMap and VirtualEarth tile services
// and a Nominatim-style geocoder, on 127.0.0.1. Every answer is computed from its request and the features of a map file
// (map.txt beside the program unless another is given).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;
using NetTopologySuite.IO.GML2;

namespace GisServer
{
    public class Server
    {
        private class Feature
        {
            public string Layer, Title, Name;
            public Geometry Geometry;
        }

        private readonly List<Feature> m_Features = new List<Feature>();
        private readonly HttpListener m_Listener = new HttpListener();

        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: GisServer.exe <port> [map file]");
                return 2;
            }
            new Server(int.Parse(args[0]), args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "map.txt"));
            Console.WriteLine("serving http://127.0.0.1:" + args[0] + "/");
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }

        public Server(int port, string mapFile)
        {
            WKTReader reader = new WKTReader();
            foreach (string line in File.ReadAllLines(mapFile))
            {
                string[] fields = line.Split('\t');
                if (fields.Length == 4 && !line.StartsWith("#"))
                    m_Features.Add(new Feature { Layer = fields[0], Title = fields[1], Name = fields[2], Geometry = reader.Read(fields[3]) });
            }
            m_Listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            m_Listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        private void Listen()
        {
            while (m_Listener.IsListening)
            {
                HttpListenerContext context;
                try { context = m_Listener.GetContext(); }
                catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(state => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            NameValueCollection query = context.Request.QueryString;
            string path = context.Request.Url.AbsolutePath;
            string request = (query["SERVICE"] + " " + query["REQUEST"]).ToUpperInvariant();
            Console.WriteLine(context.Request.HttpMethod + " " + context.Request.RawUrl);
            try
            {
                if (path.EndsWith("/search"))
                    Geocode(context.Response, query["q"] ?? "");
                else if (request == "WMS GETCAPABILITIES")
                    Capabilities(context.Response, "WMT_MS_Capabilities", "Capability", "Layer");
                else if (request == "WFS GETCAPABILITIES")
                    Capabilities(context.Response, "WFS_Capabilities", "FeatureTypeList", "FeatureType");
                else if (request == "WMS GETMAP")
                    Map(context.Response, query);
                else if (request == "WFS GETFEATURE")
                    Features(context.Response, query);
                else if (path.EndsWith(".png"))
                    Tile(context.Response, path);
                else
                    Send(context.Response, 404, "text/plain", Encoding.UTF8.GetBytes("Not found"));
            }
            catch (Exception e)
            {
                Send(context.Response, 400, "text/plain", Encoding.UTF8.GetBytes(e.Message));
            }
        }

        private static void Send(HttpListenerResponse response, int status, string type, byte[] body)
        {
            response.StatusCode = status;
            response.ContentType = type;
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
            response.Close();
        }

        private static void Send(HttpListenerResponse response, Bitmap image)
        {
            using (MemoryStream png = new MemoryStream())
            {
                image.Save(png, ImageFormat.Png);
                Send(response, 200, "image/png", png.ToArray());
            }
        }

        private static void ServiceException(HttpListenerResponse response, string text)
        {
            Send(response, 200, "application/vnd.ogc.se_xml", Encoding.UTF8.GetBytes("<?xml version=\"1.0\"?>\n<ServiceExceptionReport version=\"1.1.1\">\n" +
                "<ServiceException><![CDATA[" + text + "]]></ServiceException>\n</ServiceExceptionReport>"));
        }

        private IEnumerable<IGrouping<string, Feature>> Layers()
        {
            return m_Features.GroupBy(f => f.Layer);
        }

        // The layers (one root layer holding them for WMS) or feature types, each with its name and title.
        private void Capabilities(HttpListenerResponse response, string root, string list, string item)
        {
            IEnumerable<XElement> items = Layers().Select(l => new XElement(item, new XElement("Name", l.Key), new XElement("Title", l.First().Title), new XElement("SRS", "EPSG:4326")));
            XElement layers = item == "Layer" ? new XElement(list, new XElement("Layer", new XElement("Title", "Stand-in map"), items)) : new XElement(list, items);
            XElement capabilities = new XElement(root, new XElement("Service", new XElement("Name", item == "Layer" ? "OGC:WMS" : "WFS"), new XElement("Title", "Stand-in map")), layers);
            Send(response, 200, "text/xml", Encoding.UTF8.GetBytes(capabilities.ToString()));
        }

        private static double[] Box(string text)
        {
            return text.Split(',').Select(n => double.Parse(n, CultureInfo.InvariantCulture)).ToArray();
        }

        // The layers drawn in their order over the box (latitude first for EPSG:4326 in version 1.3.0), transparent or white.
        private void Map(HttpListenerResponse response, NameValueCollection query)
        {
            // A missing LAYERS, BBOX, WIDTH or HEIGHT throws and ends as a plain-text 400 from
            // Answer. A WMS server reports such errors as a service exception.
            string[] layers = query["LAYERS"].Split(',');
            string unknown = layers.FirstOrDefault(l => !m_Features.Any(f => f.Layer == l));
            if (query["VERSION"] != "1.1.1" && query["VERSION"] != "1.3.0")
            {
                ServiceException(response, "WMS version " + query["VERSION"] + " is not supported");
                return;
            }
            if (unknown != null)
            {
                ServiceException(response, "Layer '" + unknown + "' is not defined");
                return;
            }
            double[] b = Box(query["BBOX"]);
            if (query["VERSION"] == "1.3.0" && query["CRS"] == "EPSG:4326")
                b = new[] { b[1], b[0], b[3], b[2] };
            int width = int.Parse(query["WIDTH"]), height = int.Parse(query["HEIGHT"]);
            bool transparent = string.Equals(query["TRANSPARENT"], "TRUE", StringComparison.OrdinalIgnoreCase);
            // The answer is always a PNG, whatever FORMAT asks for. A WMS server draws in the
            // requested format or sends a service exception.
            using (Bitmap image = Draw(layers.SelectMany(l => m_Features.Where(f => f.Layer == l)), width, height, transparent ? Color.Transparent : Color.White,
                c => new PointF((float)((c.X - b[0]) * width / (b[2] - b[0])), (float)((b[3] - c.Y) * height / (b[3] - b[1])))))
                Send(response, image);
        }

        // GML2 of the features of the type names that reach into the box.
        private void Features(HttpListenerResponse response, NameValueCollection query)
        {
            string[] types = query["TYPENAME"].Split(',');
            string unknown = types.FirstOrDefault(t => !m_Features.Any(f => f.Layer == t));
            if (unknown != null)
            {
                ServiceException(response, "Feature type '" + unknown + "' is not defined");
                return;
            }
            // BBOX must be given here, or the request ends in a 400. WFS GetFeature makes BBOX
            // optional.
            double[] b = Box(query["BBOX"]);
            Envelope box = new Envelope(b[0], b[2], b[1], b[3]);
            StringBuilder text = new StringBuilder();
            using (XmlWriter xml = XmlWriter.Create(text))
            {
                xml.WriteStartElement("wfs", "FeatureCollection", "http://www.opengis.net/wfs");
                xml.WriteAttributeString("xmlns", "gml", null, "http://www.opengis.net/gml");
                foreach (Feature feature in m_Features.Where(f => types.Contains(f.Layer) && box.Intersects(f.Geometry.EnvelopeInternal)))
                {
                    xml.WriteStartElement("gml", "featureMember", "http://www.opengis.net/gml");
                    xml.WriteStartElement("app", feature.Layer, "urn:gisserver");
                    xml.WriteElementString("app", "name", "urn:gisserver", feature.Name);
                    xml.WriteStartElement("app", "GEOMETRY", "urn:gisserver");
                    new GMLWriter().Write(feature.Geometry, xml);
                    xml.WriteEndElement();
                    xml.WriteEndElement();
                    xml.WriteEndElement();
                }
                xml.WriteEndElement();
            }
            Send(response, 200, "text/xml", Encoding.UTF8.GetBytes(text.ToString().Replace("utf-16", "utf-8")));
        }

        // A 256 pixel Web Mercator tile of all layers: .../zoom/x/y.png, or .../quadkey.png (letters before it ignored).
        private void Tile(HttpListenerResponse response, string path)
        {
            string[] parts = path.Substring(0, path.Length - 4).Split('/');
            int zoom, x = 0, y = 0;
            if (parts.Length >= 3 && int.TryParse(parts[parts.Length - 3], out zoom))
            {
                x = int.Parse(parts[parts.Length - 2]);
                y = int.Parse(parts[parts.Length - 1]);
            }
            else
            {
                string quadkey = new string(parts[parts.Length - 1].SkipWhile(char.IsLetter).ToArray());
                zoom = quadkey.Length;
                foreach (char digit in quadkey)
                {
                    x = 2 * x + (digit - '0') % 2;
                    y = 2 * y + (digit - '0') / 2;
                }
            }
            double scale = 256.0 * (1 << zoom);
            using (Bitmap image = Draw(m_Features, 256, 256, Color.FromArgb(240, 240, 230), c =>
            {
                double sin = Math.Sin(c.Y * Math.PI / 180);
                return new PointF((float)((c.X + 180) / 360 * scale - x * 256), (float)((0.5 - Math.Log((1 + sin) / (1 - sin)) / (4 * Math.PI)) * scale - y * 256));
            }))
                Send(response, image);
        }

        // Lakes blue, roads black, towns as red dots.
        private static Bitmap Draw(IEnumerable<Feature> features, int width, int height, Color background, Func<Coordinate, PointF> toPixel)
        {
            Bitmap image = new Bitmap(width, height);
            using (Graphics g = Graphics.FromImage(image))
            {
                g.Clear(background);
                foreach (Feature feature in features)
                {
                    PointF[] points = feature.Geometry.Coordinates.Select(toPixel).ToArray();
                    if (feature.Geometry is Polygon)
                        g.FillPolygon(Brushes.Blue, points);
                    else if (feature.Geometry is LineString)
                        g.DrawLines(new Pen(Color.Black, 3), points);
                    else
                        foreach (PointF p in points)
                            g.FillEllipse(Brushes.Red, p.X - 4, p.Y - 4, 8, 8);
                }
            }
            return image;
        }

        // Nominatim's XML answer: a place for a feature of that name, none otherwise.
        private void Geocode(HttpListenerResponse response, string q)
        {
            // Gives at most one place, for a feature whose name equals the trimmed query, ignoring
            // case. Nominatim searches free text and can list several places.
            Feature feature = m_Features.FirstOrDefault(f => string.Equals(f.Name, q.Trim(), StringComparison.OrdinalIgnoreCase));
            XElement results = new XElement("searchresults", new XAttribute("querystring", q));
            if (feature != null)
            {
                Coordinate at = feature.Geometry.Centroid.Coordinate;
                results.Add(new XElement("place", new XAttribute("lat", at.Y), new XAttribute("lon", at.X), new XAttribute("display_name", feature.Name)));
            }
            Send(response, 200, "text/xml", Encoding.UTF8.GetBytes(results.ToString()));
        }
    }
}
