/*
 * Keeps an ordered list of content objects, one per map source that was added, plus one separate
 * wizard content, and passes each map-wide call on to them. Those calls cover image size, bounding
 * box, styling, data fetching, drawing and printing. Per-source setters come in two forms: by
 * index, where an out-of-range index is ignored, and by name, where every content with an exactly
 * matching source name is changed. Calls that pass values to contents reach only the contents
 * present at that moment, so sources should be added before SetImageSize and SetBoundingBox are
 * called. GetData(true) waits on the pending-request counter, which other code must bring down
 * through the public property.
 */
using System;
using System.Collections.Generic;

namespace libGIS
{
    public class CarbonToolsMap
    {
        /// <summary>
        /// The map whose CRS seeds this object's CRS and each new content's CRS, and which
        /// InvalidateGISWindow asks to repaint.
        /// </summary>
        private BravozaMap m_Map;
        /// <summary>
        /// Last box passed to SetBoundingBox, starting as all zeros; used only to detect whether
        /// the box changed.
        /// </summary>
        private CarbonTools.BoundingBox m_BoundingBox;
        /// <summary>
        /// Contents in the order their sources were added; index arguments of the per-source
        /// methods refer to this order, Draw and Print draw in this order, and the last entry is
        /// the one compared in LayerStyleCorrespondsToStyleOfLastCarbonToolsSource.
        /// </summary>
        private List<CarbonToolsContent> m_Contents;
        /// <summary>
        /// Content built by AddNewSourceForWizard; it is kept outside m_Contents, so it is never
        /// fetched, drawn or counted here, and it serves LayerCount and GetLayerExternalName.
        /// </summary>
        private CarbonToolsContent m_WizardContent;

        /// <summary>
        /// These three values are only stored and read through the properties; SetImageSize passes
        /// its sizes to the contents without touching them.
        /// </summary>
        private int m_ImageWidth;
        private int m_ImageHeight;
        private int m_ScaleFactor;

        /// <summary>
        /// Separate CRS object, synced from the map in the constructor and in SetCRS; SetCRS
        /// updates whichever object the CRS property currently holds.
        /// </summary>
        private CarbonTools.CoordinateReferenceSystem m_CRS;

        private IntPtr m_GISWindow;

        /// <summary>
        /// Counter that GetData(true) waits on; the setter clamps negatives, so setting -1 stores
        /// 0.
        /// </summary>
        private int m_NumberOfPendingRequests;

        /// <summary>
        /// Bit flags combined in Draw's result: 1 means no visible content failed to draw, 2 means
        /// no visible content drew, so 3 means there were no visible contents at all.
        /// </summary>
        public static int IMAGE_UP_TO_DATE = 1;
        public static int ALL_IMAGES_OUT_OF_DATE = 2;

        /// <summary>
        /// Instantiate a new CarbonToolsMap object
        /// </summary>
        /// <param name="map">reference to the bravoza map that draws on this GIS window</param>
        public CarbonToolsMap(BravozaMap map)
        {
            m_Map = map;
            // The CRS object must exist before SetSRS copies the map's CRS into it.
            m_CRS = new CarbonTools.CoordinateReferenceSystem();
            CRS.SetSRS(m_Map.CRS);
            m_Contents = new List<CarbonToolsContent>();
            m_WizardContent = null;
            // The all-zero start box means the first SetBoundingBox call with any nonzero
            // coordinate reports a change.
            m_BoundingBox = new CarbonTools.BoundingBox(0, 0, 0, 0);
        }

        public void ClearContents()
        {
            // Empties the list and replaces it with a new one; unlike Clear, the wizard content is
            // kept.
            m_Contents.Clear();
            m_Contents = new List<CarbonToolsContent>();
        }

        /// <summary>
        /// Release unmanaged resources before the data object is destructed
        /// </summary>
        /// <param name="disposing">always false</param>
        protected virtual void Dispose(bool disposing)
        {
            // Drops the references to the contents and the wizard content; here it is called only
            // from the finalizer, with false.
            m_Contents.Clear();
            m_Contents = null;
            m_WizardContent = null;
        }

        ~CarbonToolsMap()
        {
            Dispose(false);
        }
        /// <summary>
        /// get the width of the image
        /// </summary>
        /// <returns>the image width</returns>
        public int ImageWidth
        {
            get { return m_ImageWidth; }
            set { m_ImageWidth = value; }
        }
        /// <summary>
        /// get the height of the image
        /// </summary>
        /// <returns>the image height</returns>
        public int ImageHeight
        {
            get { return m_ImageHeight; }
            set { m_ImageHeight = value; }
        }

