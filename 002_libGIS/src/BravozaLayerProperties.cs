/*
 * Holds the per-layer settings that BravozaMap reads when it rebuilds its content: the layer
 * identifier passed on to the data source, the drawing style, the GML parse mode and visibility.
 * The five style properties keep no fields of their own. They read and write a FeatureStyle
 * created in the constructor, so the style object is present from construction on.
 */
namespace libGIS
{
    public class BravozaLayerProperties
    {
        private string m_Layer;
        private FeatureStyle m_FeatureStyle;
        private ParseModes m_GMLParsemode;
        private bool m_IsVisible;

        public string Layer
        {
            get { return m_Layer; }
            set { m_Layer = value; }
        }
        public int LineWidth
        {
            get { return m_FeatureStyle.LineWidth; }
            set { m_FeatureStyle.LineWidth = value; }
        }
        public int LineColor
        {
            get { return m_FeatureStyle.GetLineColor(); }
            set { m_FeatureStyle.SetLineColor(value); }
        }
        public int FillColor
        {
            get { return m_FeatureStyle.GetFillColor(); }
            set { m_FeatureStyle.SetFillColor(value); }
        }
        public int PointSize
        {
            get { return m_FeatureStyle.PointSize; }
            set { m_FeatureStyle.PointSize = value; }
        }
        public PointStyles PointStyle
        {
            get { return m_FeatureStyle.GetPointStyle(); }
            set { m_FeatureStyle.SetPointStyle(value); }
        }
        public ParseModes GMLParsemode
        {
            get { return m_GMLParsemode; }
            set { m_GMLParsemode = value; }
        }
        public bool IsVisible
        {
            get { return m_IsVisible; }
            set { m_IsVisible = value; }
        }

        public BravozaLayerProperties()
        {
            m_FeatureStyle = new FeatureStyle();
            GMLParsemode = ParseModes.PARSEMODE_NONE;
            // New layers start visible with parse mode none, while Layer stays null until
            // BravozaMap.SetLayer assigns it.
            IsVisible = true;
        }
    }
}
