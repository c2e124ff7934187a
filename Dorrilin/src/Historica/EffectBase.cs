/*
 * Defines the fixed-layout record for one effect, a two-int header, and the base class that effect
 * types extend. Effect overlays its named fields and fifteen generic Float and Int slots on the
 * same first 60 bytes. Code that goes through IBlittable can therefore read or write any 4-byte
 * slot by index without knowing what it means. EffectHelper loads a record into `_effect` in each
 * Callback method and runs the hook. Construct, Destruct and Update write `_effect` back
 * afterwards. During update, a record with a nonzero GhostTargetID copies position and motion from
 * another record instead of running its own Update.
 */
using Microsoft.DirectX;
using System;
using System.Runtime.InteropServices;

namespace Dorrilin.Historica
{
	/// <summary>エフェクトの情報</summary>
	[AttributeUsage( AttributeTargets.Class, AllowMultiple = false, Inherited = true )]
	public sealed class EffectInfoAttribute : Attribute
	{
		/// <summary>エフェクトの種類</summary>
		public readonly EffectType Type;
		/// <summary>エフェクトの名前</summary>
		public readonly string Name;
		/// <summary>シェイプの名前</summary>
		public readonly string ShapeName;
		/// <param name="Type">エフェクトの種類</param>
		/// <param name="ShapeName">シェイプの名前</param>
		public EffectInfoAttribute( EffectType Type, string ShapeName )
		{
			this.Type = Type;
			// Name is the enum member's text, and ShapeName is kept as passed.
			Name = Type.ToString();
			this.ShapeName = ShapeName;
		}
		/// <summary>
		/// エフェクトの型からEffectInfoAttribute属性獲得
		/// </summary>
		/// <param name="t"></param>
		/// <returns></returns>
		public static EffectInfoAttribute GetAttribute( Type t )
		{
			// Only attributes declared directly on t are read; an untagged class gives null.
			Object[] ary = t.GetCustomAttributes( typeof( EffectInfoAttribute ), false );
			if ( ary.Length == 0 )
				return null;

			return (EffectInfoAttribute) ary[0];
		}
	}
	/// <summary>
	/// Gridにおけるエフェクトデータの管理情報構造体
	/// </summary>
	public struct EffectHeader : IBlittable
	{
		/// <summary>Gridの使用領域の位置を指す</summary>
		public int UniqueID;
		/// <summary>エフェクトのタイプ</summary>
		public EffectType Type;

		#region IBlittable
		public void Set( int index, int value )
		{
			// Index 0 is UniqueID and 1 is Type, matching NumDWORD 2; any other index throws.
			switch ( index )
			{
				case 0:
					UniqueID = value;
					break;
				case 1:
					// Any int is accepted and cast to EffectType without a range check.
					Type = (EffectType) value;
					break;
				default:
					throw new IndexOutOfRangeException();
			}
		}
		public int GetInt( int index )
		{
			switch ( index )
			{
				case 0:
					return UniqueID;
				case 1:
					return (int) Type;
				default:
					throw new IndexOutOfRangeException();
			}
		}
		public int NumDWORD { get { return 2; } }
		#endregion


	}

	/// <summary>
	/// Gridにおいて扱うエフェクトの情報は、これにまとめます
	/// </summary>
	[StructLayout( LayoutKind.Explicit )]
	public struct Effect : IBlittable
	{
		/// <summary>Gridの使用領域の位置を指す</summary>
		[FieldOffset( 0 )]
		public int UniqueID;
		/// <summary>更新された回数</summary>
		[FieldOffset( 4 )]
		public ushort Age;
		/// <summary>原始座標系での絶対座標</summary>
		[FieldOffset( 8 )]
		public Vector2 Position;
		/// <summary>原始座標系での絶対座標X<br/>Unsafeのfloat型</summary>
		[FieldOffset( 8 )]
		public float X;
		/// <summary>原始座標系での絶対座標Y<br/>Unsafeのfloat型</summary>
		[FieldOffset( 12 )]
		public float Y;
		/// <summary>ラジアン角<br/>Unsafeのfloat型</summary>
		[FieldOffset( 16 )]
		public float Direction;
		/// <summary>Unsafeのfloat型</summary>
		[FieldOffset( 20 )]
		public float Speed;

