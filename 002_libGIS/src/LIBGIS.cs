/*
 * Exposes a map renderer to COM clients and carries the per-layer drawing style it uses. GISMap
 * implements the IUnknown-based IGISMap interface by forwarding map calls to one BravozaMap it
 * creates in its constructor, and most of its methods answer with that map's error-log count read
 * after the call rather than a status of their own. FeatureStyle keeps line and fill colours, a
 * line width, a point size and a point shape. It converts between the public PointStyles values
 * and CarbonTools GenericPointStyles, packs colours to and from integers, and pushes all of it
 * into a RendererSimple. Geocoding calls bypass the map and use a fresh CarbonToolsGeoCoding each
 * time.
 */
using System;
using System.Drawing;
using CarbonTools.Core;
using CarbonTools.Content.Microsoft;
using CarbonTools.Content.OpenStreet;
using CarbonTools.Content.OGC;
using CarbonTools.Content.ESRI;
using CarbonTools.Drawing;

namespace libGIS
{
    /// <summary>
    /// Holds one layer's drawing settings as plain values; nothing is applied to a renderer until
    /// InitializeRenderer copies them, so changing a property afterwards has no effect on a
    /// renderer already set up.
    /// </summary>
    public class FeatureStyle
    {
        /// <summary>
        /// Stored as the CarbonTools drawing value, not the public PointStyles value, so
        /// SetPointStyle and GetPointStyle translate on the way in and out and InitializeRenderer
        /// can assign it straight to the point symbol.
        /// </summary>
        private GenericPointStyles m_PointStyle;

        /// <summary>
        /// Colours are kept as System.Drawing.Color with their alpha; the int-based accessors
        /// further down convert to and from a packed 0x00BBGGRR form for callers that pass colours
        /// as numbers.
        /// </summary>
        private Color m_LineColor;
        private Color m_FillColor;
        /// <summary>
        /// Used as the pen width for polygon outlines, lines and point symbols alike, cast to float
        /// when handed to the renderer.
        /// </summary>
        private int m_LineWidth;

        /// <summary>
        /// Passed unchanged to SymbolPointSimple.Size; the constructor starts it at 10.
        /// </summary>
        private int m_PointSize;
        public Color LineColor
        {
            get { return m_LineColor; }
            set { m_LineColor = value; }
        }
        public Color FillColor
        {
            get { return m_FillColor; }
            set { m_FillColor = value; }
        }
        public int LineWidth
        {
            get { return m_LineWidth; }
            set { m_LineWidth = value; }
        }
        public int PointSize
        {
            get { return m_PointSize; }
            set { m_PointSize = value; }
        }

