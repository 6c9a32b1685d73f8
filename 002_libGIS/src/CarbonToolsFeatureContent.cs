/*
 * Builds a WMS map image layer. SourceWMS holds the request settings and HandlerWMS, which is
 * built over it, runs the requests. Each setter marks the content as out of date only when it
 * actually changes a request setting. RetrieveData either starts GetMap or, when no layers are
 * set, finishes at once. OnOperationDone then copies the returned raster, records the requested
 * bounding box as the image extent and asks the map to redraw. Layer lists come from a separate
 * capabilities handler, whose result is reused until SetSource points at a new server.
 */
using System;
using System.Drawing;

using CarbonTools;
using CarbonTools.Content;
using CarbonTools.Drawing;

namespace libGIS
{
    internal abstract class CarbonToolsFeatureContent : CarbonToolsContent
    {
        /// <summary>
        /// Holds the effective, scaled values that the getters return and Draw hands to the
        /// renderer.
        /// </summary>
        private FeatureStyle m_FeatureStyle;
        /// <summary>
        /// The requested values are kept unscaled, so recomputing never compounds the scale factor
        /// or the printing reduction.
        /// </summary>
        private int m_LineWidth;
        private int m_PointSize;
        private int m_ScaleFactor;
        private bool m_ReduceLineWidth;

        public CarbonToolsFeatureContent(CarbonToolsMap map, BravozaSource source)
            : base(map, source)
        {
            m_FeatureStyle = new FeatureStyle();
            m_LineWidth = m_FeatureStyle.LineWidth;
            m_PointSize = m_FeatureStyle.PointSize;
            m_ScaleFactor = 1;
            m_ReduceLineWidth = false;
        }

        ~CarbonToolsFeatureContent()
        {
        }

        /// <summary>
        /// A failure only ends retrieval; IsUpToDate is left as it was.
        /// </summary>
        public void OnOperationError(object sender, EventArgs e)
        {
            IsBeingRetrieved = false;
        }

        public void OnOperationDone(object sender, EventArgs e)
        {
            IsUpToDate = true;
            IsBeingRetrieved = false;
            // Only web sources are counted in the map's outstanding requests.
            if (IsWebSource()) --m_Map.NumberOfPendingRequests;
            if (Handler().Data == null || !Handler().Data.HasData()) {
                MessagesLog.Add("Error retrieving data from " + SourceName());
            }
            m_Map.InvalidateGISWindow();
        }

        public override void SetLineWidth(int lineWidth)
        {
            m_LineWidth = lineWidth;
            // With scale 2 and width 3 the style gets 6, or 3 while reducing. Width 1 at scale 1
            // reduces to 0 and is raised to 1.
            int w = m_ScaleFactor * m_LineWidth;
            if (m_ReduceLineWidth) {
                w = w / 2;
                if (w < 1) w = 1;
            }
            m_FeatureStyle.LineWidth = w;
        }

        public override void SetLineColor(int lineColor)
        {
            m_FeatureStyle.SetLineColor(lineColor);
        }

        public override void SetFillColor(int fillColor)
        {
            m_FeatureStyle.SetFillColor(fillColor);
        }

        public override void SetPointSize(int pointSize)
        {
            m_PointSize = pointSize;
            // Point size is scaled but never reduced for printing.
            m_FeatureStyle.PointSize = m_ScaleFactor * m_PointSize;
        }

        public override void SetPointStyle(PointStyles pointStyle)
        {
            m_FeatureStyle.SetPointStyle(pointStyle);
        }

        public override int GetLineWidth()
        {
            return m_FeatureStyle.LineWidth;
        }

        public override int GetLineColor()
        {
            return m_FeatureStyle.GetLineColor();
        }

        public override int GetFillColor()
        {
            return m_FeatureStyle.GetFillColor();
        }

        public override int GetPointSize()
        {
            return m_FeatureStyle.PointSize;
        }

        public override PointStyles GetPointStyle()
        {
            return m_FeatureStyle.GetPointStyle();
        }

        public override void ReduceLineWidthForPrinting(bool reduceLineWidth)
        {
            // An unchanged flag returns early. Otherwise the width is recomputed from the stored
            // requested value, so toggling back restores it exactly.
            if (reduceLineWidth == m_ReduceLineWidth) return;
            m_ReduceLineWidth = reduceLineWidth;
            SetLineWidth(m_LineWidth);
        }

        public override void SetScaleFactor(int scaleFactor)
        {
            // Only stored here. The style picks it up on the next SetLineWidth or SetPointSize
            // call.
            m_ScaleFactor = scaleFactor;
        }

        public override void Abort()
        {
            Handler().Abort();
        }

        public override bool Draw(Bitmap bitmap, int rctX0, int rctY0, int rctX1, int rctY1, int width, int height)
        {
            // Without data, drawing reports whether the content is up to date.
            if (Handler().Data == null || !Handler().Data.HasData()) return IsUpToDate;
            RendererStyledFeatures renderer = new RendererStyledFeatures();
            m_FeatureStyle.InitializeRenderer(renderer);
            Graphics graphics = Graphics.FromImage(bitmap);
            try {
                renderer.Draw(graphics, Handler().Data, width, height, GetBoundingBox());
            } catch {
                MessagesLog.Add("Error rendering data from " + SourceName());
                return false;
            } finally {
                graphics.Dispose();
            }
            // A successful draw counts as complete only when no retrieval is still running.
            return !IsBeingRetrieved;
        }
    }
}
