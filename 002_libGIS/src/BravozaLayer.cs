namespace libGIS
{
    /// <summary>
    /// A named layer that is bound to one BravozaSource. The style is held per layer, but Rebuild
    /// may merge consecutive layers that share a source and a style.
    /// </summary>
    public class BravozaLayer
    {
        private BravozaLayerProperties m_Properties;
        private string m_Name;
        private BravozaSource m_Source;

        public BravozaLayerProperties Properties
        {
            get { return m_Properties; }
            set { m_Properties = value; }
        }
        /// <summary>
        /// Name, source and default properties are set here. Registering the layer with the source
        /// is left to BravozaMap.AddNewLayer.
        /// </summary>
        public BravozaLayer(string name, BravozaSource source)
        {
            Name = name;
            Source = source;
            Properties = new BravozaLayerProperties();
        }
        public string Name
        {
            get { return m_Name; }
            set { m_Name = value; }
        }
        public BravozaSource Source
        {
            get { return m_Source; }
            set { m_Source = value; }
        }
        /// <summary>
        /// Forwards to the source, which asks the map to invalidate that source's content.
        /// </summary>
        public void Invalidate()
        {
            Source.Invalidate();
        }
    }
}
