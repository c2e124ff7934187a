/*
 * Defines an enemy that waits for 90 updates, then takes one aim at the player and fires a Shot2
 * along that fixed direction every 10 frames until its life runs out. Its mode, its time in that
 * mode and its aim are kept in the enemy record's IntB, Int9 and FloatA slots, because
 * EnemyHelper's callbacks copy the record in and back out on each call.
 */
using Dorrilin.orzEngine;
using Dorrilin.audio;

namespace Dorrilin.Historica.Enemies
{
	/// <summary>
	/// 一定時間後、自機の方向へ弾を撃ち続ける雑魚です。
	/// </summary>
	[EnemyInfo(EnemyType.Zako06, "Enemy06.xml")]
	public sealed class Zako06 : EnemyHelper
	{
		#region 変数
		//整数B: 現在のモード設定を保存する。
		public int Mode {
            get { return _enemy.IntB; }
            set { _enemy.IntB = value; }
        }
		//整数9: モードごとに経過時間を記録する
        public int ModeTime
        {
            get { return _enemy.Int9; }
            set { _enemy.Int9 = value; }
        }
		//浮動小数点数A: どの方向に撃てばいいかを記録する。
        public float ShotDir
        {
            get { return _enemy.FloatA; }
            set { _enemy.FloatA = value; }
        }
		#endregion
		/// <summary>
		/// 初期化します
		/// </summary>

		public override void Construct()
		{
			// _size を直接書き換えます。
			_size = 60;
			// 状態を初期化します
			Mode = 0;
			ModeTime = 0;
			ShotDir = 0;
			//堅い敵だと困っちゃうね
			Life = 3000;
			_gaugeSize = 175;
			// Score and gauge maximum both equal the starting 3000 life, which keeps IsUnbreakable
			// false because that needs more than 500000.
			_score = _maxlife = Life;

		}

		/// <summary>
		/// 消滅時の処理です
		/// </summary>

		public override void Destruct(CommitResult result)
		{
			// 撃破された場合のみです
			// 他に相殺と画面外への消失がありますが
			switch (result) {
				case CommitResult.DropByCrash:
					AudioController.PlaySE("敵06.破壊", 100);
					break;
				case CommitResult.ContinueExisting:
				case CommitResult.DropByEscape:
					// 何もしません
					break;
			}
		}

		/// <summary>
		/// 更新処理です
		/// </summary>

		public override void Update()
		{
			// 体力が尽きている場合、何もしません
			if (Life <= 0)
				return;

			// モード時間を増やします
			ModeTime++;

			// モードごとに処理が変わります
			switch (Mode) {
				case 0:
					// 移動状態です

					// 90 フレーム経過している場合、
					// ショットモードへ変更します
					if (ModeTime >= 90) {
						// ModeTime is incremented before this test, so the switch happens on the
						// 90th Update call. The direction is taken only here and is not updated
						// while firing.
						Mode = 1;
						ModeTime = 0;
						ShotDir = Util.GetDirection(Position, GameHelper.GetPlayer().Position);
						AudioController.PlaySE("敵06.ショット開始", 100);
					}
					break;

				// CallbackUpdate advances Age before Update runs. Shots go out whenever Age ends
				// in 1 (for example 91, 101, 111), so the first shot can come up to 10 frames
				// after the mode change.
				case 1:
					// ショットモードです

					// 10 フレームごとにショットを撃ちます
					if (Age % 10 == 1) {
						// ショットの速度です
						float shotSpeed = 6;
						// 最後にこの敵の固有 ID を渡す

						GameHelper.AddNewEnemyShot(
							EnemyShotType.Shot2, Position, ShotDir, shotSpeed, 50, UniqueID);
					}
					break;
			}
		}

		/// <summary>
		/// 当り判定の設定です
		/// </summary>

		public override void SetCollision()
		{
			// この敵は 120 * 120 で自身の座標の位置に当り判定を付けます
			AddCollision(Position, 120, 120);
		}
	}
}
