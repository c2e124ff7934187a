/*
 * Builds piecewise cubic curves over float keys for any value type T whose arithmetic comes from a
 * calculator struct. The calculator structs give float, double, Vector2 and Vector3 their add,
 * subtract, scale and divide operations. Number<T, C> wraps a value so the spline formulas can use
 * ordinary operators on it. Spline takes edge points with fixed positions and slopes plus optional
 * in-between path points, solves the missing slopes for each run between two edges, and stores one
 * set of cubic coefficients per key. Interpolation and Derivative then find the section that holds
 * a key and evaluate that cubic or its slope.
 */
using System;
using System.Collections.Generic;

namespace Dorrilin.Util
{
    /// <summary>
    /// Plain float arithmetic on the values the spline code passes in; dividing by zero yields
    /// infinity or NaN rather than an exception.
    /// </summary>
    public struct FloatCalculator : ICalculator<float>
    {
        public float Add(float a, float b)
        {
            return a + b;
        }
        public float Sub(float a, float b)
        {
            return a - b;
        }
        public float Mul(float a, float b)
        {
            return a * b;
        }
        public float Div(float a, float b)
        {
            return a / b;
        }
    }

    /// <summary>
    /// Same operations for double; the float scalar arguments of Mul and Div are widened to double
    /// before the operation.
    /// </summary>
    public struct DoubleCalculator : ICalculator<double>
    {
        public double Add(double a, double b)
        {
            return a + b;
        }
        public double Sub(double a, double b)
        {
            return a - b;
        }
        public double Mul(float a, double b)
        {
            return a * b;
        }
        public double Div(double a, float b)
        {
            return a / b;
        }
    }

    /// <summary>
    /// Vector arithmetic that lets a spline interpolate 2D positions with the same formulas used
    /// for plain numbers.
    /// </summary>
    public struct Vector2Calculator : ICalculator<Microsoft.DirectX.Vector2>
    {
        public Microsoft.DirectX.Vector2 Add(Microsoft.DirectX.Vector2 a, Microsoft.DirectX.Vector2 b)
        {
            return a + b;
        }
        public Microsoft.DirectX.Vector2 Sub(Microsoft.DirectX.Vector2 a, Microsoft.DirectX.Vector2 b)
        {
            return a - b;
        }
        public Microsoft.DirectX.Vector2 Mul(float a, Microsoft.DirectX.Vector2 b)
        {
            return a * b;
        }
        public Microsoft.DirectX.Vector2 Div(Microsoft.DirectX.Vector2 a, float b)
        {
            return new Microsoft.DirectX.Vector2(a.X / b, a.Y / b);
        }
    }

    /// <summary>
    /// The 3D counterpart of Vector2Calculator, with division likewise applied to X, Y and Z
    /// separately.
    /// </summary>
    public struct Vector3Calculator : ICalculator<Microsoft.DirectX.Vector3>
    {
        public Microsoft.DirectX.Vector3 Add(Microsoft.DirectX.Vector3 a, Microsoft.DirectX.Vector3 b)
        {
            return a + b;
        }
        public Microsoft.DirectX.Vector3 Sub(Microsoft.DirectX.Vector3 a, Microsoft.DirectX.Vector3 b)
        {
            return a - b;
        }
        public Microsoft.DirectX.Vector3 Mul(float a, Microsoft.DirectX.Vector3 b)
        {
            return a * b;
        }
        public Microsoft.DirectX.Vector3 Div(Microsoft.DirectX.Vector3 a, float b)
        {
            return new Microsoft.DirectX.Vector3(a.X / b, a.Y / b, a.Z / b);
        }
    }