        /// <summary>
        /// get the scale factor
        /// </summary>
        /// <returns>the scale factor</returns>
        public int ScaleFactor
        {
            get { return m_ScaleFactor; }
            set { m_ScaleFactor = value; }
        }
        /// <summary>
        /// get the current spatial reference system
        /// </summary>
        /// <returns>the current spatial reference system</returns>
        public CarbonTools.CoordinateReferenceSystem CRS
        {
            get { return m_CRS; }
            set { m_CRS = value; }
        }

        public IntPtr GISWindow
        {
            get { return m_GISWindow; }
            set { m_GISWindow = value; }
        }
        /// <summary>
        /// get the number of pending web requests
        /// </summary>
        /// <returns>number of pending web requests</returns>
        public int NumberOfPendingRequests
        {
            get { return m_NumberOfPendingRequests; }
            set { m_NumberOfPendingRequests = Math.Max(value, 0); }
        }

        public int NumberOfSources
        {
            // Counts only the added sources in m_Contents; the wizard content is not included.
            get { return m_Contents.Count; }
        }
        /// <summary>
        /// select the indicated map content
        /// </summary>
        /// <param name="index">index of the map content</param>
        /// <returns>the selected map content</returns>
        public CarbonToolsContent Content(int index)
        {
            // An out-of-range index returns null instead of throwing, so callers must check the
            // result.
            if ((index < 0) || (index >= m_Contents.Count))
            {
                return null;
            }
            return m_Contents[index];
        }

        public void Invalidate(BravozaSource source)
        {
            // Matches by reference, so every content whose Source is that exact object is
            // invalidated, duplicates included.
            for (int i = 0; i < m_Contents.Count; i++)
            {
                if (m_Contents[i].Source == source)
                {
                    m_Contents[i].InvalidateSource();
                }
            }
        }
        public BravozaSource AddNewSource(BravozaSource source)
        {
            // The source's mode picks the content type. Modes without a case, such as INVALID or
            // YAHOO, add nothing, yet the source is still returned, so the caller cannot tell from
            // the return value whether a content was added.
            CarbonToolsModes mode = source.Properties.Mode;

            switch (mode)
            {
                case CarbonToolsModes.CARBONTOOLS_MODE_WMS:
                    {
                        m_Contents.Add(new CarbonToolsWMSContent(this, source, m_Map.CRS));
                    }
                    break;
                case CarbonToolsModes.CARBONTOOLS_MODE_WFS:
                    {
                        m_Contents.Add(new CarbonToolsWFSContent(this, source, m_Map.CRS));
                    }
                    break;
                case CarbonToolsModes.CARBONTOOLS_MODE_GML:
                    {
                        m_Contents.Add(new CarbonToolsGMLContent(this, source, m_Map.CRS));
                    }
                    break;
                case CarbonToolsModes.CARBONTOOLS_MODE_ESRI:
                    {
                        m_Contents.Add(new CarbonToolsESRIContent(this, source, m_Map.CRS));
                    }
                    break;
                case CarbonToolsModes.CARBONTOOLS_MODE_FILE:
                    {
                        m_Contents.Add(new CarbonToolsFileContent(this, source, m_Map.CRS));
                    }
                    break;
                case CarbonToolsModes.CARBONTOOLS_MODE_VIRTUALEARTH:
                    {
                        m_Contents.Add(new CarbonToolsVirtualEarthContent(this, source, m_Map.CRS));
                    }
                    break;
                case CarbonToolsModes.CARBONTOOLS_MODE_OPENSTREET:
                    {
                        m_Contents.Add(new CarbonToolsOpenStreetContent(this, source, m_Map.CRS));
                    }
                    break;
            }
            return source;
        }
        public BravozaSource AddNewSourceForWizard(string sourcename, CarbonToolsModes type, string source, string version, string proxy, string username, string password)
        {
            // A wizard content that already has this name, compared case-insensitively in the
            // current culture, is kept unchanged, and null is returned.
            if (m_WizardContent != null)
            {
                if (string.Equals(m_WizardContent.Source.Name, sourcename, StringComparison.CurrentCultureIgnoreCase))
                {
                    return null;
                }
            }

            // INVALID discards any existing wizard content.
            if (type == CarbonToolsModes.CARBONTOOLS_MODE_INVALID)
            {
                m_WizardContent = null;
                return null;
            }
            // The wizard gets its own new source object, which is not added to m_Contents.
            BravozaSource wizardSource = new BravozaSource(m_Map, sourcename, type);
            switch (type)
            {
                // Only WMS and WFS build a wizard content. The other listed modes return null
                // before anything is configured and leave any earlier wizard content in place.
                case CarbonToolsModes.CARBONTOOLS_MODE_WMS:
                    {
                        m_WizardContent = new CarbonToolsWMSContent(this, wizardSource, m_Map.CRS);
                        break;
                    }
                case CarbonToolsModes.CARBONTOOLS_MODE_WFS:
                    {
                        m_WizardContent = new CarbonToolsWFSContent(this, wizardSource, m_Map.CRS);
                        break;
                    }
                case CarbonToolsModes.CARBONTOOLS_MODE_GML:
                case CarbonToolsModes.CARBONTOOLS_MODE_ESRI:
                case CarbonToolsModes.CARBONTOOLS_MODE_FILE:
                case CarbonToolsModes.CARBONTOOLS_MODE_YAHOO:
                case CarbonToolsModes.CARBONTOOLS_MODE_VIRTUALEARTH:
                case CarbonToolsModes.CARBONTOOLS_MODE_OPENSTREET:
                    return null;
            }
            // The new wizard content is configured in this order, source, version, proxy, then
            // credentials, before its source is returned.
            m_WizardContent.SetSource(source);
            m_WizardContent.SetVersion(version);
            m_WizardContent.SetProxy(proxy);
            m_WizardContent.SetAuthentication(username, password);
            return wizardSource;
        }
        public void AddNewLayer(int sourceIndex, string layerName)
        {
            // Like every index-based setter below, an index outside 0 to Count-1 is ignored
            // silently.
            if ((sourceIndex >= 0) && (sourceIndex < m_Contents.Count))
            {
                m_Contents[sourceIndex].AddLayer(layerName);
            }
        }


