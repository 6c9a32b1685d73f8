/*
 * Looks up the coordinates of a free-text address through a web geocoding search service.
 * GeoFindCoordinates stores the email and service address, starts a worker thread through
 * FindAddress, and blocks on an AutoResetEvent. The worker runs GeoCode, which posts the query via
 * DoSearchRequest and reads lat and lon from the first place element of the XML reply. It then
 * stores the result in _Latitude and _Longitude and signals the event through OnGeocodingDone or
 * OnGeocodingError. NaN coordinates mark failure, which the caller turns into return code 1.
 */
using System;
using System.Threading;
using System.Globalization;
using System.IO;
using System.Net;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.XPath;
namespace libGIS
{
#pragma warning disable 1591
	internal class  CarbonToolsGeoCoding
	{
		/// <summary>
		/// The worker signals this on both success and failure, and GeoFindCoordinates waits on it,
		/// so every path through the worker must end in a Set or the caller stays blocked.
		/// </summary>
		private AutoResetEvent _AutoResetEvent;
		private Thread geoCoderThreadCaller;

		/// <summary>
		/// NaN means no result; these fields carry the worker's answer back to the waiting caller.
		/// </summary>
		private double _Latitude = System.Double.NaN; 
		private double _Longitude = System.Double.NaN;
		private string _ErrorMessage = String.Empty;	

	    private string _Email = String.Empty;
	    private string _Address = string.Empty;
		private string _Url = string.Empty;
		
		/// <summary>
		/// A fixed en-US number format, so a reply value such as "48.8566" parses with a dot as the
		/// decimal separator whatever the current culture is.
		/// </summary>
		private static System.Globalization.NumberFormatInfo nfi = new CultureInfo("en-US", false).NumberFormat;
		private static string _DefaultUrl = "http://nominatim.openstreetmap.org";

		private object geoCoderLock = new object();

		public CarbonToolsGeoCoding()
		{
			_AutoResetEvent = new System.Threading.AutoResetEvent(false);
		}

		/// <summary>
		/// Start looking up for an address
		/// </summary>
		private void FindAddress(string address)
		{
			lock(geoCoderLock)
			{
				_Address = address;
				// The new thread reads the _Address stored just above.
				geoCoderThreadCaller = new System.Threading.Thread(new System.Threading.ThreadStart(GeoCoderThread));
				geoCoderThreadCaller.Start();
			}
		}

		/// <summary>
		/// Thread that does the actual find
		/// </summary>
		private void GeoCoderThread()
		{
			try
			{
				double lat, lon;

				lock(this)
				{
					if (this.GeoCode(_Address, out lat, out lon))
					{
						_Latitude = lat;
						_Longitude = lon;
						this.OnGeocodingDone( System.EventArgs.Empty );	
					}
					else
					{
                        	_Latitude = System.Double.NaN; 
				            _Longitude = System.Double.NaN;
						    this.OnGeocodingError( System.EventArgs.Empty );
					}
                 
				}


			}
			catch(Exception exc)
			{
                // Any exception still signals the event through OnGeocodingError, so the waiting
                // caller is released with NaN coordinates.
                _Latitude = System.Double.NaN; 
				_Longitude = System.Double.NaN;
				this.OnGeocodingError( System.EventArgs.Empty );
				CarbonTools.MessagesLog.Add("Error geocoding address (Exception = " + exc.Message + ").");
				// keep the message for external debugging
				_ErrorMessage = exc.Message;
			}

		}

	    private bool GeoCode(string Address, out double Latitude, out double Longitude)
	    {
	        // The outputs stay NaN unless both attributes are found and parsed.
	        Latitude = double.NaN;
	        Longitude = double.NaN;

	        var response = string.Empty;

	        try
	        {
	            response = DoSearchRequest(Address);
	        }
	        catch (Exception ex)
	        {
	            _Latitude = System.Double.NaN;
	            _Longitude = System.Double.NaN;
	            CarbonTools.MessagesLog.Add("Error geocoding address (Exception = " + ex.Message + ").");
	            _ErrorMessage = ex.Message;
	            return false;
	        }

	        if (response == null || response == string.Empty)
	        {
	            _ErrorMessage = "No valid response recieved from gecoding service";
	            return false;
	        }

	        var doc = new XmlDocument();
	        // DTD processing is prohibited and no resolver is set, so a reply containing a DTD
	        // fails to load and external resources are not fetched; that exception reaches the
	        // worker's catch.
	        doc.XmlResolver = null;
	        //xml is a string with the response from geocoding service
			var xmlSettings = new XmlReaderSettings();
			xmlSettings.ProhibitDtd = true;
	        xmlSettings.XmlResolver = null;

	        using (StringReader stringReader = new StringReader(response))
	        {
	            using (XmlReader xr = XmlReader.Create(stringReader, xmlSettings))
	            {
	                doc.Load(xr);
	            }
	        }

	        var nav = doc.CreateNavigator();
	        const string ns = "";
	        // Only the first place element in the empty namespace is used, even when the reply
	        // lists several matches.
	        var placeFound = nav.MoveToFollowing("place", ns);

	        if (!placeFound)
	        {
	            _ErrorMessage = "The server cannot find this address. Please check the address format (see the documentation for details).";
	            return false;
	        }

	        var lat = nav.GetAttribute("lat", ns);
	        var lon = nav.GetAttribute("lon", ns);

	        // GetAttribute returns an empty string for a missing attribute, so an absent lat or
	        // lon is caught here. A malformed number still throws from Double.Parse and ends in
	        // the worker's catch.
	        if (lat == string.Empty || lon == string.Empty)
	        {
	            _ErrorMessage = "Error parsing response";
	            return false;
	        }

	        Latitude = Double.Parse(lat, nfi);
	        Longitude = Double.Parse(lon, nfi);
	        return true;
	    }

