using System;
using System.Drawing;
using System.Net;
using System.Runtime.CompilerServices;

using CarbonTools;
using CarbonTools.Content;
using CarbonTools.Content.OGC;
using CarbonTools.Content.OGC.WMS;
using CarbonTools.Content.OGC.Capabilities;
using CarbonTools.Drawing;

namespace libGIS
{
    internal class CarbonToolsWMSContent : CarbonToolsImageContent
    {
        /// <summary>
        /// Shared with m_HandlerWMS, which was built over it, so changes to address, layers, size
        /// or box here shape the next GetMap request.
        /// </summary>
        private SourceWMS m_SourceWMS = null;
        private HandlerWMS m_HandlerWMS = null;
        /// <summary>
        /// Owns the capabilities result that LayerCount and GetLayerExternalName read.
        /// </summary>
        private HandlerOGCCapabilities m_HandlerCapabilities = null;
        /// <summary>
        /// The delegates are stored so Dispose can remove the same instances it added.
        /// </summary>
        private EventHandler m_OperationDoneHandler;
        private EventHandler m_OperationErrorHandler;
        private Image m_Image;

        public CarbonToolsWMSContent(CarbonToolsMap map, BravozaSource source, string crs)
            : base(map, source)
        {
            m_SourceWMS = new SourceWMS();
            m_HandlerWMS = new HandlerWMS(m_SourceWMS);
            m_HandlerCapabilities = new HandlerOGCCapabilities();
            m_SourceWMS.BBox = new BoundingBox(0.0, 0.0, 0.0, 0.0, crs);
            // Used unless SetVersion gives a non-empty version.
            m_SourceWMS.Version = "1.1.1";
            m_OperationDoneHandler = this.OnOperationDone;
            m_OperationErrorHandler = this.OnOperationError;
            m_Image = null;
            m_HandlerWMS.OperationDone += m_OperationDoneHandler;
            m_HandlerWMS.OperationError += m_OperationErrorHandler;
        }

        protected virtual void Dispose(bool disposing)
        {
            m_HandlerWMS.Abort();
            m_HandlerWMS.Dispose();
            m_HandlerWMS.OperationDone -= m_OperationDoneHandler;
            m_HandlerWMS.OperationError -= m_OperationErrorHandler;
            if (m_Image != null) m_Image.Dispose();
            m_Image = null;
        }

        ~CarbonToolsWMSContent()
        {
            this.Dispose(false);
        }

        public override Image Image()
        {
            return m_Image;
        }

        public void OnOperationError(object sender, EventArgs e)
        {
            IsBeingRetrieved = false;
        }

        /// <summary>
        /// Synchronized serializes calls on this instance, including the direct call from
        /// RetrieveData, so m_Image and the pending count are not updated by two completions at
        /// once.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void OnOperationDone(object sender, EventArgs e)
        {
            IsUpToDate = true;
            IsBeingRetrieved = false;
            --m_Map.NumberOfPendingRequests;
            // The raster is cloned so this object owns its own image apart from the handler's
            // data, which RetrieveData may clear; the previous image is disposed first.
            if (m_HandlerWMS.Data != null && m_HandlerWMS.Data.HasData()) {
                DataRaster data = m_HandlerWMS.Data as DataRaster;
                if (m_Image != null) m_Image.Dispose();
                m_Image = data.Map.Clone() as Image;
            }
            // The extent is recorded even when no data came back, so the image coordinates always
            // follow the last requested box.
            BoundingBox bbox = m_SourceWMS.BBox;
            ImageGisX0 = bbox.MinX;
            ImageGisY0 = bbox.MinY;
            ImageGisX1 = bbox.MaxX;
            ImageGisY1 = bbox.MaxY;
            m_Map.InvalidateGISWindow();
        }

        public override void SetCRS(string crs)
        {
            if (crs == null) return;
            // Only a real change of SRS marks the content stale.
            if (m_SourceWMS.BBox.CRS.GetSRS() != crs) {
                m_SourceWMS.BBox.CRS.SetSRS(crs);
                IsUpToDate = false;
            }
        }

        public override void SetLayer(string oldLayer, string newLayer)
        {
            if (oldLayer == null || newLayer == null) return;
            int count = m_SourceWMS.Layers.Count;
            // Both names go through GetServerLayerName before matching, so callers pass the same
            // names they gave AddLayer.
            string oldServerLayerName = GetServerLayerName(oldLayer);
            string newServerLayerName = GetServerLayerName(newLayer);
            // Only the first case-insensitive match is renamed; if no layer matches, nothing
            // changes and the content stays up to date.
            for (int i = 0; i < count; ++i) {
                WMSLayerType layer = m_SourceWMS.Layers[i];
                if (layer == null) continue;
                if (String.Equals(layer.Name, oldServerLayerName, StringComparison.CurrentCultureIgnoreCase)) {
                    layer.Name = newServerLayerName;
                    IsUpToDate = false;
                    return;
                }
            }
        }