        public void InvalidateGISWindow()
        {
            // Passes the repaint request on to the owning map.
            m_Map.InvalidateGISWindow();
        }

        public void Clear()
        {
            // Empties the list in place and, unlike ClearContents, also drops the wizard content.
            m_Contents.Clear();
            m_WizardContent = null;
        }

        public void SetImageSize(int width, int height)
        {
            // Only contents present now receive the size; contents added later do not get it from
            // this call.
            for (int i = 0; i < m_Contents.Count; i++)
            {
                m_Contents[i].SetImageSize(width, height);
            }
        }

        public bool SetBoundingBox(double gisX0, double gisY0, double gisX1, double gisY1)
        {
            // A coordinate sets the flag only if it differs from the stored value and the new
            // value is nonzero. For a stored box (0,0,10,10): new (0,0,20,10) returns true, while
            // new (0,0,0,0) stores zeros but returns false.
            bool boundingBoxChanged = false;
            if (m_BoundingBox.MinX != gisX0)
            {
                m_BoundingBox.MinX = gisX0;
                if (gisX0 != 0)
                { boundingBoxChanged = true; }
            }
            if (m_BoundingBox.MinY != gisY0)
            {
                m_BoundingBox.MinY = gisY0;
                if (gisY0 != 0)
                { boundingBoxChanged = true; }
            }
            if (m_BoundingBox.MaxX != gisX1)
            {
                m_BoundingBox.MaxX = gisX1;
                if (gisX1 != 0)
                { boundingBoxChanged = true; }
            }
            if (m_BoundingBox.MaxY != gisY1)
            {
                m_BoundingBox.MaxY = gisY1;
                if (gisY1 != 0)
                { boundingBoxChanged = true; }
            }

            // Every content gets the box, whether or not the flag was set.
            for (int i = 0; i < m_Contents.Count; i++)
            {
                m_Contents[i].SetBoundingBox(gisX0, gisY0, gisX1, gisY1);
            }
            return boundingBoxChanged;
        }
        public void SetCRS()
        {
            // Only this object's CRS is refreshed; contents received the map's CRS when they were
            // constructed and are not updated here.
            CRS.SetSRS(m_Map.CRS);
        }
        public void ReduceLineWidthForPrinting(bool reduceLineWidthForPrinting)
        {
            // The printing flag is passed unchanged to every content, whether or not it is
            // visible.
            for (int i = 0; i < m_Contents.Count; i++)
            {
                m_Contents[i].ReduceLineWidthForPrinting(reduceLineWidthForPrinting);
            }
        }