		/// <summary>実体の場合は絶対値、ゴーストの場合はオフセット<br/>Unsafeのbool型</summary>
		[FieldOffset( 48 )]
		public bool GhostOffsetAbsolute;
		/// <summary>ゴーストの場合に参照すべき実体のUniqueID</summary>
		[FieldOffset( 52 )]
		public int GhostTargetID;
		/// <summary>絶対値を使わない場合の、移動の時間オフセット<br/>Unsafeのint型</summary>
		[FieldOffset( 56 )]
		public int GhostOffset;

		#region IBlittable フィールド
		/// <summary>
		/// Each IntN and FloatN pair shares byte offset 4×N with the named fields. For example,
		/// Int0 is UniqueID, Int2 and Int3 are X and Y, Int4 is Direction and Int5 is Speed, and
		/// IntC, IntD and IntE hold the ghost fields. Int1 covers the 2-byte Age plus the two bytes
		/// after it. Slots 6 to 11 have no named field.
		/// </summary>
		[FieldOffset( 0 )]
		public float Float0;
		[FieldOffset( 4 )]
		public float Float1;
		[FieldOffset( 8 )]
		public float Float2;
		[FieldOffset( 12 )]
		public float Float3;
		[FieldOffset( 16 )]
		public float Float4;
		[FieldOffset( 20 )]
		public float Float5;
		[FieldOffset( 24 )]
		public float Float6;
		[FieldOffset( 28 )]
		public float Float7;
		[FieldOffset( 32 )]
		public float Float8;
		[FieldOffset( 36 )]
		public float Float9;
		[FieldOffset( 40 )]
		public float FloatA;
		[FieldOffset( 44 )]
		public float FloatB;
		[FieldOffset( 48 )]
		public float FloatC;
		[FieldOffset( 52 )]
		public float FloatD;
		[FieldOffset( 56 )]
		public float FloatE;
		[FieldOffset( 0 )]
		public int Int0;
		[FieldOffset( 4 )]
		public int Int1;
		[FieldOffset( 8 )]
		public int Int2;
		[FieldOffset( 12 )]
		public int Int3;
		[FieldOffset( 16 )]
		public int Int4;
		[FieldOffset( 20 )]
		public int Int5;
		[FieldOffset( 24 )]
		public int Int6;
		[FieldOffset( 28 )]
		public int Int7;
		[FieldOffset( 32 )]
		public int Int8;
		[FieldOffset( 36 )]
		public int Int9;
		[FieldOffset( 40 )]
		public int IntA;
		[FieldOffset( 44 )]
		public int IntB;
		[FieldOffset( 48 )]
		public int IntC;
		[FieldOffset( 52 )]
		public int IntD;
		[FieldOffset( 56 )]
		public int IntE;
		#endregion
		#region プロパティ
		/// <summary>このオブジェクトはゴーストか</summary>
		public bool IsGhost { get { return ( GhostTargetID != 0 ); } }
		/// <summary>ラジアン角と速度を一つにまとめたベクトル</summary>
		public Vector2 Velocity
		{
			set
			{
				float speed = value.Length();
				// Direction is atan2(X, Y)/π, in half-turns within (-1, 1], zero along +Y.
				// Example: (0, 2) gives Direction 0, Speed 2; (1, 0) gives 0.5.
				this.Direction = (float) ( Math.Atan2( value.X, value.Y ) / Math.PI );
				this.Speed = speed;
			}
			get
			{
				return Util.RectVector( Direction, Speed );
			}
		}
		#endregion
		/// <summary>
		/// FLOATが入ってる場所に値を入れる
		/// </summary>
		public void Set( int index, float value )
		{
			// Index i writes the slot at byte offset 4×i, so writing a float also replaces the int
			// at the same index; indices outside 0 to 14 throw.
			switch ( index )
			{
				case 0:
					Float0 = value;
					break;
				case 1:
					Float1 = value;
					break;
				case 2:
					Float2 = value;
					break;
				case 3:
					Float3 = value;
					break;
				case 4:
					Float4 = value;
					break;
				case 5:
					Float5 = value;
					break;
				case 6:
					Float6 = value;
					break;
				case 7:
					Float7 = value;
					break;
				case 8:
					Float8 = value;
					break;
				case 9:
					Float9 = value;
					break;
				case 10:
					FloatA = value;
					break;
				case 11:
					FloatB = value;
					break;
				case 12:
					FloatC = value;
					break;
				case 13:
					FloatD = value;
					break;
				case 14:
					FloatE = value;
					break;
				default:
					throw new IndexOutOfRangeException();
			}
		}
		/// <summary>
		/// FLOATが入ってる場所から値を取り出す
		/// </summary>
		public float GetFloat( int index )
		{
			switch ( index )
			{
				case 0:
					return Float0;
				case 1:
					return Float1;
				case 2:
					return Float2;
				case 3:
					return Float3;
				case 4:
					return Float4;
				case 5:
					return Float5;
				case 6:
					return Float6;
				case 7:
					return Float7;
				case 8:
					return Float8;
				case 9:
					return Float9;
				case 10:
					return FloatA;
				case 11:
					return FloatB;
				case 12:
					return FloatC;
				case 13:
					return FloatD;
				case 14:
					return FloatE;
				default:
					throw new IndexOutOfRangeException();
			}
		}
		/// <summary>
		/// INTが入ってる場所に値を入れる
		/// </summary>
		public void Set( int index, int value )
		{
			// Writing an int slot replaces the float and any named field at the same offset, e.g.
			// Set(4, n) overwrites Direction's bits.
			switch ( index )
			{
				case 0:
					Int0 = value;
					break;
				case 1:
					Int1 = value;
					break;
				case 2:
					Int2 = value;
					break;
				case 3:
					Int3 = value;
					break;
				case 4:
					Int4 = value;
					break;
				case 5:
					Int5 = value;
					break;
				case 6:
					Int6 = value;
					break;
				case 7:
					Int7 = value;
					break;
				case 8:
					Int8 = value;
					break;
				case 9:
					Int9 = value;
					break;
				case 10:
					IntA = value;
					break;
				case 11:
					IntB = value;
					break;
				case 12:
					IntC = value;
					break;
				case 13:
					IntD = value;
					break;
				case 14:
					IntE = value;
					break;
				default:
					throw new IndexOutOfRangeException();
			}
		}
		/// <summary>
		/// INTが入ってる場所から値を取り出す
		/// </summary>
		public int GetInt( int index )
		{
			switch ( index )
			{
				case 0:
					return Int0;
				case 1:
					return Int1;
				case 2:
					return Int2;
				case 3:
					return Int3;
				case 4:
					return Int4;
				case 5:
					return Int5;
				case 6:
					return Int6;
				case 7:
					return Int7;
				case 8:
					return Int8;
				case 9:
					return Int9;
				case 10:
					return IntA;
				case 11:
					return IntB;
				case 12:
					return IntC;
				case 13:
					return IntD;
				case 14:
					return IntE;
				default:
					throw new IndexOutOfRangeException();
			}
		}

