#define SHOW_BORDERS
using System;
using System.Drawing.Imaging;
using System.Threading;
using CarbonTools;
using CarbonTools.Content;
using System.Net;

namespace libGIS
{
    class CarbonToolsOpenStreetContent : CarbonToolsTiledContent
    {
        private CarbonTools.Content.OpenStreet.SourceOpenStreet m_SourceOpenStreet;
        private CarbonTools.Content.OpenStreet.HandlerOpenStreet m_HandlerOpenStreet;
        private Uri m_DefaultAddress;

        public CarbonToolsOpenStreetContent(CarbonToolsMap map, BravozaSource source, String crs)
            : base(map, source)
        {
            this.m_SourceOpenStreet = new CarbonTools.Content.OpenStreet.SourceOpenStreet();
            m_DefaultAddress = this.m_SourceOpenStreet.Address;
            this.m_HandlerOpenStreet = new CarbonTools.Content.OpenStreet.HandlerOpenStreet(this.m_SourceOpenStreet, 1000, DynamicCacheExpiryStrategy.VisualAndDistance, 0.99f);

            m_SourceOpenStreet.BBox = new BoundingBox(0, 0, 0, 0, crs);

            // Configure Handler
            this.m_HandlerOpenStreet.Synchronous = false;
            this.m_HandlerOpenStreet.ContentReady += this.m_ContentReadyHandler;
            this.m_HandlerOpenStreet.OperationDone += this.m_OperationDoneHandler;
            this.m_HandlerOpenStreet.OperationError += this.m_OperationErrorHandler;
            this.m_HandlerOpenStreet.ProgressChanged += this.m_ProgressChangedHandler;
            this.m_HandlerOpenStreet.Timeout = 20000;
        }

        protected override void Dispose(Boolean disposing)
        {
            // Dispose the GIS Handler, since a lot of PInvoke calls are involved
            this.m_HandlerOpenStreet.Abort();
            this.m_HandlerOpenStreet.Dispose();
            this.m_HandlerOpenStreet.ContentReady -= this.m_ContentReadyHandler;
            this.m_HandlerOpenStreet.OperationDone -= this.m_OperationDoneHandler;
            this.m_HandlerOpenStreet.OperationError -= this.m_OperationErrorHandler;
            this.m_HandlerOpenStreet.ProgressChanged -= this.m_ProgressChangedHandler;
            
            // Free resources used by GUI
            if (m_Image != null)
                this.m_Image.Dispose();
            m_Image = null;
        }

        #region General properties
        public override void SetSource(String source)
        {
            if (this.m_SourceOpenStreet.Address != null && String.Equals(this.m_SourceOpenStreet.Address.AbsoluteUri, source, StringComparison.CurrentCultureIgnoreCase))
                return;

            if (source == null || source == String.Empty)
                this.m_SourceOpenStreet.Address = m_DefaultAddress;
            else if (!IsValidUrl(source))
                return;
            else
                this.m_SourceOpenStreet.Address = new Uri(source);
            if (this.m_SourceOpenStreet.Credentials != null)
            {
                String username = this.m_SourceOpenStreet.Credentials.GetCredential(this.m_SourceOpenStreet.Address, "Basic").UserName;
                String password = this.m_SourceOpenStreet.Credentials.GetCredential(this.m_SourceOpenStreet.Address, "Basic").Password;
                this.m_SourceOpenStreet.Credentials = new NetworkCredential(username, password, this.m_SourceOpenStreet.Address.Host);
            }
            this.IsUpToDate = false;
        }

        public override Int32 Width { get { return this.m_SourceOpenStreet.Width; } set { this.m_SourceOpenStreet.Width = value; } }
        public override Int32 Height { get { return this.m_SourceOpenStreet.Height; } set { this.m_SourceOpenStreet.Height = value; } }

        public override void SetProxy(String proxy)
        {
            if (proxy == null)
                return;

            if (proxy.Length > 0)
            {
                try
                {
                    this.m_SourceOpenStreet.Proxy = new WebProxy(new Uri(proxy));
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
                if (this.m_SourceOpenStreet.Proxy != null && this.m_SourceOpenStreet.Proxy.GetProxy(this.m_SourceOpenStreet.Address) != this.m_SourceOpenStreet.Address)
                {
                    this.m_SourceOpenStreet.Proxy = null;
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
                this.m_SourceOpenStreet.Credentials = new NetworkCredential(username, password);
                if (this.m_SourceOpenStreet.Proxy != null)
                    this.m_SourceOpenStreet.Proxy.Credentials = new NetworkCredential(username, password);
                this.IsUpToDate = false;
            }
            else
            {
                if (this.m_SourceOpenStreet.Credentials != null)
                {
                    this.m_SourceOpenStreet.Credentials = null;
                    if (this.m_SourceOpenStreet.Proxy != null)
                        this.m_SourceOpenStreet.Proxy.Credentials = null;
                    this.IsUpToDate = false;
                }
            }
        }

        public override CarbonTools.BoundingBox GetBoundingBox()
        {
            return this.m_SourceOpenStreet.BBox;
        }
        #endregion General properties

        #region GetCapabilities

        public override String SourceName()
        {
            return "OpenStreetMap";
        }

        public override CarbonTools.Content.HandlerObject Handler()
        {
            return this.m_HandlerOpenStreet;
        }

        public override CarbonToolsModes GetMode()
        {
            return CarbonToolsModes.CARBONTOOLS_MODE_OPENSTREET;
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
            Double bboxSize = this.m_SourceOpenStreet.BBox.Width; 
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
            if ( this.m_SourceOpenStreet.BBox.Width == 0 || this.m_SourceOpenStreet.BBox.Height == 0 )
                return;

            // Avoid redundant calls to OnOperationDone
            this.m_HandlerOpenStreet.Abort();

            // Determine the best ZoomLevel for this BoundingBox
            this.m_SourceOpenStreet.ZoomLevel = GetBestZoomLevel();
            this.m_AllDataReceived = false;
            this.m_ProgressPercentage = 0;
            this.m_Map.NumberOfPendingRequests = 1;
            
            this.m_HandlerOpenStreet.Refresh();
            this.IsBeingRetrieved = false;

#if SHOW_BORDERS
            // Free the current image for the update
            if (this.m_Image != null)
            {
                this.m_Image.Dispose();
                this.m_Image = null;
                this.m_NewData = true;
            }
#endif
        }
        #endregion Data retrieval
    }
}
