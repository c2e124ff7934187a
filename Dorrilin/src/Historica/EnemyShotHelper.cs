/*
 * Base for enemy shot behaviour, built on the same callback pattern as EnemyHelper. Each Callback
 * method loads an EnemyShot record into _enemyShot and runs an overridable hook; construct,
 * destruct and update also copy the record back. A shot's type comes from the stage header table
 * indexed by its UniqueID. The base Commit drops a shot whose Attack has reached 0 as a hit, with
 * a sound and an impact particle. It also drops a shot that leaves the screen plus a 100-unit
 * margin. Ghost shots copy slots 2 to 5 from their target on each update.
 */
using System;
using Microsoft.DirectX;
using Dorrilin.Historica.EnemyShots;
using Dorrilin.orzEngine;

namespace Dorrilin.Historica
{
	public abstract partial class EnemyShotHelper : HelperBase
	{
		public EnemyShot _enemyShot;
		#region 敵ショットクラス情報の初期化
		protected float _size;
		#endregion
		public abstract void Update();
		public abstract void SetCollision();

		public EnemyShotHeader Header { get { return Stage._EnemyShotHeaders[_enemyShot.UniqueID]; } }

		#region 値の取得・設定

		protected override ObjectType ObjectType { get { return ObjectType.EnemyShot; } }

		protected EnemyShotType Type { get { return Header.Type; } }

		protected float X { get { return _enemyShot.X; } set { _enemyShot.X = value; } }
		protected float Y { get { return _enemyShot.Y; } set { _enemyShot.Y = value; } }
		protected float Direction { get { return _enemyShot.Direction; } set { _enemyShot.Direction = value; } }
		protected float Speed { get { return _enemyShot.Speed; } set { _enemyShot.Speed = value; } }
		protected Vector2 Position { get { return new Vector2(X, Y); } set { _enemyShot.Position = value; } }
		/// <summary>
		/// Age is stored as UInt16, so in an unchecked context the cast wraps after 65535; for
		/// example, 65536 is stored as 0.
		/// </summary>
		protected int Age { get { return _enemyShot.Age; } set { _enemyShot.Age = (UInt16)value; } }
		public Vector2 Velocity { get { return _enemyShot.Velocity; } set { _enemyShot.Velocity = value; } }
		public ushort Attack { get { return _enemyShot.Attack; } set { _enemyShot.Attack = value; } }

		public bool IsGhost { get { return _enemyShot.IsGhost; } }
		public int GhostTargetID { get { return _enemyShot.GhostTargetID; } set { _enemyShot.GhostTargetID = value; } }
		public bool GhostOffsetAbsolute { get { return _enemyShot.GhostOffsetAbsolute; } set { _enemyShot.GhostOffsetAbsolute = value; } }
		public int GhostOffset { get { return _enemyShot.GhostOffset; } set { _enemyShot.GhostOffset = value; } }

		#endregion

		#region  コールバックに登録する的関数群

		/// <summary>
		/// 攻撃力を失っていれば着弾、画面外なら消失とする
		/// </summary>
		/// <returns></returns>
		public virtual CommitResult Commit()
		{
			// Attack is unsigned, so this is true only when it is exactly 0.
			if (Attack <= 0) {
				Dorrilin.audio.AudioController.PlaySE("敵ショットHit", 100);
				return CommitResult.DropByCrash;
			}
			return InScreen() ? CommitResult.ContinueExisting : CommitResult.DropByEscape;
		}

		public void CallbackConstruct(ref EnemyShot shot)
		{
			this._enemyShot = shot;
			Construct();
			shot = this._enemyShot;
		}

		public virtual void Construct()
		{
		}

		public void CallbackDestruct(ref EnemyShot shot, CommitResult result)
		{
			this._enemyShot = shot;
			Destruct(result);
			shot = this._enemyShot;
		}

		public virtual void Destruct()
		{
		}

		#endregion

		#region 共通の処理

		protected bool InScreen()
		{
			return InScreen(100);
		}

		protected bool InScreen(float margin)
		{
			//左上が原点で、右下が正の端点なので：
			float left = -margin;
			float right = GameHelper.ScreenSize.X + margin;
			// Both bounds are inclusive, and the vertical window moves up by DisplayOffset. With
			// margin 100 and DisplayOffset 0, X must lie in -100 to ScreenSize.X + 100 and Y in
			// -100 to ScreenSize.Y + 100.
			float top = -margin - GameHelper.GetStage().DisplayOffset;
			float bottom = top + GameHelper.ScreenSize.Y + margin * 2;
			return Util.IsInRange<float>(left, X, right) && Util.IsInRange<float>(top, Y, bottom);
		}

		protected bool UpdateGhost()
		{
			if (!this.IsGhost)
				return false;
			EnemyShot ghostTarget;
			if (!GameHelper.QueryGhostTargetInfo(out ghostTarget, ref this._enemyShot))
				//消失なら処理中断。
				return false;
			// Ghost shots copy integer slots 2 to 5 from their target, whereas the enemy version
			// copies slots 6 to 12 and also Position.
			for (int i = 2; i <= 5; i++)
				_enemyShot.Set(i, ghostTarget.GetInt(i));
			return true;
		}

