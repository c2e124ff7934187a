/*
 * Declares the player's shot data and the base class that runs per-type shot behavior.
 * PlayerShotInfoAttribute tags a shot class with its type and shape file. PlayerShotHeader holds
 * the ID, parent ID and type. PlayerShot is the body, 13 overlapping 32-bit slots whose named
 * fields share bytes with Float0–FloatC and Int0–IntC. PlayerShotHelper works on one shot at a
 * time: each Callback method copies the given struct into _playerShot and calls the overridable
 * step. Construct, Update and Destruct copy the result back, so subclasses change the shot through
 * the protected properties.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.DirectX;

namespace Dorrilin.Historica
{
    /// <summary>
    /// Only one tag is allowed per class. Inherited = true matters only to lookups that ask for
    /// inherited attributes, and GetAttribute below passes false.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public sealed class PlayerShotInfoAttribute : Attribute
    {
        public readonly PlayerShotType Type;
        public readonly string Name;
        public readonly string ShapeName;

        public PlayerShotInfoAttribute(PlayerShotType Type, string ShapeName)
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
        public static PlayerShotInfoAttribute GetAttribute(System.Type t)
        {
            // Returns null when t itself carries no PlayerShotInfoAttribute.
            object[] attribute = t.GetCustomAttributes(typeof(PlayerShotInfoAttribute), false);
            if (attribute.Length <= 0) { return null; }
            return attribute[0] as PlayerShotInfoAttribute;
        }
    }

    /// <summary>
    /// 自機ショットのヘッダ．
    /// </summary>
    public struct PlayerShotHeader : IBlittable
	{
		public int UniqueID;   //< ヘッダーを指し示す数値
		public int ParentID;   //< 出現元のエネミーの数値
		public PlayerShotType Type;
		
        #region Indexerベースの値設定用メソッド

        /// <summary>
        /// 指定したインデックスの整数(32Bit)変数に値を格納します
        /// </summary>
        /// <param name="index">インデックス</param>
        /// <param name="value">格納する値</param>
        public void Set(int index, int value)
        {
            // Index 0, 1 and 2 map to UniqueID, ParentID and Type, with the int cast straight to
            // PlayerShotType. Any other index throws.
            switch (index)
            {
			case 0: UniqueID = value; break; 
			case 1: ParentID = value; break; 
			case 2: Type = (PlayerShotType)value; break; 
			default: throw new IndexOutOfRangeException();
            }
        }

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
	///  自機ショットの実体．
	/// </summary>
	[StructLayout(LayoutKind.Explicit)]
	public struct PlayerShot : IBlittable
	{
		/// <summary>
		/// Same layout as EnemyShot for slots 0 to 5: ID, packed 16-bit Age and Attack,
		/// Position/X/Y, Direction and Speed.
		/// </summary>
		[FieldOffset(00)] public int UniqueID;
        [FieldOffset(04)] public ushort Age;
        [FieldOffset(06)] public ushort Attack;
        [FieldOffset(08)] public Vector2 Position;
		[FieldOffset(08)] public float X;
		[FieldOffset(12)] public float Y;
        [FieldOffset(16)] public float Direction;
        [FieldOffset(20)] public float Speed;

        /// <summary>
        /// IsFromGhost takes slot 6 at offset 24, so Float6 and Int6 overwrite it.
        /// </summary>
        [FieldOffset(24)] public bool IsFromGhost;
		/// <summary>
		/// The ghost fields use slots A, B and C (offsets 40, 44, 48). Slots 7, 8 and 9 have no
		/// named field.
		/// </summary>
		[FieldOffset(40)] public bool GhostOffsetAbsolute;
		[FieldOffset(44)] public int GhostTargetID;
        [FieldOffset(48)] public int GhostOffset;

		#region Blittable Data

		/// <summary>
		/// This struct has only 13 slots, ending at FloatC, which matches NumDWORD 13 (52 bytes).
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
		#endregion

		#region Reserved Shared Datas
		/// <summary>
		/// The int view stops at IntC as well, so index 13 is out of range here.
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
		#endregion

		#region Indexerベースの値設定用メソッド

		/// <summary>
		/// 指定したインデックスの浮動小数点(32Bit)変数に値を格納します
		/// </summary>
		/// <param name="index">インデックス</param>
		/// <param name="value">格納する値</param>
		public void Set(int index, float value)
		{
			// Valid indices are 0 to 12. Unlike EnemyShot, 13 throws.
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
			default: throw new IndexOutOfRangeException();
			}
		}

		public float GetFloat(int index)
		{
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
			default: throw new IndexOutOfRangeException();
			}
		}

		/// <summary>
		/// Same 0-to-12 rule for the int view, so Set(11, n) changes GhostTargetID and thereby
		/// IsGhost.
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
			default: throw new IndexOutOfRangeException();
			}
		}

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
			default: throw new IndexOutOfRangeException();
			}
		}

		/// <summary>
		/// 構造体のメモリ長を[DWORD]単位で返します
		/// </summary>
		public int NumDWORD { get { return 13; } }
		#endregion

		/// <summary>
		/// 当弾が誘導ショットかどうか
		/// </summary>
		public bool IsGhost
		{
			get
			{
				return GhostTargetID != 0;
			}
		}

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
				// Same conversion as EnemyShot.Velocity: (5, 0) gives Direction 0.5 and Speed 5.
				this.Direction = (float)(System.Math.Atan2(value.X, value.Y) / System.Math.PI);
				this.Speed = speed;
			}
		}
	}

	/// <summary>
	/// Base class for per-type player shot behavior. Callers pass a shot by ref to a Callback
	/// method, which runs the subclass step on the shared working copy.
	/// </summary>
	public abstract class PlayerShotHelper : HelperBase
	{
		/// <summary>
		/// The working copy holds whichever shot the last callback loaded, so the protected
		/// properties only refer to a given shot while a callback for it is running.
		/// </summary>
		public PlayerShot _playerShot;

		/// <summary>
		/// この弾のヘッダ
		/// </summary>
		public PlayerShotHeader Header
		{
			get
			{
				// The header is looked up in Stage._PlayerShotHeaders by the shot's UniqueID, so
				// that entry must exist before Header or Type is read.
				return Stage._PlayerShotHeaders[_playerShot.UniqueID];
			}
		}

		#region HelperBase メンバ

		/// <summary>
		/// Identifies these helpers as player shots to HelperBase.
		/// </summary>
		protected override ObjectType ObjectType
		{
			get { return ObjectType.PlayerShot; }
		}

		/// <summary>
		/// Returns the ID of the shot currently loaded in the working copy.
		/// </summary>
		protected override int GetUniqueID()
        {
            return UniqueID;
        }

        #endregion

        /// <summary>
        /// ショットのタイプ
        /// </summary>
        protected PlayerShotType Type
        {
            // Reads through Header on every access instead of storing the type on the shot.
            get { return Header.Type; }
        }

        /// <summary>
        /// ユニークID
        /// </summary>
        public int UniqueID { get { return _playerShot.UniqueID; } protected set { _playerShot.UniqueID = value; } }

		/// <summary>
		/// 位置．アクセサ Xの
		/// </summary>
		protected float X { get { return _playerShot.X; } set { _playerShot.X = value; } }

		/// <summary>
		/// 位置．アクセサ Yの
		/// </summary>
		protected float Y { get { return _playerShot.Y; } set { _playerShot.Y = value; } }

		/// <summary>
		/// 速度ベクトルの方向
		/// </summary>
		protected float Direction { get { return _playerShot.Direction; } set { _playerShot.Direction = value; } }

		/// <summary>
		/// 速度ベクトルの長さ（進行スピード）
		/// </summary>
		protected float Speed { get { return _playerShot.Speed; } set { _playerShot.Speed = value; } }

		/// <summary>
		/// 位置
		/// </summary>
		protected Vector2 Position { get { return new Vector2(X, Y); } set { _playerShot.Position = value; } }

		/// <summary>
		/// 速度ベクトル
		/// </summary>
		protected Vector2 Velocity { get { return _playerShot.Velocity; } set { _playerShot.Velocity = value; } }

		/// <summary>
		/// インスタンスの寿命（フレーム数）
		/// </summary>
		protected int Age { get { return _playerShot.Age; } set { _playerShot.Age = (ushort)value; } }
		/// <summary>
		/// ショットの攻撃力（ダメージ）
		/// </summary>
		protected ushort Attack { get { return _playerShot.Attack; } set { _playerShot.Attack = value; } }

		/// <summary>
		/// 当弾が誘導弾から発射されたものかどうか
		/// </summary>
		protected bool IsFromGhost { get { return _playerShot.IsFromGhost; } set { _playerShot.IsFromGhost = value;  } }

		/// <summary>
		/// 当弾が誘導ショットかどうか
		/// </summary>
		public bool IsGhost { get { return _playerShot.IsGhost; } }

		/// <summary>
		/// 誘導対象のユニークID
		/// （0以外ならIsGhost）
		/// </summary>
		public int GhostTargetID { get { return _playerShot.GhostTargetID; } }

		/// <summary>
		/// 誘導のオフセットを絶対値として扱うかどうか
		/// </summary>
		public bool GhostOffsetAbsolute { get { return _playerShot.GhostOffsetAbsolute; } }

		/// <summary>
		/// 誘導のオフセット
		/// </summary>
		public int GhostOffset { get { return _playerShot.GhostOffset; } }

		/// <summary>
		///  出現時に呼び出されます
		/// </summary>
		/// <param name="shot"></param>
		public void CallbackConstruct(ref PlayerShot shot)
        {
            // Construct runs on the copy and the copy is written back, so fields set there reach
            // the caller's shot.
            _playerShot = shot;
            Construct();
            shot = _playerShot;
        }

		/// <summary>
		///  このインスタンスがステージ中に出現し、行動を開始した時に呼ばれます
		/// </summary>
		public virtual void Construct() { }

		/// <summary>
		///  この抽象メソッドを継承したクラスは、ステージ中に出現した1フレーム毎に更新を行わなければなりません.
		/// </summary>
		public abstract void Update();

		public void CallbackUpdate(ref PlayerShot shot, int index)
		{
			_playerShot = shot;
			// Age rises before Update, so a shot created with Age 0 first updates with Age 1. Age
			// is stored as ushort, so it wraps past 65535.
			Age += 1;
			Update();
			shot = _playerShot;
		}

		public void CallbackDestruct(ref PlayerShot shot)
		{
			// Destruct may change the copy, and the change is written back to shot.
			_playerShot = shot;
			Destruct();
			shot = _playerShot;
		}

		/// <summary>
		/// このインスタンスがステージ中から消えた時に呼ばれます
		/// </summary>
		public virtual void Destruct() { }

        /// <summary>
        ///  自機ショットが引き続き存在するかどうかを判断し、操作します。
        /// </summary>
        /// <param name="shot"></param>
        public void CallbackCommit(ref PlayerShot shot)
        {
            // Unlike the other callbacks, this one doesn't write the copy back to shot. On
            // ContinueExisting it hands the copy to GameHelper.Next instead.
            _playerShot = shot;

            switch (Commit())
            {
            case CommitResult.ContinueExisting:
                GameHelper.Next(ref _playerShot);
                break;

            // Both drop results call Destruct on the copy, and any other result does nothing.
            case CommitResult.DropByCrash:
            case CommitResult.DropByEscape:
                Destruct();
                break;
            }
        }

        /// <summary>
		///  この抽象メソッドを継承したクラスは処理を条件に合わせて分岐させ、引き続き当ショットが存在するかどうかの判断を1フレーム毎に通知しなければなりません
		/// </summary>
        public abstract CommitResult Commit();

		/// <summary>
		/// この弾の当時受けるべきコリジョンの登録を行います。
		/// </summary>
		public abstract void SetCollision();

		public void CallbackSetCollision(ref PlayerShot shot, int index)
        {
			// LoopIndex holds the shot's index only while SetCollision runs and goes back to -1
			// afterwards. The copy is not written back.
			LoopIndex = index;
            _playerShot = shot;
            SetCollision();
			LoopIndex = -1;
        }

		/// <summary>
		/// 当弾が誘導ショットの場合に、適切な位置ベクトルと速度ベクトルを設定する。内部から呼ばれます
		/// </summary>
		protected bool UpdateGhost()
		{
			// Returns false for a shot that isn't a ghost, or when GameHelper.QueryGhostTargetInfo
			// reports no target. Otherwise the shot takes its target's position and velocity.
			if (!IsGhost) { return false; }

			PlayerShot target;
			if (!GameHelper.QueryGhostTargetInfo(out target, ref _playerShot))
				return false;
			_playerShot.Position = target.Position;
			// The target's velocity goes through the vector setter, so Direction and Speed are
			// recomputed from Atan2 and length rather than copied.
			_playerShot.Velocity = target.Velocity;
			return true;
		}
		/// <summary>
		/// 弾の画面への描画方法を記述する。
		/// </summary>
		public abstract void Draw(ShapeRenderer sr);

        public void CallbackDraw(ref PlayerShot shot, Shape shape)
        {
            // Only loads the copy, so changes made inside Draw don't reach shot.
            _playerShot = shot;
            Draw(shape.Renderer);
        }

		/// <summary>
		/// 画面の範囲内かどうかを取得
		/// </summary>
		protected bool InScreen()
		{
			// Uses a default margin of 100.
			return InScreen(100.0f);
		}

		/// <summary>
		/// 画面の範囲内かどうかを取得（その他のマージンを指定できる）
		/// </summary>
		protected bool InScreen(float margin)
		{
			// Horizontally the shot counts as inside from -margin to ScreenSize.X + margin.
			float LeftPos = -margin;
			float RightPos = GameHelper.ScreenSize.X + margin;
			// The top edge moves up by DisplayOffset. The range spans two screen heights plus both
			// margins. For example, with ScreenSize.Y 1600, margin 100 and DisplayOffset 0, Y may
			// run from -100 to 3300.
			float TopPos = -margin - GameHelper.GetStage().DisplayOffset;
			float BottomPos = TopPos + GameHelper.ScreenSize.Y * 2.0f + margin * 2.0f;

			return Util.IsInRange(LeftPos, X, RightPos) && Util.IsInRange(TopPos, Y, BottomPos);
		}
	}
}
