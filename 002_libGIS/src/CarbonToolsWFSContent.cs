/*
 * Binds a web feature service to the map's feature content. Setters for address, CRS, layers,
 * proxy, version, credentials and extent change the shared WFS source object and clear IsUpToDate
 * when the next request would differ. RetrieveData then issues a GetFeature through the handler
 * built over that source, and completion and errors arrive through the OperationDone and
 * OperationError subscriptions. GetCapabilities fetches the service's layer list lazily into
 * m_DataCapabilities and keeps it until the address changes; LayerCount and GetLayerExternalName
 * read from that cache.
 */
using System;
using System.IO;
using System.Net;
using System.Xml;
using System.Xml.Schema;
namespace libGIS
{
#pragma warning disable 1591
	internal class CarbonToolsWFSContent :CarbonToolsFeatureContent
	{
		

		/// Cache for source
		private CarbonTools.Content.OGC.WFS.SourceWFS m_SourceWFS;
		
		/// Cache for content retrieval
		private CarbonTools.Content.OGC.WFS.HandlerWFS m_HandlerWFS;

        /// Cache for content retrieval
        private CarbonTools.Content.OGC.Capabilities.DataOGCCapabilities m_DataCapabilities;

		/// Event handler
		private EventHandler                m_OperationDoneHandler;

		/// Event handler
		private EventHandler                m_OperationErrorHandler;
		
		/// <summary>
		/// Version "1.0.0" applies until SetVersion supplies another. Both delegates are kept so
		/// Dispose can detach the same instances.
		/// </summary>
		public CarbonToolsWFSContent(CarbonToolsMap map, BravozaSource source, string crs) : base(map, source)
		{
            m_SourceWFS = new CarbonTools.Content.OGC.WFS.SourceWFS();
            m_HandlerWFS = new CarbonTools.Content.OGC.WFS.HandlerWFS(m_SourceWFS);
            m_DataCapabilities = new CarbonTools.Content.OGC.Capabilities.DataOGCCapabilities();
			m_SourceWFS.BBox = new CarbonTools.BoundingBox(0.0, 0.0, 0.0, 0.0, crs);
			m_SourceWFS.Version = "1.0.0";
			m_OperationDoneHandler = new EventHandler(OnOperationDone);
			m_OperationErrorHandler = new EventHandler(OnOperationError);
			m_HandlerWFS.OperationDone += m_OperationDoneHandler;
			m_HandlerWFS.OperationError += m_OperationErrorHandler;
		}		
		/// <summary>
		/// Aborts any running request first, then releases the loaded features and detaches both
		/// handlers.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			m_HandlerWFS.Abort();
			if(m_HandlerWFS.Data != null)
			{
				m_HandlerWFS.Data.ClearData();
			}
			m_HandlerWFS.OperationDone  -= m_OperationDoneHandler;
			m_HandlerWFS.OperationError -= m_OperationErrorHandler;
		}
		
		~CarbonToolsWFSContent()
		{
			this.Dispose(false);
		}
		
		public override void SetCRS(string crs)
		{
			if(crs == null)
			{
				return;
			}
			// Only a real change of SRS marks the content stale, so setting the same CRS again
			// causes no refetch.
			if(m_SourceWFS.BBox.CRS.GetSRS() != crs)
			{
				m_SourceWFS.BBox.CRS.SetSRS(crs);
				IsUpToDate = false;
			}
		}
		
		/// <summary>
		/// Renames only the first layer whose server name matches the old one, ignoring case. If
		/// none matches, nothing changes and the content stays up to date.
		/// </summary>
		public override void SetLayer(string oldLayer, string newLayer)
		{
			if(oldLayer == null || newLayer == null)
			{
				return;
			}
			int count = m_SourceWFS.Layers.Count;
			string oldServerLayer = this.GetServerLayerName(oldLayer);
			string newServerLayer = this.GetServerLayerName(newLayer);
			for (int i=0; i<count; i++)
			{
				CarbonTools.Content.OGC.WFS.WFSLayerType wfsLayerItem = m_SourceWFS.Layers[i];
				if(wfsLayerItem != null && string.Equals(wfsLayerItem.Name, oldServerLayer, StringComparison.CurrentCultureIgnoreCase))
				{
					wfsLayerItem.Name = newServerLayer;
					IsUpToDate = false;
					return;
				}

			}
		}
		