		#endregion


		/// <summary>
		/// 更新処理をまとめる
		/// </summary>
		public void CallbackUpdate(ref EnemyShot shot, int index)
		{
			this._enemyShot = shot;
			Age++;
			//ゴーストフラグが立っている場合、ターゲット情報を更新しない。
			if (!IsGhost) {
				//元の敵の更新メソッドを呼び出す場合
				if (GhostOffsetAbsolute) {
					//UniqueIDは一応Getter経由で。
					GhostTargetID = Header.UniqueID;
					// As in EnemyHelper, the shot's own header UniqueID serves as GhostTargetID
					// only for this lookup and is reset to 0 afterwards.
					EnemyShot ghostTarget;
					//GhostTargetIDをターゲットにゴーストを作れるか
					if (GameHelper.QueryGhostTargetInfo(out ghostTarget, ref this._enemyShot)) {
						//ゴーストの位置情報更新
						for (int i = 2; i <= 5; i++)
							_enemyShot.Set(i, ghostTarget.GetInt(i));
					} else {
						//ターゲットがいなくなったので、通常更新
						GhostOffsetAbsolute = false;
						GhostOffset = 0;
						Update();
					}
					GhostTargetID = 0;
				} else {
					//通常の更新をする
					Update();
				}
			} else {
				// An orphaned ghost is moved to (-10000, -10000), far outside the screen. This
				// makes the base Commit's InScreen test fail, so the shot is then dropped as
				// DropByEscape.
				if (!this.UpdateGhost()) {
					//失敗した、親が消えた場合
					//肥大化を防ぐために、この敵ショットを画面外に消す
					Position = new Vector2(-10000, -10000);
				}
			}
			shot = this._enemyShot;
		}

		/// <summary>
		/// 着弾エフェクトを追加する
		/// </summary>
		public void AddParticle()
		{
			Effects.Particle p = new Dorrilin.Historica.Effects.Particle();
			// The impact is placed half a step back along Velocity.
			p.Position = Position - Velocity * 0.5f;
			p.Velocity = new Vector2(0, 0);
			GameHelper.AddNewEffect(EffectType.Impact, ref p._effect);
		}

		/// <summary>
		/// 敵ショットのデータ更新。
		/// </summary>
		public void CallbackCommit(ref EnemyShot shot)
		{
			this._enemyShot = shot;

			switch (Commit()) {
				case CommitResult.ContinueExisting:
					GameHelper.Next(ref this._enemyShot);
					break;
				case CommitResult.DropByCrash:
					AddParticle();
					Destruct(CommitResult.DropByCrash);
					break;
				case CommitResult.DropByEscape:
					Destruct();
					break;
			}
			//書き戻さない
		}

		/// <summary>
		/// 当り判定の計算をまとめる
		/// </summary>
		public void CallbackSetCollision(ref EnemyShot shot, int index)
		{
			this._enemyShot = shot;
			LoopIndex = index;
			SetCollision();
			LoopIndex = -1;
		}

		#region 描画関連
		public void CallbackDraw(ref EnemyShot shot, Shape shape)
		{
			this._enemyShot = shot;
			Draw(shape.Renderer);
		}

		public virtual void Draw(ShapeRenderer sr)
		{
			Vector2 pos = Position;
			pos.Y += GameHelper.GetStage().DisplayOffset;
			Microsoft.DirectX.Direct3D.ColorValue lineColor = this.IsGhost ?
				TextParam.Get<Microsoft.DirectX.Direct3D.ColorValue>("敵弾.ゴースト線の色") :
				TextParam.Get<Microsoft.DirectX.Direct3D.ColorValue>("敵弾.線の色");
			Microsoft.DirectX.Direct3D.ColorValue triColor = this.IsGhost ?
				TextParam.Get<Microsoft.DirectX.Direct3D.ColorValue>("敵弾.ゴースト塗り色") :
				TextParam.Get<Microsoft.DirectX.Direct3D.ColorValue>("敵弾.塗り色");
			//着弾の予兆として、自機が被弾した敵ショットを変色させる。
			if (GameHelper.GetStage().DamagedEnemyShot == _enemyShot.UniqueID) {
				// The match is by UniqueID, and these white colours replace both the normal and
				// the ghost colours.
				lineColor = new Microsoft.DirectX.Direct3D.ColorValue(1, 1, 1, 1);
				triColor = new Microsoft.DirectX.Direct3D.ColorValue(1, 1, 1, 0.5f);
			}
			// Direction is in half-turns (see Util.GetDirection), so it is scaled by about π and
			// negated to give the renderer's rotation. EnemyShot4 uses the same expression for its
			// hit box, so the drawn shape and the hit area line up.
			sr.Draw(pos, _size, -Direction * 3.14f, lineColor, triColor);
		}
		#endregion

		protected override int GetUniqueID()
		{
			return _enemyShot.UniqueID;
		}
	}
}
