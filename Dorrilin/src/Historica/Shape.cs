//----------------------------------------------------------------------
// 図形情報[Shape.cs]
//----------------------------------------------------------------------
using System;
using System.Collections.Generic;
using System.Xml;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Dorrilin.orzEngine;
using Dorrilin.Historica.Effects;

namespace Dorrilin.Historica
{
    /// <summary>
    /// 図形情報クラス：敵キャラを表現する図形の形と大きさの情報を保持するクラスです
    /// </summary>
    /// <remarks>
    /// 初期化時にコアに描画すべき図形の座標をバッチ登録し、以後は座標を変換して
    /// 登録し、描画する方式をとっています。
    /// ただし、座標を毎フレーム変換している間に描画が開始すると面倒なので、
    /// RegisterObjectを利用しVertexBufferに図形を登録しておき、Draw自体は
    /// ShapeRendererに投げる方式が用意されています。
    /// </remarks>
    public class Shape
    {
        /// <summary>
        /// These are the raw coordinates as read from the file. pointsWork has the same length and
        /// holds their transformed copies, and both Draw and CreateDebris overwrite it.
        /// </summary>
        private Vector2[] _points;            // 座標リスト
        /// <summary>
        /// Holds index pairs into _points, so each two entries form one line. triPoints holds index
        /// triples, so each three entries form one triangle.
        /// </summary>
        private int[] linePoints;           // 線を引く座標順序リスト
        private int[] triPoints;            // 三角を貼る座標順序リスト
        private Vector2[] pointsWork;         // 変換済み座標リスト
        /// <summary>
        /// The box starts inverted (MaxValue and MinValue) so that the first point read sets both
        /// corners; if the file has no points, both corners keep these extreme values.
        /// </summary>
        public Vector2 topLeft = new Vector2(float.MaxValue, float.MaxValue);   // 図形矩形の左上
        public Vector2 bottomRight = new Vector2(float.MinValue, float.MinValue);    // 図形矩形の右下
        /// <summary>
        /// These buffers have one vertex per entry of triPoints and linePoints. Each Draw refills
        /// them in place instead of allocating new ones.
        /// </summary>
        private Vertex[] _triVertices;       // 三角を貼る用の頂点情報（Draw時使用）
        private Vertex[] _lineVertices;     // 線を引く用の頂点情報（Draw時使用）
        /// <summary>
        /// Read fills Size from the &lt;size&gt; element, and Draw uses its width for the return
        /// value.
        /// </summary>
        public System.Drawing.SizeF Size;	// 図形大きさ
        private ShapeRenderer _renderer;    // この図形のレンダラ

