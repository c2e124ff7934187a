/*
 * Runs a spinning core enemy that keeps a rotation angle in the shared _enemy record. The angle
 * starts from Direction and turns by 0.003 per frame in the sign of Direction. At a
 * level-dependent interval it fires eight shots spread evenly around that angle. Draw renders the
 * enemy at the same rotation scaled by 3.14, and Destruct plays a break sound only on a crash.
 */
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Dorrilin.Util;

namespace Dorrilin.Historica.Enemies
{
    /// <summary>
    /// < ぐるぐるこわい敵。コアです。 > 
    /// </summary>
	[EnemyInfo(EnemyType.Zako10, "Enemy10.xml")]
    sealed public class Zako10 : EnemyHelper
    {
        public float Rotation { get { return _enemy.Float9; } set { _enemy.Float9 = value; } } // 回転角度

        public override void Construct()
        {
            this._score = 0;    // てきとー
            this._size = 65.0F;  // 当判定の半径を設定します。

			Life = 2000;
			// Score and gauge maximum both take Life, 2000, replacing the 0 set above.
			_score = _maxlife = Life;
			_gaugeSize = 160;

            this.Rotation = Direction;
        }

        public override void Destruct(CommitResult result)
        {
            switch (result)
            {
                case CommitResult.DropByCrash:
                    {
						Dorrilin.audio.AudioController.PlaySE("敵10.破壊", 100);
                    } break;
                case CommitResult.ContinueExisting:
                case CommitResult.DropByEscape:
                    {
                    } break;
            }
        }

        public override void Update()
        {
            // 移動処理は基底クラスで処理しています。ここではショット処理のみ記述してください。
            // もしも個別の移動処理を記述したい場合は、全面的にオーバーライドしてください。

            // まず死んでたら終了。
            if (Life <= 0) { return; }

			int interval;
			// The shot interval in frames is 15 on basic, 7 on advanced, and 10 on senior or any
			// other level.
			switch (Stages.Instance.LevelCursor)
			{
				case (int)Stages.Level.basic:	interval = 15;	break;
				default:
				case (int)Stages.Level.senior:	interval = 10;	break;
				case (int)Stages.Level.advanced: interval = 7;	break;
			}
			
			// Fires on the last frame of each interval, e.g. Age 9, 19, 29 for interval 10.
			if (Age % interval == interval - 1)
			{
                // Eight shots 0.25 apart span 2.0, a full circle in half-turns. The 0.125 shifts
                // the whole set by half a spacing.
                for (int i = 0; i < 8; i++)
                {
                    GameHelper.AddNewEnemyShot(EnemyShotType.Shot1, this.Position, -Rotation + i * 0.25f + 0.125f/* ←これだけだと一個目のが中下に出てた */, 6.0f, 10, this.UniqueID);
                }
				Dorrilin.audio.AudioController.PlaySE("敵10.ショット", 100);
			}

            this.Rotation = Rotation + 0.003f * (Direction < 0 ? -1 : 1);
        }

        public override void SetCollision()
        {
            this.AddCollision(this.Position, 70);   // 位置と大きさを指定するだけです。
        }

        public override void Draw(ShapeRenderer sr)
        {
            this.Draw(sr, Rotation * 3.14f);
        }

    }
}
