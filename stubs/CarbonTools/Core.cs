// Stands in for the CarbonTools GIS SDK: its message log, exception, bounding box, reference system, handler states
// and the data that handlers deliver.
using System;
using System.Collections.Generic;
using CarbonTools.Core;
using NetTopologySuite.Geometries;

namespace CarbonTools
{
    /// <summary>
    /// One log for the whole process; handlers add to it from their worker threads.
    /// </summary>
    public static class MessagesLog
    {
        private static readonly List<string> m_Messages = new List<string>();

        public static int Count
        {
            get { lock (m_Messages) return m_Messages.Count; }
        }

        public static void Add(string message)
        {
            lock (m_Messages) m_Messages.Add(message);
        }

        public static void Clear()
        {
            lock (m_Messages) m_Messages.Clear();
        }

        public static string GetMessage(int index)
        {
            lock (m_Messages) return m_Messages[index];
        }
    }

    public class CarbonToolsException : Exception
    {
        public CarbonToolsException(string message, Exception inner) : base(message, inner) { }
    }

    public class CoordinateReferenceSystem
    {
        private string m_SRS = "EPSG:4326";

        public string GetSRS() { return m_SRS; }
        public void SetSRS(string srs) { m_SRS = srs; }
    }

    /// <summary>
    /// A class, not a struct: a source's box is changed in place by whoever holds it.
    /// </summary>
    public class BoundingBox
    {
        public BoundingBox(double minX, double minY, double maxX, double maxY) : this(minX, minY, maxX, maxY, "EPSG:4326") { }

        public BoundingBox(double minX, double minY, double maxX, double maxY, string crs)
        {
            MinX = minX;
            MinY = minY;
            MaxX = maxX;
            MaxY = maxY;
            CRS = new CoordinateReferenceSystem();
            CRS.SetSRS(crs);
        }

        public double MinX { get; set; }
        public double MinY { get; set; }
        public double MaxX { get; set; }
        public double MaxY { get; set; }
        public double Width { get { return MaxX - MinX; } }
        public double Height { get { return MaxY - MinY; } }
        public CoordinateReferenceSystem CRS { get; private set; }
    }

    public static class TestState
    {
        public static bool IsWorking(HandlerState state) { return state == HandlerState.Working; }
    }

    public enum DynamicCacheExpiryStrategy { VisualAndDistance }
}

namespace CarbonTools.Core
{
    public enum HandlerState { Idle, Working, Done, Error }

    public abstract class Data
    {
        public abstract bool HasData();
        public abstract void ClearData();
    }

    /// <summary>
    /// Features as geometries in the coordinates of their file or service.
    /// </summary>
    public class DataFeatures : Data
    {
        public readonly List<Geometry> Features = new List<Geometry>();

        public override bool HasData() { return Features.Count > 0; }
        public override void ClearData() { Features.Clear(); }
    }
}