        public override void SetSource(string source)
        {
            if (source == null || source == String.Empty) return;
            // The same address, compared without regard to case, is ignored so no refetch is
            // forced and cached capabilities are kept.
            if (m_SourceWMS.Address != null && String.Equals(m_SourceWMS.Address.AbsoluteUri, source, StringComparison.CurrentCultureIgnoreCase)) {
                return;
            }
            // An invalid URL is dropped silently and the old address stays in use.
            if (!IsValidUrl(source)) return;

            m_SourceWMS.Address = new Uri(source);
            // Stored Basic credentials are rebuilt with the new host as domain, keeping the same
            // user name and password.
            if (m_SourceWMS.Credentials != null) {
                string user = m_SourceWMS.Credentials.GetCredential(m_SourceWMS.Address, "Basic").UserName;
                string pwd = m_SourceWMS.Credentials.GetCredential(m_SourceWMS.Address, "Basic").Password;
                m_SourceWMS.Credentials = new NetworkCredential(user, pwd, m_SourceWMS.Address.Host);
            }
            // Cached capabilities belong to the old server, so they are cleared to make the next
            // GetCapabilities fetch again.
            DataOGCCapabilities data = m_HandlerCapabilities.Data as DataOGCCapabilities;
            if (data != null && data.LayerItems.Count > 0) {
                data.ClearData();
            }
            IsUpToDate = false;
        }

