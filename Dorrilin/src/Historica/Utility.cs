/*
 * Shared helpers. Util holds the colour, parsing, clamping, direction and rotation math.
 * ShapeRenderer and DrawLayer collect draw calls and submit them together. StateCounter is a value
 * that counts steps since it last changed. Directions in Util are in half-turns from -1 to 1,
 * measured from +Y toward +X. GetDirection returns atan2 divided by π, and RectVector,
 * RotateDirection and RotateVector multiply by π to return to radians.
 */
using System;
using System.Collections.Generic;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Dorrilin;
using Dorrilin.orzEngine;

namespace Dorrilin.Historica
{
    public static class Util
    {

        /// <summary>
        /// 指定されたH、S、Iから、ColorValueを作成する
        /// 今回は彩度の最大を255とする。
        /// </summary>
        /// <param name="h"></param>
        /// <param name="s"></param>
        /// <param name="i"></param>
        /// <returns></returns>
        public static ColorValue HSIToRGB(int h, int s, int i)
        { 
            //色相という概念は
            //60° ごとの区間で、区間内の位置に応じて成分を増減させる
            if (s == 0) {
                //無彩色
                return new ColorValue(i, i, i, 255);
            } else {

                // Hue is split into six 60-degree sectors: Hd / 360 picks the sector and Hdmod
                // gives the position inside it. For h 70, s 255, i 255, Hd is 420 (sector 1) and
                // Hdmod is 60. That yields intMin 0 and intDown 212, so the colour is (212, 255,
                // 0) on a 0 to 255 scale with alpha 255.
                int Hd = h * 6;

                double Hdmod = Hd % 360;

                int intMin = (int)(i * ((double)255 - s) / (double)255);

                int intDown = (int)(i * ((double)255 - s * Hdmod / (double)360) / (double)255);

                int intUp = (int)(i * ((double)255 - s * ((double)360 - Hdmod) / (double)360) / (double)255);

                switch (Hd / 360) {
                    case 0: return new ColorValue(i, intUp, intMin, 255);
                    case 1: return new ColorValue(intDown, i, intMin, 255);
                    case 2: return new ColorValue(intMin, i, intUp, 255);
                    case 3: return new ColorValue(intMin, intDown, i, 255);
                    case 4: return new ColorValue(intUp, intMin, i, 255);
                }
                // Sector 5, and anything beyond it, reaches this final return.
                return new ColorValue(i, intMin, intDown, 255);
            }
        }


        public static float GetFloatValue(string value)
        {
            try{
                if(value != null){

                    // Null input and any parse failure both give 0, so a stored 0 cannot be told
                    // apart from a missing or bad value. float.Parse reads the text using the
                    // current culture.
                    return float.Parse(value);
                }else{
                    return 0f;
                }
            }catch(Exception){
                return 0f;
            }
        }

        public static int GetIntValue(string value)
        {
            try{
                if(value != null){

                    return int.Parse(value);
                }else{
                    return 0;
                }
            }catch(Exception){
                return 0;
            }
        }


        public static T InRange<T>(T min, T val, T max)
            where T : System.IComparable<T>
        {
            // IComparer<T>.Compare(T x, T y) x - y 関数 or
            // IComparable<T>.CompareTo(T other) this - other
            // したがって、 Comparer<T>.Default.Compare(x, y) は x - y
            // min が max より大きい場合は val をそのまま返す
            if (Comparer<T>.Default.Compare(min, max) > 0)
                return val;
            // Clamp examples: InRange(0, 1.3f, 1) gives 1, and InRange(0, -0.2f, 1) gives 0.
            if (Comparer<T>.Default.Compare(min, val) > 0)
                val = min;
            if (Comparer<T>.Default.Compare(max, val) < 0)
                val = max;
            return val;
        }

        public static bool IsInRange<T>(T min, T val, T max)
            where T : System.IComparable<T>
        {
            return Comparer<T>.Default.Compare(min, val) <= 0 && Comparer<T>.Default.Compare(val, max) <= 0;
        }

        /// <summary>
        /// 弧に変換する
        /// </summary>
        /// <param name="direction"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public static Vector2 RectVector(float direction, float length)
        {
            // Direction 0 points along +Y and 0.5 points along +X, so RectVector(0.5f, 10) is (10,
            // 0), matching GetDirection's atan2(dx, dy).
            return new Vector2((float)Math.Sin(direction * Math.PI) * length, (float)Math.Cos(direction * Math.PI) * length);
        }

