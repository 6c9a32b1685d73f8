using System;
using System.Drawing;

using CarbonTools;
using CarbonTools.Content;

namespace libGIS
{
    internal class CarbonToolsFileContent : CarbonToolsImageContent
    {
        private Image m_Image;
        private BoundingBox m_BoundingBox;
        private string m_Filename;

        public CarbonToolsFileContent(CarbonToolsMap map, BravozaSource source, string crs)
            : base(map, source)
        {
            // Nothing in this class changes this box after construction.
            m_BoundingBox = new BoundingBox(0.0, 0.0, 0.0, 0.0, crs);
            m_Image = null;
        }

        /// <summary>
        /// Releases the loaded image and clears the reference.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (m_Image != null) m_Image.Dispose();
            m_Image = null;
        }

        ~CarbonToolsFileContent()
        {
            this.Dispose(false);
        }

        public override Image Image()
        {
            return m_Image;
        }

        public override void SetSource(string source)
        {
            // A null or empty source is ignored and the previous filename is kept.
            if (source == null || source == String.Empty) return;
            m_Filename = source;
        }

        public override string SourceName()
        {
            return m_Filename;
        }

        public override HandlerObject Handler()
        {
            return null;
        }

        public override CarbonToolsModes GetMode()
        {
            return CarbonToolsModes.CARBONTOOLS_MODE_FILE;
        }

        public override void Abort()
        {
        }

        public override BoundingBox GetBoundingBox()
        {
            return m_BoundingBox;
        }

        public override bool IsWebSource()
        {
            return false;
        }

        public override void RetrieveData()
        {
            try {
                // The new image is loaded before the old one is disposed, so a failed load leaves
                // the current image in place.
                Image image = System.Drawing.Image.FromFile(m_Filename);
                Dispose(true);
                m_Image = image;
            } catch {
                MessagesLog.Add("Error retrieving data from " + SourceName());
                // Even on failure the content is marked up to date and not retrieving, so it is
                // not left pending.
                IsUpToDate = true;
                IsBeingRetrieved = false;
                return;
            }
            IsUpToDate = true;
            IsBeingRetrieved = false;
        }

        public override void SetImageCoordinates(double x0, double y0, double x1, double y1)
        {
            ImageGisX0 = x0;
            ImageGisY0 = y0;
            ImageGisX1 = x1;
            ImageGisY1 = y1;
        }
    }
}
