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
		/// <summary>
		/// There is no AttributeUsage, so the defaults apply. GetAttribute still ignores inherited
		/// attributes and returns null when there is none.
		/// </summary>
		public readonly EnemyShotType Type;
		public readonly string Name;
		public readonly string ShapeName;

		public EnemyShotInfoAttribute(EnemyShotType Type, string ShapeName)
		{
			this.Type = Type;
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

		/// <summary>
		/// Three DWORDs; Set and GetInt use indices 0 to 2, with Type stored as its int value.
		/// </summary>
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
			switch (index)
			{
			case 0: UniqueID = (int)value; break; 
			case 1: ParentID = (int)value; break; 
			case 2: Type = (EnemyShotType)value; break; 
			default: throw new IndexOutOfRangeException();
			}
		}

		public int GetInt(int index)
		{
			switch (index)
			{
			case 0: return (int)UniqueID;
			case 1: return (int)ParentID;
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
        [FieldOffset(00)] public int UniqueID;
        /// <summary>
        /// Age and Attack share slot 1 as its two 16-bit halves.
        /// </summary>
        [FieldOffset(04)] public ushort Age;
        [FieldOffset(06)] public ushort Attack;
        [FieldOffset(08)] public Vector2 Position;
		[FieldOffset(08)] public float X;
		[FieldOffset(12)] public float Y;
        [FieldOffset(16)] public float Direction;
        [FieldOffset(20)] public float Speed;
        /// <summary>
        /// IsGhost occupies slot 6. Slots 7 to 13 have no named field and are free for Float7 to
        /// FloatD or Int7 to IntD.
        /// </summary>
        [FieldOffset(24)] public bool IsGhost;

        #region Blittable Data

        /// <summary>
        /// Slot n sits at byte n*4, shared with the named fields above. For example, Float2 is X
        /// and Float5 is Speed.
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
            // Valid indices are 0 to 13; anything else throws IndexOutOfRangeException.
            switch (index)
            {
            case 0: Float0 = (float)value; break; 
            case 1: Float1 = (float)value; break; 
            case 2: Float2 = (float)value; break; 
            case 3: Float3 = (float)value; break; 
            case 4: Float4 = (float)value; break; 
            case 5: Float5 = (float)value; break; 
            case 6: Float6 = (float)value; break; 
            case 7: Float7 = (float)value; break; 
            case 8: Float8 = (float)value; break; 
            case 9: Float9 = (float)value; break; 
            case 10: FloatA = (float)value; break; 
            case 11: FloatB = (float)value; break; 
            case 12: FloatC = (float)value; break; 
            case 13: FloatD = (float)value; break; 
            default: throw new IndexOutOfRangeException();
            }
        }

        public float GetFloat(int index)
        {
            switch (index)
            {
            case 0: return (float)Float0;
            case 1: return (float)Float1;
            case 2: return (float)Float2;
            case 3: return (float)Float3;
            case 4: return (float)Float4;
            case 5: return (float) Float5;
            case 6: return (float)Float6;
            case 7: return (float)Float7;
            case 8: return (float)Float8;
            case 9: return (float)Float9;
            case 10: return (float)FloatA;
            case 11: return (float)FloatB;
            case 12: return (float)FloatC;
            case 13: return (float)FloatD;
            default: throw new IndexOutOfRangeException();
            }
        }

        /// <summary>
        /// Writes raw int bits into the same slot as the float overload.
        /// </summary>
        public void Set(int index, int value)
        {
            switch (index)
            {
            case 0: Int0 = (int)value; break; 
            case 1: Int1 = (int)value; break; 
            case 2: Int2 = (int)value; break; 
            case 3: Int3 = (int)value; break; 
            case 4: Int4 = (int)value; break; 
            case 5: Int5 = (int)value; break; 
            case 6: Int6 = (int)value; break; 
            case 7: Int7 = (int)value; break; 
            case 8: Int8 = (int)value; break; 
            case 9: Int9 = (int)value; break; 
            case 10: IntA = (int)value; break; 
            case 11: IntB = (int)value; break; 
            case 12: IntC = (int)value; break; 
            case 13: IntD = (int)value; break; 
            default: throw new IndexOutOfRangeException();
            }
        }

        public int GetInt(int index)
        {
            switch (index)
            {
            case 0: return (int)Int0;
            case 1: return (int)Int1;
            case 2: return (int)Int2;
            case 3: return (int)Int3;
            case 4: return (int)Int4;
            case 5: return (int) Int5;
            case 6: return (int)Int6;
            case 7: return (int)Int7;
            case 8: return (int)Int8;
            case 9: return (int)Int9;
            case 10: return (int)IntA;
            case 11: return (int)IntB;
            case 12: return (int)IntC;
            case 13: return (int)IntD;
            default: throw new IndexOutOfRangeException();
            }
        }

        /// <summary>
        /// 構造体のメモリ長を[DWORD]単位で返します
        /// </summary>
        public int NumDWORD { get { return 14; } }
        #endregion

        /// <summary>
        /// 速度ベクトルを取得または設定します（DirectionとSpeedから算出）
        /// </summary>
        public Vector2 Velocity
        {
            get
            {
                return Util.RectVector(Direction, Speed);
            }
            set
            {
                float speed = value.Length();
                // Atan2 takes X first, so the angle is measured from +Y in units of π: (1,0) gives
                // 0.5 and (0,-1) gives 1. A zero vector gives Direction 0.
                this.Direction = (float)(System.Math.Atan2(value.X, value.Y) / System.Math.PI);
                this.Speed = speed;
            }
        }
      }


	public abstract class EnemyShotHelper : HelperBase
	{
		public EnemyShot _enemyShot;

		protected override ObjectType ObjectType
		{
			get { return ObjectType.EnemyShot; }
		}
			
		/// <summary>
		/// この弾のヘッダ
		/// </summary>
		public EnemyShotHeader _header
		{
			get
			{
				// UniqueID must be a valid index into the header table. The result is a struct
				// copy, so changes to it are lost.
				return Stage._EnemyShotHeaders[_enemyShot.UniqueID];
			}
		}

		protected override int GetUniqueID()
        {
            return UniqueID;
        }

        /// <summary>
        /// ショットのタイプ
        /// </summary>
        protected EnemyShotType Type
        {
            get { return _header.Type; }
        }

        /// <summary>
        /// ユニークID
        /// </summary>
        public int UniqueID { get { return _enemyShot.UniqueID; } protected set { _enemyShot.UniqueID = value; } }

        /// <summary>
        /// 位置．アクセサ Xの
        /// </summary>
        protected float X { get { return _enemyShot.X; } set { _enemyShot.X = value; } }

        /// <summary>
        /// 位置．アクセサ Yの
        /// </summary>
        protected float Y { get { return _enemyShot.Y; } set { _enemyShot.Y = value; } }

        /// <summary>
        /// 速度ベクトルの方向
        /// </summary>
        protected float Direction { get { return _enemyShot.Direction; } set { _enemyShot.Direction = value; } }

        /// <summary>
        /// 速度ベクトルの長さ（進行スピード）
        /// </summary>
        protected float Speed { get { return _enemyShot.Speed; } set { _enemyShot.Speed = value; } }


        /// <summary>
        /// 位置
        /// </summary>
        protected Vector2 Position { get { return new Vector2(X, Y); } set { _enemyShot.Position = value; } }

        /// <summary>
        /// 速度ベクトル
        /// </summary>
        protected Vector2 Velocity { get { return _enemyShot.Velocity; } set { _enemyShot.Velocity = value; } }

        /// <summary>
        /// インスタンスの寿命（フレーム数）
        /// </summary>
        protected int Age { get { return _enemyShot.Age; } set { _enemyShot.Age = (ushort)value; } }
		/// <summary>
		/// 攻撃力
		/// </summary>
		protected ushort Attack { get { return _enemyShot.Attack; } set { _enemyShot.Attack = value; } }

		/// <summary>
		/// この弾が自機誘導ショットかどうか
		/// </summary>
		protected bool IsGhost { get { return _enemyShot.IsGhost; } set { _enemyShot.IsGhost = value; } }

        /// <summary>
        ///  インスタンスが引き続き存在するかどうかを判断し、操作します
        /// </summary>
        /// <param name="shot"></param>
        public void CallbackCommit(ref EnemyShot shot)
        {
            // Nothing is written back to shot. ContinueExisting does nothing here, and only the
            // drop results run Destruct.
            _enemyShot = shot;

            switch (Commit())
            {
            case CommitResult.DropByCrash:
            case CommitResult.DropByEscape:
                Destruct();
                break;
            }
        }
		/// <summary>
		/// 引き続き当ショットが存在するかどうかを返します。継承したクラスで記述してください。
		/// </summary>
		public virtual CommitResult Commit()
		{
			// A subclass that does not override this is dropped as crashed at its first commit.
			return CommitResult.DropByCrash;
		}

		/// <summary>
		///  この抽象メソッドを継承したクラスは、ステージ中に出現した1フレーム毎に更新を行わなければなりません.
		/// </summary>
		public new abstract void Update();

        /// <summary>
        /// LoopIndex is valid only during Update and goes back to -1 afterwards.
        /// </summary>
        public void CallbackUpdate(ref EnemyShot shot, int index)
        {
			LoopIndex = index;
            _enemyShot = shot;
            // Age is raised before Update; it wraps to 0 after 65535.
            Age += 1;
            Update();
            shot = _enemyShot;
			LoopIndex = -1;
        }

        public void CallbackConstruct(ref EnemyShot shot)
        {
            // EnemyShot is a struct, so the copy must be written back or Construct's changes are
            // lost.
            _enemyShot = shot;
            Construct();
            shot = _enemyShot;
        }

		/// <summary>
		///  このインスタンスがステージ中に出現し、行動を開始した時に呼ばれます
		/// </summary>
        public virtual void Construct() { }

        public void CallbackDestruct(ref EnemyShot shot)
        {
            _enemyShot = shot;
            Destruct();
            shot = _enemyShot;
        }

		/// <summary>
		/// このインスタンスがステージ中から消えた時に呼ばれます
		/// </summary>
		public virtual void Destruct() { }

		/// <summary>
		/// 敵ショットが持つコリジョンを登録する。すべて継承したクラスで記述してください。
		/// </summary>
		public abstract void SetCollision();

		public void CallbackSetCollision(ref EnemyShot shot, int index)
        {
			LoopIndex = index;
            _enemyShot = shot;
            SetCollision();
			LoopIndex = -1;
        }

        /// <summary>
		/// 敵ショットの画面への描画方法を記述してください
        /// </summary>
		public abstract void Draw(ShapeRenderer sr);

        public void CallbackDraw(ref EnemyShot shot, Shape shape)
        {
            // Drawing works on a copy and never writes back into shot.
            _enemyShot = shot;
            Draw(shape.Renderer);
        }

		public bool InScreen(float xmargin, float ymargin)
		{
			const float LeftPos = 0.0f;
			float RightPos = GameHelper.ScreenSize.X;
			float TopPos = 0.0f;
			float BottomPos = 0.0f;

            // Horizontal bounds are 0 to ScreenSize.X, widened by xmargin on each side.
            return Util.IsInRange(LeftPos - xmargin, X, RightPos + xmargin) && Util.IsInRange(TopPos - ymargin, Y, BottomPos + ymargin);
		}
	}
}