        /// <summary>
        /// Maps a public PointStyles value to the matching GenericPointStyles shape; several public
        /// values collapse onto one shape, and a value with no case here leaves the current shape
        /// unchanged because the switch has no default branch.
        /// </summary>
        public void SetPointStyle(PointStyles pointStyle)
        {
            switch (pointStyle)
            {
                // NONE does not clear the shape; it selects the same first circle the constructor
                // uses, so GetPointStyle will report CIRCLE1 afterwards, not NONE.
                case PointStyles.POINTSTYLE_NONE:
                    {
                        m_PointStyle = GenericPointStyles.GENERIC_POINT_CIRCLE1;
                        break;
                    }
                case PointStyles.POINTSTYLE_TRIANGLE:
                    {
                        m_PointStyle = GenericPointStyles.GENERIC_POINT_TRIANGLE;
                        break;
                    }
                case PointStyles.POINTSTYLE_SQUARE:
                    {
                        m_PointStyle = GenericPointStyles.GENERIC_POINT_SQUARE;
                        break;
                    }
                // CIRCLE and CIRCLE1 both store GENERIC_POINT_CIRCLE1, so setting CIRCLE and
                // reading it back gives CIRCLE1.
                case PointStyles.POINTSTYLE_CIRCLE:
                    {
                        m_PointStyle = GenericPointStyles.GENERIC_POINT_CIRCLE1;
                        break;
                    }
                case PointStyles.POINTSTYLE_STAR:
                    {
                        m_PointStyle = GenericPointStyles.GENERIC_POINT_STAR;
                        break;
                    }
                case PointStyles.POINTSTYLE_DIAMOND:
                    {
                        m_PointStyle = GenericPointStyles.GENERIC_POINT_DIAMOND;
                        break;
                    }
                // The unnumbered PUSHPIN, AIRPLANE and CAR values map to their first numbered
                // variant; for example setting PUSHPIN and then calling GetPointStyle returns
                // PUSHPIN1.
                case PointStyles.POINTSTYLE_PUSHPIN:
                    {
                        m_PointStyle = GenericPointStyles.GENERIC_POINT_PUSHPIN1;
                        break;
                    }
                case PointStyles.POINTSTYLE_AIRPLANE:
                    {
                        m_PointStyle = GenericPointStyles.GENERIC_POINT_AIRPLANE1;
                        break;
                    }
                case PointStyles.POINTSTYLE_CAR:
                    {
                        m_PointStyle = GenericPointStyles.GENERIC_POINT_CAR1;
                        break;
                    }
                case PointStyles.POINTSTYLE_CIRCLE1:
                    {
                        m_PointStyle = GenericPointStyles.GENERIC_POINT_CIRCLE1;
                        break;
                    }
                case PointStyles.POINTSTYLE_CIRCLE2:
                    {
                        m_PointStyle = GenericPointStyles.GENERIC_POINT_CIRCLE2;
                        break;
                    }
                case PointStyles.POINTSTYLE_CIRCLE3:
                    {
                        m_PointStyle = GenericPointStyles.GENERIC_POINT_CIRCLE3;
                        break;
                    }
                case PointStyles.POINTSTYLE_RAMP:
                    {
                        m_PointStyle = GenericPointStyles.GENERIC_POINT_RAMP;
                        break;
                    }
                case PointStyles.POINTSTYLE_CROSS:
                    {
                        m_PointStyle = GenericPointStyles.GENERIC_POINT_CROSS;
                        break;
                    }
                case PointStyles.POINTSTYLE_X:
                    {
                        m_PointStyle = GenericPointStyles.GENERIC_POINT_X;
                        break;
                    }
                case PointStyles.POINTSTYLE_PUSHPIN1:
                    {
                        m_PointStyle = GenericPointStyles.GENERIC_POINT_PUSHPIN1;
                        break;
                    }
                case PointStyles.POINTSTYLE_PUSHPIN2:
                    {
                        m_PointStyle = GenericPointStyles.GENERIC_POINT_PUSHPIN2;
                        break;
                    }
                case PointStyles.POINTSTYLE_PUSHPIN3:
                    {
                        m_PointStyle = GenericPointStyles.GENERIC_POINT_PUSHPIN3;
                        break;
                    }
                case PointStyles.POINTSTYLE_PUSHPIN4:
                    {
                        m_PointStyle = GenericPointStyles.GENERIC_POINT_PUSHPIN4;
                        break;
                    }
                case PointStyles.POINTSTYLE_PUSHPIN5:
                    {
                        m_PointStyle = GenericPointStyles.GENERIC_POINT_PUSHPIN5;
                        break;
                    }
                case PointStyles.POINTSTYLE_ARROW1:
                    {
                        m_PointStyle = GenericPointStyles.GENERIC_POINT_ARROW1;
                        break;
                    }
                case PointStyles.POINTSTYLE_ARROW2:
                    {
                        m_PointStyle = GenericPointStyles.GENERIC_POINT_ARROW2;
                        break;
                    }
                case PointStyles.POINTSTYLE_ARROW3:
                    {
                        m_PointStyle = GenericPointStyles.GENERIC_POINT_ARROW3;
                        break;
                    }
                case PointStyles.POINTSTYLE_AIRPLANE1:
                    {
                        m_PointStyle = GenericPointStyles.GENERIC_POINT_AIRPLANE1;
                        break;
                    }
                case PointStyles.POINTSTYLE_AIRPLANE2:
                    {
                        m_PointStyle = GenericPointStyles.GENERIC_POINT_AIRPLANE2;
                        break;
                    }
                case PointStyles.POINTSTYLE_CAR1:
                    {
                        m_PointStyle = GenericPointStyles.GENERIC_POINT_CAR1;
                        break;
                    }
                case PointStyles.POINTSTYLE_CAR2:
                    {
                        m_PointStyle = GenericPointStyles.GENERIC_POINT_CAR2;
                        break;
                    }
                case PointStyles.POINTSTYLE_BUS:
                    {
                        m_PointStyle = GenericPointStyles.GENERIC_POINT_BUS;
                        break;
                    }
                case PointStyles.POINTSTYLE_TRAIN:
                    {
                        m_PointStyle = GenericPointStyles.GENERIC_POINT_TRAIN;
                        break;
                    }
                case PointStyles.POINTSTYLE_HIGHWAYSHAPE1:
                    {
                        m_PointStyle = GenericPointStyles.GENERIC_POINT_HIGHWAYSHAPE1;
                        break;
                    }
                case PointStyles.POINTSTYLE_HIGHWAYSHAPE2:
                    {
                        m_PointStyle = GenericPointStyles.GENERIC_POINT_HIGHWAYSHAPE2;
                        break;
                    }
                case PointStyles.POINTSTYLE_RESTAREA:
                    {
                        m_PointStyle = GenericPointStyles.GENERIC_POINT_RESTAREA;
                        break;
                    }
                case PointStyles.POINTSTYLE_CAMPGROUND:
                    {
                        m_PointStyle = GenericPointStyles.GENERIC_POINT_CAMPGROUND;
                        break;
                    }
                case PointStyles.POINTSTYLE_HOUSE1:
                    {
                        m_PointStyle = GenericPointStyles.GENERIC_POINT_HOUSE1;
                        break;
                    }
                case PointStyles.POINTSTYLE_HOUSE2:
                    {
                        m_PointStyle = GenericPointStyles.GENERIC_POINT_HOUSE2;
                        break;
                    }
                case PointStyles.POINTSTYLE_BUILDING:
                    {
                        m_PointStyle = GenericPointStyles.GENERIC_POINT_BUILDING;
                        break;
                    }
                case PointStyles.POINTSTYLE_H:
                    {
                        m_PointStyle = GenericPointStyles.GENERIC_POINT_H;
                        break;
                    }
                case PointStyles.POINTSTYLE_EXCLAMATION:
                    {
                        m_PointStyle = GenericPointStyles.GENERIC_POINT_EXCLAMATION;
                        break;
                    }
                case PointStyles.POINTSTYLE_WAVE1:
                    {
                        m_PointStyle = GenericPointStyles.GENERIC_POINT_WAVE1;
                        break;
                    }
                case PointStyles.POINTSTYLE_WAVE2:
                    {
                        m_PointStyle = GenericPointStyles.GENERIC_POINT_WAVE2;
                        break;
                    }
                case PointStyles.POINTSTYLE_POSTOFFICE:
                    {
                        m_PointStyle = GenericPointStyles.GENERIC_POINT_POSTOFFICE;
                        break;
                    }
                case PointStyles.POINTSTYLE_PUB:
                    {
                        m_PointStyle = GenericPointStyles.GENERIC_POINT_PUB;
                        break;
                    }
                case PointStyles.POINTSTYLE_DINING:
                    {
                        m_PointStyle = GenericPointStyles.GENERIC_POINT_DINING;
                        break;
                    }
                case PointStyles.POINTSTYLE_SCHOOL:
                    {
                        m_PointStyle = GenericPointStyles.GENERIC_POINT_SCHOOL;
                        break;
                    }
                case PointStyles.POINTSTYLE_FLAG:
                    {
                        m_PointStyle = GenericPointStyles.GENERIC_POINT_FLAG;
                        break;
                    }
                case PointStyles.POINTSTYLE_SHOPPING:
                    {
                        m_PointStyle = GenericPointStyles.GENERIC_POINT_SHOPPING;
                        break;
                    }
                case PointStyles.POINTSTYLE_NUKE:
                    {
                        m_PointStyle = GenericPointStyles.GENERIC_POINT_NUKE;
                        break;
                    }
                case PointStyles.POINTSTYLE_MUG:
                    {
                        m_PointStyle = GenericPointStyles.GENERIC_POINT_MUG;
                        break;
                    }
                case PointStyles.POINTSTYLE_FASTFOOD:
                    {
                        m_PointStyle = GenericPointStyles.GENERIC_POINT_FASTFOOD;
                        break;
                    }
                case PointStyles.POINTSTYLE_CINEMA:
                    {
                        m_PointStyle = GenericPointStyles.GENERIC_POINT_CINEMA;
                        break;
                    }
                case PointStyles.POINTSTYLE_DOLLAR:
                    {
                        m_PointStyle = GenericPointStyles.GENERIC_POINT_DOLLAR;
                        break;
                    }
                case PointStyles.POINTSTYLE_BOOK:
                    {
                        m_PointStyle = GenericPointStyles.GENERIC_POINT_BOOK;
                        break;
                    }
                case PointStyles.POINTSTYLE_MUSIC:
                    {
                        m_PointStyle = GenericPointStyles.GENERIC_POINT_MUSIC;
                        break;
                    }
                case PointStyles.POINTSTYLE_MALE:
                    {
                        m_PointStyle = GenericPointStyles.GENERIC_POINT_MALE;
                        break;
                    }
                case PointStyles.POINTSTYLE_FEMALE:
                    {
                        m_PointStyle = GenericPointStyles.GENERIC_POINT_FEMALE;
                        break;
                    }
                case PointStyles.POINTSTYLE_UMBRELLA:
                    {
                        m_PointStyle = GenericPointStyles.GENERIC_POINT_UMBRELLA;
                        break;
                    }
                case PointStyles.POINTSTYLE_SPA:
                    {
                        m_PointStyle = GenericPointStyles.GENERIC_POINT_SPA;
                        break;
                    }
                case PointStyles.POINTSTYLE_MOUNTAINS:
                    {
                        m_PointStyle = GenericPointStyles.GENERIC_POINT_MOUNTAINS;
                        break;
                    }
                case PointStyles.POINTSTYLE_FISH:
                    {
                        m_PointStyle = GenericPointStyles.GENERIC_POINT_FISH;
                        break;
                    }
                case PointStyles.POINTSTYLE_GOLFCLUB:
                    {
                        m_PointStyle = GenericPointStyles.GENERIC_POINT_GOLFCLUB;
                        break;
                    }
                case PointStyles.POINTSTYLE_DUMBBELL:
                    {
                        m_PointStyle = GenericPointStyles.GENERIC_POINT_DUMBBELL;
                        break;
                    }
                case PointStyles.POINTSTYLE_STADIUM:
                    {
                        m_PointStyle = GenericPointStyles.GENERIC_POINT_STADIUM;
                        break;
                    }
                case PointStyles.POINTSTYLE_COMPUTER:
                    {
                        m_PointStyle = GenericPointStyles.GENERIC_POINT_COMPUTER;
                        break;
                    }
                case PointStyles.POINTSTYLE_SPADE:
                    {
                        m_PointStyle = GenericPointStyles.GENERIC_POINT_SPADE;
                        break;
                    }
            }
        }

