#define SHOW_BORDERS
using System;
using System.Drawing.Imaging;
using System.Threading;
using CarbonTools;
using CarbonTools.Content;
using System.Net;

namespace libGIS
{
    class CarbonToolsVirtualEarthContent : CarbonToolsTiledContent
    {
        private CarbonTools.Content.Microsoft.VirtualEarth.SourceVirtualEarth m_SourceVirtualEarth;
        private CarbonTools.Content.Microsoft.VirtualEarth.HandlerVirtualEarth m_HandlerVirtualEarth;

        public CarbonToolsVirtualEarthContent(CarbonToolsMap map, BravozaSource source, String crs) : base(map, source)
        {
            this.m_SourceVirtualEarth = new CarbonTools.Content.Microsoft.VirtualEarth.SourceVirtualEarth();
            this.m_HandlerVirtualEarth = new CarbonTools.Content.Microsoft.VirtualEarth.HandlerVirtualEarth(this.m_SourceVirtualEarth, 1000, DynamicCacheExpiryStrategy.VisualAndDistance, 0.99f);

            m_SourceVirtualEarth.BBox = new BoundingBox(0, 0, 0, 0, crs);

            // Configure Handler
            m_HandlerVirtualEarth.Synchronous = false;
            m_HandlerVirtualEarth.ContentReady += this.m_ContentReadyHandler;
            m_HandlerVirtualEarth.OperationDone += this.m_OperationDoneHandler;
            m_HandlerVirtualEarth.OperationError += this.m_OperationErrorHandler;
            m_HandlerVirtualEarth.ProgressChanged += this.m_ProgressChangedHandler;
            m_HandlerVirtualEarth.Timeout = 20000;
        }

        protected override void Dispose(Boolean disposing)
        {
            // Dispose the GIS Handler, since a lot of PInvoke calls are involved
            this.m_HandlerVirtualEarth.Abort();
            this.m_HandlerVirtualEarth.Dispose();
            this.m_HandlerVirtualEarth.ContentReady -= this.m_ContentReadyHandler;
            this.m_HandlerVirtualEarth.OperationDone -= this.m_OperationDoneHandler;
            this.m_HandlerVirtualEarth.OperationError -= this.m_OperationErrorHandler;
            this.m_HandlerVirtualEarth.ProgressChanged -= this.m_ProgressChangedHandler;
            
            // Free resources used by GUI
            if (m_Image != null)
                m_Image.Dispose();
            m_Image = null;
        }

        public override Int32 Width { get { return this.m_SourceVirtualEarth.Width; } set { this.m_SourceVirtualEarth.Width = value; } }
        public override Int32 Height { get { return this.m_SourceVirtualEarth.Height; } set { this.m_SourceVirtualEarth.Height = value; } }

        #region General properties
        public override void SetProxy(String proxy)
        {
            if (proxy == null)
                return;

            if (proxy.Length > 0)
            {
                try
                {
                    this.m_SourceVirtualEarth.Proxy = new WebProxy(new Uri(proxy));
                }
                catch (UriFormatException)
                {
                    MessagesLog.Add("Invalid proxy specified for " + this.Source.Name);
                    return;
                }
                this.IsUpToDate = false;
            }
            else
            {
                if (this.m_SourceVirtualEarth.Proxy != null && this.m_SourceVirtualEarth.Proxy.GetProxy(this.m_SourceVirtualEarth.Address) != this.m_SourceVirtualEarth.Address)
                {
                    this.m_SourceVirtualEarth.Proxy = null;
                    this.IsUpToDate = false;
                }
            }
        }
        public override void SetAuthentication(String username, String password)
        {
            if (username == null || password == null)
                return;

            if (username.Length > 0)
            {
                this.m_SourceVirtualEarth.Credentials = new NetworkCredential(username, password);
                if (this.m_SourceVirtualEarth.Proxy != null)
                    this.m_SourceVirtualEarth.Proxy.Credentials = new NetworkCredential(username, password);
                this.IsUpToDate = false;
            }
            else
            {
                if (this.m_SourceVirtualEarth.Credentials != null)
                {
                    this.m_SourceVirtualEarth.Credentials = null;
                    if (this.m_SourceVirtualEarth.Proxy != null)
                        this.m_SourceVirtualEarth.Proxy.Credentials = null;
                    this.IsUpToDate = false;
                }
            }
        }

        public override CarbonTools.BoundingBox GetBoundingBox()
        {
            return this.m_SourceVirtualEarth.BBox;
        }

        #endregion General properties

        #region GetCapabilities
        public override String SourceName()
        {
            return "Bing Map";
        }

        public override CarbonTools.Content.HandlerObject Handler()
        {
            return this.m_HandlerVirtualEarth;
        }

        public override CarbonToolsModes GetMode()
        {
            return CarbonToolsModes.CARBONTOOLS_MODE_VIRTUALEARTH;
        }

        #endregion GetCapabilities

        #region Stopping

        public override void Abort()
        {
        }

        #endregion Stopping

        #region BestZoomLevel
        private Int32 GetBestZoomLevel()
        {
            Double bboxSize = this.m_SourceVirtualEarth.BBox.Width;
            if (bboxSize >= 180)
                return 1;
            if (bboxSize <= 0.01)
                return 19;

            Double crsLevel = Math.Log(1 + bboxSize - 0.01) / Math.Log(180.99);
            return (Int32)Math.Ceiling((18 * (1 - crsLevel)));
        }
        #endregion BestZoomLevel

        #region Data retrieval
        public override void Refresh()
        {
            if (this.m_SourceVirtualEarth.BBox.Width == 0 || this.m_SourceVirtualEarth.BBox.Height == 0)
                return;

            // Avoid redundant calls to OnOperationDone
            this.m_HandlerVirtualEarth.Abort();

            // Determine the best ZoomLevel for this BoundingBox
            this.m_SourceVirtualEarth.ZoomLevel = GetBestZoomLevel();
            this.m_AllDataReceived = false;
            m_ProgressPercentage = 0;
            m_Map.NumberOfPendingRequests = 1;

            this.m_HandlerVirtualEarth.Refresh();
            this.IsBeingRetrieved = false;

#if SHOW_BORDERS
            // Free the current image for the update
            if (this.m_Image != null)
            {
                m_Image.Dispose();
                m_Image = null;
                this.m_NewData = true;
            }
#endif
        }
        #endregion Data retrieval
    }
}