    /// <summary>
    /// Wraps T so that generic code can use + - * / through calculator C; scalars are always float.
    /// </summary>
    public struct Number<T, C> where T : new()
                               where C : ICalculator<T>, new()
    {
        /// <summary>
        /// The wrapped value; no operator changes it, and each one returns a new Number.
        /// </summary>
        readonly T value;

        /// <summary>
        /// One calculator instance per closed Number&lt;T, C&gt; type, shared by all of its
        /// operators; this is why C must have a parameterless constructor.
        /// </summary>
        static readonly C calculator = new C();

        public Number(T value)
        {
            this.value = value;
        }
        /// <summary>
        /// Lets a bare T be used wherever a Number is expected; each operator relies on this to
        /// turn the calculator's T result back into a Number.
        /// </summary>
        public static implicit operator Number<T, C>(T a)
        {
            return new Number<T, C>(a);
        }
        /// <summary>
        /// Unwraps back to T, so Number expressions can be assigned straight into T fields such as
        /// a segment's coefficients.
        /// </summary>
        public static implicit operator T(Number<T, C> a)
        {
            return a.value;
        }
        public static Number<T, C> operator +(Number<T, C> a, Number<T, C> b)
        {
            return calculator.Add(a.value, b.value);
        }
        public static Number<T, C> operator -(Number<T, C> a, Number<T, C> b)
        {
            return calculator.Sub(a.value, b.value);
        }
        /// <summary>
        /// Only scalar-times-value is defined, with the float on the left, so the spline formulas
        /// are written as 3.0f * x and never as x * 3.0f.
        /// </summary>
        public static Number<T, C> operator *(float a, Number<T, C> b)
        {
            return calculator.Mul(a, b.value);
        }
        /// <summary>
        /// Division is only by a float scalar; one Number cannot be divided by another.
        /// </summary>
        public static Number<T, C> operator /(Number<T, C> a, float b)
        {
            return calculator.Div(a.value, b);
        }
    }

    /// <summary>
    /// スプライン曲線の接続を構築するための位置情報。
    /// </summary>
    public struct EdgeInfo<T> where T : new()
    {
        /// <summary>
        /// 位置を表す値。
        /// </summary>
        public T position;

        /// <summary>
        /// positionからの変化を表す値。
        /// </summary>
        public T derivative;

        /// <summary>
        /// Position is the curve's value at the edge key and derivative is its slope there; the
        /// spline keeps both as given.
        /// </summary>
        public EdgeInfo(T pos, T deriv)
        {
            this.position = pos;
            this.derivative = deriv;
        }
    }