		#region IBlittable メンバ

		/// <summary>
		/// 15 matches the slot indices 0 to 14 handled by the accessors above.
		/// </summary>
		public int NumDWORD { get { return 15; } }

		#endregion
	}

	/// <summary>
	/// エフェクト共通の操作をまとめたクラス<br/>
	/// StructLayout(LayoutKind.Explicit)ではサポートされていないので、<br/>
	/// 構造体に見えるものが構造体でない
	/// </summary>
	public abstract class EffectHelper : HelperBase
	{
		#region フィールド
		/// <summary>
		/// メモリ上のエフェクトのデータ
		/// </summary>
		public Effect _effect;
		/// <summary>このエフェクトの判定の半径</summary>
		protected float _size;
		#endregion
		#region アブストラクト
		/// <summary>
		/// 毎ゲームの更新処理
		/// </summary>
		public abstract void Update ();
		/// <summary>
		/// 毎描画単位の描画
		/// </summary>
		public abstract void Draw ( ShapeRenderer sr );
		#endregion

		#region プロパティ
		/// <summary>このエフェクトの管理情報</summary>
		public EffectHeader Header
		{
			get
			{
				// The header is looked up by `_effect.UniqueID`, so it is meaningful only after a
				// Callback method has loaded `_effect`.
				return Stage._EffectHeaders[_effect.UniqueID];
			}
		}
		protected override ObjectType ObjectType
		{
			get
			{
				return ObjectType.Effect;
			}
		}

