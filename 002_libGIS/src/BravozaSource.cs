/*
 * A named data source that records which BravozaLayer objects are bound to it and reports back to
 * its BravozaMap. BravozaMap keeps this layer list in step through AddLayer and RemoveLayer. It
 * uses IsSingleLayerSource to decide whether a visibility change needs a full rebuild.
 */
using System;
using System.Collections.Generic;

namespace libGIS
{
    public class BravozaSource
    {
        private BravozaMap m_Map;
        private BravozaSourceProperties m_Properties;
        private List<BravozaLayer> m_Layers;
        private string m_Name;
        public BravozaSourceProperties Properties
        {
            get { return m_Properties; }
            set { m_Properties = value; }
        }    
        public BravozaSource(BravozaMap map, string name, CarbonToolsModes type)
        {
            Name = name;
            m_Map = map;
            m_Properties = new BravozaSourceProperties();
            m_Layers = new List<BravozaLayer>();
            // The mode given at creation is stored in the properties, where BravozaMap.SetType can
            // change it later.
            Properties.Mode = type;
        }
        protected virtual void Dispose(bool disposing)
        {
            m_Layers = null;
        }
        ~BravozaSource()
        {
            Dispose(false);
        }
        public string Name
        {
            get { return m_Name; }
            set { m_Name = value; }
        }
        public void Invalidate()
        {
            m_Map.Invalidate(this);
        }
        public void AddLayer(BravozaLayer layer)
        {
            m_Layers.Add(layer);
        }
        public void RemoveLayer(BravozaLayer layer)
        {
            m_Layers.Remove(layer);
        }
        /// <summary>
        /// True as soon as any bound layer is visible; false for a source that has no layers.
        /// </summary>
        public bool IsVisible()
        {
            for (int i = m_Layers.Count, j = 0; j < i; j++)
                if (m_Layers[j].Properties.IsVisible)
                    return true;
            return false;
        }
        public bool IsSingleLayerSource()
        {
            return (m_Layers.Count == 1);
        }
    }
}