        /// <summary>
        /// Reverses SetPointStyle by returning the public value for the stored shape; where several
        /// public values share one shape, the numbered one comes back, so set and get only
        /// round-trip for values that have their own shape.
        /// </summary>
        public PointStyles GetPointStyle()
        {
            switch (m_PointStyle)
            {
                case GenericPointStyles.GENERIC_POINT_TRIANGLE:
                    {
                        return PointStyles.POINTSTYLE_TRIANGLE;
                    }
                case GenericPointStyles.GENERIC_POINT_SQUARE:
                    {
                        return PointStyles.POINTSTYLE_SQUARE;
                    }
                case GenericPointStyles.GENERIC_POINT_STAR:
                    {
                        return PointStyles.POINTSTYLE_STAR;
                    }
                case GenericPointStyles.GENERIC_POINT_DIAMOND:
                    {
                        return PointStyles.POINTSTYLE_DIAMOND;
                    }
                // Reached after SetPointStyle with NONE, CIRCLE or CIRCLE1 and after construction,
                // which is why a fresh FeatureStyle reports CIRCLE1.
                case GenericPointStyles.GENERIC_POINT_CIRCLE1:
                    {
                        return PointStyles.POINTSTYLE_CIRCLE1;
                    }
                case GenericPointStyles.GENERIC_POINT_CIRCLE2:
                    {
                        return PointStyles.POINTSTYLE_CIRCLE2;
                    }
                case GenericPointStyles.GENERIC_POINT_CIRCLE3:
                    {
                        return PointStyles.POINTSTYLE_CIRCLE3;
                    }
                case GenericPointStyles.GENERIC_POINT_RAMP:
                    {
                        return PointStyles.POINTSTYLE_RAMP;
                    }
                case GenericPointStyles.GENERIC_POINT_CROSS:
                    {
                        return PointStyles.POINTSTYLE_CROSS;
                    }
                case GenericPointStyles.GENERIC_POINT_X:
                    {
                        return PointStyles.POINTSTYLE_X;
                    }
                case GenericPointStyles.GENERIC_POINT_PUSHPIN1:
                    {
                        return PointStyles.POINTSTYLE_PUSHPIN1;
                    }
                case GenericPointStyles.GENERIC_POINT_PUSHPIN2:
                    {
                        return PointStyles.POINTSTYLE_PUSHPIN2;
                    }
                case GenericPointStyles.GENERIC_POINT_PUSHPIN3:
                    {
                        return PointStyles.POINTSTYLE_PUSHPIN3;
                    }
                case GenericPointStyles.GENERIC_POINT_PUSHPIN4:
                    {
                        return PointStyles.POINTSTYLE_PUSHPIN4;
                    }
                case GenericPointStyles.GENERIC_POINT_PUSHPIN5:
                    {
                        return PointStyles.POINTSTYLE_PUSHPIN5;
                    }
                case GenericPointStyles.GENERIC_POINT_ARROW1:
                    {
                        return PointStyles.POINTSTYLE_ARROW1;
                    }
                case GenericPointStyles.GENERIC_POINT_ARROW2:
                    {
                        return PointStyles.POINTSTYLE_ARROW2;
                    }
                case GenericPointStyles.GENERIC_POINT_ARROW3:
                    {
                        return PointStyles.POINTSTYLE_ARROW3;
                    }
                case GenericPointStyles.GENERIC_POINT_AIRPLANE1:
                    {
                        return PointStyles.POINTSTYLE_AIRPLANE1;
                    }
                case GenericPointStyles.GENERIC_POINT_AIRPLANE2:
                    {
                        return PointStyles.POINTSTYLE_AIRPLANE2;
                    }
                case GenericPointStyles.GENERIC_POINT_CAR1:
                    {
                        return PointStyles.POINTSTYLE_CAR1;
                    }
                case GenericPointStyles.GENERIC_POINT_CAR2:
                    {
                        return PointStyles.POINTSTYLE_CAR2;
                    }
                case GenericPointStyles.GENERIC_POINT_BUS:
                    {
                        return PointStyles.POINTSTYLE_BUS;
                    }
                case GenericPointStyles.GENERIC_POINT_TRAIN:
                    {
                        return PointStyles.POINTSTYLE_TRAIN;
                    }
                case GenericPointStyles.GENERIC_POINT_HIGHWAYSHAPE1:
                    {
                        return PointStyles.POINTSTYLE_HIGHWAYSHAPE1;
                    }
                case GenericPointStyles.GENERIC_POINT_HIGHWAYSHAPE2:
                    {
                        return PointStyles.POINTSTYLE_HIGHWAYSHAPE2;
                    }
                case GenericPointStyles.GENERIC_POINT_RESTAREA:
                    {
                        return PointStyles.POINTSTYLE_RESTAREA;
                    }
                case GenericPointStyles.GENERIC_POINT_CAMPGROUND:
                    {
                        return PointStyles.POINTSTYLE_CAMPGROUND;
                    }
                case GenericPointStyles.GENERIC_POINT_HOUSE1:
                    {
                        return PointStyles.POINTSTYLE_HOUSE1;
                    }
                case GenericPointStyles.GENERIC_POINT_HOUSE2:
                    {
                        return PointStyles.POINTSTYLE_HOUSE2;
                    }
                case GenericPointStyles.GENERIC_POINT_BUILDING:
                    {
                        return PointStyles.POINTSTYLE_BUILDING;
                    }
                case GenericPointStyles.GENERIC_POINT_H:
                    {
                        return PointStyles.POINTSTYLE_H;
                    }
                case GenericPointStyles.GENERIC_POINT_EXCLAMATION:
                    {
                        return PointStyles.POINTSTYLE_EXCLAMATION;
                    }
                case GenericPointStyles.GENERIC_POINT_WAVE1:
                    {
                        return PointStyles.POINTSTYLE_WAVE1;
                    }
                case GenericPointStyles.GENERIC_POINT_WAVE2:
                    {
                        return PointStyles.POINTSTYLE_WAVE2;
                    }
                case GenericPointStyles.GENERIC_POINT_POSTOFFICE:
                    {
                        return PointStyles.POINTSTYLE_POSTOFFICE;
                    }
                case GenericPointStyles.GENERIC_POINT_PUB:
                    {
                        return PointStyles.POINTSTYLE_PUB;
                    }
                case GenericPointStyles.GENERIC_POINT_DINING:
                    {
                        return PointStyles.POINTSTYLE_DINING;
                    }
                case GenericPointStyles.GENERIC_POINT_SCHOOL:
                    {
                        return PointStyles.POINTSTYLE_SCHOOL;
                    }
                case GenericPointStyles.GENERIC_POINT_FLAG:
                    {
                        return PointStyles.POINTSTYLE_FLAG;
                    }
                case GenericPointStyles.GENERIC_POINT_SHOPPING:
                    {
                        return PointStyles.POINTSTYLE_SHOPPING;
                    }
                case GenericPointStyles.GENERIC_POINT_NUKE:
                    {
                        return PointStyles.POINTSTYLE_NUKE;
                    }
                case GenericPointStyles.GENERIC_POINT_MUG:
                    {
                        return PointStyles.POINTSTYLE_MUG;
                    }
                case GenericPointStyles.GENERIC_POINT_FASTFOOD:
                    {
                        return PointStyles.POINTSTYLE_FASTFOOD;
                    }
                case GenericPointStyles.GENERIC_POINT_CINEMA:
                    {
                        return PointStyles.POINTSTYLE_CINEMA;
                    }
                case GenericPointStyles.GENERIC_POINT_DOLLAR:
                    {
                        return PointStyles.POINTSTYLE_DOLLAR;
                    }
                case GenericPointStyles.GENERIC_POINT_BOOK:
                    {
                        return PointStyles.POINTSTYLE_BOOK;
                    }
                case GenericPointStyles.GENERIC_POINT_MUSIC:
                    {
                        return PointStyles.POINTSTYLE_MUSIC;
                    }
                case GenericPointStyles.GENERIC_POINT_MALE:
                    {
                        return PointStyles.POINTSTYLE_MALE;
                    }
                case GenericPointStyles.GENERIC_POINT_FEMALE:
                    {
                        return PointStyles.POINTSTYLE_FEMALE;
                    }
                case GenericPointStyles.GENERIC_POINT_UMBRELLA:
                    {
                        return PointStyles.POINTSTYLE_UMBRELLA;
                    }
                case GenericPointStyles.GENERIC_POINT_SPA:
                    {
                        return PointStyles.POINTSTYLE_SPA;
                    }
                case GenericPointStyles.GENERIC_POINT_MOUNTAINS:
                    {
                        return PointStyles.POINTSTYLE_MOUNTAINS;
                    }
                case GenericPointStyles.GENERIC_POINT_FISH:
                    {
                        return PointStyles.POINTSTYLE_FISH;
                    }
                case GenericPointStyles.GENERIC_POINT_GOLFCLUB:
                    {
                        return PointStyles.POINTSTYLE_GOLFCLUB;
                    }
                case GenericPointStyles.GENERIC_POINT_DUMBBELL:
                    {
                        return PointStyles.POINTSTYLE_DUMBBELL;
                    }
                case GenericPointStyles.GENERIC_POINT_STADIUM:
                    {
                        return PointStyles.POINTSTYLE_STADIUM;
                    }
                case GenericPointStyles.GENERIC_POINT_COMPUTER:
                    {
                        return PointStyles.POINTSTYLE_COMPUTER;
                    }
                case GenericPointStyles.GENERIC_POINT_SPADE:
                    {
                        return PointStyles.POINTSTYLE_SPADE;
                    }
            }
            // Any stored shape without a case above, including shapes set by no public value, is
            // reported as NONE.
            return PointStyles.POINTSTYLE_NONE;
        }