        /// <summary>
        /// 図形情報を読みこみます。
        /// </summary>
        /// <remarks>
        /// フォーマットを加える場合はこのメソッドの変更が必要です，
        /// </remarks>
        /// <param name="filename">図形情報を保持したXMLファイルへのパス</param>
        public void Read(string filename)
        {
            List<int> lineList = new List<int>();
            List<int> triList = new List<int>();

            // The path is relative to the working directory, under data\Shapes.
            using (XmlTextReader reader = new XmlTextReader(new System.IO.StreamReader(@"data\Shapes\" + filename)))
            {
                // With no resolver, external resources such as DTDs are not fetched while parsing.
                reader.XmlResolver = null;
                reader.Read();

                List<Vector2> pointsList = new List<Vector2>();     // 座標リスト

                // XMLの終端でない限りはループ
                while (!reader.EOF)
                {
                    // 座標情報を<points>の要素に持っている
                    if (reader.IsStartElement("point"))
                    {
                        Vector2 p = new Vector2(0.0f, 0.0f);
                        p.X = Util.GetFloatValue(reader.GetAttribute("x"));
                        p.Y = Util.GetFloatValue(reader.GetAttribute("y"));
                        pointsList.Add(p);

                        // 左上と右下の更新
                        if (topLeft.X > p.X) { topLeft.X = p.X; }
                        if (bottomRight.X < p.X) { bottomRight.X = p.X; }
                        if (topLeft.Y > p.Y) { topLeft.Y = p.Y; }
                        if (bottomRight.Y < p.Y) { bottomRight.Y = p.Y; }
                    }
                    // 大きさ情報を<size>の要素に持っている
                    if (reader.IsStartElement("size"))
                    {
                        Size.Width = Util.GetFloatValue(reader.GetAttribute("width"));
                        Size.Height = Util.GetFloatValue(reader.GetAttribute("height"));

                    }
                    // 線を引く順序を<line>の要素に持っている
                    if (reader.IsStartElement("line"))
                    {
                        // 座標リストの数より多い場合は、大きい方に抑える
                        int p = Util.InRange<int>(0, Util.GetIntValue(reader.GetAttribute("from")), pointsList.Count - 1);
                        lineList.Add(p);
                        p = Util.InRange<int>(0, Util.GetIntValue(reader.GetAttribute("to")), pointsList.Count - 1);
                        lineList.Add(p);
                    }
                    // 三角を貼る順序を<triangle>の要素に持っている
                    if (reader.IsStartElement("triangle"))
                    {
                        // 座標リストの数より多い場合は、大きい方に抑える
                        int p = Util.InRange<int>(0, Util.GetIntValue(reader.GetAttribute("index0")), pointsList.Count - 1);
                        triList.Add(p);
                        p = Util.InRange<int>(0, Util.GetIntValue(reader.GetAttribute("index1")), pointsList.Count - 1);
                        triList.Add(p);
                        p = Util.InRange<int>(0, Util.GetIntValue(reader.GetAttribute("index2")), pointsList.Count - 1);
                        triList.Add(p);
                    }
                    // 次の<node..>要素へ
                    reader.Read();
                }
                // それぞれ配列に変換
                linePoints = lineList.ToArray();
                triPoints = triList.ToArray();
                // 見つかった座標で座標リストを作成
                _points = pointsList.ToArray();
                // 座標リストの数だけ、配列を作成する
                pointsWork = new Vector2[pointsList.Count];
                // 三角を貼るのに必要な配列（三角１つは３頂点）
                _triVertices = new Vertex[triPoints.Length];
                // 線を引くのに必要な配列（線ひとつは２頂点）
                _lineVertices = new Vertex[linePoints.Length];
            }
        }

        /// <summary>
        /// 図形を描画します。
        /// </summary>
        /// <param name="layer">描画を登録するレイヤー</param>
        /// <param name="position">描画位置</param>
        /// <param name="scale">描画する大きさ</param>
        /// <param name="rotation">描画回転</param>
        /// <param name="linecolor">線の描画色</param>
        /// <param name="tricolor">三角の描画色</param>
        /// <returns></returns>
        public Vector2 Draw(DrawLayer layer, Vector2 position, Vector2 scale, float rotation, ColorValue linecolor, ColorValue tricolor)
        {
            // リング状の図形というのはないので、ドーナツ状の図は三角を貼る
            // 図形を貼ることになる。
            Matrix m = Matrix.Transformation2D(Vector2.Empty, 0.0F, scale, Vector2.Empty, rotation, position);

            // 座標を変換する
            for (int i = 0; i < _points.Length; i++)
            {
                // The matrix scales about the origin, rotates about the origin, then translates by
                // position. For example, point (1,0) with scale 2, rotation 0 and position
                // (100,170) maps to (102,170).
                pointsWork[i] = Vector2.TransformCoordinate(_points[i], m);
            }

            // 三角形描画用の頂点情報を作る
            for (int i = 0; i < _triVertices.Length; i++)
            {
                _triVertices[i].Color = tricolor;
                // triPoints[i] picks the transformed point, so each three consecutive vertices
                // make one triangle, all in tricolor.
                _triVertices[i].Position = pointsWork[triPoints[i]];
            }
            // オブジェクト作成依頼
            layer.Triangles.AddRange(_triVertices);

            // 線描画用の頂点情報を作る
            for (int i = 0; i < _lineVertices.Length; i++)
            {
                // Line vertices are built the same way in pairs. After they are queued, Draw
                // returns position moved right by scale.X * Size.Width; the y value is unchanged
                // and rotation is ignored.
                _lineVertices[i].Color = linecolor;
                // 線分描画用頂点
                _lineVertices[i].Position = pointsWork[linePoints[i]];
            }
            // オブジェクト作成依頼
            layer.Lines.AddRange(_lineVertices);

            // この図形が占める占有範囲というのを求めて返してやる。
            return position + new Vector2(scale.X * Size.Width, 0.0F);
        }

        /// <summary>
        /// オブジェクトをVertexBufferに配置します。
        /// </summary>
        /// <param name="engine">最終描画を担当するエンジン</param>
        /// <returns>登録したオブジェクトに関するハンドル</returns>
        public DrawObjectHandle RegisterObject(Engine engine)
        {
            // The untransformed points are converted, with only Position set, and handed to the
            // engine together with both index lists. Read must run first, because before it
            // _points is null and Array.ConvertAll throws ArgumentNullException.
            GeometryVertex[] polygons = Array.ConvertAll(_points, new Converter<Vector2, GeometryVertex>(arg =>
                new GeometryVertex()
                {
                    Position = arg
                }));

            return engine.RegisterDrawObject(polygons, triPoints, linePoints);
        }

        /// <summary>
        /// レンダラを作成します。
        /// </summary>
        /// <param name="engine"></param>
        internal void CreateRenderer(Engine engine)
        {
            // The renderer is created only once. Later calls keep the first renderer even if a
            // different engine is passed, and Renderer stays null until this runs.
            if (_renderer == null)
            {
                _renderer = new ShapeRenderer(engine, this);
            }
        }

        /// <summary>
        /// レンダラを取得します。
        /// </summary>
        public ShapeRenderer Renderer
        {
            get { return _renderer; }
        }

        /// <summary>
        /// デブリを作成します。
        /// </summary>
        /// <param name="position">デブリを作成する図形の座標</param>
        /// <param name="scale">描画する大きさ</param>
        /// <param name="rotation">描画回転</param>
        /// <returns>デブリの配列</returns>
        public Debris[] CreateDebris(Vector2 position, Vector2 scale, float rotation)
        {
            // リング状の図形というのはないので、ドーナツ状の図は三角を貼る
            // 図形を貼ることになる。
            Matrix m = Matrix.Transformation2D(Vector2.Empty, 0.0F, scale, Vector2.Empty, rotation, position);

            // 座標を変換する
            for (int i = 0; i < _points.Length; i++)
            {
                // The same transform as Draw is applied here, and it writes over the shared
                // pointsWork buffer.
                pointsWork[i] = Vector2.TransformCoordinate(_points[i], m);
            }

            // One Debris is made per triangle. For example, 12 triangle indices give 4 debris.
            Debris[] result = new Debris[_triVertices.Length / 3];
            for (int i = 0; i < _triVertices.Length / 3; i++)
            {
                result[i] = new Debris();
                // The three corners come from consecutive triPoints entries, so each debris piece
                // is one triangle of the shape in its current screen position.
                result[i].Position =  pointsWork[triPoints[i * 3]];
                result[i].Position2 = pointsWork[triPoints[i * 3 + 1]];
                result[i].Position3 = pointsWork[triPoints[i * 3 + 2]];
            }

            return result;
        }
    }
}