        /// <summary>
        /// 弧に変換するの原型
        /// </summary>
        /// <param name="direction"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public static void RectVectorOut(float direction, float length, ref Vector2 output)
        {
            output.X = (float)Math.Sin(direction * Math.PI) * length;
            output.Y = (float)Math.Cos(direction * Math.PI) * length;
        }

        public static float GetDirection(Vector2 from, Vector2 to)
        {
            // The result lies in -1 to 1: from (0,0) toward (10,0) gives 0.5, and toward (0,-10)
            // gives 1.
            return (float)(Math.Atan2(to.X - from.X, to.Y - from.Y) / Math.PI);
        }
        public static float GetDirection(Vector2 to)
        {
            return GetDirection(new Vector2(), to);
        }


        public static uint GetCurrentTime()
        {
            DateTime now = DateTime.Now;
            // The reference moment is parsed as local time and DateTime.Now is also local, so the
            // span counts local seconds. The cast to uint drops the fraction.
            DateTime standard = DateTime.Parse("1970/01/01 00:00:00");
            TimeSpan span = now - standard;
            return (uint)span.TotalSeconds;
        }
        /// <summary>
        /// 指定された２つの方向の間で、指定された角度の分だけ回転させて、結果を返す
        /// </summary>
        /// <param name="from">角度の開始位置</param>
        /// <param name="to">角度の終了位置</param>
        /// <param name="diffMax">回転させる角度</param>
        /// <returns></returns>
        public static float RotateDirection(float from, float to, float diffMax)
        {
            // Both angles are first wrapped into -1 to 1 by removing whole multiples of 2, so 2.3
            // becomes 0.3 and -1.5 becomes 0.5.
            from -= (int)(from / 2) * 2;
            if (from > 1) {
                from -= 2;
            }
            if (from < -1) {
                from += 2;
            }
            to -= (int)(to / 2) * 2;
            if (to > 1) {
                to -= 2;
            }
            if (to < -1) {
                to += 2;
            }
            // dir is true when ceil(to - from) is odd, which picks the positive turn along the
            // shorter way round. From 0.9 to -0.9, ceil(-1.8) is -1, which is odd, so the turn is
            // positive across the ±1 seam.
            bool dir = ((int)Math.Ceiling(to - from) & 1) != 0;
            double diff = to - from + 3;
            // diff を -1 以上 1 未満の範囲に移動させ、
            // その絶対値を diffMax 以下に制限して回転方向の符号を付ける
            diff = diff - (int)(diff / 2) * 2 - 1;
            // The line above moves the difference into the range -1 to 1. In the same example, 1.2
            // - 0 - 1 = 0.2, which is clamped to a diffMax of 0.01, so the result is 0.91. The
            // result is not wrapped again, so it can pass 1 slightly until the next call wraps it.
            diff = Util.InRange<float>(0, (float)Math.Abs(diff), diffMax) * (dir ? 1 : -1);
            return (float)(from + diff);
        }
       /// <summary>
       /// ベクトリアンを回転させる
       /// </summary>
       /// <param name="vec"></param>
       /// <param name="rot"></param>
       /// <returns></returns>
        public static Vector2 RotateVector(Vector2 vec, float rot)
        {
            // With this sign convention, rot 0.5 sends (1, 0) to (0, -1).
            return new Vector2(
                vec.X * (float)Math.Cos(rot * Math.PI) + vec.Y * (float)Math.Sin(rot * Math.PI),
                vec.Y * (float)Math.Cos(rot * Math.PI) - vec.X * (float)Math.Sin(rot * Math.PI));
        }
        /// <summary>
        /// ベクトリアンを指定された中央を基準に回転させる
        /// </summary>
        /// <param name="vec"></param>
        /// <param name="center"></param>
        /// <param name="rot"></param>
        /// <returns></returns>
        public static Vector2 RotateVector(Vector2 vec, Vector2 center, float rot)
        {
            // Applies the same rotation to the offset from center and adds center back, so center
            // itself stays fixed.
            Vector2 offset = vec - center;
            return new Vector2(
                center.X + offset.X * (float)Math.Cos(rot * Math.PI) + offset.Y * (float)Math.Sin(rot * Math.PI),
                center.Y + offset.Y * (float)Math.Cos(rot * Math.PI) - offset.X * (float)Math.Sin(rot * Math.PI));
        }
    }


    /// <summary>
    /// Has two drawing paths. If the shape registered an instancing handle, each Draw only appends
    /// an InstanceVertex, and DrawCommit sends the whole batch in one DrawRegisteredObject call.
    /// Otherwise the shape writes its vertices straight into _layer, which DrawCommit then draws.
    /// Clear empties both.
    /// </summary>
    public sealed class ShapeRenderer
    {
        private Engine _engine;
        private readonly DrawObjectHandle _handle;
        private readonly Shape _shape;
        public readonly DrawLayer _layer;


