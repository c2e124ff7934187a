//----------------------------------------------------------------------
// 描画補助[DrawHelper.cs]
//----------------------------------------------------------------------
using System;
using System.Drawing;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Dorrilin.orzEngine;

namespace Dorrilin.Historica
{
    /// <summary>
    /// 文字列描画の情報
    /// </summary>
    public struct DrawStringInfo
    {
        /// <summary>
        /// 大きさの指定方法
        /// </summary>
        public enum SizeType
        {
            /// <summary>
            /// Each glyph is drawn from Geometry's location at Geometry's width and height.
            /// </summary>
            Scale,
            /// <summary>
            /// The string's bound box is stretched onto the Geometry rectangle.
            /// </summary>
            BoundBox
        }

        public RectangleF Geometry;
        public string String;
        public ColorValue Color;
        /// <summary>
        /// null draws with the "angular" font.
        /// </summary>
        public Font Font;
        public SizeType Type;

        public DrawStringInfo(RectangleF geometry, string str, ColorValue color)
            : this(geometry, str, color, SizeType.Scale)
        {
        }

        public DrawStringInfo(RectangleF geometry, string str, ColorValue color, SizeType type)
        {
            Geometry = geometry;
            String = str;
            Color = color;
            Font = null;
            Type = type;
        }
    }

    /// <summary>
    /// 正多角形描画の情報
    /// </summary>
    public struct DrawRegularPolygonInfo
    {
        public Vector2 Center;
        public float Radius;
        public int Vertices;
        /// <summary>
        /// Radians, as in Shape.Draw.
        /// </summary>
        public float Rotation;
        public ColorValue Color;

        public DrawRegularPolygonInfo(Vector2 center, float radius, int vertices, float rotation, ColorValue color)
        {
            Center = center;
            Radius = radius;
            Vertices = vertices;
            Rotation = rotation;
            Color = color;
        }
    }

    /// <summary>
    /// 円弧描画の情報
    /// </summary>
    public struct DrawArcInfo
    {
        public Vector2 Center;
        public float Radius;
        /// <summary>
        /// Fractions of a full turn: 0 is straight up and the arc runs clockwise on screen.
        /// </summary>
        public float From;
        public float To;
        public ColorValue Color;

        public DrawArcInfo(Vector2 center, float radius, float from, float to, ColorValue color)
        {
            Center = center;
            Radius = radius;
            From = from;
            To = to;
            Color = color;
        }
    }

    /// <summary>
    /// 描画補助クラス：文字列や線、図形を DrawLayer に登録します
    /// </summary>
    public sealed class DrawHelper
    {
        /// <summary>
        /// Segments used for a whole circle; an arc gets its share of them.
        /// </summary>
        private const int ArcSegments = 64;

        private static DrawHelper _instance;

