/*
 * Holds one background object's state as a fixed block of 14 32-bit slots. Named fields such as
 * UniqueID, Age, Position and Score lie over the same bytes as the indexed Float0–FloatD and
 * Int0–IntD views. Set, GetFloat and GetInt let generic code read and write any slot by number.
 * NumDWORD reports the block length as 14 DWORDs, which is 56 bytes. Because the views overlap,
 * writing a slot through one view changes what the named field and the other view read. Info looks
 * up per-type settings from the dispatcher's table.
 */
using System;
using System.Runtime.InteropServices;

using Microsoft.DirectX;

namespace Dorrilin.Historica
{
	/// <summary>
	///  背景オブジェクトの構造体
	/// </summary>
	[StructLayout(LayoutKind.Explicit)]
	public struct BackGround : IBlittable
	{
		/// <summary>
		/// UniqueID shares offset 0 with Float0 and Int0, so Set(0, ...) of either kind overwrites
		/// this ID.
		/// </summary>
		[FieldOffset(00)] public int UniqueID;
        /// <summary>
        /// Type starts at offset 4, the start of slot 1 (Int1/Float1), so writes to index 1 reach
        /// it.
        /// </summary>
        [FieldOffset(04)] public BackGroundType Type;
		[FieldOffset(08)] public int Age;
		/// <summary>
		/// Position spans offsets 12 to 19, the same memory as X and Y below and as slots 3 and 4,
		/// so setting Position updates X and Y and the reverse.
		/// </summary>
		[FieldOffset(12)] public Vector2 Position;
		[FieldOffset(12)] public float X;
		[FieldOffset(16)] public float Y;
		/// <summary>
		/// Progress is slot 5 at offset 20, and offset 24 (slot 6) has no named field here.
		/// </summary>
		[FieldOffset(20)] public float Progress;
        /// <summary>
        /// Score is slot 7 at offset 28, TotalScore is slot 9 at 36, and DamagedEnemy and
        /// DamagedEnemyShot are slots B and C at 44 and 48. Slots 8 (offset 32), A (40) and D (52)
        /// carry no name.
        /// </summary>
        [FieldOffset(28)] public int Score;
        [FieldOffset(36)] public int TotalScore;
        [FieldOffset(44)] public int DamagedEnemy;
        [FieldOffset(48)] public int DamagedEnemyShot;

		#region Blittable Data
		/// <summary>
		/// Float0 to FloatD cover offsets 0 to 52 in 4-byte steps and reinterpret the bits of the
		/// named fields and of Int0 to IntD. Reading FloatN after writing IntN gives the same bits
		/// read as a float, not a converted number.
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
		/// Int0 to IntD are the integer view of the same 14 slots, so for example Int2 is Age and
		/// Int7 is Score.
		/// </summary>
		[FieldOffset(0)] public int Int0;
		[FieldOffset(4)] public int Int1;
		[FieldOffset(8)] public int Int2;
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

        #region IBlittable メンバ

		/// <summary>
		/// BackGroundInfo属性を取得します
		/// </summary>
		public BackGroundInfoAttribute Info
        {
            // Looked up by Type among the registered background classes; null when none has it.
            get { BackGroundInfoAttribute info; BackGroundDispatcher.BackGroundInfoMapper.TryGetValue(Type, out info); return info; }
        }

		/// <summary>
		/// 指定したインデックスの浮動小数点変数に値を格納します
		/// </summary>
		/// <param name="index">インデックス</param>
		/// <param name="value">格納する値</param>
		public void Set(int index, float value)
        {
            // Index 0 to 13 selects Float0 to FloatD. Any other index, including negatives and 14,
            // throws IndexOutOfRangeException and leaves the struct unchanged.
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
		/// 指定したインデックスの浮動小数点変数を取得します
		/// </summary>
		/// <param name="index">インデックス</param>
		/// <returns>値</returns>
		public float GetFloat(int index)
        {
            // Reads the slot as a float under the same 0-to-13 rule. GetFloat(3) and GetFloat(4)
            // return X and Y.
            switch (index)
            {
            case 0: return Float0;
            case 1: return Float1;
            case 2: return Float2;
            case 3: return Float3;
            case 4: return Float4;
            case 5: return  Float5;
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
		/// Integer counterpart of Set(int, float). Because the slots overlap, Set(7, 500) makes
		/// Score 500, while Set(7, 500f) stores the float's bit pattern in Score instead.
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
		/// Reads a slot as an int under the same range rule, so GetInt(0) returns UniqueID and
		/// GetInt(2) returns Age.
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
            case 5: return  Int5;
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
	}

}