	    private string DoSearchRequest(string address)
	    {
	        HttpWebRequest httpWebRequest = null;
	        HttpWebResponse httpWebResponse = null;

	        // Example: the address "1 Main St" gives
	        // "q=1%20Main%20St&format=xml&addressdetails=0", followed by "&email=" and the escaped
	        // email when one is set. A null address is sent as an empty query.
	        var paramValues = string.Format("q={0}&format=xml&addressdetails=0", Uri.EscapeDataString(address ?? string.Empty));

	        if (_Email != string.Empty)
	        {
	            paramValues = string.Format("{0}&email={1}", paramValues, Uri.EscapeDataString(_Email));
	        }

	        // The parameters are sent both in the URL query and in the POST body. An empty _Url
	        // falls back to the default service address.
	        httpWebRequest = (HttpWebRequest) WebRequest.Create(string.Format("{0}/search?{1}", (_Url == string.Empty) ? _DefaultUrl : _Url, paramValues));

	        httpWebRequest.Method = "POST";

	        if (httpWebRequest.Method == "POST")
	        {
	            // After escaping, the parameters are plain ASCII, so their character count equals
	            // the byte count the writer sends below.
	            httpWebRequest.ContentLength = paramValues.Length;
	        }

	        httpWebRequest.UserAgent = "Mozilla/4.0 OpenStreetMap API (compatible; MSIE 6.0; Windows NT 5.1)";
	        httpWebRequest.Timeout = 30000;
	        httpWebRequest.KeepAlive = false;
	        httpWebRequest.ContentType = "application/x-www-form-urlencoded";

	        var streamWriter = new System.IO.StreamWriter(httpWebRequest.GetRequestStream());
	        streamWriter.Write(paramValues);
	        streamWriter.Close();

	        try
	        {
				httpWebResponse = (HttpWebResponse) httpWebRequest.GetResponse();
			}
			catch (WebException alt_exception)
			{
				// A protocol error is rethrown with its numeric status and description, e.g. "HTTP
				// Error 404, Not Found". Other failures keep their original message, and the
				// caught exception is kept as the inner one.
				if (alt_exception.Status == WebExceptionStatus.ProtocolError)
				{
					using (HttpWebResponse errorResp = (HttpWebResponse)alt_exception.Response)
					{
						if (errorResp != null)
						{
							throw new WebException(string.Format("HTTP Error {0}, {1}", (int)errorResp.StatusCode, errorResp.StatusDescription), alt_exception);
						}
						else
						{
							throw new WebException(string.Format("{0}", alt_exception.Message), alt_exception);
						}
					}
				}
				else
				{
					 throw new WebException(string.Format("{0}", alt_exception.Message), alt_exception);
				}
			}

	        var stringResult = string.Empty;
	        if (httpWebResponse != null)
	        {
	            using (System.IO.StreamReader streamReader =
	                new System.IO.StreamReader(httpWebResponse.GetResponseStream()))
	            {
	                stringResult = streamReader.ReadToEnd();
	            }
	        }
	        return stringResult;
	    }		
		
		protected virtual void OnGeocodingDone(System.EventArgs e)
		{
			_AutoResetEvent.Set();
		}
		/// <summary>
		/// Logs the last stored error message, or a generic one when none is stored, then releases
		/// the waiting caller.
		/// </summary>
		protected virtual void OnGeocodingError(System.EventArgs e)
		{
			if (_ErrorMessage != String.Empty)
				CarbonTools.MessagesLog.Add(_ErrorMessage);
			else
				CarbonTools.MessagesLog.Add("Error retrieving coordinates");
			_AutoResetEvent.Set();
		}
		
		/// <summary>
		/// Returns 0 and fills latitude and longitude on success. On failure it returns 1 with both
		/// left at 0. An empty email is replaced by a built-in contact address, and an empty url
		/// selects the default service.
		/// </summary>
		public int GeoFindCoordinates(string address, ref double latitude, ref double longitude, string email, string url)
		{
            if (email != String.Empty && email.Length != 0)
                _Email = email;
            else
                _Email = "gissupport@example.com";

			if (url != String.Empty && url.Length != 0)
				_Url = url;
			else
				_Url = String.Empty;

			latitude = 0;
			longitude = 0;
			try
			{
				this.FindAddress(address);
				// Waits without a timeout of its own; only the 30-second request timeout in
				// DoSearchRequest bounds how long the worker takes.
				_AutoResetEvent.WaitOne();
				
                if (System.Double.IsNaN(_Latitude) || System.Double.IsNaN(_Longitude))
                {
                    CarbonTools.MessagesLog.Add("Unable to obtain coordinates");
                    return 1;
                }
				
                latitude = _Latitude;
				longitude = _Longitude;
                return 0;
	        }
			catch(CarbonTools.CarbonToolsException ex)
			{
				CarbonTools.MessagesLog.Add(ex.Message);
				return 1;
			}
			catch
			{
				CarbonTools.MessagesLog.Add("Unable to obtain coordinates");
				return 1;
			}
		}
	}	
#pragma warning restore 1591
}