    /// <summary>
    /// スプライン曲線
    /// </summary>
    public class Spline<T, C> where T : new() 
                              where C : ICalculator<T>, new()
    {
        /// <summary>
        /// Maps each key to the cubic that starts there: a0 is the value, a1 the slope, and a2 and
        /// a3 the square and cube terms of the offset from that key.
        /// </summary>
        readonly Dictionary<float, Segment<T>> segments;

        /// <summary>
        /// Edge keys mark segment boundaries with fixed derivatives; path keys between two edges
        /// are extra points whose slopes are solved for.
        /// </summary>
        public Spline(Dictionary<float, EdgeInfo<T>> edges, Dictionary<float, T> paths = null)
        {
            // A null paths argument means there are no extra points, so each section between two
            // edges becomes a single Hermite cubic.
            if (paths == null) paths = new Dictionary<float, T>();
            this.segments = new Dictionary<float, Segment<T>>();
            // Relies on dictionary enumeration order matching ascending keys; callers must insert
            // keys in increasing order.
            Dictionary<float, T>.Enumerator pe = paths.GetEnumerator();
            // pathLeft records whether pe still has an unconsumed path key; pe is shared by all
            // edge sections and only moves forward.
            bool pathLeft = pe.MoveNext();
            Dictionary<float, EdgeInfo<T>>.Enumerator ee = edges.GetEnumerator();

            while (ee.MoveNext())
            {
                // A fresh scratch map for each edge section holds the start edge, the path points
                // inside it and the end edge.
                Dictionary<float, Segment<T>> internalSegs = new Dictionary<float, Segment<T>>();
                float prevKey = ee.Current.Key;

                internalSegs[prevKey] = new Segment<T>(ee.Current.Value.position, ee.Current.Value.derivative, new T(), new T());
                // Enumerator is a struct, so this copy looks ahead without moving ee.
                Dictionary<float, EdgeInfo<T>>.Enumerator nextEdge = ee;
                // On the last edge there is no following edge, so that edge alone is stored, with
                // zero cubic terms, and the loop ends; a spline built from a single edge holds
                // just that point.
                if (!nextEdge.MoveNext())
                {
                    /* start ~ startに対してsegment無し
                     */
                    Dictionary<float, Segment<T>>.Enumerator itr = internalSegs.GetEnumerator(), last = internalSegs.GetEnumerator();
                    // Runs last to the end of the scratch map while itr stays on prevKey, so the
                    // pair covers only the final edge.
                    while (last.MoveNext())
                    {
                        if (last.Current.Key == prevKey)
                        {
                            itr = last;
                        }
                    }
                    GenerateSegment(itr, last);
                    break;
                }
                float nextKey = nextEdge.Current.Key;

                // Path keys at or below prevKey are dropped, and keys at or beyond nextKey stay in
                // pe for a later section; for edges at 0 and 10 with paths at 5 and 12, 5 joins
                // this section and 12 waits.
                while (pathLeft)
                {
                    float pathKey = pe.Current.Key;
                    if (nextKey <= pathKey)
                    {
                        break;
                    }
                    else if(prevKey < pathKey) // prevKey　<　pathKey　<　nextKey
                    {
                        // A path point gets only a position here; GenerateSegment solves its
                        // slope.
                        internalSegs[pathKey] = new Segment<T>(pe.Current.Value, new T(), new T(), new T());
                    }
                    pathLeft = pe.MoveNext();
                }
                // The end edge is stored again here and then becomes the start of the next
                // segment.
                internalSegs[nextKey] = new Segment<T>(nextEdge.Current.Value.position, nextEdge.Current.Value.derivative, new T(), new T());

                // Places begin on the section start; since prevKey was inserted first, begin ends
                // up on the first entry.
                Dictionary<float, Segment<T>>.Enumerator begin = internalSegs.GetEnumerator(), end = internalSegs.GetEnumerator();
                while (end.MoveNext())
                {
                    if (end.Current.Key == prevKey)
                    {
                        begin = end;
                    }
                    if (end.Current.Key == nextKey)
                    {
                        // Moves one step past nextKey so GenerateSegment includes the end key.
                        end.MoveNext();
                        break;
                    }
                }
                // Writes coefficients for every key in the section; the next pass overwrites the
                // end edge's entry when that edge becomes its start.
                GenerateSegment(begin, end);
            }
        }

        /// <summary>
        /// Solves slopes and cubic terms for the points from begin up to end and writes them into
        /// segments; the slopes of the two end points are kept and only inner slopes are solved.
        /// </summary>
        private void GenerateSegment(Dictionary<float, Segment<T>>.Enumerator begin, Dictionary<float, Segment<T>>.Enumerator end)
        {
            /* k-１個の区分3次多項式からなる曲線を構築
             */
            List<Segment<T>> segs = new List<Segment<T>>();
            List<float> keys = new List<float>();
            try
            {
                // Reading Entry throws InvalidOperationException when begin is not on an element,
                // which routes such a range to Debug.Fail instead of building from it.
                System.Collections.DictionaryEntry entry = ((System.Collections.IDictionaryEnumerator)begin).Entry;
                while (!begin.Equals(end))
                {
                    keys.Add(begin.Current.Key);
                    segs.Add(begin.Current.Value);
                    if (!begin.MoveNext()) break;
                }
            }
            catch (InvalidOperationException)
            {
                System.Diagnostics.Debug.Fail("不正なエイリアスです。");
                return;
            }

            // 最後の要素が抜けたエイリアスを渡さないでください。
            int count = segs.Count;
            // A single point keeps its stored coefficients and needs no solving.
            if (count == 1) // e 0番目の要素を計算する必要がない。
            {
                segments[keys[0]] = segs[0];
            }
            if (count == 2) // e 0、1番目の要素は直線形補間する。
            {
                // Two points make a cubic Hermite section: a2 and a3 are set so that position and
                // slope match at both ends over width h.
                Number<T, C> p0 = segs[0].a0, p1 = segs[0].a1, n0 = segs[1].a0, n1 = segs[1].a1;
                // h is the key distance, so the cubic's offset runs from 0 at keys[0] to h at
                // keys[1]; with p0 = 0, n0 = 1, both slopes 0 and h = 1, this gives a2 = 3 and a3
                // = -2, the curve 3t² - 2t³.
                float h = keys[1] - keys[0];
                segments[keys[0]] = new Segment<T>(segs[0].a0, segs[0].a1,
                    3.0f * ((n0 - p0) / (h * h)) - (2.0f * p1 + n1) / h,
                    (n1 + p1) / (h * h) + 2.0f * ((p0 - n0) / (h * h * h)));
                // Only the first key is written here; the end key's entry comes from the following
                // section or from the last-edge pass.
                return;
            }
            if (count >= 3) // e したの手順
            {
                // h_s holds the key spacing, g_s the value differences and c_s the diagonal of the
                // tridiagonal system for the inner slopes.
                List<float> h_s = new List<float>();
                List<T> g_s = new List<T>();
                List<float> c_s = new List<float>();

                for (int i = 0; i < count; i++)     // 0初期化。
                    h_s.Add(0.0f);
                for (int i = 0; i < count - 1; i++)
                    g_s.Add(new T());
                for (int i = 0; i < count - 2; i++)
                    c_s.Add(0.0f);

                for (int i = 0; i < count - 1; i++)
                {
                    h_s[i] = keys[i + 1] - keys[i];
                    g_s[i] = new Number<T, C>(segs[i + 1].a0) - new Number<T, C>(segs[i].a0);
                }

                for (int i = 0; i < count - 2; i++)
                {
                    // For keys 0, 2 and 5, h_s begins with 2 and 3, so c_s[0] = 2 × (3 + 2) = 10,
                    // the diagonal entry for point 1; c_s[k] always belongs to point k + 1.
                    c_s[i] = 2 * (h_s[i + 1] + h_s[i]);
                }

                // Each inner point's a1 temporarily holds the right side of its equation, 3 ×
                // (h[i-1]/h[i] × g[i] + h[i]/h[i-1] × g[i-1]), and is replaced later by the solved
                // slope.
                for (int i = 1; i < count - 1; i++)
                {
                    Segment<T> seg = segs[i];
                    seg.a1 = 3.0f * (h_s[i - 1] / h_s[i] * new Number<T, C>(g_s[i]) + h_s[i] / h_s[i - 1] * new Number<T, C>(g_s[i - 1]));
                    segs[i] = seg;
                }
                // The known end slopes are moved to the right-hand side of the first and last
                // inner equations.
                Segment<T> sg = segs[1];
                sg.a1 = sg.a1 - h_s[1] * new Number<T, C>(segs[0].a1);
                segs[1] = sg;
                sg = segs[count - 2];
                sg.a1 = sg.a1 - h_s[count - 3] * new Number<T, C>(segs[count - 1].a1);
                segs[count - 2] = sg;

                // Forward elimination of the tridiagonal system, then back substitution below.
                for (int i = 0; i < count - 3; i++)
                {
                    // r is the multiple of the row for point i + 1 that cancels the sub-diagonal
                    // h_s[i + 2] in the row for point i + 2; that row's diagonal and right side
                    // are reduced by the same multiple.
                    float r = h_s[i + 2] / c_s[i];
                    c_s[i + 1] = c_s[i + 1] - r * h_s[i];
                    sg = segs[i + 2];
                    sg.a1 = sg.a1 - r * new Number<T,C>(segs[i + 1].a1);
                    segs[i + 2] = sg;
                }

                sg = segs[count - 2];
                // After elimination the last inner row has no upper term, so its slope is its
                // right side over its reduced diagonal; with three points this is the only inner
                // slope.
                sg.a1 = new Number<T, C>(sg.a1) / c_s[count - 3];
                segs[count - 2] = sg;

                // Walks from point count - 3 down to point 1, subtracting h_s[j] times the slope
                // already solved for the next point before dividing by the diagonal.
                for (int i = count - 3; i > 0; i--)
                {
                    int j = i - 1;
                    sg = segs[j + 1];
                    sg.a1 = (new Number<T, C>(segs[j + 1].a1) - h_s[j] * new Number<T, C>(segs[j + 2].a1)) / c_s[j];
                    segs[j + 1] = sg;
                }

                // Once every slope is known, each section gets the same Hermite a2 and a3 formulas
                // as the two-point case, using its own width h_s[i].
                for (int i = 0; i < count - 1; i++)
                {
                    Number<T, C> p0 = segs[i].a0, p1 = segs[i].a1, n0 = segs[i + 1].a0, n1 = segs[i + 1].a1;
                    sg = segs[i];
                    sg.a2 = 3.0f * ((n0 - p0) / (h_s[i] * h_s[i])) - (2.0f * p1 + n1) / h_s[i];
                    sg.a3 = (n1 + p1) / (h_s[i] * h_s[i]) + 2.0f * ((p0 - n0) / (h_s[i] * h_s[i] * h_s[i]));
                    segs[i] = sg;
                }
                // The last point only marks the end, so its cubic terms are zero.
                sg = segs[count - 1];
                sg.a2 = new T();
                sg.a3 = new T();
                segs[count - 1] = sg;
            }

            // Copies the results into segments, overwriting any earlier entry at the same key.
            for (int i = 0; i < count; i++)
            {
                segments[keys[i]] = segs[i];
            }
        }

        /// <summary>
        /// Reading the spline by key returns the same value as Interpolation.
        /// </summary>
        public T this[float key]
        {
            get
            {
                return this.Interpolation(key);
            }
        }

        /// <summary>
        /// 内分値取得
        /// </summary>
        public T Interpolation(float key)
        {
            // first and itr walk segments together, with itr one entry ahead, so first holds the
            // section that starts at or below key; the walk assumes ascending keys, as the
            // constructor does.
            Dictionary<float, Segment<T>>.Enumerator first = segments.GetEnumerator(), itr = first;
            first.MoveNext();
            itr = first;
            // Keys before the first point extrapolate along a straight line using the first slope.
            if (key <= first.Current.Key)
                return (key - first.Current.Key) * new Number<T, C>(first.Current.Value.a1) + first.Current.Value.a0;
            // Each pass checks whether key lies before the next start key; for a section at 0 with
            // a0 = 0, a1 = 0, a2 = 3, a3 = -2 and the next key at 1, key 0.5 gives 0.75 - 0.25 =
            // 0.5.
            do
            {
                if (!itr.MoveNext()) break;
                if (key < itr.Current.Key)
                {
                    float h = key - first.Current.Key;
                    return new Number<T, C>(first.Current.Value.a0) + h * new Number<T, C>(first.Current.Value.a1) + h * h * new Number<T, C>(first.Current.Value.a2) + h * h * h * new Number<T, C>(first.Current.Value.a3);
                }
            } while (first.MoveNext());

            // Keys past the last point extrapolate linearly from the last point.
            return (key - first.Current.Key) * new Number<T, C>(first.Current.Value.a1) + first.Current.Value.a0;
        }

        /// <summary>
        /// 内分値の微分値
        /// </summary>
        public T Derivative(float key)
        {
            // Finds the section the same way as Interpolation and returns the slope of its cubic,
            // a1 + 2h·a2 + 3h²·a3.
            Dictionary<float, Segment<T>>.Enumerator first = segments.GetEnumerator(), itr = first;
            first.MoveNext();
            itr = first;
            // Outside the range Interpolation is a straight line, so the slope is that point's a1.
            if (key < first.Current.Key)
                return first.Current.Value.a1;
            do
            {
                if (!itr.MoveNext()) break;
                if (key < itr.Current.Key)
                {
                    float h = key - first.Current.Key;
                    return new Number<T, C>(first.Current.Value.a1) + 2f * h * new Number<T, C>(first.Current.Value.a2) + 3f * h * h * new Number<T, C>(first.Current.Value.a3);
                }
            } while (first.MoveNext());

            // At or past the last key the slope is the last point's a1, matching the straight-line
            // extrapolation Interpolation uses there.
            return first.Current.Value.a1;
        }

    }


}