        /// <summary>
        /// Defaults give a black one-pixel outline, red fill and a size-10 first circle, so a style
        /// used without any setter still draws visibly.
        /// </summary>
        public FeatureStyle()
        {
            LineColor = Color.Black;
            LineWidth = 1;
            FillColor = Color.Red;
            // Assigned to the field directly because the shape has no property; only SetPointStyle
            // changes it later.
            m_PointStyle = GenericPointStyles.GENERIC_POINT_CIRCLE1;
            PointSize = 10;
        }

        /// <summary>
        /// Packs the line colour into an int with red in the low byte, green in the next and blue
        /// in the third; for example R=255, G=128, B=0 gives 0x0080FF, that is 33023.
        /// </summary>
        public int GetLineColor()
        {
            byte G = LineColor.G;
            byte B = LineColor.B;
            byte R = LineColor.R;
            // Each byte is promoted to int before shifting, so the top byte stays zero and the
            // result is never negative; alpha is not carried.
            return (B << 16 | G << 8 | R);
        }

        /// <summary>
        /// Same packing as GetLineColor applied to the fill colour; Color.Red packs to 0x0000FF,
        /// that is 255.
        /// </summary>
        public int GetFillColor()
        {
            byte G = FillColor.G;
            byte B = FillColor.B;
            byte R = FillColor.R;
            return (B << 16 | G << 8 | R);
        }

