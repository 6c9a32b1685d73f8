// Stands in for the CarbonTools GIS SDK: the symbols and the renderer that draws features.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using CarbonTools.Core;
using NetTopologySuite.Geometries;

namespace CarbonTools.Drawing
{
    public enum GenericPointStyles
    {
        GENERIC_POINT_TRIANGLE, GENERIC_POINT_SQUARE, GENERIC_POINT_CIRCLE1, GENERIC_POINT_CIRCLE2, GENERIC_POINT_CIRCLE3,
        GENERIC_POINT_STAR, GENERIC_POINT_DIAMOND, GENERIC_POINT_RAMP, GENERIC_POINT_CROSS, GENERIC_POINT_X, GENERIC_POINT_PUSHPIN1,
        GENERIC_POINT_PUSHPIN2, GENERIC_POINT_PUSHPIN3, GENERIC_POINT_PUSHPIN4, GENERIC_POINT_PUSHPIN5, GENERIC_POINT_ARROW1,
        GENERIC_POINT_ARROW2, GENERIC_POINT_ARROW3, GENERIC_POINT_AIRPLANE1, GENERIC_POINT_AIRPLANE2, GENERIC_POINT_CAR1,
        GENERIC_POINT_CAR2, GENERIC_POINT_BUS, GENERIC_POINT_TRAIN, GENERIC_POINT_HIGHWAYSHAPE1, GENERIC_POINT_HIGHWAYSHAPE2,
        GENERIC_POINT_RESTAREA, GENERIC_POINT_CAMPGROUND, GENERIC_POINT_HOUSE1, GENERIC_POINT_HOUSE2, GENERIC_POINT_BUILDING,
        GENERIC_POINT_H, GENERIC_POINT_EXCLAMATION, GENERIC_POINT_WAVE1, GENERIC_POINT_WAVE2, GENERIC_POINT_POSTOFFICE,
        GENERIC_POINT_PUB, GENERIC_POINT_DINING, GENERIC_POINT_SCHOOL, GENERIC_POINT_FLAG, GENERIC_POINT_SHOPPING,
        GENERIC_POINT_NUKE, GENERIC_POINT_MUG, GENERIC_POINT_FASTFOOD, GENERIC_POINT_CINEMA, GENERIC_POINT_DOLLAR,
        GENERIC_POINT_BOOK, GENERIC_POINT_MUSIC, GENERIC_POINT_MALE, GENERIC_POINT_FEMALE, GENERIC_POINT_UMBRELLA,
        GENERIC_POINT_SPA, GENERIC_POINT_MOUNTAINS, GENERIC_POINT_FISH, GENERIC_POINT_GOLFCLUB, GENERIC_POINT_DUMBBELL,
        GENERIC_POINT_STADIUM, GENERIC_POINT_COMPUTER, GENERIC_POINT_SPADE
    }

    public class SymbolPolygon
    {
        public Color BrushColor { get; set; }
        public Color PenColor { get; set; }
        public float PenWidth { get; set; }
    }

    public class SymbolLine
    {
        public Color PenColor { get; set; }
        public float PenWidth { get; set; }
    }

    public class SymbolPointSimple
    {
        public Brush DrawBrush { get; set; }
        public Pen DrawPen { get; set; }
        public float PenWidth { get; set; }
        public GenericPointStyles Style { get; set; }
        public int Size { get; set; }
    }

    public class RendererSimple
    {
        public RendererSimple()
        {
            SymbolPolygons = new SymbolPolygon();
            SymbolLines = new SymbolLine();
        }

        public SymbolPolygon SymbolPolygons { get; private set; }
        public SymbolLine SymbolLines { get; private set; }
        public SymbolPointSimple SymbolPoints { get; set; }
    }

    /// <summary>
    /// Draws features onto a picture of the box, width by height pixels, with y upwards: polygons filled and outlined,
    /// lines stroked, points as their symbol's glyph.
    /// </summary>
    public class RendererStyledFeatures : RendererSimple
    {
        public void Draw(Graphics graphics, Data data, int width, int height, BoundingBox box)
        {
            DataFeatures features = data as DataFeatures;
            if (features == null) return;
            Func<Coordinate, PointF> toPixel = c => new PointF((float)((c.X - box.MinX) * width / box.Width), (float)((box.MaxY - c.Y) * height / box.Height));
            foreach (Geometry geometry in features.Features)
                Draw(graphics, geometry, toPixel);
        }

