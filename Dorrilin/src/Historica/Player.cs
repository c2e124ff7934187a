/*
 * Lays out one player's state as a fixed 96-byte block that can be read either through named
 * fields or as 24 numbered slots. Explicit offsets make the named fields, Float0..Float17 and
 * Int0..Int17 share the same memory. Set, GetFloat and GetInt therefore map index i to byte offset
 * 4*i and reinterpret whatever named field lives there. NumDWORD reports that slot count, and
 * UpdateTo copies a subset of gameplay fields from another player.
 */
using Microsoft.DirectX;
using System;
using System.Runtime.InteropServices;

namespace Dorrilin.Historica
{
    /// <summary>
    /// The explicit layout is what lets the three views overlap; moving any FieldOffset changes
    /// which numbered slot a named field occupies.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct Player : IBlittable
    {
        #region フィールド定義

        /// <summary>
        /// UniqueID shares offset 0 with Float0 and Int0, so Set(0, ...) overwrites the ID.
        /// </summary>
        [FieldOffset(0)]
        public int UniqueID;
        [FieldOffset(4)]
        public PlayerType Type;

        /// <summary>
        /// Age takes offset 8. The word at offset 12 has no named field and is reachable only as
        /// slot 3.
        /// </summary>
        [FieldOffset(8)]
        public int Age;

        /// <summary>
        /// Position spans offsets 16 to 23, and X and Y alias its two components, so writing either
        /// view updates the other; these are slots 4 and 5.
        /// </summary>
        [FieldOffset(16)]
        public Vector2 Position;
        [FieldOffset(16)]
        public float X;
        [FieldOffset(20)]
        public float Y;

        [FieldOffset(24)]
        public float Life;

        [FieldOffset(28)]
        public float Damage;
        
        [FieldOffset(32)]
        public float ShieldRotation;
        /// <summary>
        /// This bool sits in word 9; GetInt(9) or GetFloat(9) reads the whole word that contains it
        /// rather than a converted value.
        /// </summary>
        [FieldOffset(36)]
        public bool InReverse;
        [FieldOffset(40)]
        public float LifeChange;
        [FieldOffset(44)]
        public int Invincible;
        
        [FieldOffset(48)]
        public float ShotDir;
        /// <summary>
        /// Slots 14 to 20 (offsets 56 to 83) have no named field and are reachable only through the
        /// numbered views.
        /// </summary>
        [FieldOffset(52)]
        public int ShieldMode;
        
        /// <summary>
        /// GhostTargetID, GhostOffsetAbsolute and GhostOffset are slots 21 to 23; IsGhost tests
        /// whether GhostTargetID is nonzero.
        /// </summary>
        [FieldOffset(84)]
        public int GhostTargetID;
        [FieldOffset(88)]
        public bool GhostOffsetAbsolute;
        [FieldOffset(92)]
        public int GhostOffset;

        /// <summary>
        /// Float0 begins the float view of the same 96 bytes. Names past 9 continue in hexadecimal,
        /// so FloatA is slot 10 and Float10 is slot 16.
        /// </summary>
        [FieldOffset(0)]
        public float Float0;
        #endregion
        #region LocalVariables
        [FieldOffset(4)]
        public float Float1;
        [FieldOffset(8)]
        public float Float2;
        [FieldOffset(12)]
        public float Float3;
        [FieldOffset(16)]
        public float Float4;
        [FieldOffset(20)]
        public float Float5;
        [FieldOffset(24)]
        public float Float6;
        [FieldOffset(28)]
        public float Float7;
        [FieldOffset(32)]
        public float Float8;
        [FieldOffset(36)]
        public float Float9;
        [FieldOffset(40)]
        public float FloatA;
        [FieldOffset(44)]
        public float FloatB;
        [FieldOffset(48)]
        public float FloatC;
        [FieldOffset(52)]
        public float FloatD;
        [FieldOffset(56)]
        public float FloatE;
        [FieldOffset(60)]
        public float FloatF;
        [FieldOffset(64)]
        public float Float10;
        [FieldOffset(68)]
        public float Float11;
        [FieldOffset(72)]
        public float Float12;
        [FieldOffset(76)]
        public float Float13;
        [FieldOffset(80)]
        public float Float14;
        [FieldOffset(84)]
        public float Float15;
        [FieldOffset(88)]
        public float Float16;
        [FieldOffset(92)]
        public float Float17;

        #endregion
        #region LocalVariables
        /// <summary>
        /// The int view reinterprets the same bits. For example, Int4 holds the bit pattern of X,
        /// not X rounded to an integer.
        /// </summary>
        [FieldOffset(0)]
        public int Int0;
        [FieldOffset(4)]
        public int Int1;
        [FieldOffset(8)]
        public int Int2;
        [FieldOffset(12)]
        public int Int3;
        [FieldOffset(16)]
        public int Int4;
        [FieldOffset(20)]
        public int Int5;
        [FieldOffset(24)]
        public int Int6;
        [FieldOffset(28)]
        public int Int7;
        [FieldOffset(32)]
        public int Int8;
        [FieldOffset(36)]
        public int Int9;
        [FieldOffset(40)]
        public int IntA;
        [FieldOffset(44)]
        public int IntB;
        [FieldOffset(48)]
        public int IntC;
        [FieldOffset(52)]
        public int IntD;
        [FieldOffset(56)]
        public int IntE;
        [FieldOffset(60)]
        public int IntF;
        [FieldOffset(64)]
        public int Int10;
        [FieldOffset(68)]
        public int Int11;
        [FieldOffset(72)]
        public int Int12;
        [FieldOffset(76)]
        public int Int13;
        [FieldOffset(80)]
        public int Int14;
        [FieldOffset(84)]
        public int Int15;
        [FieldOffset(88)]
        public int Int16;
        [FieldOffset(92)]
        public int Int17;
        #endregion

        public bool IsGhost { get { return GhostTargetID != 0; } }

        /// <summary>
        /// Writes a float into slot index 0 to 23. For example, Set(21, 1f) lands on offset 84 and
        /// leaves GhostTargetID holding the float's nonzero bit pattern, so IsGhost becomes true.
        /// Any other index throws IndexOutOfRangeException.
        /// </summary>
        public void Set(int index, float value)
        {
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
                case 14: FloatE = value; break;
                case 15: FloatF = value; break;
                case 16: Float10 = value; break;
                case 17: Float11 = value; break;
                case 18: Float12 = value; break;
                case 19: Float13 = value; break;
                case 20: Float14 = value; break;
                case 21: Float15 = value; break;
                case 22: Float16 = value; break;
                case 23: Float17 = value; break;
                default: throw new IndexOutOfRangeException();
            }
        }
        /// <summary>
        /// Reads a slot as a float using the same index-to-field table as Set. For example,
        /// GetFloat(5) returns Y.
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
                case 14: return FloatE;
                case 15: return FloatF;
                case 16: return Float10;
                case 17: return Float11;
                case 18: return Float12;
                case 19: return Float13;
                case 20: return Float14;
                case 21: return Float15;
                case 22: return Float16;
                case 23: return Float17;
                default: throw new IndexOutOfRangeException();
            }
        }
        /// <summary>
        /// The overload is chosen by argument type, so Set(2, 5) writes Int2 (Age) while Set(2, 5f)
        /// writes Float2 over the same word.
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
                case 14: IntE = value; break;
                case 15: IntF = value; break;
                case 16: Int10 = value; break;
                case 17: Int11 = value; break;
                case 18: Int12 = value; break;
                case 19: Int13 = value; break;
                case 20: Int14 = value; break;
                case 21: Int15 = value; break;
                case 22: Int16 = value; break;
                case 23: Int17 = value; break;
                default: throw new IndexOutOfRangeException();
            }
        }
        /// <summary>
        /// Mirror of GetFloat for the int view; an index outside 0 to 23 throws.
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
                case 14: return IntE;
                case 15: return IntF;
                case 16: return Int10;
                case 17: return Int11;
                case 18: return Int12;
                case 19: return Int13;
                case 20: return Int14;
                case 21: return Int15;
                case 22: return Int16;
                case 23: return Int17;
                default: throw new IndexOutOfRangeException();
            }
        }

        /// <summary>
        /// Fixed at 24, the count of four-byte slots from offset 0 through 95.
        /// </summary>
        public int NumDWORD
        {
            get { return 24; }
        }

        /// <summary>
        /// Copies type, age, position, invincibility, damage, shot direction and shield mode from
        /// target. UniqueID, Life, LifeChange, ShieldRotation, InReverse and the ghost fields keep
        /// their values. As a struct method, it changes only the copy it is called on.
        /// </summary>
        public void UpdateTo(Player target)
        {
            Type = target.Type;
            Age = target.Age;
            Position = target.Position;
            Invincible = target.Invincible;
            Damage = target.Damage;
            ShotDir = target.ShotDir;
            ShieldMode = target.ShieldMode;
        }
    }
}