        /// <summary>
        /// Inverse of GetLineColor: the low byte becomes red, the next green and the third blue,
        /// and anything above bit 23 is masked off.
        /// </summary>
        public void SetLineColor(int lineColor)
        {
            // The three-argument FromArgb sets alpha to 255, so a colour read back through
            // GetLineColor and set again comes back opaque; for example 0x00FF8000 yields R=0x00,
            // G=0x80, B=0xFF.
            LineColor = Color.FromArgb((lineColor & 0xff), ((lineColor & 0xff00) >> 8), ((lineColor & 0xff0000) >> 16));
        }

        /// <summary>
        /// Same decoding as SetLineColor for the fill colour; the masks keep each channel within 0
        /// to 255 for any int, negative ones included.
        /// </summary>
        public void SetFillColor(int fillColor)
        {
            FillColor = Color.FromArgb((fillColor & 0xff), ((fillColor & 0xff00) >> 8), ((fillColor & 0xff0000) >> 16));
        }

        /// <summary>
        /// Copies this style into the renderer: polygons get fill and outline, lines get outline
        /// only, and the point symbol is replaced with a new one built from the same values, so
        /// calling it again overwrites whatever point symbol the renderer held.
        /// </summary>
        public void InitializeRenderer(RendererSimple renderer)
        {
            // Fill colour is used only for polygon interiors and point symbol brushes; lines have
            // no brush.
            renderer.SymbolPolygons.BrushColor = FillColor;
            renderer.SymbolPolygons.PenColor = LineColor;
            renderer.SymbolPolygons.PenWidth = (float)LineWidth;
            renderer.SymbolLines.PenColor = LineColor;
            renderer.SymbolLines.PenWidth = (float)LineWidth;
            // A fresh symbol is built on each call rather than editing the renderer's existing
            // one, so settings from a previous style do not leak into this one.
            SymbolPointSimple symbol = new SymbolPointSimple();
            symbol.DrawBrush = new SolidBrush(FillColor);
            // The pen is built from a brush of the line colour, with its width set separately
            // through PenWidth on the next step.
            symbol.DrawPen = new Pen(new SolidBrush(LineColor));
            symbol.PenWidth = (float)LineWidth;
            // The stored CarbonTools shape goes in directly, so no PointStyles translation happens
            // here.
            symbol.Style = m_PointStyle;
            symbol.Size = m_PointSize;
            // Assigned last so the renderer only receives the symbol once every property is set.
            renderer.SymbolPoints = symbol;
        }
    }