		public override void SetSource(string source)
		{
			if(source == null || source == String.Empty)
			{
				return;
			}
			if(m_SourceWFS.Address != null && 
				string.Equals(m_SourceWFS.Address.AbsoluteUri, source, StringComparison.CurrentCultureIgnoreCase))
			{
				return;
			}
			if(!IsValidUrl(source))
			{
				return;
			}
				m_SourceWFS.Address = new System.Uri(source);
				// Existing credentials are rebuilt with the new host as their domain, reading the
				// user name and password kept for the Basic scheme.
				if(m_SourceWFS.Credentials != null)
				{
					string username = m_SourceWFS.Credentials.GetCredential(m_SourceWFS.Address, "Basic").UserName;
					string password = m_SourceWFS.Credentials.GetCredential(m_SourceWFS.Address, "Basic").Password;
					m_SourceWFS.Credentials = new System.Net.NetworkCredential(username, password, m_SourceWFS.Address.Host);
				}
				// Clearing the capabilities cache makes the next GetCapabilities fetch the layer
				// list of the new service.
				if(m_DataCapabilities.LayerItems.Count > 0)
				{
					m_DataCapabilities.ClearData();
				}
				IsUpToDate = false;
		}
		
		public override bool IsSource(string source)
		{
			if(source == null)
			{
				return false;
			}
			if(m_SourceWFS.Address != null && 
				string.Equals(m_SourceWFS.Address.AbsoluteUri, source, StringComparison.CurrentCultureIgnoreCase))
			{
				return true;
			}
			return false;
		}
		
		public override void SetProxy(string proxy)
		{
			if(proxy == null)
			{
				return;
			}
			// An empty string means no proxy. The proxy is cleared only when it currently routes
			// the address somewhere else, or when no address is set yet.
			if(proxy.Length > 0)
			{
				try
				{
					m_SourceWFS.Proxy = new WebProxy(new System.Uri(proxy));
				}
				catch (UriFormatException)
				{
					CarbonTools.MessagesLog.Add("Invalid proxy specified for " + Source.Name);
					return;
				}
				IsUpToDate = false;
			}
			else if(m_SourceWFS.Proxy != null && (m_SourceWFS.Address == null || m_SourceWFS.Proxy.GetProxy(m_SourceWFS.Address) != m_SourceWFS.Address))
			{
				m_SourceWFS.Proxy = null;
				IsUpToDate = false;
			}
		}
		
		public override void SetVersion(string version)
		{
			if(version == null)
			{
				return;
			}
			// An empty version keeps the current one.
			if(version.Length > 0)
			{
				m_SourceWFS.Version = version;
				IsUpToDate = false;
			}
		}

		/// <summary>
		/// Null for either argument is ignored. A non-empty user name sets the same credentials on
		/// the service and on any proxy. An empty user name clears both, but only when the source
		/// reports credentials in use.
		/// </summary>
		public override void SetAuthentication(string username, string password)
		{
			if(username == null || password == null)
			{
				return;
			}
			if(username.Length > 0)
			{
				m_SourceWFS.Credentials = new System.Net.NetworkCredential(username, password);
				if(m_SourceWFS.Proxy != null)
				{
					m_SourceWFS.Proxy.Credentials = new System.Net.NetworkCredential(username, password);
				}
				IsUpToDate = false;
			}
			else
			{
				if(m_SourceWFS.CredentialsUsed)
				{
					m_SourceWFS.Credentials = null;
					if(m_SourceWFS.Proxy != null)
					{
						m_SourceWFS.Proxy.Credentials = null;
					}
					IsUpToDate = false;
				}
			}
		}
		
		public override CarbonTools.BoundingBox GetBoundingBox()
		{
			return m_SourceWFS.BBox;
		}
		
		public override void SetBoundingBox(double gisX0, double gisY0, double gisX1, double gisY1)
		{
			CarbonTools.BoundingBox bbox = this.GetBoundingBox();
			// Only growth of the extent marks the content stale. With an old box (0,0,10,10), a
			// new box (2,2,8,8) keeps the cached features, while (-1,0,10,10) forces a refetch;
			// the box is updated either way.
			if(gisX0 < bbox.MinX || gisY0 < bbox.MinY || gisX1 > bbox.MaxX || gisY1 > bbox.MaxY)
			{
				IsUpToDate = false;
			}
			bbox.MinX = gisX0;
			bbox.MinY = gisY0;
			bbox.MaxX = gisX1;
			bbox.MaxY = gisY1;
			// A retrieval for the old extent is cancelled so a fresh one can start; a working one
			// gives its pending count back, since an aborted request raises no OperationDone.
			if(IsUpToDate == false) 
			{
				if(CarbonTools.TestState.IsWorking(m_HandlerWFS.State))
					--m_Map.NumberOfPendingRequests;
				Abort();
				IsBeingRetrieved = false;
			}
		}

		public override void AddLayer(string layerName)
		{
			string serverLayerName = this.GetServerLayerName(layerName);
			// Every call appends a layer and marks the content stale, even when the same layer is
			// already listed.
			m_SourceWFS.Layers.Add(new CarbonTools.Content.OGC.WFS.WFSLayerType(serverLayerName));
			IsUpToDate = false;
		}
		
		public override void ClearLayers()
		{
			// Clearing an already empty list leaves the content up to date.
			if(m_SourceWFS.Layers.Count > 0)
			{
				m_SourceWFS.Layers.Clear();
				IsUpToDate = false;
			}
		}
		
