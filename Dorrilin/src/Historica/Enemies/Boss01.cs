/*
 * Runs a boss that waits 90 updates, then fires aimed, scattered shots and, above the basic level,
 * rings of shots. Its timing uses both the base class's Age and its own ModeTime. Its state lives
 * in the shared _enemy record through the Mode, ModeTime, ShotDir and ShotCounter properties.
 * Construct resets the counters and Update advances them once per frame. Destruct plays a break
 * sound only on a crash, and Draw overlays two copies turning opposite ways.
 */
using System;
using System.Drawing.Imaging;

using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace Dorrilin.Historica.Enemies
{
	/// <summary>
	/// ボスの定義です。
	/// </summary>
    [EnemyInfo(EnemyType.Boss01, "EnemyBoss01.xml")]
    sealed public class Boss01 : EnemyHelper
    {
        // フィールド変数をプロパティで受けつつ論理上のデータ構造を保証します。
        public int Mode { get { return _enemy.IntB; } set { _enemy.IntB = value; } }		// モード
        /// <summary>
        /// Counts Update calls since the last mode change. It is reset to 0 on entering mode 1 and
        /// later widens the scatter of the random shots.
        /// </summary>
        public int ModeTime { get { return _enemy.Int9; } set { _enemy.Int9 = value; } } // モード移行後の経過時間
        /// <summary>
        /// Set once, at the switch to mode 1, so every aimed shot and every ring is centred on
        /// where the player was at that moment.
        /// </summary>
        public float ShotDir { get { return _enemy.FloatA; } set { _enemy.FloatA = value; } }  // ショットの角度
		/// <summary>
		/// Number of rings fired so far; on the advanced level it turns each later ring.
		/// </summary>
		public int ShotCounter { get { return _enemy.IntC; } set { _enemy.IntC = value; } }	// 全方位ショットのカウンタ。

        // コンストラクタ：敵が出現したときに一度だけ呼ばれます。敵の「初期化」ルーチンです。
        public override void Construct()
        {
            this._size = 200.0F;  // 当判定の半径を設定します。

            // 初期化をして
            ModeTime = 0;
            ShotDir = 0;
            Life = 75000;
			ShotCounter = 0;

			// Score and the gauge maximum both take the starting Life of 75000.
			_score = _maxlife = Life;
			_gaugeSize = 600;
        }

        public override void Destruct(CommitResult result)
        {
            // Only a crash plays the break sound; the other two results end silently.
            switch (result)
            {
                case CommitResult.DropByCrash: 
                    {
                        Dorrilin.audio.AudioController.PlaySE("ボス1.破壊", 100);
                    } break;
                case CommitResult.ContinueExisting:
                case CommitResult.DropByEscape:
                    {
                    } break;
            }
        }

        // 更新：1フレームにつき1度だけ呼ばれます。敵の「思考」ルーチンです。
        public override void Update()
        {
            // 移動処理は基底クラスで処理しています。ここではショット処理のみ記述してください。
            // もしも個別の移動処理を記述したい場合は、全面的にオーバーライドしてください。

            // まず死んでたら終了。
            if (Life <= 0) { return; }

            // そして継続時間加算
            ModeTime++;

            switch (Mode)
            {
                case 0: // 開幕状態
                    {
                        // When ModeTime reaches 90, the boss aims at the player, clears its
                        // counters and starts mode 1.
                        if (ModeTime >= 90)
                        {
                            Mode = 1;
							ModeTime = 0;
							ShotDir = Util.GetDirection(Position, GameHelper.GetPlayer().Position);
							ShotCounter = 0;
							Dorrilin.audio.AudioController.PlaySE("ボス1.直線", 100);
                        }
                    } break;
                case 1: // 本編
                    {
						// ランダム攻撃
                        if (Age % 5 == 1)
                        {
							// Every 5 frames (Age 1, 6, 11, …) five shots spawn around the boss.
							// Speed defaults to 10 and rises to 20 on senior and 25 on advanced.
							float speed = 10.0f;
							switch (Stages.Instance.LevelCursor)
							{
								case (int)Stages.Level.basic:	speed = 10.0f;	break;
								case (int)Stages.Level.senior:	speed = 20.0f;	break;
								case (int)Stages.Level.advanced: speed = 25.0f;	break;
							}
							
							for (int i = 0; i < 5; ++i)
							{
								double angle = GameHelper.rand.NextDouble() * Math.PI * 2;	// 0 ～ 2PI
								// The scatter radius stays within 100 for the first 600 updates of
								// mode 1 and then grows, e.g. ModeTime 1200 gives 1200/60/10 = 2,
								// so up to 200.
								double distance = GameHelper.rand.NextDouble() * 100.0 * Math.Max(1.0, ModeTime / 60.0 / 10.0);
								Vector2 pos = Position + new Vector2((float)(distance * Math.Cos(angle)), (float)(distance * Math.Sin(angle)));
								// Each shot flies along the fixed ShotDir, so only its start point
								// is random.
								GameHelper.AddNewEnemyShot(EnemyShotType.Shot2, pos, ShotDir, speed, 100, UniqueID);
							}
                        }

						// Every 20 frames (Age 3, 23, 43, …), on senior and advanced only, a ring
						// of 30 shots is fired.
						if (Age % 20 == 3 && Stages.Instance.LevelCursor > (int)Stages.Level.basic)
						{

							float offset = 0;
							switch (Stages.Instance.LevelCursor)
							{
								case (int)Stages.Level.senior:
									{
									} break;
								case (int)Stages.Level.advanced:
									{
										// Float division turns each ring by a fifth of the
										// spacing, e.g. ShotCounter 5 gives 2/30, one full
										// spacing.
										offset = 2.0f / 30.0f * (ShotCounter / 5.0f);		// 5回に一度角度をズラす。
									} break;
							}
							for (int i = 0; i < 30; ++i)
							{
								// 30 shots spaced 2/30 apart span 2.0 in direction units, a full
								// circle, as directions are in half-turns.
								GameHelper.AddNewEnemyShot(EnemyShotType.Shot3, Position, ShotDir + i * (2.0f / 30.0f) + offset, 5.0f, 100, UniqueID);
							}
							ShotCounter++;
							Dorrilin.audio.AudioController.PlaySE("ボス1.全方位", 100);	// たーん
						}
                    } break;
            }
        }

        public override void SetCollision()
        {
            // The collision radius is 180, smaller than the _size of 200 set in Construct.
            this.AddCollision(this.Position, 180);   // 位置と大きさを指定するだけです。
        }

        public override void Draw(ShapeRenderer sr)
        {
            // 逆向きに回転する2つの姿を重ねて描画します。
            this.Draw(sr, this.Age * 0.01f);
            // The two angles move apart by 0.02 per frame.
            this.Draw(sr, -this.Age * 0.01f);
        }
    }
}