    /// <summary>
    /// COM contract for the map, derived from IUnknown only, so clients bind through the vtable in
    /// the order the members are declared here; most methods return an int status that GISMap fills
    /// with the error-log count.
    /// </summary>
    [System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
    [System.Runtime.InteropServices.ComVisible(true)]
    public interface IGISMap
    {
        void SetDeveloperMode(bool isDeveloper);
        /// <summary>
        /// Takes a device context and window handle plus a map extent in GIS coordinates and a
        /// pixel rectangle with overall width and height; GISMap passes all of them through
        /// unchanged.
        /// </summary>
        int Draw(IntPtr hdc, IntPtr hwnd, double gisX0, double gisY0, double gisX1, double gisY1,
                int rctX0, int rctY0, int rctX1, int rctY1, int width, int height);
        /// <summary>
        /// Same extent and rectangle arguments as Draw, but with an output file name instead of a
        /// device context and window.
        /// </summary>
        int Print(String filename, double gisX0, double gisY0, double gisX1, double gisY1,
                int rctX0, int rctY0, int rctX1, int rctY1, int width, int height);

        bool ExistsGISSource(String sourcename);
        bool ExistsGISLayer(String layername);
        int GetGISLayerIndex(String layername);

        int AddGISSource(String sourcename);
        int AddGISLayer(String sourcename, String layername);

        /// <summary>
        /// Creates a source and sets its type, address, version, proxy and credentials in one call;
        /// type is an int interpreted as a CarbonToolsModes value.
        /// </summary>
        int AddGISSourceForWizard(String sourcename, int type, String source, String version, String proxy, String username, String password);

        int RemoveAllGISSources();
        int RemoveAllGISLayers();

        int SetType(String sourcename, int type);
        int SetCRS(String crs);
        int SetSource(String sourcename, String source);
        int SetProxy(String sourcename, String proxy);
        int SetUsername(String sourcename, String username);
        int SetPassword(String sourcename, String password);
        int SetLineWidth(String layername, int lineWidth);
        int SetLineColor(String layername, int lineColor);
        int SetFillColor(String layername, int fillColor);
        int SetPointSize(String layername, int pointSize);
        int SetPointStyle(String layername, int pointStyle);
        int SetParseMode(String sourcename, int parseMode);

        int SetLayer(String layername, String layer);
        int SetVisibility(String layername, bool isVisible);
        int SetLayerSource(String layername, String sourcename);
        int SetImageCoordinates(String sourcename, double x0, double y0, double x1, double y1);
        int SetVersion(String sourcename, String version);

        /// <summary>
        /// Error access works by index: read the count, fetch messages by index, then clear when
        /// done.
        /// </summary>
        void GetErrorCount(ref int count);
        void GetErrorMessage(int errorIndex, ref String errorMessage, bool reformat);
        void ClearAllErrors();

        /// <summary>
        /// Counts are returned through ref parameters, leaving the int return free for the
        /// error-log count.
        /// </summary>
        int GetLayerCount(String sourcename, ref int count);
        int GetLayerExternalName(String sourcename, int layerIndex, ref String layerName);
        /// <summary>
        /// Geocoding returns latitude and longitude through ref parameters; the Uri variant also
        /// takes an address for the geocoding service.
        /// </summary>
        int GeoFindCoordinates(string address, ref double latitude, ref double longitude, String email);
        int GeoFindCoordinatesUri(string address, ref double latitude, ref double longitude, String email, String uri);
    };

    /// <summary>
    /// Fixed Guid so COM clients that register the class can create it by that identifier; each
    /// instance owns one BravozaMap holding all sources, layers and the error log.
    /// </summary>
    [System.Runtime.InteropServices.Guid("7A905205-8783-4b51-8583-14F7CC910860")]
    [System.Runtime.InteropServices.ComVisible(true)]
    public class GISMap : IGISMap
    {
        /// <summary>
        /// Single map behind every call; sources and layers are addressed by the names passed in,
        /// not by object references.
        /// </summary>
        private BravozaMap m_Map;

        /// <summary>
        /// The map exists from construction, so every method can forward to it without a check.
        /// </summary>
        public GISMap()
        {
            m_Map = new BravozaMap();
        }

        /// <summary>
        /// Only drops the map reference; the disposing flag is not consulted, so the finalizer path
        /// and any other path do the same thing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            m_Map = null;
        }

        /// <summary>
        /// Runs when the object is collected and releases the map reference through Dispose(false).
        /// </summary>
        ~GISMap()
        {
            Dispose(false);
        }

        public void SetDeveloperMode(bool isDeveloper)
        {
            m_Map.SetDeveloperMode(isDeveloper);
        }
        /// <summary>
        /// Draws, then returns the error count, so a non-zero result can come from errors logged
        /// before this call unless ClearAllErrors was called first.
        /// </summary>
        public int Draw(IntPtr hdc, IntPtr hwnd, double gisX0, double gisY0, double gisX1, double gisY1,
            int rctX0, int rctY0, int rctX1, int rctY1, int width, int height)
        {
            m_Map.Draw(hdc, hwnd, gisX0, gisY0, gisX1, gisY1, rctX0, rctY0, rctX1, rctY1, width, height);
            return m_Map.ErrorLogCount();
        }

        public int Print(String filename, double gisX0, double gisY0, double gisX1, double gisY1,
            int rctX0, int rctY0, int rctX1, int rctY1, int width, int height)
        {
            m_Map.Print(filename, gisX0, gisY0, gisX1, gisY1, rctX0, rctY0, rctX1, rctY1, width, height);
            return m_Map.ErrorLogCount();
        }

        public bool ExistsGISSource(String sourcename)
        {
            return m_Map.ExistsSource(sourcename);
        }

        /// <summary>
        /// Adds a named source with mode NONE; its real type has to be set afterwards with SetType,
        /// or the source added through AddGISSourceForWizard instead.
        /// </summary>
        public int AddGISSource(String sourcename)
        {
            // A null result from the map means no source was created, and -1 is returned so the
            // caller can tell that apart from any error count, which is never negative.
            if (m_Map.AddNewSource(sourcename, CarbonToolsModes.CARBONTOOLS_MODE_NONE) == null)
            {
                return -1;
            }
            return m_Map.ErrorLogCount();
        }

        public bool ExistsGISLayer(String layername)
        {
            return m_Map.ExistsLayer(layername);
        }

        public int GetGISLayerIndex(String layername)
        {
            return m_Map.GetLayerIndex(layername);
        }

        /// <summary>
        /// Adds a named layer under a named source and returns -1 when the map reports -1,
        /// otherwise the error count.
        /// </summary>
        public int AddGISLayer(String sourcename, String layername)
        {
            // Only -1 is treated as failure; any other return value from AddNewLayer is discarded.
            if (m_Map.AddNewLayer(sourcename, layername) == -1)
            {
                return -1;
            }
            return m_Map.ErrorLogCount();
        }

        /// <summary>
        /// The int type is cast straight to CarbonToolsModes, so callers use that enum's numbers,
        /// for example 1 for WMS or 8 for OpenStreet; the source object the map creates is not
        /// returned.
        /// </summary>
        public int AddGISSourceForWizard(String sourcename, int type, String source, String version, String proxy, String username, String password)
        {
            m_Map.AddNewSourceForWizard(sourcename, (CarbonToolsModes)type, source, version, proxy, username, password);
            return m_Map.ErrorLogCount();
        }

        public int RemoveAllGISSources()
        {
            m_Map.RemoveAllSources();
            return m_Map.ErrorLogCount();
        }

        public int RemoveAllGISLayers()
        {
            m_Map.RemoveAllLayers();
            return m_Map.ErrorLogCount();
        }

        /// <summary>
        /// Same plain cast as AddGISSourceForWizard; the enum's numbers are the ones a COM caller
        /// must send.
        /// </summary>
        public int SetType(String sourcename, int type)
        {
            m_Map.SetType(sourcename, (CarbonToolsModes)type);
            return m_Map.ErrorLogCount();
        }

        /// <summary>
        /// Takes no source name, so the coordinate reference system is set once for the whole map.
        /// </summary>
        public int SetCRS(String crs)
        {
            m_Map.SetCRS(crs);
            return m_Map.ErrorLogCount();
        }

        public int SetSource(String sourcename, String source)
        {
            m_Map.SetSource(sourcename, source);
            return m_Map.ErrorLogCount();
        }

        public int SetProxy(String sourcename, String proxy)
        {
            m_Map.SetProxy(sourcename, proxy);
            return m_Map.ErrorLogCount();
        }

        public int SetUsername(String sourcename, String username)
        {
            m_Map.SetUsername(sourcename, username);
            return m_Map.ErrorLogCount();
        }

        public int SetPassword(String sourcename, String password)
        {
            m_Map.SetPassword(sourcename, password);
            return m_Map.ErrorLogCount();
        }

        public int SetLineWidth(String layername, int lineWidth)
        {
            m_Map.SetLineWidth(layername, lineWidth);
            return m_Map.ErrorLogCount();
        }

        public int SetLineColor(String layername, int lineColor)
        {
            m_Map.SetLineColor(layername, lineColor);
            return m_Map.ErrorLogCount();
        }

        public int SetFillColor(String layername, int fillColor)
        {
            m_Map.SetFillColor(layername, fillColor);
            return m_Map.ErrorLogCount();
        }

        public int SetPointSize(String layername, int pointSize)
        {
            m_Map.SetPointSize(layername, pointSize);
            return m_Map.ErrorLogCount();
        }

        /// <summary>
        /// Accepts the point style as an int from COM and converts it to PointStyles before
        /// forwarding.
        /// </summary>
        public int SetPointStyle(String layername, int pointStyle)
        {
            // Values below 0 or at or above POINTSTYLE_MAX are dropped without calling the map,
            // and only the current error count comes back, so an out-of-range style changes
            // nothing and logs nothing here.
            if (pointStyle >= 0 && pointStyle < (int)PointStyles.POINTSTYLE_MAX)
            {
                // Enum.ToObject turns the checked int into the PointStyles value with that number.
                PointStyles style = (PointStyles)Enum.ToObject(typeof(PointStyles), pointStyle);
                m_Map.SetPointStyle(layername, style);
            }
            return m_Map.ErrorLogCount();
        }

        /// <summary>
        /// Converts the int parse mode to ParseModes and forwards it for the named source.
        /// </summary>
        public int SetParseMode(String sourcename, int parseMode)
        {
            // The upper bound is PARSEMODE_MAX, which is 4, so 5 or more is ignored and only the
            // current error count is returned.
            if (parseMode >= 0 && parseMode < (int)ParseModes.PARSEMODE_MAX)
            {
                ParseModes mode = (ParseModes)Enum.ToObject(typeof(ParseModes), parseMode);
                m_Map.SetParseMode(sourcename, mode);
            }
            return m_Map.ErrorLogCount();
        }

        public int SetLayer(String layername, String layer)
        {
            m_Map.SetLayer(layername, layer);
            return m_Map.ErrorLogCount();
        }

        public int SetVisibility(String layername, bool isVisible)
        {
            m_Map.SetVisibility(layername, isVisible);
            return m_Map.ErrorLogCount();
        }

        public int SetLayerSource(String layername, String sourcename)
        {
            m_Map.SetLayerSource(layername, sourcename);
            return m_Map.ErrorLogCount();
        }

        public int SetImageCoordinates(String sourcename, double x0, double y0, double x1, double y1)
        {
            m_Map.SetImageCoordinates(sourcename, x0, y0, x1, y1);
            return m_Map.ErrorLogCount();
        }

        public int SetVersion(String sourcename, String version)
        {
            m_Map.SetVersion(sourcename, version);
            return m_Map.ErrorLogCount();
        }

        /// <summary>
        /// Reports the count through the ref parameter rather than a return value, matching the
        /// void signature in IGISMap.
        /// </summary>
        public void GetErrorCount(ref int count)
        {
            count = m_Map.ErrorLogCount();
        }

        /// <summary>
        /// The index counts into the map's error log; whether reformat changes the text is decided
        /// by the map.
        /// </summary>
        public void GetErrorMessage(int errorIndex, ref String errorMessage, bool reformat)
        {
            m_Map.GetErrorMessage(errorIndex, ref errorMessage, reformat);
        }

        /// <summary>
        /// Empties the map's log, after which the int results of the other methods start again from
        /// the errors logged since.
        /// </summary>
        public void ClearAllErrors()
        {
            m_Map.ClearErrorLog();
        }

        /// <summary>
        /// The layer count goes out through count; the return value is the error count, so a count
        /// of 0 alongside a non-zero return may mean the lookup logged an error.
        /// </summary>
        public int GetLayerCount(String sourcename, ref int count)
        {
            count = m_Map.LayerCount(sourcename);
            return m_Map.ErrorLogCount();
        }

        /// <summary>
        /// The external name is written into layerName by the map; the return is the error count,
        /// not the name's length or a status.
        /// </summary>
        public int GetLayerExternalName(String sourcename, int layerIndex, ref String layerName)
        {
            m_Map.GetLayerExternalName(sourcename, layerIndex, ref layerName);
            return m_Map.ErrorLogCount();
        }

        /// <summary>
        /// Uses a new CarbonToolsGeoCoding per call and passes an empty service address, leaving
        /// the choice of service to that class; its return value comes back as is and the map's
        /// error log is not touched.
        /// </summary>
        public int GeoFindCoordinates(string address, ref double latitude, ref double longitude, String email)
        {
            // No geocoding object is kept between calls, so nothing carries over from one lookup
            // to the next.
            CarbonToolsGeoCoding geoCoding = new CarbonToolsGeoCoding();
            return geoCoding.GeoFindCoordinates(address, ref latitude, ref longitude, email, String.Empty);
        }

        /// <summary>
        /// Same as GeoFindCoordinates but forwards the caller's service address in place of the
        /// empty one.
        /// </summary>
        public int GeoFindCoordinatesUri(string address, ref double latitude, ref double longitude, String email, String url)
        {
            CarbonToolsGeoCoding geoCoding = new CarbonToolsGeoCoding();
            return geoCoding.GeoFindCoordinates(address, ref latitude, ref longitude, email, url);
        }
    }
}
