/*
 * Declares an enemy shot's data. EnemyShotInfoAttribute tags each shot class with its type and
 * shape file, EnemyShotHeader holds the ID, parent ID and type, and EnemyShot is the shot body as
 * 14 overlapping 32-bit slots. Both structs expose index-based Set and Get methods and NumDWORD,
 * so generic code can copy them slot by slot. The body's named fields share bytes with
 * Float0–FloatD and Int0–IntD. Velocity converts between a vector and the Direction/Speed pair.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.DirectX;

namespace Dorrilin.Historica
{
	/// <summary>
	/// 属性(カスタム属性)自作してみた。使用頻度がやや低いクラスの設定などを組み込んでいくのに使うとよいかも。
	/// </summary>
	public class EnemyShotInfoAttribute : Attribute
	{
		public readonly EnemyShotType Type;
		public readonly string Name;
		public readonly string ShapeName;

		public EnemyShotInfoAttribute(EnemyShotType Type, string ShapeName)
		{
			this.Type = Type;
			// Name comes from the enum's ToString, which gives the member name, or the number when
			// the value has no name.
			Name = Type.ToString();
			this.ShapeName = ShapeName;
		}

		/// <summary>
		/// クラスの属性値を取得します
		/// </summary>
		/// <param name="t">取得したいクラスの型</param>
		/// <returns>クラスの属性値</returns>
		public static EnemyShotInfoAttribute GetAttribute(Type t)
		{
			// Inherit is false, so a subclass of a tagged shot class that has no attribute of its
			// own gets null.
			object[] attribute = Attribute.GetCustomAttributes(t, typeof(EnemyShotInfoAttribute), false);
			if (attribute.Length <= 0) { return null; }
			return attribute[0] as EnemyShotInfoAttribute;
		}
	}


	/// <summary>
	/// 敵ショットのヘッダ．
	/// </summary>
	public struct EnemyShotHeader : IBlittable
	{
		#region Reserved Shared Datas

		public int UniqueID;   //< ヘッダーを指し示す数値
		public int ParentID;   //< 出現元のエネミーの数値
		public EnemyShotType Type;
		#endregion

		#region Indexerベースの値設定用メソッド

		/// <summary>
		/// 指定したインデックスの整数(32Bit)変数に値を格納します
		/// </summary>
		/// <param name="index">インデックス</param>
		/// <param name="value">格納する値</param>
		public void Set(int index, int value)
		{
			// Index 0, 1 and 2 map to UniqueID, ParentID and Type, with the int cast straight to
			// EnemyShotType. Any other index throws.
			switch (index)
			{
			case 0: UniqueID = value; break; 
			case 1: ParentID = value; break; 
			case 2: Type = (EnemyShotType)value; break; 
			default: throw new IndexOutOfRangeException();
			}
		}

		/// <summary>
		/// Mirrors Set, with GetInt(2) returning Type as its underlying int.
		/// </summary>
		public int GetInt(int index)
		{
			switch (index)
			{
			case 0: return UniqueID;
			case 1: return ParentID;
			case 2: return (int)Type;
			default: throw new IndexOutOfRangeException();
			}
		}

		/// <summary>
		/// 構造体のメモリ長を[DWORD]単位で返します
		/// </summary>
		public int NumDWORD { get { return 3; } }
		#endregion
	}

	
    /// <summary>
    /// 敵ショットの実体．
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct EnemyShot : IBlittable
    {
        /// <summary>
        /// UniqueID shares offset 0 with Int0 and Float0.
        /// </summary>
        [FieldOffset(00)] public int UniqueID;
        /// <summary>
        /// Age and Attack are two 16-bit halves of slot 1 at offsets 4 and 6, so Int1 holds both.
        /// On x86, Age 10 with Attack 3 makes Int1 read 3 × 65536 + 10 = 196618.
        /// </summary>
        [FieldOffset(04)] public ushort Age;
        [FieldOffset(06)] public ushort Attack;
        /// <summary>
        /// Position covers offsets 8 to 15, the same bytes as X, Y and slots 2 and 3.
        /// </summary>
        [FieldOffset(08)] public Vector2 Position;
		[FieldOffset(08)] public float X;
		[FieldOffset(12)] public float Y;
        /// <summary>
        /// Direction is slot 4 and Speed is slot 5.
        /// </summary>
        [FieldOffset(16)] public float Direction;
        [FieldOffset(20)] public float Speed;
        /// <summary>
        /// GhostOffsetAbsolute, GhostTargetID and GhostOffset are slots A, B and C. Slots 6 to 9
        /// and D have no named field and are free for Float6 to Float9 and FloatD, or the Int ones.
        /// </summary>
        [FieldOffset(40)] public bool GhostOffsetAbsolute;
        [FieldOffset(44)] public int GhostTargetID;
        [FieldOffset(48)] public int GhostOffset;

        #region Blittable Data

        /// <summary>
        /// The float view over all 14 slots; its bits are shared with the named fields and with
        /// Int0–IntD.
        /// </summary>
        [FieldOffset(00)] public float Float0;
        [FieldOffset(04)] public float Float1;
        [FieldOffset(08)] public float Float2;
        [FieldOffset(12)] public float Float3;
        [FieldOffset(16)] public float Float4;
        [FieldOffset(20)] public float Float5;
        [FieldOffset(24)] public float Float6;
        [FieldOffset(28)] public float Float7;
        [FieldOffset(32)] public float Float8;
        [FieldOffset(36)] public float Float9;
        [FieldOffset(40)] public float FloatA;
        [FieldOffset(44)] public float FloatB;
        [FieldOffset(48)] public float FloatC;
        [FieldOffset(52)] public float FloatD;
        #endregion

        #region Reserved Shared Datas

        /// <summary>
        /// The int view of the same slots, for example Int4 holds Direction's bits.
        /// </summary>
        [FieldOffset(00)] public int Int0;
        [FieldOffset(04)] public int Int1;
        [FieldOffset(08)] public int Int2;
        [FieldOffset(12)] public int Int3;
        [FieldOffset(16)] public int Int4;
        [FieldOffset(20)] public int Int5;
        [FieldOffset(24)] public int Int6;
        [FieldOffset(28)] public int Int7;
        [FieldOffset(32)] public int Int8;
        [FieldOffset(36)] public int Int9;
        [FieldOffset(40)] public int IntA;
        [FieldOffset(44)] public int IntB;
        [FieldOffset(48)] public int IntC;
        [FieldOffset(52)] public int IntD;
        #endregion
        #region Indexerベースの値設定用メソッド

        /// <summary>
        /// 指定したインデックスの浮動小数点(32Bit)変数に値を格納します
        /// </summary>
        /// <param name="index">インデックス</param>
        /// <param name="value">格納する値</param>
        public void Set(int index, float value)
        {
            // Index 0 to 13 selects Float0 to FloatD. Anything else throws
            // IndexOutOfRangeException.
            switch (index)
            {
            case 0: Float0 = value; break; 
            case 1: Float1 = value; break; 
            case 2: Float2 = value; break; 
            case 3: Float3 = value; break; 
            case 4: Float4 = value; break; 
            case 5: Float5 = value; break; 
            case 6: Float6 = value; break; 
            case 7: Float7 = value; break; 
            case 8: Float8 = value; break; 
            case 9: Float9 = value; break; 
            case 10: FloatA = value; break; 
            case 11: FloatB = value; break; 
            case 12: FloatC = value; break; 
            case 13: FloatD = value; break; 
            default: throw new IndexOutOfRangeException();
            }
        }

        /// <summary>
        /// Same index rule as Set(int, float), returning the slot read as a float.
        /// </summary>
        public float GetFloat(int index)
        {
            switch (index)
            {
            case 0: return Float0;
            case 1: return Float1;
            case 2: return Float2;
            case 3: return Float3;
            case 4: return Float4;
            case 5: return Float5;
            case 6: return Float6;
            case 7: return Float7;
            case 8: return Float8;
            case 9: return Float9;
            case 10: return FloatA;
            case 11: return FloatB;
            case 12: return FloatC;
            case 13: return FloatD;
            default: throw new IndexOutOfRangeException();
            }
        }

        /// <summary>
        /// Writes the integer view, so Set(4, value) replaces Direction's bits.
        /// </summary>
        public void Set(int index, int value)
        {
            switch (index)
            {
            case 0: Int0 = value; break; 
            case 1: Int1 = value; break; 
            case 2: Int2 = value; break; 
            case 3: Int3 = value; break; 
            case 4: Int4 = value; break; 
            case 5: Int5 = value; break; 
            case 6: Int6 = value; break; 
            case 7: Int7 = value; break; 
            case 8: Int8 = value; break; 
            case 9: Int9 = value; break; 
            case 10: IntA = value; break; 
            case 11: IntB = value; break; 
            case 12: IntC = value; break; 
            case 13: IntD = value; break; 
            default: throw new IndexOutOfRangeException();
            }
        }

        /// <summary>
        /// Same 0-to-13 rule, returning the slot read as an int.
        /// </summary>
        public int GetInt(int index)
        {
            switch (index)
            {
            case 0: return Int0;
            case 1: return Int1;
            case 2: return Int2;
            case 3: return Int3;
            case 4: return Int4;
            case 5: return Int5;
            case 6: return Int6;
            case 7: return Int7;
            case 8: return Int8;
            case 9: return Int9;
            case 10: return IntA;
            case 11: return IntB;
            case 12: return IntC;
            case 13: return IntD;
            default: throw new IndexOutOfRangeException();
            }
        }

        /// <summary>
        /// 構造体のメモリ長を[DWORD]単位で返します
        /// </summary>
        public int NumDWORD { get { return 14; } }
        #endregion

        /// <summary>
        /// A GhostTargetID of 0 marks a real shot; any other value makes it a ghost.
        /// </summary>
        public bool IsGhost { get { return GhostTargetID != 0; } }

        /// <summary>
        /// 速度ベクトルを取得または設定します（DirectionとSpeedから算出）
        /// </summary>
        public Vector2 Velocity
        {
            get
            {
                // Builds the vector from Direction and Speed through Util.RectVector.
                return Util.RectVector(Direction, Speed);
            }
            set
            {
                float speed = value.Length();
                // Direction is Atan2(X, Y) divided by π, so it is in units of π radians measured
                // from the +Y axis, between -1 and 1. For example, (0, 5) gives 0 and (5, 0) gives
                // 0.5.
                this.Direction = (float)(System.Math.Atan2(value.X, value.Y) / System.Math.PI);
                // Speed is the vector's length. A zero vector gives Speed 0 and Direction 0, since
                // Atan2(0, 0) returns 0.
                this.Speed = speed;
            }
        }
      }
}
