using System;
using System.Drawing;
using System.Runtime.CompilerServices;
using CarbonTools.Content;

namespace libGIS
{
    abstract partial class CarbonToolsTiledContent
    {
        /// <summary>
        /// Takes the image of the current box that the tile handler has put together so far, and asks the host to
        /// repaint. A print (synchronous retrieval) has no window to repaint.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        protected void UpdateImage()
        {
            if (!m_NewData)
                return;
            m_IsUpdatingImage = true;
            m_NewData = false;

            DataRaster data = this.Handler().Data as DataRaster;
            if (data != null && data.HasData())
            {
                if (m_Image != null) m_Image.Dispose();
                m_Image = data.Map.Clone() as Image;
            }

            m_IsUpdatingImage = false;
            if (!m_SynchroneDataRetrieval)
                this.m_Map.InvalidateGISWindow();
        }
    }
}