        private readonly ArrayBuffer<InstanceVertex> Instances = new ArrayBuffer<InstanceVertex>(1024 * 32);

        public ShapeRenderer(Engine engine, Shape shape)
        {
            _engine = engine;
            _shape = shape;
            _handle = shape.RegisterObject(_engine);
            _layer = new DrawLayer(_engine);
        }
        public void Clear()
        {
            Instances.Clear();
            _layer.Clear();
        }

        public Vector2 Draw(Vector2 position, Vector2 scale, float rotation,
            Microsoft.DirectX.Direct3D.ColorValue linecolor,
            Microsoft.DirectX.Direct3D.ColorValue tricolor)
        {
            if (this._handle != null) {
                InstanceVertex v = default(InstanceVertex);
                v.Center = position;
                v.Size = scale;
                v.Rotation = rotation;
                v.LineColor = linecolor.ToArgb();
                v.TriangleColor = tricolor.ToArgb();
                Instances.Add(v);
                // Returns the point one scaled shape width to the right, so shapes can be placed
                // in a row. The other path returns whatever Shape.Draw reports.
                return position + new Vector2(scale.X * _shape.Size.Width, 0);
            }
            return _shape.Draw(_layer, position, scale, rotation, linecolor, tricolor);
        }

        /// <summary>
        /// 縦横同じ大きさで Draw する
        /// </summary>
        /// <param name="position"></param>
        /// <param name="size"></param>
        /// <param name="rotation"></param>
        /// <param name="linecolor"></param>
        /// <param name="tricolor"></param>
        public void Draw(Vector2 position, float size, float rotation,
            Microsoft.DirectX.Direct3D.ColorValue linecolor,
            Microsoft.DirectX.Direct3D.ColorValue tricolor)
        {
            if (_handle != null) {
                InstanceVertex v = default(InstanceVertex);
                v.Center = position;
                v.Size = new Vector2(size, size);
                v.Rotation = rotation;
                v.LineColor = linecolor.ToArgb();
                v.TriangleColor = tricolor.ToArgb();
                Instances.Add(v);
                return;
            }
            _shape.Draw(_layer, position, new Vector2(size, size), rotation, linecolor, tricolor);

        }

        public void DrawCommit()
        {
            // Instanced shapes are submitted before the layer's triangles, lines and points, and
            // an empty batch is skipped.
            if (_handle != null && Instances.Length > 0)
                _engine.DrawRegisteredObject(_handle, Instances._buffer, 0, Instances.Length);
            _layer.Draw();
        }
    }

    public sealed class DrawLayer
    {
        /// <summary>
        /// 図形用
        /// </summary>
        public readonly ArrayBuffer<Vertex> Triangles = new ArrayBuffer<Vertex>(32768);
        /// <summary>
        /// 効果線用
        /// </summary>
        public readonly ArrayBuffer<Vertex> Lines = new ArrayBuffer<Vertex>(32768);
        /// <summary>
        /// 点用
        /// </summary>
        public readonly ArrayBuffer<Vertex> Points = new ArrayBuffer<Vertex>(1024);

        private readonly Engine _engine;

        public DrawLayer(Engine engine)
        {
            _engine = engine;
        }

        public void Clear()
        {
            Triangles.Clear();
            Lines.Clear();
            Points.Clear();
        }

        public void Draw()
        {
            if (Triangles.Length > 0)
                _engine.DrawTriangleList(Triangles);
            if (Lines.Length > 0)
                _engine.DrawLineList(Lines);
            if (Points.Length > 0)
                _engine.DrawPointList(Points);
        }
    }
    /// <summary>
    /// Counts Step calls since the last Change. After Change(b), IsChanged is true and PrevValue
    /// still holds the old value until the next Step copies Value into it and raises Count to 1.
    /// Because this is a struct, Step and Change modify the variable they are called on and return
    /// a copy, so further calls chained on that copy leave the variable unchanged.
    /// </summary>
    public struct StateCounter<T>
    {
        public T Value;
        public T PrevValue;

        public bool IsChanged { get { return Count == 0; } }
        public int Count;

        public StateCounter(T initialState)
        {
            PrevValue = Value = initialState;
            Count = 0;
        }

        public StateCounter<T> Step()
        {
            PrevValue = Value;
            Count++;
            return this;
        }

        public StateCounter<T> Change(T nextState)
        {
            Value = nextState;
            Count = 0;
            return this;
        }
    }
}
