using System;
using System.Text.RegularExpressions;
using CarbonTools;
using CarbonTools.Content;
using System.Runtime.CompilerServices;
using System.Drawing;

namespace libGIS
{
    #region CarbonTools GIS raster content
    /// <summary>
    /// Base for one map layer. IsUpToDate and IsBeingRetrieved together decide whether GetData
    /// fetches again and whether Draw reports more changes to come.
    /// </summary>
    public abstract class CarbonToolsContent
    {
        protected CarbonToolsMap m_Map;
        private BravozaSource m_Source;
        private Boolean m_IsUpToDate;
        private Boolean m_IsBeingRetrieved;

        //Abstract methods
        public abstract Boolean IsWebSource();
        public abstract String SourceName();
        public abstract HandlerObject Handler();
        public abstract CarbonToolsModes GetMode();
        public abstract void Abort();
        public abstract BoundingBox GetBoundingBox();
        public abstract void RetrieveData();
        public abstract Boolean Draw(Bitmap bitmap, Int32 rctX0, Int32 rctY0, Int32 rctX1, Int32 rctY1, Int32 width, Int32 height);

        public CarbonToolsContent(CarbonToolsMap map, BravozaSource source)
        {
            this.m_Map = map;
            this.Source = source;
        }

        public BravozaSource Source { get { return this.m_Source; } set { this.m_Source = value; } }
        public Boolean IsUpToDate { get { return this.m_IsUpToDate; } set { this.m_IsUpToDate = value; } }
        public Boolean IsBeingRetrieved { get { return this.m_IsBeingRetrieved; } set { this.m_IsBeingRetrieved = value; } }

        /// <summary>
        /// Returns the text inside the last pair of parentheses, e.g. "Roads (osm_roads)" gives
        /// "osm_roads". A name without an opening parenthesis followed by a closing one comes back
        /// unchanged.
        /// </summary>
        public String GetServerLayerName(String layerName)
        {
            Int32 end = layerName.LastIndexOf(')');
            Int32 start = layerName.LastIndexOf('(');
            if (start == -1 || end < start)
                return layerName;
            else
                return layerName.Substring(start + 1, end - start - 1);
        }

        protected Boolean IsValidUrl(String url)
        {
            // First check that it starts with http:// or https://
            if (!url.ToLower().StartsWith("http://") && !url.ToLower().StartsWith("https://"))
                return false;

            // The prefix check above means the pattern only has to find a run of characters
            // without quotes, angle brackets, spaces or '#'.
            return Regex.IsMatch(url, @"(?<url>((http|https)\://[^'""<> #]+))");
        }

        public Boolean IsVisible()
        {
            return this.m_Source.IsVisible();
        }

        public virtual void SetCRS(String crs) { }
        public virtual void SetLayer(String oldLayer, String newLayer) { }
        public virtual void SetSource(String source) { }
        public virtual Boolean IsSource(String source) { return false; }
        public virtual void SetVersion(String version) { }
        public virtual void SetProxy(String proxy) { }
        public virtual void SetAuthentication(String username, String password) { }
        public virtual void SetLineWidth(Int32 lineWidth) { }
        public virtual void SetLineColor(Int32 lineColor) { }
        public virtual void SetFillColor(Int32 fillColor) { }
        public virtual void SetPointSize(Int32 pointSize) { }
        public virtual void SetPointStyle(PointStyles pointStyle) { }
        public virtual void SetParseMode(ParseModes parseMode) { }
        public virtual void SetImageCoordinates(double x0, double y0, double x1, double y1) { }
        /// <summary>
        /// Writes the new corners straight into the box GetBoundingBox returns, so the source sees
        /// the change without a separate setter.
        /// </summary>
        public virtual void SetBoundingBox(double gisX0, double gisY0, double gisX1, double gisY1)
        {
            // Check if the boundingbox has changed
            BoundingBox oldBoundingBox = GetBoundingBox();
            if (oldBoundingBox.MinX != gisX0) { oldBoundingBox.MinX = gisX0; this.IsUpToDate = false; }
            if (oldBoundingBox.MinY != gisY0) { oldBoundingBox.MinY = gisY0; this.IsUpToDate = false; }
            if (oldBoundingBox.MaxX != gisX1) { oldBoundingBox.MaxX = gisX1; this.IsUpToDate = false; }
            if (oldBoundingBox.MaxY != gisY1) { oldBoundingBox.MaxY = gisY1; this.IsUpToDate = false; }

            // If the boundingbox has changed, update the content
            if (!this.IsUpToDate)
            {
                // First stop the retriever if it refers to an older boundingbox; an aborted
                // request raises no OperationDone, so its pending count is given back here
                if (this.Handler() != null && TestState.IsWorking(this.Handler().State))
                {
                    this.Abort();
                    if (this.IsWebSource())
                        this.m_Map.NumberOfPendingRequests--;
                }
                // Claim the attention if the content is not up to date
                this.IsBeingRetrieved = false;
            }
        }
        public virtual void SetImageSize(Int32 width, Int32 height) { }
        public virtual void SetScaleFactor(Int32 scaleFactor) { }

        public virtual Int32 GetLineWidth() {return 1; }
        public virtual Int32 GetLineColor() { return 0x000000; }
        public virtual Int32 GetFillColor() { return 0x0000FF; }
        public virtual Int32 GetPointSize() { return 10; }
        public virtual PointStyles GetPointStyle() { return PointStyles.POINTSTYLE_CIRCLE1; }
        public virtual ParseModes GetParseMode() { return ParseModes.PARSEMODE_NONE; }

        public virtual void Refresh() { }
        public virtual void InvalidateSource()
        {
            this.IsUpToDate = false;
            Refresh();
        }
        public virtual void ReduceLineWidthForPrinting(Boolean reduceLineWidth) { }
        public virtual void AddLayer(String layerName) { }
        public virtual void ClearLayers() { }
        public virtual void GetCapabilities() { }
        public virtual Int32 LayerCount() { return 1; }
        public virtual void GetLayerExternalName(Int32 layerIndex, ref String layerName) { }

        // Only the web-based sources have background threads
        // All other sources (gpx and ESRI) are simply initiated in the main thread synchronously
        public virtual void GetData(Boolean synchronous)
        {
            // Don't get the data when it is already available
            if (this.IsUpToDate && !this.IsBeingRetrieved)
                return;

            // Avoid redundant calls to the GIS Handlers
            if (this.Handler() != null && TestState.IsWorking(this.Handler().State))
                return;

            if (this.IsWebSource())
                this.m_Map.NumberOfPendingRequests++;

            // A failed start is marked up to date and no longer retrieving so GetData does not retry
            // it on every call, and the pending count taken above is given back.
            try
            {
                // Set before RetrieveData so a handler event raised during the call already sees
                // the retrieval as running.
                this.IsBeingRetrieved = true;

                if (this.Handler() != null)
                    this.Handler().Synchronous = false;
                RetrieveData();
            }
            catch(CarbonToolsException e)
            {
                MessagesLog.Add(e.Message);
                this.IsUpToDate = true;
                this.IsBeingRetrieved = false;
                if (this.IsWebSource())
                    this.m_Map.NumberOfPendingRequests--;
            }
            catch
            {
                MessagesLog.Add("Error retrieving data from " + SourceName());
                this.IsUpToDate = true;
                this.IsBeingRetrieved = false;
                if (this.IsWebSource())
                    this.m_Map.NumberOfPendingRequests--;
            }
        }
    }
    #endregion
}
