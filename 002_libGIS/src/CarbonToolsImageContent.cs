/*
 * Draws a georeferenced raster onto a map bitmap. Subclasses supply the image through Image() and
 * its projection extent through the four ImageGis properties, which start at zero. Draw asks
 * GetDrawingParameters for a source pixel rectangle and a destination screen rectangle, then
 * copies that part of the image with one DrawImage call. During a retrieval, or for file content,
 * only the overlap of the image extent and the current bounding box is drawn; otherwise the whole
 * image is stretched over the target rectangle.
 */
#define SHOW_BORDERS
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.CompilerServices;
using CarbonTools;

namespace libGIS
{
    abstract class CarbonToolsImageContent : CarbonToolsContent
    {
        // Projections (gis) coordinates of Top-Left and Bottom-Right corners of the Image
        private double m_ImageGisX0;
        private double m_ImageGisY0;
        private double m_ImageGisX1;
        private double m_ImageGisY1;

        public abstract Image Image();

        public CarbonToolsImageContent(CarbonToolsMap map, BravozaSource source)
            : base(map, source)
        {
            this.ImageGisX0 = 0;
            this.ImageGisY0 = 0;
            this.ImageGisX1 = 0;
            this.ImageGisY1 = 0;
        }

        ~CarbonToolsImageContent()
        {
        }

        public double ImageGisX0 { get { return this.m_ImageGisX0; } set { this.m_ImageGisX0 = value; } }
        public double ImageGisY0 { get { return this.m_ImageGisY0; } set { this.m_ImageGisY0 = value; } }
        public double ImageGisX1 { get { return this.m_ImageGisX1; } set { this.m_ImageGisX1 = value; } }
        public double ImageGisY1 { get { return this.m_ImageGisY1; } set { this.m_ImageGisY1 = value; } }

        // Render on map image; the image is not replaced while it is drawn
        [MethodImpl(MethodImplOptions.Synchronized)]
        public override Boolean Draw(Bitmap bitmap, Int32 rctX0, Int32 rctY0, Int32 rctX1, Int32 rctY1, Int32 width, Int32 height)
        {
            // A null image means nothing can be drawn yet, so false is returned and the bitmap is
            // left untouched.
            Image imageContent = this.Image();
            if (imageContent == null)
                return false;

            Graphics graphics = Graphics.FromImage(bitmap);
            if (graphics == null)
                return false;

            try
            {
                Rectangle destRect = new Rectangle(0, 0, 0, 0);
                Int32 srcX = 0;
                Int32 srcY = 0;
                Int32 srcWidth = 0;
                Int32 srcHeight = 0;
                // The target is passed as its top-left corner plus a width and height taken from
                // the two corners. When nothing overlaps, no drawing happens, but the method still
                // returns the retrieval state.
                if (GetDrawingParameters(rctX0, rctY0, (rctX1 - rctX0), (rctY1 - rctY0), ref srcX, ref srcY, ref srcWidth, ref srcHeight, ref destRect))
                {
                    graphics.DrawImage(
                        imageContent,
                        destRect,
                        srcX,
                        srcY,
                        srcWidth,
                        srcHeight,
                        GraphicsUnit.Pixel);
                }
            }
            catch
            {
                MessagesLog.Add("Error rendering map from " + SourceName());
                return false;
            }
            finally
            {
                // The graphics object is disposed on every path out of the try, including after a
                // logged drawing error.
                graphics.Dispose();
            }

            // True only when no retrieval is in progress for this content.
            return !this.IsBeingRetrieved;
        }

        private Boolean GetDrawingParameters(
            Int32  dstX,      Int32 dstY,       Int32 dstWidth,   Int32 dstHeight,
            ref Int32 srcX,   ref Int32 srcY,
            ref Int32 srcWidth, ref Int32 srcHeight,
            ref Rectangle destRect)
        {
            Image imageContent = this.Image();
            if (imageContent == null)
                return false;

            Boolean isFileImage = (this is CarbonToolsFileContent);
            // During a retrieval, or for file content, the image is clipped against the view. In
            // the other branch its GIS extent is ignored and the whole image fills the target
            // rectangle.
            if (this.IsBeingRetrieved || isFileImage)
            {
                BoundingBox boundingbox = GetBoundingBox();

                // gis coordinates
                double imageClipGisX0 = (boundingbox.MinX > this.ImageGisX0) ? boundingbox.MinX : this.ImageGisX0;
                double imageClipGisY0 = (boundingbox.MinY > this.ImageGisY0) ? boundingbox.MinY : this.ImageGisY0;
                double imageClipGisX1 = (boundingbox.MaxX < this.ImageGisX1) ? boundingbox.MaxX : this.ImageGisX1;
                double imageClipGisY1 = (boundingbox.MaxY < this.ImageGisY1) ? boundingbox.MaxY : this.ImageGisY1;
                // The image extent and the bounding box share no area, so there is nothing to
                // draw.
                if (imageClipGisX1 <= imageClipGisX0 || imageClipGisY1 <= imageClipGisY0)
                    return false;

                // image coordinates
                srcX = (Int32)(imageContent.Width * (imageClipGisX0 - this.ImageGisX0) / (this.ImageGisX1 - this.ImageGisX0));
                srcY = (Int32)(imageContent.Height * (this.ImageGisY1 - imageClipGisY1) / (this.ImageGisY1 - this.ImageGisY0));
                srcWidth = (Int32)(imageContent.Width * (imageClipGisX1 - imageClipGisX0) / (this.ImageGisX1 - this.ImageGisX0));
                srcHeight = (Int32)(imageContent.Height * (imageClipGisY1 - imageClipGisY0) / (this.ImageGisY1 - this.ImageGisY0));

                // display coordinates
                destRect = new Rectangle(dstX + (Int32)(dstWidth * (imageClipGisX0 - boundingbox.MinX) / (boundingbox.MaxX - boundingbox.MinX)),
                                         dstY + (Int32)(dstHeight * (boundingbox.MaxY - imageClipGisY1) / (boundingbox.MaxY - boundingbox.MinY)),
                                         (Int32)(dstWidth * (imageClipGisX1 - imageClipGisX0) / (boundingbox.MaxX - boundingbox.MinX)),
                                         (Int32)(dstHeight * (imageClipGisY1 - imageClipGisY0) / (boundingbox.MaxY - boundingbox.MinY)));
                return true;
            }
            else
            {
                // image coordinates
                srcX = 0;
                srcY = 0;
                srcWidth = imageContent.Width; ;
                srcHeight = imageContent.Height;

                // display coordinates
                destRect = new Rectangle(dstX, dstY, dstWidth, dstHeight);
                return true;
            }
        }
    }
}