		public override void RetrieveData()
		{
			// A missing address is thrown to the caller; request errors below are only logged.
			if(m_SourceWFS.Address == null)
			{
				throw new CarbonTools.CarbonToolsException("Invalid URL specified for " + Source.Name, null);
			}
			
			// Features are requested with the filter property "GEOMETRY" and with schema use off.
			m_SourceWFS.FilterProperty = "GEOMETRY";
			m_HandlerWFS.UseSchema = false;
            try
            {
                m_HandlerWFS.GetFeature();
            }
            catch (CarbonTools.CarbonToolsException ex)
            {
                 CarbonTools.MessagesLog.Add(ex.Message);
            }
            catch
            {
                CarbonTools.MessagesLog.Add("Error retrieving feature data from " + Source.Name);
            }			
		}
		
		public override void GetCapabilities()
		{
			if(m_SourceWFS.Address == null)
			{
				CarbonTools.MessagesLog.Add("Invalid URL specified for " + Source.Name);
				return;
			}
			
			// A non-empty layer list counts as already fetched; an empty result is fetched again
			// on the next call.
			if(m_DataCapabilities.LayerItems.Count > 0)
			{
				return;
			}
			
            // The capabilities request reuses the feature source's address, proxy, credentials,
            // extent and version, so it reaches the service the same way.
            CarbonTools.Content.OGC.Capabilities.SourceOGCCapabilities sourceCap = new CarbonTools.Content.OGC.Capabilities.SourceOGCCapabilities();
			sourceCap.Address = m_SourceWFS.Address;
			sourceCap.Proxy = m_SourceWFS.Proxy;
			sourceCap.Credentials = m_SourceWFS.Credentials;
			sourceCap.BBox = m_SourceWFS.BBox;
			sourceCap.Version = m_SourceWFS.Version;
			sourceCap.ServiceType = CarbonTools.Content.OGC.OGCServiceTypes.SERVICETYPE_WFS;
			
			CarbonTools.Content.OGC.Capabilities.HandlerOGCCapabilities handlerCap = new CarbonTools.Content.OGC.Capabilities.HandlerOGCCapabilities();
			handlerCap.Source = sourceCap;
			XmlDocument doc;
			try
			{
				doc = handlerCap.GetCapabilitiesXML();
			}
            catch (CarbonTools.CarbonToolsException ex)
            {
                CarbonTools.MessagesLog.Add(ex.Message);
                return;
            }
            catch
			{
				CarbonTools.MessagesLog.Add("Error retrieving layer information from " + sourceCap.Address.Host);
				return;
			}
			MemoryStream stream = new MemoryStream();
			doc.Save(stream);
			// Save leaves the stream at its end, so it is rewound before the parser reads it.
			stream.Seek(0, SeekOrigin.Begin);
			try
			{
                CarbonTools.Content.OGC.Capabilities.Parser.Parse(stream, m_DataCapabilities);
			}
			catch
			{
				CarbonTools.MessagesLog.Add("Error parsing layer information from " + m_SourceWFS.Address.Host);
			}
			stream.Close();			
		}

		/// <summary>
		/// The first call may trigger a capabilities request over the network; the count is 0 when
		/// that fetch fails.
		/// </summary>
		public override int LayerCount()
		{
			this.GetCapabilities();
			return m_DataCapabilities.LayerItems.Count;
		}
		
		public override void GetLayerExternalName(int index, ref string name)
		{
			this.GetCapabilities();

			// An out-of-range index leaves name unchanged.
			if(index < 0 || index >= m_DataCapabilities.LayerItems.Count)
			{
				return;
			}
			
            CarbonTools.Content.OGC.Capabilities.LayerItem layerInfo = m_DataCapabilities.LayerItems[index];
			string layerTitle = layerInfo.Title;
			string layerName = layerInfo.Name;
			// Example: title "Roads" with name "topp:roads" gives "Roads (topp:roads)". A title
			// equal to the name, ignoring case, gives just the name, and an empty name gives "".
			if(layerName.Length == 0)
			{
				name = "";
			}
			else if(!string.Equals(layerTitle, layerName, StringComparison.CurrentCultureIgnoreCase))
			{
				name = string.Format("{0} ({1})", layerTitle, layerName);
			}
			else
			{
				name = layerName;
			}
		}
		
		public override bool IsWebSource()
		{
			return true;
		}
		
		/// <summary>
		/// Requires an address to be set, and returns only its host part.
		/// </summary>
		public override string SourceName()
		{
			return m_SourceWFS.Address.Host;
		}
		
		public override CarbonTools.Content.HandlerObject Handler()
		{
			return m_HandlerWFS;
		}
		
		public override CarbonToolsModes GetMode()
		{
			return CarbonToolsModes.CARBONTOOLS_MODE_WFS;
		}
	}	
#pragma warning restore 1591
}
