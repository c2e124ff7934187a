/*
 * Base for enemy behaviour. The engine passes an Enemy record by ref to each Callback method,
 * which loads it into _enemy and runs an overridable hook (Construct, Update, SetCollision,
 * Commit, Destruct, Draw, DrawInfo). CallbackConstruct, CallbackDestruct and CallbackUpdate then
 * copy _enemy back. The protected properties read and write that record directly, so hooks change
 * enemy state only through _enemy. Commit applies the damage collected since the previous commit.
 * It turns a killing hit into debris, score and DropByCrash, and otherwise keeps the enemy or
 * drops it.
 */
using System;
using Dorrilin.orzEngine;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace Dorrilin.Historica
{
	public abstract partial class EnemyHelper : HelperBase
	{
		public Enemy _enemy;
		#region 敵クラス情報の初期化

		protected int _score;
		protected float _size;
		//ゲージの表示の際に使用する、最大HP（まあ最初のHPと同値）
		protected int _maxlife;
		//ゲージのサイズ
		protected float _gaugeSize;

		#endregion

		#region 色情報のキャッシュ

		protected ColorValue lineColor;
		protected ColorValue triColor;
		protected ColorValue lineColorNext;
		protected ColorValue triColorNext;

		#endregion


		public abstract void Update();
		public abstract void SetCollision();

		protected override ObjectType ObjectType { get { return ObjectType.Enemy; } }

		#region 値の取得・設定

		protected EnemyType Type { get { return _enemy.Type; } }
		protected int UniqueID { get { return _enemy.UniqueID; } }

		protected float X { get { return _enemy.X; } set { _enemy.X = value; } }
		protected float Y { get { return _enemy.Y; } set { _enemy.Y = value; } }
		protected Vector2 Position { get { return new Vector2(X, Y); } set { _enemy.Position = value; } }
		protected int Age { get { return _enemy.Age; } set { _enemy.Age = value; } }
		protected float Direction { get { return _enemy.Direction; } set { _enemy.Direction = value; } }
		protected int Life { get { return _enemy.Life; } set { _enemy.Life = value; } }
		protected float Damage { get { return _enemy.Damage; } set { _enemy.Damage = value; } }
		protected int DamageTime { get { return _enemy.DamageTime; } set { _enemy.DamageTime = value; } }

		public bool IsGhost { get { return _enemy.IsGhost; } }
		public int GhostTargetID { get { return _enemy.GhostTargetID; } set { _enemy.GhostTargetID = value; } }
		public bool GhostOffsetAbsolute { get { return _enemy.GhostOffsetAbsolute; } set { _enemy.GhostOffsetAbsolute = value; } }
		public int GhostOffset { get { return _enemy.GhostOffset; } set { _enemy.GhostOffset = value; } }

		public int Score { get { return _score; } }

		/// <summary>
		/// 敵が破壊不能であるかをいいます.
		/// </summary>
		/// <remarks>
		/// 破壊不能の敵は演出上白系や半透過になります. また, 体力ゲージを表示しません.
		/// </remarks>
		public bool IsUnbreakable { get { return _maxlife > 500000; } }

		#endregion

		#region  コールバックに登録する的関数群

		public void CallbackConstruct(ref Enemy enemy)
		{
			// Colours are loaded before Construct. The white override comes after Construct
			// because IsUnbreakable depends on the _maxlife that Construct sets.
			this.lineColorNext = TextParam.Get<ColorValue>("敵.次Phase線の色");
			this.triColorNext = TextParam.Get<ColorValue>("敵.次Phase塗り色");
			this.lineColor = TextParam.Get<ColorValue>("敵.線の色");
			this.triColor = TextParam.Get<ColorValue>("敵.塗り色");
			this._enemy = enemy;
			Construct();
			if (IsUnbreakable) {
				lineColorNext = lineColor = new ColorValue(1, 1, 1, 1);
				triColorNext = triColor = new ColorValue(1, 1, 1, 0.5f);
			}
			enemy = this._enemy;
		}

		public virtual void Construct()
		{
		}

		public void CallbackDestruct(ref Enemy enemy, CommitResult result)
		{
			this._enemy = enemy;
			Destruct(result);
			enemy = this._enemy;
		}

		public virtual void Destruct(CommitResult result)
		{
		}

		public void CallbackUpdate(ref Enemy enemy, int index)
		{
			this._enemy = enemy;
			//ゴーストフラグが立っている場合、ターゲット情報を更新しない。
			Age++;
			// Age and DamageTime advance for every enemy, ghost or not. DamageTime counts down to
			// 0 and drives the hit flash in Draw and the gauge in DrawInfo.
			if (DamageTime > 0)
				DamageTime--;
			// A non-ghost with GhostOffsetAbsolute set uses its own UniqueID as GhostTargetID for
			// the lookup. On success it copies integer slots 6 to 12 from the target instead of
			// running Update. On failure it clears its ghost settings and runs Update.
			// GhostTargetID returns to 0 either way.
			if (!IsGhost) {
				//元の敵の更新メソッドを呼び出す場合
				if (GhostOffsetAbsolute) {
					//UniqueIDは一応Getter経由で。
					GhostTargetID = UniqueID;
					Enemy ghostTarget;
					//GhostTargetIDをターゲットにゴーストを作れるか
					if (GameHelper.QueryGhostTargetInfo(out ghostTarget, ref this._enemy)) {
						//ゴーストの位置情報更新
						for (int i = 6; i <= 12; i++)
							_enemy.Set(i, ghostTarget.GetInt(i));
						//死んでいれば敵ショットを生成しない
						if (Life > 0)
							GameHelper.AddNewEnemyShotIfExist(GhostTargetID, GhostOffsetAbsolute, _enemy.GhostOffset, UniqueID);
					} else {
						//ターゲットがいなくなったので、通常更新
						GhostOffsetAbsolute = false;
						GhostOffset = 0;
						Update();
					}
					//敵ショット生成終り
					GhostTargetID = 0;
				} else {
					//通常の更新をする
					Update();
				}
			} else {
				// When the parent is gone, Life becomes int.MinValue, and Commit checks ghosts for
				// that value to return DropByEscape.
				if (!this.UpdateGhost()) {
					//失敗した、親が消えた場合
					//肥大化を防ぐために、この敵を破壊する。
					Life = int.MinValue;
				} else {
					//自分が狙なら敵ショットを生成
					GameHelper.AddNewGhostEnemyShotIfExist(GhostTargetID, GhostOffset, UniqueID);
				}
			}
			enemy = this._enemy;
		}

		/// <summary>
		/// 当り判定の計算をまとめる
		/// </summary>
		public void CallbackSetCollision(ref Enemy enemy, int index)
		{
			this._enemy = enemy;
			// LoopIndex is non-negative only during this call, which is what lets AddCollision
			// accept registrations. Dead enemies register nothing.
			LoopIndex = index;
			if (Life > 0)
				SetCollision();
			LoopIndex = -1;
		}

		/// <summary>
		/// 敵のデータ更新。
		/// </summary>
		public void CallbackCommit(ref Enemy enemy)
		{
			this._enemy = enemy;

			switch (Commit()) {
				case CommitResult.ContinueExisting:
					GameHelper.Next(ref _enemy);
					break;
				case CommitResult.DropByCrash:
					Destruct(CommitResult.DropByCrash);
					break;
				case CommitResult.DropByEscape:
					Destruct(CommitResult.DropByEscape);
					break;
			}
			//書き戻さない
		}

		#endregion

		protected bool UpdateGhost()
		{
			if (!this.IsGhost)
				return false;
			Enemy ghostTarget;
			if (!GameHelper.QueryGhostTargetInfo(out ghostTarget, ref this._enemy))
				//消失なら処理中断。
				return false;
			Position = ghostTarget.Position;
			for (int i = 6; i <= 12; i++)
				_enemy.Set(i, ghostTarget.GetInt(i));
			return true;
		}

		/// <summary>
		/// コミットが失敗する条件は
		///		親を失ったゴーストである。
		///		スクロールアウトしている。
		///		撃破された場合は破壊処理を行う。
		/// </summary>
		/// <returns></returns>
		public virtual CommitResult Commit()
		{
			//破壊される条件は
			if (Life > 0 && Life <= Damage) {
				//破壊された！
				//演出を入れよう。

				float phaseRate = (float)GameHelper.GetStage().Phase;

				// This branch is taken when the enemy is alive and the collected damage reaches
				// its remaining life, for example Life 40 with Damage 40.5. Life itself is not
				// lowered on this path.
				Vector2 pos = Position;

				// Each debris piece moves at a tenth of its offset from the enemy centre, so a
				// piece centred 30 to the right moves 3 per step. It also gets a small random spin
				// from randVisual.
				Effects.Debris[] d = EnemyDispatcher.EnemyShapes[Type].CreateDebris(pos, new Vector2(_size, _size), 0f);
				for (int i = 0; i < d.Length; i++) {
					d[i].Velocity = (d[i].Center - pos) * 0.1f;
					d[i].Rotation = GameHelper.randVisual.NextFloat(-0.01f, 0.01f);
					d[i].ColorType = 0;
					GameHelper.AddNewEffect(EffectType.Debris, ref d[i]._effect);
				}

				// The score multiplier is 1 up to phase 0.25 and then falls linearly. Phase 1
				// gives 1 - 0.75 * 2 / 3 = 0.5, which the effect shows as the integer percentage
				// 50.
				float ratio = phaseRate < 0.25f ? 1f : 1f - (phaseRate - 0.25f) * 2 / 3;

				//スコア得点なども。

				GameHelper.AddScore(_score, ratio);

				Effects.AddScore e = new Effects.AddScore();
				e.Position = pos;
				e.Value = _score;
				e.Ratio = (int)(ratio * 100);
				GameHelper.AddNewEffect(EffectType.AddScore, ref e._effect);

				// CallbackCommit runs Destruct(DropByCrash) and drops the enemy.
				return CommitResult.DropByCrash;
			}
			//最後に体力をヒットパワー分減らす
			Life -= (int)Damage;
			//ついでに被弾した数値をリセットする
			Damage = 0;
			// Before this point, survivors lose the truncated damage (3000 - 40.7 leaves 2960),
			// and Damage restarts at 0.
			if (IsGhost && Life == int.MinValue)
				return CommitResult.DropByEscape;
			return InScreen() ? CommitResult.ContinueExisting : CommitResult.DropByEscape;
		}

		#region 描画処理

		public void CallbackDraw(ref Enemy enemy, Shape shape)
		{
			this._enemy = enemy;
			Draw(shape.Renderer);
		}

		public virtual void Draw(ShapeRenderer sr)
		{
			Draw(sr, 0f);
		}

		public virtual void Draw(ShapeRenderer sr, float direction)
		{
			//残りループ回数
			float continuousLoopCount = (float)GameHelper.GetStage().ContinuousLoopCount;
			int loopCount = GameHelper.GetStage().LoopCount;
			//現在ループ中の残りループ回数
			float phase = continuousLoopCount - loopCount;
			//Y 移動量
			float sy = TextParam.Get<float>("自機.周回ごとのY移動距離");
			//周回位置
			Vector2 pos = Position + new Vector2(0, continuousLoopCount * sy);
			// phase is ContinuousLoopCount minus LoopCount. The preview is drawn lower by the
			// continuous loop count times the per-loop Y distance, with alpha phase squared over 2
			// and size (2 - phase) times _size. For example, phase 0.5 gives alpha 0.125 at 1.5 *
			// _size.
			ColorValue lineColor = lineColorNext, triColor = triColorNext;
			lineColor.Alpha = phase * phase * 0.5f;
			triColor.Alpha = phase * phase * 0.5f;
			//次のループにおける予告色で最初にレンダリングする。
			sr.Draw(pos, _size * (2 - phase), direction, lineColor, triColor);
			lineColor = this.lineColor;
			triColor = this.triColor;
			//今のループにおけるポイントに描画する。
			pos = new Vector2(Position.X, Position.Y + GameHelper.GetStage().DisplayOffset);
			if (DamageTime > 0) {
				// t is the share of the flash time left. Each colour channel is brightened by t
				// and clamped to 1, so red 0.3 at t 0.5 becomes 0.8, and fill alpha rises by at
				// most 0.05.
				float t = (float)DamageTime / (float)TextParam.Get<int>("敵.体力ゲージ表示減衰時間");
				lineColor.Red = Util.InRange<float>(0, lineColor.Red + 1f * t, 1);
				lineColor.Green = Util.InRange<float>(0, lineColor.Green + 1f * t, 1);
				lineColor.Blue = Util.InRange<float>(0, lineColor.Blue + 1f * t, 1);
				triColor.Red = Util.InRange<float>(0, triColor.Red + 1f * t, 1);
				triColor.Green = Util.InRange<float>(0, triColor.Green + 1f * t, 1);
				triColor.Blue = Util.InRange<float>(0, triColor.Blue + 1f * t, 1);
				triColor.Alpha = Util.InRange<float>(0, triColor.Alpha + 0.05f * t, 1);
			}
			if (Life > 0)
				sr.Draw(pos, _size, direction, lineColor, triColor);
		}
		public void CallbackDrawInfo(ref Enemy enemy, Shape shape)
		{
			this._enemy = enemy;
			DrawInfo(shape.Renderer._layer);
		}

		public virtual void DrawInfo(DrawLayer layer)
		{
			// The gauge shows only for recently hit, living, breakable enemies. Its fill is
			// remaining over starting life, so 1500 of 3000 draws half an arc, and its alpha fades
			// with the same DamageTime ratio as the flash.
			if (DamageTime > 0 && Life > 0 && !this.IsUnbreakable) {
				Vector2 pos = Position;
				pos.Y += GameHelper.GetStage().DisplayOffset;
				//単純な割合
				float rate = (float)Life / (float)_maxlife;
				ColorValue color = TextParam.Get<ColorValue>("敵.体力ゲージ色");
				color.Alpha *= (float)DamageTime / (float)TextParam.Get<int>("敵.体力ゲージ表示減衰時間");
				DrawArcInfo info = new DrawArcInfo(pos, _gaugeSize, 0f, rate, color);
				DrawHelper.Instance.DrawArc(info, layer);
			}
		}

		#endregion


		#region 共通の処理

		protected bool InScreen()
		{
			return InScreen(0f);
		}

		protected bool InScreen(float margin)
		{
			return true;
		}

		#endregion

		protected override int GetUniqueID()
		{
			return UniqueID;
		}
	}
}
