#define SHOW_BORDERS
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.ComponentModel;
using System.Threading;
using CarbonTools;
using CarbonTools.Content;

namespace libGIS
{
    abstract partial class CarbonToolsTiledContent : CarbonToolsImageContent
    {
        /// <summary>
        /// Delegates are kept in fields so the same instances can be removed from the handler in
        /// Dispose.
        /// </summary>
        protected EventHandler m_ContentReadyHandler;
        protected EventHandler m_OperationDoneHandler;
        protected EventHandler m_OperationErrorHandler;
        protected ProgressChangedEventHandler m_ProgressChangedHandler;

        protected System.Drawing.Image m_Image = null;
        protected Int32 m_ProgressPercentage = 100;
        protected Boolean m_AllDataReceived = true;
        protected Boolean m_NewData = true;
        protected Boolean m_IsUpdatingImage = false;
        protected Boolean m_SynchroneDataRetrieval = false;
        /// <summary>
        /// m_Mutex and SHOW_BORDERS are not used by the code shown here.
        /// </summary>
        protected Mutex m_Mutex = new Mutex();

        private Int32 m_LastUpdateTime = 0;

        public abstract Int32 Width { get; set; }
        public abstract Int32 Height { get; set; }

        protected abstract void Dispose(Boolean disposing);

        public CarbonToolsTiledContent(CarbonToolsMap map, BravozaSource source) : base(map, source)
        {
            m_ContentReadyHandler = new EventHandler(OnContentReady);
            m_OperationDoneHandler = new EventHandler(OnOperationDone);
            m_OperationErrorHandler = new EventHandler(OnOperationError);
            m_ProgressChangedHandler = new ProgressChangedEventHandler(OnProgressChanged);
        }

        ~CarbonToolsTiledContent()
        {
            Dispose(false);
        }

        public override void SetImageSize(Int32 width, Int32 height)
        {
            Boolean change = false;

            if (this.Width != width) { this.Width = width; change = true; }
            if (this.Height != height) { this.Height = height; change = true; }

            if (change)
            {
                this.IsUpToDate = false;
                Refresh();
            }
        }

        public override Image Image()
        {
            return m_Image;
        }

        public void OnContentReady(object sender, EventArgs e)
        {
            // We do need to update the image
            m_NewData = true;

            // Update the image if it is not updating already
            if (!m_IsUpdatingImage)
            {
                // Masking keeps the tick count non-negative after it wraps, so the 200 ms throttle
                // below keeps comparing positive values.
                Int32 now = System.Environment.TickCount & Int32.MaxValue;
                // Redraws during download at most once per 200 ms; the last tiles are handled by
                // OnOperationDone, which always updates.
                if (now - m_LastUpdateTime > 200)
                {
                    UpdateImage();
                    m_LastUpdateTime = now;
                }
            }
        }

        public void OnOperationError(object sender, EventArgs e)
        {
            // Give the user the chance to retry
            this.IsBeingRetrieved = false;
        }

        public void OnOperationDone(object sender, EventArgs e)
        {
            // Just in case OnOperationDone is called twice, like after an abort when nothing is in the image, test for this
            if (m_AllDataReceived)
                return;

            m_NewData = true;
            // All is received, everything is up to date
            this.IsUpToDate = true;
            this.IsBeingRetrieved = false;

            m_AllDataReceived = true;
            // Remove the right number of pending client requests
            this.m_Map.NumberOfPendingRequests--;

            // Update the image one more time with the last pixels
            BoundingBox gisBoundingBox = this.GetBoundingBox();
            // The finished image now covers exactly the current box, so Draw stops clipping it.
            ImageGisX0 = gisBoundingBox.MinX;
            ImageGisY0 = gisBoundingBox.MinY;
            ImageGisX1 = gisBoundingBox.MaxX;
            ImageGisY1 = gisBoundingBox.MaxY;

            // Update the image if it is not updating already
            if (!m_IsUpdatingImage)
            {
                UpdateImage();
                m_LastUpdateTime = System.Environment.TickCount & Int32.MaxValue;
            }
        }

        public void OnProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            this.m_ProgressPercentage = e.ProgressPercentage;
            if (this.m_ProgressPercentage < 100)
                return;

            // Reaching 100 percent counts as completion, because the guard in OnOperationDone
            // covers a second call from OperationDone.
            OnOperationDone(sender, e);
        }

        public override void SetBoundingBox(Double gisX0, Double gisY0, Double gisX1, Double gisY1)
        {
            // Check if the boundingbox has changed
            Boolean change = false;
            BoundingBox gisBoundingBox = GetBoundingBox();

            if (gisBoundingBox.MinX != gisX0) { gisBoundingBox.MinX = gisX0; change = true; }
            if (gisBoundingBox.MinY != gisY0) { gisBoundingBox.MinY = gisY0; change = true; }
            if (gisBoundingBox.MaxX != gisX1) { gisBoundingBox.MaxX = gisX1; change = true; }
            if (gisBoundingBox.MaxY != gisY1) { gisBoundingBox.MaxY = gisY1; change = true; }

            // Update the content if the boundingbox has changed
            if (change)
            {
                IsUpToDate = false;

                // Dispose current image, if needed Refresh will create a new image
                if (m_Image != null)
                {
                    // An old image at the new box's position would be drawn in the wrong place, so
                    // it is discarded and drawing waits for new data.
                    m_Image.Dispose();
                    m_Image = null;
                }

                // Only refresh the image when it is visible
                if (IsVisible())
                    Refresh();
            }
        }
        public override Boolean IsWebSource()
        {
            return true;
        }

        public override void GetData(bool synchronous)
        {
            m_SynchroneDataRetrieval = synchronous;
            // Always passes true; the requested mode is kept in m_SynchroneDataRetrieval, and the
            // base method sets the handler to asynchronous anyway.
            base.GetData(true);
        }

        public override void RetrieveData()
        {
            // Update the image to show the first pixels
            UpdateImage();
        }

        public override bool Draw(Bitmap bitmap, int rctX0, int rctY0, int rctX1, int rctY1, int width, int height)
        {
            // Render on map image
            base.Draw(bitmap, rctX0, rctY0, rctX1, rctY1, width, height);

            // The image will not change from now
            return false;
        }
    }
}