        public override bool IsSource(string source)
        {
            if (source == null || source == String.Empty) return false;
            if (m_SourceWMS.Address != null && String.Equals(m_SourceWMS.Address.AbsoluteUri, source, StringComparison.CurrentCultureIgnoreCase)) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// A null proxy is ignored. An empty string removes a proxy only when one is actually
        /// routing this address (GetProxy returns a different URI) or no address is set yet.
        /// </summary>
        public override void SetProxy(string proxy)
        {
            if (proxy == null) return;
            if (proxy.Length > 0) {
                try {
                    // A malformed proxy URI is logged and the old proxy is kept, without marking
                    // the content stale.
                    m_SourceWMS.Proxy = new WebProxy(new Uri(proxy));
                } catch (UriFormatException) {
                    MessagesLog.Add("Invalid proxy specified for " + Source.Name);
                    return;
                }
                IsUpToDate = false;
            } else if (m_SourceWMS.Proxy != null && (m_SourceWMS.Address == null || m_SourceWMS.Proxy.GetProxy(m_SourceWMS.Address) != m_SourceWMS.Address)) {
                m_SourceWMS.Proxy = null;
                IsUpToDate = false;
            }
        }

        public override void SetVersion(string version)
        {
            if (version == null) return;
            if (version.Length > 0) {
                m_SourceWMS.Version = version;
                IsUpToDate = false;
            }
        }

        public override void SetAuthentication(string username, string password)
        {
            // A null argument is ignored. A non-empty user name sets the same credentials on the
            // server and on any proxy. An empty user name clears both, but only when credentials
            // were in use.
            if (username == null || password == null) return;
            if (username.Length > 0) {
                m_SourceWMS.Credentials = new NetworkCredential(username, password);
                if (m_SourceWMS.Proxy != null) {
                    m_SourceWMS.Proxy.Credentials = new NetworkCredential(username, password);
                }
                IsUpToDate = false;
            } else if (m_SourceWMS.CredentialsUsed) {
                m_SourceWMS.Credentials = null;
                if (m_SourceWMS.Proxy != null) {
                    m_SourceWMS.Proxy.Credentials = null;
                }
                IsUpToDate = false;
            }
        }

        public override BoundingBox GetBoundingBox()
        {
            return m_SourceWMS.BBox;
        }

        public override void SetImageSize(int width, int height)
        {
            // Changing width or height marks the content stale. Any request still running is
            // aborted, since its image would be the old size.
            bool resetImage = false;
            if (m_SourceWMS.Width != width) {
                m_SourceWMS.Width = width;
                IsUpToDate = false;
                resetImage = true;
            }
            if (m_SourceWMS.Height != height) {
                m_SourceWMS.Height = height;
                IsUpToDate = false;
                resetImage = true;
            }
            if (resetImage) {
                if (TestState.IsWorking(m_HandlerWMS.State)) {
                    m_HandlerWMS.Abort();
                    // The aborted request is taken off the map's count of outstanding requests
                    // here.
                    --m_Map.NumberOfPendingRequests;
                }
                IsBeingRetrieved = false;
            }
        }

        public override bool IsWebSource()
        {
            return true;
        }

        public override string SourceName()
        {
            // The host name identifies this source in log messages.
            return m_SourceWMS.Address.Host;
        }

        public override HandlerObject Handler()
        {
            return m_HandlerWMS;
        }

        public override CarbonToolsModes GetMode()
        {
            return CarbonToolsModes.CARBONTOOLS_MODE_WMS;
        }

        public override void Abort()
        {
            m_HandlerWMS.Abort();
        }

        public override void AddLayer(string layerName)
        {
            if (layerName == null) return;
            string serverLayerName = GetServerLayerName(layerName);
            // The layer is added with an empty second argument.
            m_SourceWMS.Layers.Add(new WMSLayerType(serverLayerName, ""));
            IsUpToDate = false;
        }

        public override void ClearLayers()
        {
            if (m_SourceWMS.Layers.Count == 0) return;
            m_SourceWMS.Layers.Clear();
            IsUpToDate = false;
        }

        public override void RetrieveData()
        {
            // Unlike GetCapabilities, a missing address throws here instead of only logging.
            if (m_SourceWMS.Address == null) {
                throw new CarbonToolsException("Invalid URL specified for " + Source.Name, null);
            }
            try {
                // With no layers, no request is made. The image and the handler's data are cleared
                // and the completion handler runs directly, so flags, pending count, extent and
                // redraw follow the normal path.
                if (m_SourceWMS.Layers.Count == 0) {
                    // The last answer's data goes too, else completion would take its image again.
                    if (m_Image != null) m_Image.Dispose();
                    m_Image = null;
                    if (m_HandlerWMS.Data != null) m_HandlerWMS.Data.ClearData();
                    OnOperationDone(null, null);
                } else {
                    // The result or failure arrives through OnOperationDone or OnOperationError,
                    // which the constructor attached.
                    m_HandlerWMS.GetMap();
                }
            } catch (CarbonToolsException e) {
                // Library exceptions are logged with their own message; any other exception gets a
                // generic message.
                MessagesLog.Add(e.Message);
            } catch {
                MessagesLog.Add("Error retrieving map from " + m_SourceWMS.Address.Host);
            }
        }

        public override void GetCapabilities()
        {
            if (m_SourceWMS.Address == null) {
                MessagesLog.Add("Invalid URL specified for " + Source.Name);
                return;
            }
            DataOGCCapabilities data = m_HandlerCapabilities.Data as DataOGCCapabilities;
            // Once a capabilities result holds layers, no new request is made; only SetSource
            // clears it.
            if (data != null && data.LayerItems.Count > 0) return;
            // The capabilities request copies address, proxy, credentials and version from the map
            // source, so it reaches the same server the same way.
            SourceOGCCapabilities src = new SourceOGCCapabilities();
            src.Address = m_SourceWMS.Address;
            src.Proxy = m_SourceWMS.Proxy;
            src.Credentials = m_SourceWMS.Credentials;
            src.Version = m_SourceWMS.Version;
            src.ServiceType = OGCServiceTypes.WMS;
            m_HandlerCapabilities.Source = src;
            try {
                m_HandlerCapabilities.GetCapabilities();
            } catch (CarbonToolsException e) {
                MessagesLog.Add(e.Message);
            } catch {
                MessagesLog.Add("Error retrieving layers from " + src.Address.Host);
            }
        }

        /// <summary>
        /// This call triggers GetCapabilities itself. A failed fetch leaves Data without a
        /// capabilities result, and then this gives 0.
        /// </summary>
        public override int LayerCount()
        {
            GetCapabilities();
            DataOGCCapabilities data = m_HandlerCapabilities.Data as DataOGCCapabilities;
            return data == null ? 0 : data.LayerItems.Count;
        }

        public override void GetLayerExternalName(int index, ref string name)
        {
            GetCapabilities();
            DataOGCCapabilities data = m_HandlerCapabilities.Data as DataOGCCapabilities;
            // Without data, or with an index out of range, name is left as the caller passed it.
            if (data == null || index < 0 || index >= data.LayerItems.Count) return;
            LayerItem item = data.LayerItems[index];
            string lbl = item.Title;
            string svr = item.Name;
            // For title "Main roads" and name "roads" the result is "Main roads (roads)". Title
            // "Roads" and name "roads" match when case is ignored, giving "roads". An empty server
            // name gives "".
            if (svr == null || svr.Length == 0) {
                name = "";
            } else if (!String.Equals(lbl, svr, StringComparison.CurrentCultureIgnoreCase)) {
                name = String.Format("{0} ({1})", lbl, svr);
            } else {
                name = svr;
            }
        }
    }
}
