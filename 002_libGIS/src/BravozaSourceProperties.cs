/*
 * Holds the connection settings of one source, meaning its mode, address, proxy, credentials and
 * version, plus optional image coordinates. Rebuild copies these into the CarbonToolsMap and
 * passes the coordinates only when ImageCoordinatesSet is true.
 */
using System;

namespace libGIS
{
    public class BravozaSourceProperties
    {
        private CarbonToolsModes m_Mode;
        private string m_Source;
        private string m_Proxy;
        private string m_Username;
        private string m_Password;
        private string m_Version;
        private double m_ImageGisX0;
        private double m_ImageGisY0;
        private double m_ImageGisX1;
        private double m_ImageGisY1;
        private bool m_ImageCoordinatesSet;
        public CarbonToolsModes Mode
        {
            get { return m_Mode; }
            set { m_Mode = value; }
        }
        public string Source
        {
            get { return m_Source; }
            set { m_Source = value; }
        }
        public string Proxy
        {
            get { return m_Proxy; }
            set { m_Proxy = value; }
        }
        public string Username
        {
            get { return m_Username; }
            set { m_Username = value; }
        }
        public string Password
        {
            get { return m_Password; }
            set { m_Password = value; }
        }
        public string Version
        {
            get { return m_Version; }
            set { m_Version = value; }
        }
        /// <summary>
        /// Each of the four setters marks the coordinates as set, even for 0.0, so setting one
        /// value makes Rebuild pass all four, with the other three still at their defaults.
        /// </summary>
        public double ImageGisX0
        {
            get { return m_ImageGisX0; }
            set 
            { 
                m_ImageGisX0 = value;
                m_ImageCoordinatesSet = true;
            }
        }
        public double ImageGisY0
        {
            get { return m_ImageGisY0; }
            set
            {
                m_ImageGisY0 = value;
                m_ImageCoordinatesSet = true;
            }
        }
        public double ImageGisX1
        {
            get { return m_ImageGisX1; }
            set
            {
                m_ImageGisX1 = value;
                m_ImageCoordinatesSet = true;
            }
        }
        public double ImageGisY1
        {
            get { return m_ImageGisY1; }
            set
            {
                m_ImageGisY1 = value;
                m_ImageCoordinatesSet = true;
            }
        }
        /// <summary>
        /// Read-only; nothing in this class resets it to false after construction.
        /// </summary>
        public bool ImageCoordinatesSet
        {
            get { return m_ImageCoordinatesSet; }
        }
        public BravozaSourceProperties()
        {
            // The mode starts as none and the coordinates at zero, while the strings stay null
            // until the map sets them.
            m_Mode = CarbonToolsModes.CARBONTOOLS_MODE_NONE;
            m_ImageCoordinatesSet = false;
            m_ImageGisX0 = 0.0;
            m_ImageGisY0 = 0.0;
            m_ImageGisX1 = 0.0;
            m_ImageGisY1 = 0.0;
        }
        ~BravozaSourceProperties() { }
        /// <summary>
        /// Value equality through the == operator below; any other type, or null, gives false.
        /// </summary>
        public override bool Equals(object obj)
        {
            return (obj is BravozaSourceProperties) && this == (BravozaSourceProperties)obj;
        }
        public override int GetHashCode()
        {
            // Hashes the fields == compares; a string never set hashes as empty.
            return m_Mode.GetHashCode() ^ (m_Source ?? "").GetHashCode() ^ (m_Proxy ?? "").GetHashCode() ^ (m_Username ?? "").GetHashCode() ^ (m_Password ?? "").GetHashCode();
        }
        /// <summary>
        /// Compares mode, source, proxy, username and password with ordinal string equality.
        /// Version and image coordinates are ignored, so two instances that differ only in Version
        /// are equal.
        /// </summary>
        public static bool operator ==(BravozaSourceProperties props1, BravozaSourceProperties props2)
        {
            // Two nulls are equal, a null and an instance are not.
            if ((object)props1 == null || (object)props2 == null)
                return (object)props1 == (object)props2;
            // A null Source equals only another null Source and not an empty string, even though
            // GetHashCode hashes both alike.
            return props1.m_Mode == props2.m_Mode && props1.m_Source == props2.m_Source && props1.m_Proxy == props2.m_Proxy && props1.m_Username == props2.m_Username && props1.m_Password == props2.m_Password;
        }
        public static bool operator !=(BravozaSourceProperties props1, BravozaSourceProperties props2)
        {
            return !(props1 == props2);
        }

    }
}