		/// <summary>エフェクトのタイプ</summary>
		protected EffectType Type
		{
			get
			{
				// The type is taken from the header table, not from the Effect record itself.
				return Header.Type;
			}
		}
		/// <summary>エフェクトのX座標</summary>
		protected float X
		{
			set { _effect.X = value; }
			get { return _effect.X; }
		}
		/// <summary>エフェクトのY座標</summary>
		protected float Y
		{
			set { _effect.Y = value; }
			get { return _effect.Y; }
		}
		/// <summary>エフェクトの発射角度</summary>
		protected float Direction
		{
			set { _effect.Direction = value; }
			get { return _effect.Direction; }
		}
		/// <summary>移動速さ</summary>
		protected float Speed
		{
			set { _effect.Speed = value; }
			get { return _effect.Speed; }
		}
		/// <summary>エフェクトの座標<br/>Get時にはコピーが使われることに注意してください</summary>
		public Vector2 Position
		{
			set { _effect.Position = value; }
			get { return new Vector2( X, Y ); }
		}
		/// <summary>更新された回数</summary>
		protected int Age
		{
			// Age is stored as a ushort, so in the default unchecked context a value of 65536 is
			// stored as 0 and the count wraps.
			set { _effect.Age = (ushort) value; }
			get { return _effect.Age; }
		}
		/// <summary>角度と速さをまとめたベクトル<br/>Get時にはコピーが使われることに注意してください</summary>
		public Vector2 Velocity
		{
			set { _effect.Velocity = value; }
			get { return _effect.Velocity; }
		}
		/// <summary>このエフェクトはゴーストか</summary>
		public bool IsGhost
		{
			get { return _effect.IsGhost; }
		}
		/// <summary>ゴーストとして動作する場合、参照すべきUniqueID</summary>
		public int GhostTargetID
		{
			get { return _effect.GhostTargetID; }
			set { _effect.GhostTargetID = value; }
		}
		/// <summary>実体の場合は絶対値、ゴーストの場合はオフセットを設定するか</summary>
		public bool GhostOffsetAbsolute
		{
			get { return _effect.GhostOffsetAbsolute; }
			set { _effect.GhostOffsetAbsolute = value; }
		}
		/// <summary>一つ後のゲームの更新で、元となるエフェクトとこのエフェクトの時間ズレ</summary>
		public int GhostOffset
		{
			get { return _effect.GhostOffset; }
			set { _effect.GhostOffset = value; }
		}
		#endregion
		#region 関数

		/// <summary>
		/// 構築直後の処理
		/// </summary>
		public virtual CommitResult Commit()
		{
			// Unless overridden, an effect is dropped as escaped once it leaves the screen area
			// with a 50-unit margin.
			if ( !InScreen() )
				return CommitResult.DropByEscape;
			return CommitResult.ContinueExisting;
		}
		public void CallbackConstruct( ref Effect effect )
		{
			// Construct works on `_effect`; the write-back below returns its edits to the caller.
			_effect = effect;
			Construct();
			effect = _effect;
		}


		/// <summary>
		/// Effectが構築した直後の処理
		/// </summary>
		public virtual void Construct ()
		{
		}
		/// <summary>
		/// Effectが消えるときの処理
		/// </summary>
		public void CallbackDestruct( ref Effect effect, CommitResult result )
		{
			// Destruct runs on the loaded record, and any change it makes is written back to the
			// caller.
			_effect = effect;
			Destruct();
			effect = _effect;
		}
		/// <summary>
		/// Effectが消えるときの処理
		/// </summary>
		public virtual void Destruct ()
		{
		}

