// Stands in for the CarbonTools GIS SDK: the handler base that runs a request and raises its events, raster data, and
// the readers of ESRI shape files and GML files.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using System.Xml.Schema;
using CarbonTools.Core;
using NetTopologySuite.Geometries;

namespace CarbonTools.Content
{
    public class DataRaster : Data
    {
        public DataRaster(Image map) { Map = map; }

        public Image Map { get; private set; }

        public override bool HasData() { return Map != null; }

        public override void ClearData()
        {
            if (Map != null) Map.Dispose();
            Map = null;
        }
    }

    public abstract class HandlerObject : IDisposable
    {
        private int m_Request;

        public Data Data { get; protected set; }
        public HandlerState State { get; private set; }
        public bool Synchronous { get; set; }
        public event EventHandler OperationDone;
        public event EventHandler OperationError;

        /// <summary>
        /// The request under way raises no more events.
        /// </summary>
        public virtual void Abort()
        {
            lock (this)
            {
                m_Request++;
                if (State == HandlerState.Working) State = HandlerState.Idle;
            }
        }

        public void Dispose() { Abort(); }

        /// <summary>
        /// Runs one request: its result becomes Data, then OperationDone is raised. Run synchronously, a failure is thrown
        /// as a CarbonToolsException; on the worker thread it is logged and raises OperationError before OperationDone, so
        /// that each request that is not aborted ends with one OperationDone.
        /// </summary>
        protected void Run(Func<Data> work, bool synchronous)
        {
            int request = Begin();
            ThreadStart finish = () =>
            {
                Data data = null;
                Exception error = null;
                try { data = work(); }
                catch (Exception e) { error = e; }
                End(request, data, error, synchronous);
            };
            if (synchronous)
                finish();
            else
                new Thread(finish) { IsBackground = true }.Start();
        }

        protected int Begin()
        {
            lock (this)
            {
                State = HandlerState.Working;
                return ++m_Request;
            }
        }

        /// <summary>
        /// Makes data the request's Data so far; false once the request was aborted or followed by another.
        /// </summary>
        protected bool Publish(int request, Data data)
        {
            lock (this)
            {
                if (request != m_Request) return false;
                Data = data;
                return true;
            }
        }

