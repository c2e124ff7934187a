/*
 * Gives each background class a reflected type tag and a base class whose properties read and
 * write one in-memory background record, `_backGround`. `BackGroundInfoAttribute` stores the
 * `BackGroundType` and its enum text, and `GetAttribute` reads the tag back from a class. Each
 * Callback method first stores the caller's record in `_backGround` and then runs the matching
 * abstract hook. Construct and Update write `_backGround` back to the caller's variable
 * afterwards. Commit either passes the record on to `GameHelper.Next` or runs `Destruct`,
 * depending on the hook's result.
 */
using Microsoft.DirectX;
using System;

namespace Dorrilin.Historica
{
	/// <summary>背景の情報</summary>
	[AttributeUsage( AttributeTargets.Class, AllowMultiple = false, Inherited = true )]
	public sealed class BackGroundInfoAttribute : Attribute
	{
		/// <summary>背景の種類</summary>
		public readonly BackGroundType Type;
		/// <summary>背景の名前</summary>
		public readonly string Name;
		/// <param name="Type">背景の種類</param>
		public BackGroundInfoAttribute( BackGroundType Type )
		{
			this.Type = Type;
			// Name is the enum member's text, e.g. `BackGroundType.Default` gives "Default".
			Name = Type.ToString();
		}
		/// <summary>
		/// 背景の型からBackGroundInfoAttribute属性獲得
		/// </summary>
		/// <param name="t"></param>
		/// <returns></returns>
		public static BackGroundInfoAttribute GetAttribute( Type t )
		{
			// Passing false reads only attributes declared directly on t; a class without the tag
			// yields an empty array and so a null result.
			Object[] ary = t.GetCustomAttributes( typeof( BackGroundInfoAttribute ), false );
			if ( ary.Length == 0 )
				return null;

			// AllowMultiple is false, so the first element is the only one that can exist.
			return (BackGroundInfoAttribute) ary[0];
		}
	}

	/// <summary>
	/// 背景共通の操作をまとめたクラス<br/>
	/// </summary>
	public abstract class BackGroundHelper : HelperBase
	{
		#region フィールド
		/// <summary>
		/// メモリ上の背景のデータ
		/// </summary>
		public BackGround _backGround;
		#endregion
		#region アブストラクト
		/// <summary>
		/// 構築時の処理
		/// </summary>
		public abstract void Construct();
		/// <summary>
		/// 消滅時の処理
		/// </summary>
		public abstract void Destruct();
		/// <summary>
		/// 毎ゲームの更新処理
		/// </summary>
		public abstract void Update();
		/// <summary>
		/// 生存確認処理
		/// </summary>
		public abstract CommitResult Commit();
		/// <summary>
		/// 毎描画単位の描画
		/// </summary>
		public abstract void Draw( DrawLayer layer );
		#endregion

		#region プロパティ

		protected override ObjectType ObjectType
		{
			get
			{
				return ObjectType.BackGround;
			}
		}
		/// <summary>背景のUniqueID</summary>
		public int UniqueID
		{
			get { return _backGround.UniqueID; }
			// These setters only change `_backGround`; the caller's record sees the change only
			// when a Callback method writes `_backGround` back.
			protected set { _backGround.UniqueID = value; }
		}
		/// <summary>背景の種類</summary>
		public BackGroundType Type
		{
			get { return _backGround.Type; }
			protected set { _backGround.Type = value; }
		}
		/// <summary>背景が生成されてから経過した時間</summary>
		protected int Age
		{
			get { return _backGround.Age; }
			set { _backGround.Age = value; }
		}
		#region 座標
		/// <summary>背景のX座標</summary>
		protected float X
		{
			set { _backGround.X = value; }
			get { return _backGround.X; }
		}
		/// <summary>背景のY座標</summary>
		protected float Y
		{
			set { _backGround.Y = value; }
			get { return _backGround.Y; }
		}
		/// <summary>背景の座標</summary>
		protected Vector2 Position
		{
			set { _backGround.Position = value; }
			// Reads rebuild the vector from X and Y, while writes go to the record's Position
			// field directly.
			get { return new Vector2( X, Y ); }
		}
		/// <summary>シーン始まってから何回進んだか</summary>
		protected float Progress
		{
			set { _backGround.Progress = value; }
			get { return _backGround.Progress; }
		}
		#endregion
		#region データ保存関連
		/// <summary>背景ごとのスコア</summary>
		public int Score
		{
			protected set { _backGround.Score = value; }
			get { return _backGround.Score; }
		}
		/// <summary>背景ごとのスコア</summary>
		public int TotalScore
		{
			protected set { _backGround.TotalScore = value; }
			get { return _backGround.TotalScore; }
		}
		/// <summary>背景ごとのダメージを与えた敵の数</summary>
		public int DamagedEnemy
		{
			protected set { _backGround.DamagedEnemy = value; }
			get { return _backGround.DamagedEnemy; }
		}
		/// <summary>背景ごとのダメージを与えた敵シュートの数</summary>
		public int DamagedEnemyShot
		{
			protected set { _backGround.DamagedEnemyShot = value; }
			get { return _backGround.DamagedEnemyShot; }
		}
		#endregion

		#endregion
		#region 関数
		/// <summary>
		/// Helperの実質的なインターフェース
		/// </summary>
		/// <param name="backGround"></param>
		public void CallbackConstruct( ref BackGround backGround )
		{
			_backGround = backGround;
			Construct();
			// This write-back is what returns the edits made in Construct to the caller's
			// variable.
			backGround = _backGround;
		}
		/// <summary>
		/// Helperの実質的なインターフェース
		/// </summary>
		public void CallbackDestruct( ref BackGround backGround )
		{
			_backGround = backGround;
			// No write-back follows, so anything Destruct changes stays only in `_backGround`.
			Destruct();
		}
		/// <summary>
		/// Helperの実質的なインターフェース
		/// </summary>
		public void CallbackUpdate( ref BackGround backGround )
		{
			_backGround = backGround;
			// Age grows before Update runs, so after Construct sets Age to 0 the first Update
			// already sees Age 1.
			Age += 1;
			Update();
			backGround = _backGround;

		}
		/// <summary>
		/// Helperの実質的なインターフェース
		/// </summary>
		public void CallbackCommit( ref BackGround backGround )
		{
			_backGround = backGround;
			// Nothing is written back here; ContinueExisting hands `_backGround` to
			// `GameHelper.Next`, both drop results run Destruct, and any other result does
			// nothing.
			switch ( Commit() )
			{
				case CommitResult.ContinueExisting:
					GameHelper.Next( ref _backGround );
					break;
				case CommitResult.DropByCrash:
				case CommitResult.DropByEscape:
					Destruct();
					break;
			}
		}
		/// <summary>
		/// Helperの実質的なインターフェース
		/// </summary>
		public void CallbackDraw( ref BackGround backGround, DrawLayer layer )
		{
			_backGround = backGround;
			this.Draw( layer );

		}
		#endregion

		/// <summary>
		/// The ID comes from the record most recently loaded by a Callback method.
		/// </summary>
		protected override int GetUniqueID()
		{
			return UniqueID;
		}
	}

}