		/// <summary>この弾が画面内にあるか確かめる<br/>50ドットのマージン</summary>
		protected bool InScreen()
		{
			return InScreen( 50f );
		}
		/// <summary>この弾が画面内にあるか確かめる<br/>指定の大きさのマージンを取る</summary>
		protected bool InScreen( float margin )
		{
			// Example with an 800×600 screen, margin 50 and DisplayOffset 100: Left -50, Right
			// 850, Top -150 and Bottom -150+600+100 = 550. The vertical window shifts up by
			// DisplayOffset.
			float Left = -margin;
			float Right = GameHelper.ScreenSize.X + margin;
			float Top = -margin - GameHelper.GetStage().DisplayOffset;
			float Bottom = Top + GameHelper.ScreenSize.Y + ( margin * 2 );
			return Util.IsInRange( Left, X, Right ) && Util.IsInRange( Top, Y, Bottom );
		}
		/// <summary>
		/// このオブジェクトがゴーストならば、参照すべき値を取得して値を上書きする<br/>
		/// どうゆう基準でtrueが返ってくるかはエフェクトの種類によって異なるので、<br/>
		/// Updateをオーバーライドした場合はこれの使い方に気をつけてください。
		/// </summary>
		protected bool UpdateGhost()
		{
			// This returns false when the record is not a ghost or the target query fails.
			// Otherwise only Position, Direction and Speed are copied from the target, and Age and
			// the other slots keep their own values.
			if ( !IsGhost )
				return false;

			Effect effect;
			if ( !GameHelper.QueryGhostTargetInfo( out effect, ref _effect ) )
				return false;

			this.Position = effect.Position;
			this.Direction = effect.Direction;
			this.Speed = effect.Speed;

			return true;
		}



		#region Helperの実質的なインターフェース
		/// <summary>
		/// 毎ゲーム呼び出させる記述を作る必要は無くなった
		/// </summary>
		public void CallbackUpdate( ref Effect effect, int index )
		{
			_effect = effect;

			// Age advances for real effects and ghosts alike, before either branch runs.
			Age += 1;

			if ( IsGhost == false ) // 実体
			{
				// 絶対値を用いない場合は
				if ( GhostOffsetAbsolute )
				{
					// この時だけ、自分を参照
					GhostTargetID = Header.UniqueID;

					// 前のエフェクトの情報を取り出す
					Effect ghost; // ゴーストの情報
					if ( GameHelper.QueryGhostTargetInfo( out ghost, ref _effect ) )
					{
						// 移動量だけ計算する
						for ( int i = 2; i <= 11; ++i )
						{
							// This copies slots 2 to 11, bytes 8 to 47: X, Y, Direction, Speed and
							// the six unnamed slots. They are copied as raw ints, so float bits
							// pass unchanged, and UniqueID, Age and the ghost fields are kept.
							_effect.Set( i, ghost.GetInt( i ) );
						}
					}
					else
					{
						// 存在しない場合は普通に計算する
						GhostOffsetAbsolute = false;
						GhostOffset = 0;
						this.Update();
					}
					// 元に戻しとく
					GhostTargetID = 0;

				}
				else
				{
					this.Update();
				}
			}
			else // 仮想的実体
			{
				if ( !UpdateGhost() )
				{
					// A ghost whose target cannot be read is moved far outside the InScreen area,
					// so the default Commit returns DropByEscape for it.
					this.Position = new Vector2( -10000, -10000 );
				}
			}
			// The record, including the Age increment, is written back to the caller.
			effect = _effect;
		}

		/// <summary>
		/// 毎ゲーム呼び出させる記述を作る必要は無くなった
		/// </summary>
		public void CallbackCommit( ref Effect effect )
		{
			_effect = effect;
			// Nothing is written back here; ContinueExisting passes `_effect` to
			// `GameHelper.Next`, both drop results run Destruct, and any other result does
			// nothing.
			switch ( this.Commit() )
			{
				case CommitResult.ContinueExisting:
					GameHelper.Next( ref _effect );
					break;
				case CommitResult.DropByCrash:
				case CommitResult.DropByEscape:
					this.Destruct();
					break;
			}
		}

		/// <summary>
		/// 毎描画単位に呼び出される記述を作る必要は無くなった
		/// </summary>
		public void CallbackDraw( ref Effect effect, Shape shape )
		{
			_effect = effect;
			// Draw receives the shape's renderer, and nothing is written back afterwards.
			this.Draw( shape.Renderer );
		}
		#endregion
		#endregion

		protected override int GetUniqueID()
		{
			// This is the record's UniqueID, not the header's.
			return _effect.UniqueID;
		}
	}
}