        protected void End(int request, Data data, Exception error, bool synchronous)
        {
            lock (this)
            {
                if (!Publish(request, data)) return;
                State = error == null ? HandlerState.Done : HandlerState.Error;
            }
            if (error != null)
            {
                if (synchronous) throw new CarbonToolsException(error.Message, error);
                MessagesLog.Add(error.Message);
                if (OperationError != null) OperationError(this, EventArgs.Empty);
            }
            if (OperationDone != null) OperationDone(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// A file source: a name and the folder it lies in ("" for the working folder).
    /// </summary>
    public abstract class SourceFile
    {
        public BoundingBox BBox { get; set; }
        public string FileName { get; set; }
        public string FilePath { get; set; }

        protected string InFolder(string name)
        {
            return string.IsNullOrEmpty(FilePath) ? name : Path.Combine(FilePath, name);
        }
    }
}

namespace CarbonTools.Content.ESRI.Shape
{
    public class SourceShapeFile : SourceFile
    {
        public string ShapeFile { get { return Part(".shp"); } }
        public string DbfFile { get { return Part(".dbf"); } }
        public string IndexFile { get { return Part(".shx"); } }

        private string Part(string extension)
        {
            string name = FileName.EndsWith(".shp", StringComparison.OrdinalIgnoreCase) ? FileName.Substring(0, FileName.Length - 4) : FileName;
            return InFolder(name + extension);
        }
    }

    public class HandlerShapeFile : HandlerObject
    {
        private SourceShapeFile m_Source;

        public HandlerShapeFile(SourceShapeFile source) { m_Source = source; }

        /// <summary>
        /// Reads all shapes (points, lines, polygons) before it returns, whatever Synchronous says.
        /// </summary>
        public void ReadFile()
        {
            Run(() =>
            {
                DataFeatures data = new DataFeatures();
                data.Features.AddRange(NetTopologySuite.IO.Esri.Shapefile.ReadAllGeometries(m_Source.ShapeFile).Where(g => g != null && !g.IsEmpty));
                return data;
            }, true);
        }
    }
}

namespace CarbonTools.Content.OGC.GML
{
    public class SourceGMLFile : SourceFile
    {
        public string FullFileName { get { return InFolder(FileName); } }
        public XmlSchemaSet Schemas { get; set; }
    }

    public class HandlerGMLFile : HandlerObject
    {
        private SourceGMLFile m_Source;

        public HandlerGMLFile(SourceGMLFile source) { m_Source = source; }

        public bool UseSchema { get; set; }

        /// <summary>
        /// Reads the whole file before it returns, whatever Synchronous says.
        /// </summary>
        public void ReadFile()
        {
            Run(() =>
            {
                XmlReaderSettings settings = new XmlReaderSettings();
                if (UseSchema && m_Source.Schemas != null)
                {
                    settings.Schemas = m_Source.Schemas;
                    settings.ValidationType = ValidationType.Schema;
                }
                XmlDocument document = new XmlDocument();
                using (XmlReader reader = XmlReader.Create(m_Source.FullFileName, settings))
                    document.Load(reader);
                return GMLReader.Read(document);
            }, true);
        }
    }

    /// <summary>
    /// Reads the geometries of a GML feature collection wherever they stand: points, line strings and curves, polygons
    /// (outer ring first), members of multi-geometries. Coordinates come from GML2 coordinates and coord or GML3 pos
    /// and posList.
    /// </summary>
    internal static class GMLReader
    {
        private static readonly GeometryFactory m_Factory = new GeometryFactory();

        public static DataFeatures Read(XmlDocument document)
        {
            DataFeatures data = new DataFeatures();
            Collect(document.DocumentElement, data.Features);
            return data;
        }

        private static void Collect(XmlElement element, List<Geometry> features)
        {
            if (element.NamespaceURI.StartsWith("http://www.opengis.net/gml"))
            {
                switch (element.LocalName)
                {
                    case "Point":
                        features.Add(m_Factory.CreatePoint(Coordinates(element)[0]));
                        return;
                    case "LineString":
                    case "Curve":
                        features.Add(m_Factory.CreateLineString(Coordinates(element)));
                        return;
                    case "Polygon":
                        LinearRing[] rings = element.SelectNodes(".//*[local-name()='LinearRing']").Cast<XmlElement>()
                            .Select(ring => m_Factory.CreateLinearRing(Coordinates(ring))).ToArray();
                        features.Add(m_Factory.CreatePolygon(rings[0], rings.Skip(1).ToArray()));
                        return;
                }
            }
            foreach (XmlNode child in element.ChildNodes)
                if (child is XmlElement) Collect((XmlElement)child, features);
        }

        private static Coordinate[] Coordinates(XmlElement element)
        {
            List<Coordinate> coordinates = new List<Coordinate>();
            foreach (XmlElement part in element.SelectNodes(".//*[local-name()='coordinates' or local-name()='coord' or local-name()='pos' or local-name()='posList']"))
            {
                string text = part.InnerText.Trim();
                switch (part.LocalName)
                {
                    case "coord":
                        coordinates.Add(new Coordinate(Number(part["X", part.NamespaceURI].InnerText), Number(part["Y", part.NamespaceURI].InnerText)));
                        break;
                    case "coordinates":
                        // Tuples apart by ts (white space unless given), values by cs ("," unless given).
                        string ts = part.HasAttribute("ts") ? part.GetAttribute("ts") : " ";
                        string cs = part.HasAttribute("cs") ? part.GetAttribute("cs") : ",";
                        foreach (string tuple in text.Split(ts == " " ? null : ts.ToCharArray(), StringSplitOptions.RemoveEmptyEntries))
                        {
                            string[] values = tuple.Split(cs.ToCharArray());
                            coordinates.Add(new Coordinate(Number(values[0]), Number(values[1])));
                        }
                        break;
                    default:
                        // pos and posList are plain lists of numbers, srsDimension of them to a position.
                        int dimension = part.HasAttribute("srsDimension") ? int.Parse(part.GetAttribute("srsDimension")) : 2;
                        string[] numbers = text.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                        for (int i = 0; i + 1 < numbers.Length; i += dimension)
                            coordinates.Add(new Coordinate(Number(numbers[i]), Number(numbers[i + 1])));
                        break;
                }
            }
            return coordinates.ToArray();
        }

        private static double Number(string text)
        {
            return double.Parse(text, CultureInfo.InvariantCulture);
        }
    }
}