        public void GetData(bool synchronous)
        {
            // Only visible contents fetch data; hidden ones are skipped in both modes.
            for (int i = 0; i < m_Contents.Count; i++)
            {
                if (m_Contents[i].IsVisible())
                {
                    m_Contents[i].GetData(synchronous);
                }
            }
            if (synchronous == true)
            {
                // Elapsed time is measured in milliseconds from DateTime.Now. The loop polls every
                // 200 ms and stops after more than 20000 ms, about 100 polls, so it can return
                // while requests are still pending.
                long startTicks = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
                while (m_NumberOfPendingRequests > 0)
                {
                    System.Threading.Thread.Sleep(200);
                    if (((DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond) - startTicks) > 20000)
                    {
                        break;
                    }
                }
            }
        }
        public int Draw(System.Drawing.Bitmap bitmap, int rctX0, int rctY0, int rctX1, int rctY1, int width, int height)
        {
            // Both flags start true, so with no visible contents Draw returns 3.
            bool imageIsUpToDate = true;
            bool nothingToDraw = true;
            int intResult;

            for (int i = 0; i < m_Contents.Count; i++)
            {
                if (m_Contents[i].IsVisible())
                {
                    // A false return marks the image out of date, and a true return marks that
                    // something was drawn. With one visible content returning true and another
                    // false the result is 0; all false gives 2; all true gives 1.
                    if (!m_Contents[i].Draw(bitmap, rctX0, rctY0, rctX1, rctY1, width, height))
                    {
                        imageIsUpToDate = false;
                    }
                    else
                    {
                        nothingToDraw = false;
                    }
                }
            }
            intResult = (imageIsUpToDate) ? IMAGE_UP_TO_DATE : 0;
            intResult |= (nothingToDraw) ? ALL_IMAGES_OUT_OF_DATE : 0;
            return intResult;
        }

        public void Print(string filename, int rctX0, int rctY0, int rctX1, int rctY1, int width, int height)
        {
            // The bitmap is sized by the rectangle's width and height, and using releases it after
            // saving; a zero or negative size makes the Bitmap constructor throw
            // ArgumentException.
            using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(rctX1 - rctX0, rctY1 - rctY0))
            {
                for (int i = 0; i < m_Contents.Count; i++)
                {
                    if (m_Contents[i].IsVisible())
                    {
                        // Each content draws at the bitmap's origin; Draw's result is ignored, so
                        // contents that are out of date are printed as they are.
                        m_Contents[i].Draw(bitmap, 0, 0, rctX1 - rctX0, rctY1 - rctY0, width, height);
                    }
                }
                bitmap.Save(filename);
            }
        }

        public void SetSource(int sourceIndex, string source)
        {
            if ((sourceIndex >= 0) && (sourceIndex < m_Contents.Count))
            {
                // Only the content at that index gets the new source string; the wizard content is
                // changed only by AddNewSourceForWizard.
                m_Contents[sourceIndex].SetSource(source);
            }
        }

        public void SetProxy(int sourceIndex, string proxy)
        {
            if ((sourceIndex >= 0) && (sourceIndex < m_Contents.Count))
            {
                m_Contents[sourceIndex].SetProxy(proxy);
            }
        }
        public void SetVersion(int sourceIndex, string version)
        {
            if ((sourceIndex >= 0) && (sourceIndex < m_Contents.Count))
            {
                m_Contents[sourceIndex].SetVersion(version);
            }
        }
        public void SetAuthentication(int sourceIndex, string username, string password)
        {
            if ((sourceIndex >= 0) && (sourceIndex < m_Contents.Count))
            {
                m_Contents[sourceIndex].SetAuthentication(username, password);
            }
        }

        public void SetLineWidth(int sourceIndex, int lineWidth)
        {
            if ((sourceIndex >= 0) && (sourceIndex < m_Contents.Count))
            {
                m_Contents[sourceIndex].SetLineWidth(lineWidth);
            }
        }
        /// <summary>
        /// Name overloads compare names with ordinal, case-sensitive ==, unlike the
        /// case-insensitive wizard check, and apply the value to every content with that name; no
        /// match changes nothing.
        /// </summary>
        public void SetLineWidth(string sourcename, int lineWidth)
        {
            for (int i = 0; i < m_Contents.Count; i++)
            {
                if (m_Contents[i].Source.Name == sourcename)
                {
                    m_Contents[i].SetLineWidth(lineWidth);
                }
            }
        }

