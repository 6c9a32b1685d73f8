/*
 * Keeps the user-facing model of a map, made of named sources and named layers, and turns it into
 * a CarbonToolsMap that fetches and draws the data. Edits through the Set and Add methods change
 * the model, then either forward a style value straight to the CarbonToolsMap or raise the
 * REBUILD_ALL status bit. Draw and Print first call UpdateCarbonToolsMap, which, when that bit is
 * set, drops the cached bitmap and rebuilds the CarbonToolsMap from the layer list in order. Draw
 * paints into a device context, caches the last up-to-date image and shows a notice while requests
 * are pending. Messages gathered in CarbonTools.MessagesLog are read back through the error log
 * methods.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Drawing;

namespace libGIS
{
    public class BravozaMap
    {
        /// <summary>
        /// Status bits combined in m_Status; each constant is a distinct power of two, so several
        /// can be held at once.
        /// </summary>
        public static int ALL_SOURCES_UP_TO_DATE = 1 << 0;
        public static int ALL_SOURCES_OUT_OF_DATE = 1 << 1;
        public static int INVALIDATE = 1 << 2;
        public static int REBUILD_ALL = 1 << 3;
        public static int INITIAL_IMAGE = 1 << 4;
        public static int BOUNDING_BOX_CHANGED = 1 << 5;
        public static int CLEAR_CACHED_IMAGE = 1 << 6;
        /// <summary>
        /// Bit set of the status constants above; the constructor starts it at INITIAL_IMAGE,
        /// ALL_SOURCES_OUT_OF_DATE and REBUILD_ALL.
        /// </summary>
        private int m_Status;
        /// <summary>
        /// Together with m_ShowWarning decides whether Draw paints the warning icon; it starts
        /// true.
        /// </summary>
        private bool m_IsDeveloper;
        /// <summary>
        /// Raised when GetErrorMessage hands out a message and cleared by each Rebuild.
        /// </summary>
        private bool m_ShowWarning;


        /// <summary>
        /// Win32 call used by InvalidateGISWindow to request a repaint; a zero rectangle pointer
        /// means the whole client area.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern int InvalidateRect(
            IntPtr hwnd, // handle to window or control to update
            IntPtr lpRect, // pointer to struct coords for upd. rect.
            bool bErase
            );
        [DllImport("user32.dll")]
        public static extern int FillRect(
            IntPtr hwnd, // Handle to window or control
            IntPtr lpRect, // pointer to struct coords for upd. rect
            IntPtr hbrush // handle to brush
            );

        /// <summary>
        /// Rendering map rebuilt from m_Sources and m_Layers; the style setters also update it
        /// directly by source name.
        /// </summary>
        private CarbonToolsMap m_Map;
        /// <summary>
        /// Copy of the last image the CarbonToolsMap reported as up to date, reused by Draw; null
        /// when nothing is cached.
        /// </summary>
        private Bitmap m_Bitmap;
        private List<BravozaSource> m_Sources;
        /// <summary>
        /// The order of this list is the order in which Rebuild adds layers to the CarbonToolsMap.
        /// </summary>
        private List<BravozaLayer> m_Layers;
        /// <summary>
        /// Handle of the window last drawn into, used for repaint requests; zero until Draw runs.
        /// </summary>
        private IntPtr m_GISWindow;
        private string m_CRS;

        // Status handling
        public bool Status(int status)
        {
            // True only when every bit of the argument is set, so Status(REBUILD_ALL |
            // INITIAL_IMAGE) is false when only REBUILD_ALL is set.
            return (m_Status & status) == status;
        }
        public void SetStatus(int status)
        {
            m_Status |= status;
        }
        public void ClearStatus(int status)
        {
            m_Status &= ~status;
        }
        public bool RebuildAll
        {
            get { return Status(REBUILD_ALL); }
            set 
            { 
                if (value)
                    SetStatus(REBUILD_ALL);
                else
                    ClearStatus(REBUILD_ALL);
            }
        }

        // Constructors, destructors
        public BravozaMap()
        {
            // EPSG:4326 is the default reference system, latitude and longitude on WGS 84.
            CRS = "EPSG:4326";
            RebuildAll = true;
            m_Map = new CarbonToolsMap(this);
            m_Sources = new List<BravozaSource>();
            m_Layers = new List<BravozaLayer>();
            GISWindow = IntPtr.Zero;
            m_Bitmap = null;
            // Overwrites the bit set a few lines above, but REBUILD_ALL is part of the new value,
            // so the first Draw or Print still triggers a Rebuild.
            m_Status = BravozaMap.INITIAL_IMAGE | BravozaMap.ALL_SOURCES_OUT_OF_DATE | BravozaMap.REBUILD_ALL;
            m_ShowWarning = false;
            m_IsDeveloper = true;
        }
        /// <summary>
        /// Drops the references to the map and lists and disposes the cached bitmap; the finalizer
        /// calls it with disposing false.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            m_Map = null;
            m_Sources = null;
            m_Layers = null;
            ClearCachedBitmap();
        }
        /// <summary>
        /// Disposes the cached bitmap so that the next Draw builds a new one; the
        /// CLEAR_CACHED_IMAGE bit is cleared only when a bitmap was present.
        /// </summary>
        public void ClearCachedBitmap()
        {
            if (m_Bitmap != null)
            {
                m_Bitmap.Dispose();
                m_Bitmap = null;
                this.ClearStatus(BravozaMap.CLEAR_CACHED_IMAGE);
            }
        }

        ~BravozaMap()
        {
            Dispose(false);
        }
        public void SetDeveloperMode(bool isDeveloper)
        {
            m_IsDeveloper = isDeveloper;
        }
        public IntPtr GISWindow
        {
            get { return m_GISWindow; }
            set { m_GISWindow = value; }
        }
        public string CRS
        {
            get { return m_CRS; }
            set { m_CRS = value; }
        }
        public int NumberOfSources { get { return m_Sources.Count; } }
        public int NumberOfLayers { get { return m_Layers.Count; } }

        // Searching names
        private int GetSourceIndex(string sourceName)
        {
            // The name match ignores case under the current culture, so "Roads" and "roads" name
            // the same source; the first match wins and -1 means none.
            for (int i = 0; i < NumberOfSources; i++)
                if (string.Equals(m_Sources[i].Name, sourceName, StringComparison.CurrentCultureIgnoreCase))
                    return i;
            return -1;
        }
        private int GetSourceIndex(BravozaSource source)
        {
            // Matches by reference, not by name or properties.
            for (int i = 0; i < NumberOfSources; i++)
                if (m_Sources[i] == source)
                    return i;
            return - 1;
        }
        public int GetLayerIndex(string layerName)
        {
            for (int i = 0; i < NumberOfLayers; i++)
            {
                if (string.Equals(m_Layers[i].Name, layerName, StringComparison.CurrentCultureIgnoreCase))
                    return i;
            }
            return -1;
        }
        private bool AdjustCoordinates(ref double gisX0, ref double gisY0, ref double gisX1, ref double gisY1)
        {
            // All four values at zero count as no area given; this is logged and the caller stops.
            if (gisX0 == 0.0 && gisX1 == 0.0 && gisY0 == 0.0 && gisY1 == 0.0)
            {
                CarbonTools.MessagesLog.Add("No area specified (see the Network and/or Bounds tab).");
                return false;
            }
            bool adjusted = false;
            // Only the west and south edges are clamped from below and the east and north edges
            // from above, so (-200, -10, 50, 100) becomes (-180, -10, 50, 90) and the adjustment
            // is logged.
            if (gisX0 < -180.0)
            {
                gisX0 = -180.0;
                adjusted = true;
            }
            if (gisX1 > 180.0)
            {
                gisX1 = 180.0;
                adjusted = true;
            }
            if (gisY0 < -90.0)
            {
                gisY0 = -90.0;
                adjusted = true;
            }
            if (gisY1 > 90.0)
            {
                gisY1 = 90.0;
                adjusted = true;
            }
            // Checked after clamping, so x0 = 190 with x1 = 200 gives x1 = 180, x0 >= x1, and the
            // box is rejected.
            if (gisX0 >= gisX1 || gisY0 >= gisY1)
            {
                CarbonTools.MessagesLog.Add("Empty area specified (see the Network and/or Bounds tab).");
                return false;
            }
            if (adjusted)
                CarbonTools.MessagesLog.Add("Map area adjusted to be included in [-180,180] x [-90,90].");
            return true;
        }
        /// <summary>
        /// Compares the given style with the CarbonToolsMap content at index NumberOfSources - 1,
        /// where NumberOfSources counts the Bravoza sources. Returns false when there are no
        /// sources, when Content returns null, or when any one of the six values differs.
        /// </summary>
        public bool LayerStyleCorrespondsToStyleOfLastCarbonToolsSource(int lineWidth, int lineColor, int fillColor, int pointSize, PointStyles pointStyle, ParseModes parseMode)
        {
            int numberOfSources = NumberOfSources;
            CarbonToolsContent source;
            if (numberOfSources == 0)
                return false;
            source = m_Map.Content(numberOfSources - 1);
            if (source == null)
                return false;
            if (source.GetLineWidth() != lineWidth ||
                source.GetLineColor() != lineColor ||
                source.GetFillColor() != fillColor ||
                source.GetPointSize() != pointSize ||
                source.GetPointStyle() != pointStyle ||
                source.GetParseMode() != parseMode)
                return false;
            return true;
        }
        private int NumberOfLayersOfCorrespondingSource(string layername)
        {
            return 0;
        }
        private int NumberOfLayersOfSource(string sourcename)    
        {
            return 0;
        }
        // Content handling
        public bool ExistsSource(string sourcename)
        {
            return (GetSourceIndex(sourcename) != -1);
        }
        public BravozaSource AddNewSource(string sourcename, CarbonToolsModes type)
        {
            // A source name already in use, in any letter case, makes this return null and adds
            // nothing.
            if (GetSourceIndex(sourcename) != -1)
                return null;
            BravozaSource source = new BravozaSource(this, sourcename, type);
            m_Sources.Add(source);
            return source;
        }
        /// <summary>
        /// Handed straight to the CarbonToolsMap; nothing is added to m_Sources here.
        /// </summary>
        public BravozaSource AddNewSourceForWizard(string sourcename, CarbonToolsModes type, string source, string version, string proxy, string username, string password)
        {
            return m_Map.AddNewSourceForWizard(sourcename, type, source, version, proxy, username, password);
        }
        public bool ExistsLayer(string layername)
        {
            return (GetLayerIndex(layername) != -1);    
        }
        /// <summary>
        /// Returns the new layer's index, or -1 when the layer name is already taken or the source
        /// name is unknown.
        /// </summary>
        public int AddNewLayer(string sourcename, string layername)
        {
            if (GetLayerIndex(layername) != -1)
                return -1;
            int sourceIndex = GetSourceIndex(sourcename);
            if (sourceIndex == -1)
                return -1;
            BravozaLayer layer = new BravozaLayer(layername, m_Sources[sourceIndex]);
            // The layer is registered both in this list and in its source, keeping the two in step
            // for SetLayerSource and SetVisibility.
            m_Layers.Add(layer);
            m_Sources[sourceIndex].AddLayer(layer);
            this.RebuildAll = true;
            return NumberOfLayers - 1;
        }
        /// <summary>
        /// Layers go with the sources because every layer points to a source; returns false when
        /// there was nothing to remove.
        /// </summary>
        public bool RemoveAllSources()
        {
            if (NumberOfSources == 0)
                return false;
            m_Sources.Clear();
            m_Layers.Clear();
            m_Map.Clear();
            this.RebuildAll = true;
            return true;
        }
        public bool RemoveAllLayers()
        {
            if (NumberOfLayers == 0)
                return false;
            // Each layer is detached from its source first, so the sources, which stay, keep no
            // layers that are gone.
            foreach (BravozaLayer layer in m_Layers)
                layer.Source.RemoveLayer(layer);
            m_Layers.Clear();
            m_Map.Clear();
            this.RebuildAll = true;
            return true;
        }
        /// <summary>
        /// Like the other source and layer setters below, returns false for an unknown name or an
        /// unchanged value and requests a rebuild only when something changed.
        /// </summary>
        public bool SetType(string sourcename, CarbonToolsModes mode)
        {
            int sourceindex = GetSourceIndex(sourcename);
            if (sourceindex == -1)
                return false;
            if (m_Sources[sourceindex].Properties.Mode == mode)
                return false;
            m_Sources[sourceindex].Properties.Mode = mode;
            this.RebuildAll = true;
            return true;
        }
        /// <summary>
        /// Applies the CRS to the CarbonToolsMap at once and always returns true; Rebuild applies
        /// it again after clearing the contents.
        /// </summary>
        public bool SetCRS(string crs)
        {
            this.CRS = crs;
            m_Map.SetCRS();
            return true;
        }
        public bool SetSource(string sourcename, string source)
        {
            int sourceindex = GetSourceIndex(sourcename);
            if (sourceindex == -1)
                return false;
            if (m_Sources[sourceindex].Properties.Source == source)
                return false;
            this.RebuildAll |= !string.Equals(m_Sources[sourceindex].Properties.Source, source, StringComparison.CurrentCultureIgnoreCase);
            m_Sources[sourceindex].Properties.Source = source; 
            return true;
        }
        public bool SetLayer(string layername, string layer)
        {
            int layerindex = GetLayerIndex(layername);
            if (layerindex == -1)
                return false;
            if (m_Layers[layerindex].Properties.Layer == layer)
                return false;
            m_Layers[layerindex].Properties.Layer = layer;
            this.RebuildAll = true;
            return true;
        }
        public bool SetProxy(string sourcename, string proxy)
        {
            int sourceindex = GetSourceIndex(sourcename);
            if (sourceindex == -1)
                return false;
            if (m_Sources[sourceindex].Properties.Proxy == proxy)
                return false;
            m_Sources[sourceindex].Properties.Proxy = proxy;
            this.RebuildAll = true;
            return true;
        }
        public bool SetVersion(string sourcename, string version)
        {
            int sourceindex = GetSourceIndex(sourcename);
            if (sourceindex == -1)
                return false;
            if (m_Sources[sourceindex].Properties.Version == version)
                return false;
            m_Sources[sourceindex].Properties.Version = version;
            this.RebuildAll = true;
            return true;
        }
        public bool SetUsername(string sourcename, string username)
        {
            int sourceindex = GetSourceIndex(sourcename);
            if (sourceindex == -1)
                return false;
            if (m_Sources[sourceindex].Properties.Username == username)
                return false;
            m_Sources[sourceindex].Properties.Username = username;
            this.RebuildAll = true;
            return true;
        }
        public bool SetPassword(string sourcename, string password)
        {
            int sourceindex = GetSourceIndex(sourcename);
            if (sourceindex == -1)
                return false;
            if (m_Sources[sourceindex].Properties.Password == password)
                return false;
            m_Sources[sourceindex].Properties.Password = password;
            this.RebuildAll = true;
            return true;
        }
        /// <summary>
        /// The style setters update the layer and forward the value to the CarbonToolsMap under the
        /// layer's source name, instead of requesting a rebuild.
        /// </summary>
        public bool SetLineWidth(string layername, int lineWidth)
        {
            int i = GetLayerIndex(layername);
            if (i == -1)
                return false;
            if (m_Layers[i].Properties.LineWidth == lineWidth)
                return false;
            m_Layers[i].Properties.LineWidth = lineWidth;
            m_Map.SetLineWidth(m_Layers[i].Source.Name, lineWidth);
            return true;
        }
        public bool SetLineColor(string layername, int lineColor)
        {
            int i = GetLayerIndex(layername);
            if (i == -1)
                return false;
            if (m_Layers[i].Properties.LineColor == lineColor)
                return false;
            m_Layers[i].Properties.LineColor = lineColor;
            m_Map.SetLineColor(m_Layers[i].Source.Name, lineColor);
            return true;
        }
        public bool SetFillColor(string layername, int fillColor)
        {
            int i = GetLayerIndex(layername);
            if (i == -1)
                return false;
            if (m_Layers[i].Properties.FillColor == fillColor)
                return false;
            m_Layers[i].Properties.FillColor = fillColor;
            m_Map.SetFillColor(m_Layers[i].Source.Name, fillColor);
            return true;
        }
        public bool SetPointSize(string layername, int pointSize)
        {
            int i = GetLayerIndex(layername);
            if (i == -1)
                return false;
            if (m_Layers[i].Properties.PointSize == pointSize)
                return false;
            m_Layers[i].Properties.PointSize = pointSize;
            m_Map.SetPointSize(m_Layers[i].Source.Name, pointSize);
            return true;
        }
        public bool SetPointStyle(string layername, PointStyles pointStyle)
        {
            int i = GetLayerIndex(layername);
            if (i == -1)
                return false;
            if (m_Layers[i].Properties.PointStyle == pointStyle)
                return false;
            m_Layers[i].Properties.PointStyle = pointStyle;
            m_Map.SetPointStyle(m_Layers[i].Source.Name, pointStyle);
            return true;
        }
        /// <summary>
        /// Unlike the style values, the parse mode is not forwarded and only takes effect through a
        /// rebuild.
        /// </summary>
        public bool SetParseMode(string layername, ParseModes parseMode)
        {
            int layerindex = GetLayerIndex(layername);
            if (layerindex == -1)
                return false;
            if (m_Layers[layerindex].Properties.GMLParsemode == parseMode)
                return false;
            m_Layers[layerindex].Properties.GMLParsemode = parseMode;
            RebuildAll = true;
            return true;
        }
        public bool SetVisibility(string layername, bool isVisible)
        {
            int i = GetLayerIndex(layername);
            if (i == -1)
                return false;
            if (m_Layers[i].Properties.IsVisible == isVisible)
                return false;
            m_Layers[i].Properties.IsVisible = isVisible;
            // A layer that is switched on asks the CarbonToolsMap, through its source, to
            // invalidate that source.
            if (isVisible)
                m_Layers[i].Invalidate();
            // When the source serves only this layer, a repaint without the cached bitmap is done
            // unless a rebuild is already pending. With several layers a full rebuild is
            // requested, because Rebuild adds hidden WMS and WFS layers only when they are
            // visible.
            if (m_Layers[i].Source.IsSingleLayerSource())
            {
                if (!RebuildAll)
                {
                    ClearCachedBitmap();
                    InvalidateGISWindow();
                }
            }
            else
                RebuildAll = true;

            return true;
        }
        public bool SetLayerSource(string layername, string sourcename)
        {
            int layerindex = GetLayerIndex(layername);
            if (layerindex == -1)
                return false;
            int sourceindex = GetSourceIndex(sourcename);
            if (sourceindex == -1)
                return false;
            // Moving a layer to the source it already has does nothing and returns false.
            if (m_Layers[layerindex].Source == m_Sources[sourceindex])
                return false;
            // Detach, reassign, then attach, so the layer sits in exactly one source's list.
            m_Layers[layerindex].Source.RemoveLayer(m_Layers[layerindex]);
            m_Layers[layerindex].Source = m_Sources[sourceindex];
            m_Sources[sourceindex].AddLayer(m_Layers[layerindex]);
            RebuildAll = true;
            return true;
        }
        public bool SetImageCoordinates(string sourcename, double x0, double y0, double x1, double y1)
        {
            int sourceindex = GetSourceIndex(sourcename);
            if (sourceindex == -1)
                return false;
            // Only an exact match on all four values counts as unchanged; any single difference
            // stores all four, which also marks the coordinates as set.
            if (m_Sources[sourceindex].Properties.ImageGisX0 == x0 &&
                m_Sources[sourceindex].Properties.ImageGisY0 == y0 &&
                m_Sources[sourceindex].Properties.ImageGisX1 == x1 &&
                m_Sources[sourceindex].Properties.ImageGisY1 == y1)
                return false;
            m_Sources[sourceindex].Properties.ImageGisX0 = x0;
            m_Sources[sourceindex].Properties.ImageGisY0 = y0;
            m_Sources[sourceindex].Properties.ImageGisX1 = x1;
            m_Sources[sourceindex].Properties.ImageGisY1 = y1;
            RebuildAll = true;
            return true;

        }

        public int LayerCount(string sourcename)
        {
            return m_Map.LayerCount(sourcename);
        }
        public void GetLayerExternalName(string sourcename, int index, ref string name)
        {    
            m_Map.GetLayerExternalName(sourcename, index, ref name);
        }

        // Drawing
        public void Draw(IntPtr hdc, IntPtr hwnd, double gisX0, double gisY0, double gisX1, double gisY1, int rctX0, int rctY0, int rctX1, int rctY1, int width, int height)
        {
            // Rebuilds first if needed, so NumberOfSources and the CarbonTools content are current
            // before anything is drawn.
            UpdateCarbonToolsMap();
            if (NumberOfSources == 0)
                return;
            // Remembered so that later repaint requests from SetVisibility go to this window.
            GISWindow = hwnd;
            m_Map.SetImageSize(width, height);
            // When SetBoundingBox returns true, the cached bitmap is dropped so it is not reused.
            if (m_Map.SetBoundingBox(gisX0, gisY0, gisX1, gisY1))
                ClearCachedBitmap();
            m_Map.ReduceLineWidthForPrinting(false);
            m_Map.GetData(false);
            // r maps target-rectangle pixels to image pixels: with rctX0 = 0, rctX1 = 400 and
            // width = 800, r = 0.5, so a 400 x 300 rectangle gets an 800 x 600 bitmap, which
            // DrawImage then scales back into the rectangle.
            double r = (double)(rctX1 - rctX0) / (double)width;
            Graphics gDevice = Graphics.FromHdc(hdc);
            int newWidth = (int)((rctX1 - rctX0) / r);
            int newHeight = (int)((rctY1 - rctY0) / r);
            Bitmap image = new Bitmap(newWidth, newHeight, gDevice);
            // The returned value holds CarbonToolsMap flag bits, which are tested one by one
            // below.
            int status = m_Map.Draw(image, 0, 0, (int)((rctX1 - rctX0) / r), (int)((rctY1 - rctY0) / r), width, height);
            bool imageUpToDate = ((status & CarbonToolsMap.IMAGE_UP_TO_DATE) == CarbonToolsMap.IMAGE_UP_TO_DATE);
            bool allImagesOutOfDate = ((status & CarbonToolsMap.ALL_IMAGES_OUT_OF_DATE) == CarbonToolsMap.ALL_IMAGES_OUT_OF_DATE);
            // The first up-to-date image after the cache was cleared is copied into it; an
            // existing cached image is not replaced.
            if (imageUpToDate && m_Bitmap == null) 
                m_Bitmap = image.Clone() as Bitmap;
            // When the CarbonToolsMap reports all images out of date and a cached image exists,
            // the cached image is painted instead of the fresh one.
            if (allImagesOutOfDate && m_Bitmap != null)
            {
                image.Dispose();
                image = m_Bitmap;
            }
            gDevice.DrawImage(image, rctX0, rctY0, rctX1 - rctX0, rctY1 - rctY0);
            // The cached bitmap stays for later paints; a fresh one is done with.
            if (image != m_Bitmap)
                image.Dispose();
            // While the image is not up to date and requests are still pending, a notice is drawn
            // in the top-left corner.
            if (!imageUpToDate  && m_Map.NumberOfPendingRequests > 0)
            {
                // draw 'Retrieving Data from  Server...' message
                string message = "Retrieving data from server...";
                Font sf = new Font("Arial", 10);
                Brush messageBrush = new SolidBrush(Color.White);
                // White copies shifted one pixel in four directions, with black drawn on top, give
                // outlined text that reads on light and dark backgrounds.
                gDevice.DrawString(message, sf, messageBrush, 9, 10);
                gDevice.DrawString(message, sf, messageBrush, 11, 10);
                gDevice.DrawString(message, sf, messageBrush, 10, 9);
                gDevice.DrawString(message, sf, messageBrush, 10, 11);
                gDevice.DrawString(message, sf, Brushes.Black, 10, 10);
                messageBrush.Dispose();
                sf.Dispose();
            }
            // The icon shows only in developer mode, and only after GetErrorMessage has handed out
            // a message since the last Rebuild.
            if (m_IsDeveloper && m_ShowWarning)
            {
                Icon warning = new Icon(SystemIcons.Warning, 40, 40);
                gDevice.DrawIcon(warning, new Rectangle(11, 11, 15,15));
                warning.Dispose();
            }
            gDevice.Dispose();
        }

        /// <summary>
        /// Unlike Draw, checks and clamps the area with AdjustCoordinates, passes true to GetData
        /// and uses neither the cached bitmap nor the window.
        /// </summary>
        public void Print(string filename, double gisX0, double gisY0, double gisX1, double gisY1, int rctX0, int rctY0, int rctX1, int rctY1, int width, int height)
        {
            UpdateCarbonToolsMap();
            if (NumberOfSources == 0)
                return;
            if (!AdjustCoordinates(ref gisX0, ref gisY0, ref gisX1, ref gisY1))
                return;
            m_Map.SetImageSize(width, height);
            m_Map.SetBoundingBox(gisX0, gisY0, gisX1, gisY1);
            // We want to print, ie. force the content of the map to be built.
            m_Map.GetData(true);
            m_Map.Print(filename, rctX0, rctY0, rctX1, rctY1, width, height);
        }
        // Window commands
        public void InvalidateGISWindow() 
        {
            // Repaints the whole client area, with its background erased, of the window last
            // passed to Draw.
            InvalidateRect(this.GISWindow, IntPtr.Zero, true);
        }
     
        // Error log handling
        public int ErrorLogCount()
        {
            return CarbonTools.MessagesLog.Count;
        }
        public void ClearErrorLog()
        {
            CarbonTools.MessagesLog.Clear();
        }
        /// <summary>
        /// Line breaks become spaces. For an XML reply only the text after the first "![CDATA[" up
        /// to the next "]" is kept, so "&lt;?xml ...&gt;&lt;![CDATA[Layer unknown]]&gt;" gives
        /// "Layer unknown". The text is then trimmed of spaces and indented by two.
        /// </summary>
        private void ReformatErrorMessage(ref string error)
        {
            error = error.Replace("\n", " ");
            error = error.Replace("\r", " ");
            if (error.StartsWith("<?xml"))
            {
                int start = error.IndexOf("![CDATA[");
                // XML with no CDATA section comes back with its line breaks replaced but is
                // neither trimmed nor indented.
                if (start == -1)
                    return;
                // 8 is the length of "![CDATA[", so start then points at the first character of
                // the content.
                start += 8;
                int end = error.IndexOf("]", start);
                error = error.Substring(start, end - start);
            }
            string whitespace = " ";
            error = error.Trim(whitespace.ToCharArray());
            error = error.Insert(0, "  ");
        }
        public void GetErrorMessage(int index, ref string message, bool reformat)
        {
            // An index outside the log yields an empty string and leaves the warning flag alone.
            if (index < 0 || index >= ErrorLogCount())
            {
                message = "";
                return;
            }
            string newmessage = CarbonTools.MessagesLog.GetMessage(index);
            if (reformat)
                ReformatErrorMessage(ref newmessage);
            message = newmessage;
            // Any message read raises the flag that makes Draw show the warning icon.
            m_ShowWarning = true;
        }

        // Update the internal CarbonTools map
        public void UpdateCarbonToolsMap()
        {
            // Do absolutely nothing if nothing needs to be rebuilt
            if (!RebuildAll)
                return;
            // Clear the cached bitmap to force a new when the next draw command comes in.
            ClearCachedBitmap();
            // (Re-) build the contents
            Rebuild();
            // Cleared only after Rebuild returns, so an exception inside it leaves the bit set and
            // the next Draw tries again.
            RebuildAll = false;
        }

        /// <summary>
        /// Looks up the layer's current style and asks the CarbonToolsMap whether its most recent
        /// content has the same style; false for an unknown layer name.
        /// </summary>
        private bool LayerStyleCorrespondsToStyleOfLastCarbonToolsSource(string layerName)
        {
            int layerIndex = GetLayerIndex(layerName);
            if (layerIndex == -1)
                return false;
            return m_Map.LayerStyleCorrespondsToStyleOfLastCarbonToolsSource(m_Layers[layerIndex].Properties.LineWidth,
                                                                             m_Layers[layerIndex].Properties.LineColor,
                                                                             m_Layers[layerIndex].Properties.FillColor,
                                                                             m_Layers[layerIndex].Properties.PointSize,
                                                                             m_Layers[layerIndex].Properties.PointStyle,
                                                                             m_Layers[layerIndex].Properties.GMLParsemode);
        }
        public bool LayerIsVisible(string layerName)
        {
            int i = GetLayerIndex(layerName);
            if (i == -1)
                return false;
            return m_Layers[i].Properties.IsVisible;
        }
        /// <summary>
        /// Recreates the CarbonToolsMap content from m_Layers in order and merges runs of layers. A
        /// new CarbonTools source is made when the layer's source differs from lastsource or its
        /// style differs from the most recent CarbonTools source. For example, layers A and B on
        /// source S1 with one style and C on S2 yield two CarbonTools sources, S1 holding A and B,
        /// while a different line colour on B yields three.
        /// </summary>
        private void Rebuild()
        {
            // State variables
            string layername;
            BravozaSource source, lastsource;
            CarbonToolsModes mode;

            // Remove all existing sources and layers
            m_Map.ClearContents();
            m_Map.SetCRS();
            // Messages logged before the rebuild no longer raise the warning icon.
            m_ShowWarning = false;

            // Regenerate the content of the CarbonTools map: Bravoza layer by Bravoza layer
            lastsource = null;
            for (int i = 0, nLayers = NumberOfLayers; i < nLayers; i++)
            {
                layername = m_Layers[i].Name;
                // Read content from the Bravoza library
                source = m_Layers[i].Source;
                // Index of the most recent CarbonTools source; it moves up by one only when a
                // source is added below, so merged layers attach to the previous one.
                int sourceIndex = m_Map.NumberOfSources - 1;
                // Create a source on the CarbonTools level
                // unless the layer follows a layer of the same source with the same style.
                if ((source != lastsource) || !LayerStyleCorrespondsToStyleOfLastCarbonToolsSource(layername))
                {
                    m_Map.AddNewSource(source);
                    ++sourceIndex;
                    // Set source on the CarbonTools level
                    m_Map.SetSource(sourceIndex, source.Properties.Source);
                    m_Map.SetProxy(sourceIndex, source.Properties.Proxy);
                    m_Map.SetVersion(sourceIndex, source.Properties.Version);
                    m_Map.SetAuthentication(sourceIndex, source.Properties.Username, source.Properties.Password);
                    // Image coordinates are passed on only after one of the four has been set on
                    // the source.
                    if (source.Properties.ImageCoordinatesSet)
                        m_Map.SetImageCoordinates(sourceIndex, source.Properties.ImageGisX0, source.Properties.ImageGisY0, source.Properties.ImageGisX1, source.Properties.ImageGisY1);
                    // The style comes from the first layer of each run; merged layers share it
                    // because of the check above.
                    m_Map.SetLineWidth(sourceIndex, m_Layers[i].Properties.LineWidth);
                    m_Map.SetLineColor(sourceIndex, m_Layers[i].Properties.LineColor);
                    m_Map.SetFillColor(sourceIndex, m_Layers[i].Properties.FillColor);
                    m_Map.SetPointSize(sourceIndex, m_Layers[i].Properties.PointSize);
                    m_Map.SetPointStyle(sourceIndex, m_Layers[i].Properties.PointStyle);
                    
                }
                // WMS and WFS layers are only added when visible.
                mode = source.Properties.Mode;
                // lastsource changes only when a layer is added, so after a hidden WMS or WFS
                // layer the next layer is compared against the last layer actually added.
                if (!(mode == CarbonToolsModes.CARBONTOOLS_MODE_WMS || mode == CarbonToolsModes.CARBONTOOLS_MODE_WFS) || m_Layers[i].Properties.IsVisible)
                {
                    m_Map.AddNewLayer(sourceIndex, m_Layers[i].Properties.Layer);
                    lastsource = source;
                }
            }
        }
        /// <summary>
        /// Hands the source to the CarbonToolsMap; BravozaSource.Invalidate and
        /// BravozaLayer.Invalidate both end here.
        /// </summary>
        public void Invalidate(BravozaSource source)
        {
            m_Map.Invalidate(source);
        }

    }
}
