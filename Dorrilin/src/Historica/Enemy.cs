/*
 * Defines the per-enemy record as a 64-byte struct with explicit layout. Its named fields (ID,
 * type, age, life, position, ghost link) share storage with sixteen general Float and Int slots,
 * which index-based accessors also reach. The file also defines the collision shapes: a dot, a
 * rotated rectangle and a circle, each able to produce an axis-aligned bounding box. CollisionInfo
 * stores one shape in an overlapping slot chosen by Type. UpdateBoundingBox caches that shape's
 * box, and Intersects rejects on the cached boxes before the exact shape test, so the box must be
 * refreshed after the shape changes.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Dorrilin.orzEngine;

namespace Dorrilin
{
    namespace Historica
    {
        /// <summary>
        /// Explicit layout makes the named fields and the FloatN/IntN slots views of the same
        /// sixteen 4-byte words at offsets 0 to 60. Writing either view changes the other: Int4 is
        /// Life, and Float6/Float7 are X/Y.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        public struct Enemy : IBlittable
        {
            [FieldOffset(0 )] public Int32
                UniqueID;
            [FieldOffset(4 )] public EnemyType
                Type;
            [FieldOffset(8)]  public Int32
                Age;
            [FieldOffset(12)] public Int32
                DamageTime;
            [FieldOffset(16)] public Int32
                Life;
            [FieldOffset(20)] public Single
                Damage;

            /// <summary>
            /// Position is two floats covering offsets 24 to 31, so it is the same storage as X and
            /// Y below; Direction at 32 follows right after it.
            /// </summary>
            [FieldOffset(24)] public Vector2
                Position;
            [FieldOffset(24)] public Single
                X;
            [FieldOffset(28)] public Single
                Y;
            [FieldOffset(32)] public Single
                Direction;

            /// <summary>
            /// Offsets 36 to 48 have no named field and are reachable only as Float9 to FloatC or
            /// Int9 to IntC. The three ghost fields take the last three words, shared with FloatD
            /// to FloatF and IntD to IntF.
            /// </summary>
            [FieldOffset(52)] public bool
                GhostOffsetAbsolute;
            [FieldOffset(56)] public Int32
                GhostTargetID;
            [FieldOffset(60)] public Int32
                GhostOffset;

            #region 自由に使えるフィールド
            /// <summary>
            /// Each FloatN reinterprets the bits of the word at offset 4*N. Reading Float0 after
            /// writing UniqueID gives the integer's bit pattern read as a float, not a converted
            /// number.
            /// </summary>
            [FieldOffset(0)] public Single Float0;
            [FieldOffset(4)] public Single Float1;
            [FieldOffset(8)] public Single Float2;
            [FieldOffset(12)] public Single Float3;
            [FieldOffset(16)] public Single Float4;
            [FieldOffset(20)] public Single Float5;
            [FieldOffset(24)] public Single Float6;
            [FieldOffset(28)] public Single Float7;
            [FieldOffset(32)] public Single Float8;
            [FieldOffset(36)] public Single Float9;
            [FieldOffset(40)] public Single FloatA;
            [FieldOffset(44)] public Single FloatB;
            [FieldOffset(48)] public Single FloatC;
            [FieldOffset(52)] public Single FloatD;
            [FieldOffset(56)] public Single FloatE;
            [FieldOffset(60)] public Single FloatF;

            /// <summary>
            /// Writes the float slot at index, which must be 0 to 15 (0xF); any other index throws
            /// IndexOutOfRangeException. Set(6, 1.5f) sets X, and so Position.X, to 1.5.
            /// </summary>
            public void Set(int index, float value)
            {
                switch (index)
                {
                    case 0x0: Float0 = value; break;
                    case 0x1: Float1 = value; break;
                    case 0x2: Float2 = value; break;
                    case 0x3: Float3 = value; break;
                    case 0x4: Float4 = value; break;
                    case 0x5: Float5 = value; break;
                    case 0x6: Float6 = value; break;
                    case 0x7: Float7 = value; break;
                    case 0x8: Float8 = value; break;
                    case 0x9: Float9 = value; break;
                    case 0xa: FloatA = value; break;
                    case 0xb: FloatB = value; break;
                    case 0xc: FloatC = value; break;
                    case 0xd: FloatD = value; break;
                    case 0xe: FloatE = value; break;
                    case 0xf: FloatF = value; break;
                    default: throw new IndexOutOfRangeException();
                }
            }
            /// <summary>
            /// Reads the same sixteen float slots by index, with the same 0 to 15 range and the
            /// same exception.
            /// </summary>
            public float GetFloat(int index)
            {
                switch (index)
                {
                    case 0x0: return Float0;
                    case 0x1: return Float1;
                    case 0x2: return Float2;
                    case 0x3: return Float3;
                    case 0x4: return Float4;
                    case 0x5: return Float5;
                    case 0x6: return Float6;
                    case 0x7: return Float7;
                    case 0x8: return Float8;
                    case 0x9: return Float9;
                    case 0xa: return FloatA;
                    case 0xb: return FloatB;
                    case 0xc: return FloatC;
                    case 0xd: return FloatD;
                    case 0xe: return FloatE;
                    case 0xf: return FloatF;
                    default: throw new IndexOutOfRangeException();
                }
            }

            /// <summary>
            /// Integer view of the same sixteen words; IntN and FloatN with equal N overlap
            /// exactly.
            /// </summary>
            [FieldOffset(0)] public Int32 Int0;
            [FieldOffset(4)] public Int32 Int1;
            [FieldOffset(8)] public Int32 Int2;
            [FieldOffset(12)] public Int32 Int3;
            [FieldOffset(16)] public Int32 Int4;
            [FieldOffset(20)] public Int32 Int5;
            [FieldOffset(24)] public Int32 Int6;
            [FieldOffset(28)] public Int32 Int7;
            [FieldOffset(32)] public Int32 Int8;
            [FieldOffset(36)] public Int32 Int9;
            [FieldOffset(40)] public Int32 IntA;
            [FieldOffset(44)] public Int32 IntB;
            [FieldOffset(48)] public Int32 IntC;
            [FieldOffset(52)] public Int32 IntD;
            [FieldOffset(56)] public Int32 IntE;
            [FieldOffset(60)] public Int32 IntF;

            /// <summary>
            /// The overload is picked by the argument type: Set(2, 5) with an int writes Int2,
            /// which is Age, while Set(2, 5f) writes Float2 instead.
            /// </summary>
            public void Set(int index, int value)
            {
                switch (index)
                {
                    case 0x0: Int0 = value; break;
                    case 0x1: Int1 = value; break;
                    case 0x2: Int2 = value; break;
                    case 0x3: Int3 = value; break;
                    case 0x4: Int4 = value; break;
                    case 0x5: Int5 = value; break;
                    case 0x6: Int6 = value; break;
                    case 0x7: Int7 = value; break;
                    case 0x8: Int8 = value; break;
                    case 0x9: Int9 = value; break;
                    case 0xa: IntA = value; break;
                    case 0xb: IntB = value; break;
                    case 0xc: IntC = value; break;
                    case 0xd: IntD = value; break;
                    case 0xe: IntE = value; break;
                    case 0xf: IntF = value; break;
                    default: throw new IndexOutOfRangeException();
                }
            }
            /// <summary>
            /// Reads the integer slots by index; outside 0 to 15 it throws
            /// IndexOutOfRangeException.
            /// </summary>
            public int GetInt(int index)
            {
                switch (index)
                {
                    case 0x0: return Int0;
                    case 0x1: return Int1;
                    case 0x2: return Int2;
                    case 0x3: return Int3;
                    case 0x4: return Int4;
                    case 0x5: return Int5;
                    case 0x6: return Int6;
                    case 0x7: return Int7;
                    case 0x8: return Int8;
                    case 0x9: return Int9;
                    case 0xa: return IntA;
                    case 0xb: return IntB;
                    case 0xc: return IntC;
                    case 0xd: return IntD;
                    case 0xe: return IntE;
                    case 0xf: return IntF;
                    default: throw new IndexOutOfRangeException();
                }
            }
            #endregion
            public EnemyInfoAttribute Info
            {
                // Looked up by Type among the registered enemy classes; null when none has it.
                get { EnemyInfoAttribute info; EnemyDispatcher.EnemyInfoMapper.TryGetValue(Type, out info); return info; }
            }

            /// <summary>
            /// Any non-zero GhostTargetID makes the enemy a ghost, so an ID of 0 cannot serve as a
            /// ghost target.
            /// </summary>
            public bool IsGhost
            {
                get { return GhostTargetID != 0; }
            }

            /// <summary>
            /// Size of the record in 4-byte words: the last slot sits at offset 60, plus 4 bytes,
            /// gives 64 bytes = 16 words.
            /// </summary>
            public int NumDWORD
            {
                get { return 16; }
            }
        }

        #region 当たり判定の定義
        /// <summary>
        /// A point shape; its bounding box has zero width and height at Center.
        /// </summary>
        public struct DotInfo
        {
            public Vector2 Center;

            public Rectangle BoundingBox
            {
                get { return new Rectangle(Center.X, Center.Y, 0.0f, 0.0f); }
            }
        };

        /// <summary>
        /// Rectangle holds the unrotated box, and Rotation is an angle in radians about the box's
        /// centre.
        /// </summary>
        public struct RectInfo
        {
            public Rectangle Rectangle;
            public float Rotation;

            public Vector2 Center
            {
                get { return new Vector2(Rectangle.X + Rectangle.Width * 0.5f, Rectangle.Y + Rectangle.Height * 0.5f); }
            }

            /// <summary>
            /// Axis-aligned box around the rotated rectangle, centred on Center, with width
            /// w|cos|+h|sin| and height w|sin|+h|cos|. A 4 by 2 rectangle turned by π/2 gives a 2
            /// by 4 box; at rotation 0 it stays 4 by 2.
            /// </summary>
            public Rectangle BoundingBox
            {
                get
                {
                    Vector2 center = this.Center;
                    double cosTheta = Math.Abs(Math.Cos(Rotation));
                    double sinTheta = Math.Abs(Math.Sin(Rotation));
                    float width = (float)(Rectangle.Width * cosTheta + Rectangle.Height * sinTheta);
                    float height = (float)(Rectangle.Width * sinTheta + Rectangle.Height * cosTheta);
                    return new Rectangle(center.X - width * 0.5f, center.Y - height * 0.5f, width, height);
                }
            }
        }

        public struct CircleInfo
        {
            public Vector2 Center;
            public float Radius;

            public Rectangle BoundingBox
            {
                // A square of side 2*Radius around the centre: radius 3 at (10,10) gives (7, 7, 6,
                // 6).
                get { return new Rectangle(Center.X - Radius, Center.Y - Radius, 2 * Radius, 2 * Radius); }
            }
        }

        /// <summary>
        /// Dot, Rect and Circle all start at offset 32. Only the member matching Type holds valid
        /// data, and writing one overwrites the others.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        public struct CollisionInfo
        {
            [FieldOffset(0)]
            public int SortIndex;

            [FieldOffset(4)]
            public CollisionShapeType Type;

            [FieldOffset(8)]
            public int ObjectIndex;

            [FieldOffset(12)]
            public int CharacterID;

            /// <summary>
            /// Cached box read by Intersects; it stays stale until UpdateBoundingBox runs after a
            /// shape change.
            /// </summary>
            [FieldOffset(16)]
            public Rectangle BoundingBox;

            [FieldOffset(32)]
            public DotInfo Dot;
            [FieldOffset(32)]
            public RectInfo Rect;
            [FieldOffset(32)]
            public CircleInfo Circle;

            /// <summary>
            /// Recomputes the cached box from the active shape. Disabled, and any Type value not
            /// listed, give Rectangle.Empty.
            /// </summary>
            public void UpdateBoundingBox()
            {
                switch (Type)
                {
                    case CollisionShapeType.Disabled: BoundingBox = Rectangle.Empty; return;
                    case CollisionShapeType.Dot: BoundingBox = Dot.BoundingBox; return;
                    case CollisionShapeType.Rect: BoundingBox = Rect.BoundingBox; return;
                    case CollisionShapeType.Circle: BoundingBox = Circle.BoundingBox; return;
                }
                BoundingBox = Rectangle.Empty;
                return;
            }

            /// <summary>
            /// Whether the two shapes overlap: the bounding boxes first, then the shapes
            /// themselves (a rectangle turned by Rotation radians about its centre).
            /// </summary>
            public bool Intersects(ref CollisionInfo other)
            {
                // A Disabled shape on either side never collides, whatever its stored box holds.
                if (Type == CollisionShapeType.Disabled || other.Type == CollisionShapeType.Disabled)
                    return false;
                Rectangle a = BoundingBox, b = other.BoundingBox;
                // Quick reject on the cached boxes. The comparisons are strict, so boxes that only
                // touch at an edge still go on to the exact test.
                if (a.X > b.X + b.Width || b.X > a.X + a.Width || a.Y > b.Y + b.Height || b.Y > a.Y + a.Height)
                    return false;
                // Two rectangles use the separating-axis test over both rectangles' two axes, four
                // axes in all.
                if (Type == CollisionShapeType.Rect && other.Type == CollisionShapeType.Rect)
                    return !Separated(Rect, other.Rect) && !Separated(other.Rect, Rect);
                // Swapping makes the rectangle the receiver, so the code below only sees a Rect,
                // Dot or Circle here against a dot or circle on the other side.
                if (other.Type == CollisionShapeType.Rect)
                    return other.Intersects(ref this);
                // Now other is a dot or a circle: its distance to this shape against its radius.
                Vector2 p = other.Type == CollisionShapeType.Dot ? other.Dot.Center : other.Circle.Center;
                float r = other.Type == CollisionShapeType.Dot ? 0f : other.Circle.Radius;
                switch (Type)
                {
                    // With this shape a dot, the limit is the other shape's radius, so dot against
                    // dot hits only at exactly the same point.
                    case CollisionShapeType.Dot: return (p - Dot.Center).Length() <= r;
                    case CollisionShapeType.Circle: return (p - Circle.Center).Length() <= r + Circle.Radius;
                }
                // Rect case: the point is turned into the rectangle's unrotated frame and clamped
                // to the half extents, giving the nearest point on the rectangle; that distance is
                // compared with r. For a 4 by 2 rectangle at the origin and a circle of radius 1.5
                // at (3,0), the nearest point is (2,0) at distance 1, so they hit.
                Vector2 local = Rotate(p - Rect.Center, -Rect.Rotation);
                float hw = Rect.Rectangle.Width * 0.5f, hh = Rect.Rectangle.Height * 0.5f;
                Vector2 nearest = new Vector2(Math.Max(-hw, Math.Min(hw, local.X)), Math.Max(-hh, Math.Min(hh, local.Y)));
                return (local - nearest).Length() <= r;
            }

            /// <summary>
            /// Rotates v by angle radians about the origin; (1,0) turned by π/2 gives (0,1).
            /// </summary>
            private static Vector2 Rotate(Vector2 v, float angle)
            {
                float c = (float)Math.Cos(angle), s = (float)Math.Sin(angle);
                return new Vector2(v.X * c - v.Y * s, v.X * s + v.Y * c);
            }

            /// <summary>
            /// True when an axis of a separates the two rectangles.
            /// </summary>
            private static bool Separated(RectInfo a, RectInfo b)
            {
                // Projects the centre-to-centre vector onto each of a's two axes and compares it
                // with a's half extent plus b's projected half extents; a gap on either axis means
                // separated. Two axis-aligned 2 by 2 squares centred 3 apart on X give 3 > 1 + 1,
                // so the result is true.
                Vector2 d = b.Center - a.Center;
                for (int axis = 0; axis < 2; axis++)
                {
                    Vector2 n = Rotate(axis == 0 ? new Vector2(1, 0) : new Vector2(0, 1), a.Rotation);
                    float ra = (axis == 0 ? a.Rectangle.Width : a.Rectangle.Height) * 0.5f;
                    Vector2 bx = Rotate(new Vector2(b.Rectangle.Width * 0.5f, 0), b.Rotation);
                    Vector2 by = Rotate(new Vector2(0, b.Rectangle.Height * 0.5f), b.Rotation);
                    float rb = Math.Abs(bx.X * n.X + bx.Y * n.Y) + Math.Abs(by.X * n.X + by.Y * n.Y);
                    if (Math.Abs(d.X * n.X + d.Y * n.Y) > ra + rb)
                        return true;
                }
                return false;
            }
        }
        #endregion
    }
}