        public void SetLineColor(int sourceIndex, int lineColor)
        {
            if ((sourceIndex >= 0) && (sourceIndex < m_Contents.Count))
            {
                m_Contents[sourceIndex].SetLineColor(lineColor);
            }
        }
        public void SetLineColor(string sourcename, int lineColor)
        {
            for (int i = 0; i < m_Contents.Count; i++)
            {
                if (m_Contents[i].Source.Name == sourcename)
                {
                    m_Contents[i].SetLineColor(lineColor);
                }
            }
        }
        public void SetFillColor(int sourceIndex, int fillColor)
        {
            if ((sourceIndex >= 0) && (sourceIndex < m_Contents.Count))
            {
                m_Contents[sourceIndex].SetFillColor(fillColor);
            }
        }
        public void SetFillColor(string sourcename, int fillColor)
        {
            for (int i = 0; i < m_Contents.Count; i++)
            {
                if (m_Contents[i].Source.Name == sourcename)
                {
                    m_Contents[i].SetFillColor(fillColor);
                }
            }
        }
        public void SetPointSize(int sourceIndex, int pointSize)
        {
            if ((sourceIndex >= 0) && (sourceIndex < m_Contents.Count))
            {
                m_Contents[sourceIndex].SetPointSize(pointSize);
            }
        }

        public void SetPointSize(string sourcename, int pointSize)
        {
            for (int i = 0; i < m_Contents.Count; i++)
            {
                if (m_Contents[i].Source.Name == sourcename)
                {
                    m_Contents[i].SetPointSize(pointSize);
                }
            }
        }

        public void SetPointStyle(int sourceIndex, PointStyles pointStyle)
        {
            if ((sourceIndex >= 0) && (sourceIndex < m_Contents.Count))
            {
                m_Contents[sourceIndex].SetPointStyle(pointStyle);
            }
        }

        public void SetPointStyle(string sourcename, PointStyles pointStyle)
        {
            for (int i = 0; i < m_Contents.Count; i++)
            {
                if (m_Contents[i].Source.Name == sourcename)
                {
                    m_Contents[i].SetPointStyle(pointStyle);
                }
            }
        }

        public void SetImageCoordinates(int sourceIndex, double x0, double y0, double x1, double y1)
        {
            if ((sourceIndex >= 0) && (sourceIndex < m_Contents.Count))
            {
                m_Contents[sourceIndex].SetImageCoordinates(x0, y0, x1, y1);
            }
        }
        public void SetImageCoordinates(string sourcename, double x0, double y0, double x1, double y1)
        {
            for (int i = 0; i < m_Contents.Count; i++)
            {
                if (m_Contents[i].Source.Name == sourcename)
                {
                    m_Contents[i].SetImageCoordinates(x0, y0, x1, y1);
                }
            }
        }

        public bool LayerStyleCorrespondsToStyleOfLastCarbonToolsSource(int lineWidth, int lineColor, int fillColor, int pointSize, PointStyles pointStyle, ParseModes parseMode)
        {
            // With no contents there is no last style to match, so the result is false.
            if (m_Contents.Count == 0)
            {
                return false;
            }
            // Only the most recently added content is compared, and all six values must match
            // exactly.
            CarbonToolsContent lastContent = m_Contents[m_Contents.Count - 1];
            if (lastContent.GetLineWidth() != lineWidth) return false;
            if (lastContent.GetLineColor() != lineColor) return false;
            if (lastContent.GetFillColor() != fillColor) return false;
            if (lastContent.GetPointSize() != pointSize) return false;
            if (lastContent.GetPointStyle() != pointStyle) return false;
            if (lastContent.GetParseMode() != parseMode) return false;
            return true;
        }

        public int LayerCount(string sourcename)
        {
            // sourcename is not used; the count comes from the wizard content, and -1 means no
            // wizard content exists.
            if (m_WizardContent == null)
            {
                return -1;
            }
            return m_WizardContent.LayerCount();
        }
        public void GetLayerExternalName(string sourcename, int layerIndex, ref string layerName)
        {
            if (m_WizardContent == null)
            {
                // Without a wizard content the name is set to an empty string instead of being
                // left unchanged.
                layerName = "";
                return;
            }
            m_WizardContent.GetLayerExternalName(layerIndex, ref layerName);
        }
    }
}