        public static DrawHelper Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new DrawHelper();
                return _instance;
            }
        }

        private DrawHelper()
        {
        }

        /// <summary>
        /// 文字列を描画します。
        /// </summary>
        /// <returns>描画を終えたペンの位置（最後の行の、最後の文字の右）</returns>
        public PointF DrawString(DrawStringInfo info, DrawLayer layer)
        {
            Font font = info.Font ?? Font.GetFont("angular");
            RectangleF g = info.Geometry;
            Vector2 origin = new Vector2(g.X, g.Y);
            Vector2 scale = new Vector2(g.Width, g.Height);

            if (info.Type == DrawStringInfo.SizeType.BoundBox)
            {
                RectangleF box = font.GetBoundBox(info.String);
                // Glyphs without points leave the float.MaxValue/MinValue sentinels in the box;
                // then the text is simply drawn from the location at the rectangle's height.
                if (box.Width > 0 && box.Height > 0 && box.Width < float.MaxValue && box.Height < float.MaxValue)
                {
                    scale = new Vector2(g.Width / box.Width, g.Height / box.Height);
                    origin = new Vector2(g.X - box.X * scale.X, g.Y - box.Y * scale.Y);
                }
                else
                {
                    scale = new Vector2(g.Height, g.Height);
                }
            }

            // Lays glyphs out as Font.GetBoundBox does: unknown characters are skipped, and a new
            // line moves down by the height of the last glyph on the previous line.
            Vector2 pos = origin;
            float lineHeight = 0;
            for (int i = 0; i < info.String.Length; i++)
            {
                if (info.String[i] == '\n')
                {
                    pos.X = origin.X;
                    pos.Y += lineHeight * scale.Y;
                    lineHeight = 0;
                    continue;
                }
                Shape glyph = font.GetShape(info.String[i]);
                if (glyph == null)
                    continue;
                pos = glyph.Draw(layer, pos, scale, 0.0f, info.Color, info.Color);
                lineHeight = glyph.Size.Height;
            }
            return new PointF(pos.X, pos.Y);
        }

        /// <summary>
        /// 線分を描画します。
        /// </summary>
        public void DrawLine(DrawLayer layer, Vector2 from, Vector2 to, ColorValue color)
        {
            layer.Lines.Add(MakeVertex(from, color));
            layer.Lines.Add(MakeVertex(to, color));
        }

        /// <summary>
        /// 三角形を塗ります。
        /// </summary>
        public void DrawTriangle(DrawLayer layer, Vector2 a, Vector2 b, Vector2 c, ColorValue color)
        {
            layer.Triangles.Add(MakeVertex(a, color));
            layer.Triangles.Add(MakeVertex(b, color));
            layer.Triangles.Add(MakeVertex(c, color));
        }

        /// <summary>
        /// 正多角形の輪郭を描画します。最初の頂点は中心から Rotation ラジアンの方向（0 で右）です。
        /// </summary>
        public void DrawRegularPolygon(DrawRegularPolygonInfo info, DrawLayer layer)
        {
            Vector2 prev = PolygonPoint(info, 0);
            for (int i = 1; i <= info.Vertices; i++)
            {
                Vector2 next = PolygonPoint(info, i);
                DrawLine(layer, prev, next, info.Color);
                prev = next;
            }
        }

        /// <summary>
        /// 円弧を描画します。From から To まで（一周を 1 とする割合）を、上から時計回りに引きます。
        /// </summary>
        public void DrawArc(DrawArcInfo info, DrawLayer layer)
        {
            int segments = (int)Math.Ceiling(Math.Abs(info.To - info.From) * ArcSegments);
            Vector2 prev = ArcPoint(info, info.From);
            for (int i = 1; i <= segments; i++)
            {
                Vector2 next = ArcPoint(info, info.From + (info.To - info.From) * i / segments);
                DrawLine(layer, prev, next, info.Color);
                prev = next;
            }
        }

        /// <summary>
        /// 矩形の輪郭を描画します。
        /// </summary>
        public void DrawRectangle(DrawLayer layer, Vector2 topLeft, Vector2 bottomRight, ColorValue color)
        {
            Vector2 topRight = new Vector2(bottomRight.X, topLeft.Y);
            Vector2 bottomLeft = new Vector2(topLeft.X, bottomRight.Y);
            DrawLine(layer, topLeft, topRight, color);
            DrawLine(layer, topRight, bottomRight, color);
            DrawLine(layer, bottomRight, bottomLeft, color);
            DrawLine(layer, bottomLeft, topLeft, color);
        }

        private static Vertex MakeVertex(Vector2 position, ColorValue color)
        {
            Vertex v = new Vertex();
            v.Position = position;
            v.Color = color;
            return v;
        }

        private static Vector2 PolygonPoint(DrawRegularPolygonInfo info, int index)
        {
            double angle = info.Rotation + 2.0 * Math.PI * index / info.Vertices;
            return info.Center + new Vector2((float)Math.Cos(angle) * info.Radius, (float)Math.Sin(angle) * info.Radius);
        }

        private static Vector2 ArcPoint(DrawArcInfo info, float fraction)
        {
            double angle = 2.0 * Math.PI * fraction;
            return info.Center + new Vector2((float)Math.Sin(angle) * info.Radius, -(float)Math.Cos(angle) * info.Radius);
        }
    }
}