        private void Draw(Graphics graphics, Geometry geometry, Func<Coordinate, PointF> toPixel)
        {
            if (geometry is Polygon)
            {
                Polygon polygon = (Polygon)geometry;
                using (GraphicsPath path = new GraphicsPath(FillMode.Alternate))
                using (Brush brush = new SolidBrush(SymbolPolygons.BrushColor))
                using (Pen pen = new Pen(SymbolPolygons.PenColor, SymbolPolygons.PenWidth))
                {
                    path.AddPolygon(polygon.ExteriorRing.Coordinates.Select(toPixel).ToArray());
                    foreach (LineString hole in polygon.InteriorRings)
                        path.AddPolygon(hole.Coordinates.Select(toPixel).ToArray());
                    graphics.FillPath(brush, path);
                    graphics.DrawPath(pen, path);
                }
            }
            else if (geometry is LineString)
            {
                using (Pen pen = new Pen(SymbolLines.PenColor, SymbolLines.PenWidth))
                    graphics.DrawLines(pen, geometry.Coordinates.Select(toPixel).ToArray());
            }
            else if (geometry is NetTopologySuite.Geometries.Point)
                DrawPoint(graphics, toPixel(geometry.Coordinate));
            else
                for (int i = 0; i < geometry.NumGeometries; i++)
                    Draw(graphics, geometry.GetGeometryN(i), toPixel);
        }

        /// <summary>
        /// Size is the glyph's width. Styles without a shape of their own are drawn as a filled circle.
        /// </summary>
        private void DrawPoint(Graphics graphics, PointF c)
        {
            SymbolPointSimple symbol = SymbolPoints;
            float r = symbol.Size / 2f;
            PointF[] shape = null;
            using (Pen pen = (Pen)symbol.DrawPen.Clone())
            {
                pen.Width = symbol.PenWidth;
                switch (symbol.Style)
                {
                    case GenericPointStyles.GENERIC_POINT_TRIANGLE:
                        shape = Corners(c, r, 3, r / 2);
                        break;
                    case GenericPointStyles.GENERIC_POINT_SQUARE:
                        shape = new[] { new PointF(c.X - r, c.Y - r), new PointF(c.X + r, c.Y - r), new PointF(c.X + r, c.Y + r), new PointF(c.X - r, c.Y + r) };
                        break;
                    case GenericPointStyles.GENERIC_POINT_DIAMOND:
                        shape = Corners(c, r, 4, r * 0.7071f);
                        break;
                    case GenericPointStyles.GENERIC_POINT_STAR:
                        shape = Corners(c, r, 5, r * 0.4f);
                        break;
                    case GenericPointStyles.GENERIC_POINT_CROSS:
                        graphics.DrawLine(pen, c.X - r, c.Y, c.X + r, c.Y);
                        graphics.DrawLine(pen, c.X, c.Y - r, c.X, c.Y + r);
                        return;
                    case GenericPointStyles.GENERIC_POINT_X:
                        graphics.DrawLine(pen, c.X - r, c.Y - r, c.X + r, c.Y + r);
                        graphics.DrawLine(pen, c.X - r, c.Y + r, c.X + r, c.Y - r);
                        return;
                    case GenericPointStyles.GENERIC_POINT_CIRCLE2:
                        graphics.DrawEllipse(pen, c.X - r, c.Y - r, 2 * r, 2 * r);
                        return;
                    default:
                        graphics.FillEllipse(symbol.DrawBrush, c.X - r, c.Y - r, 2 * r, 2 * r);
                        graphics.DrawEllipse(pen, c.X - r, c.Y - r, 2 * r, 2 * r);
                        return;
                }
                graphics.FillPolygon(symbol.DrawBrush, shape);
                graphics.DrawPolygon(pen, shape);
            }
        }

        /// <summary>
        /// A star of n points from the top: corners at radius r, the notches between them at radius inner.
        /// </summary>
        private static PointF[] Corners(PointF c, float r, int n, float inner)
        {
            PointF[] points = new PointF[2 * n];
            for (int i = 0; i < 2 * n; i++)
            {
                double angle = Math.PI * ((double)i / n - 0.5);
                float d = i % 2 == 0 ? r : inner;
                points[i] = new PointF(c.X + d * (float)Math.Cos(angle), c.Y + d * (float)Math.Sin(angle));
            }
            return points;
        }
    }
}
