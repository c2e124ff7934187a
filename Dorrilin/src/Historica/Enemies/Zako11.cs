/*
 * Runs a small enemy that fires a Shot2 along its Direction every 8 frames at speed 6.5 and plays
 * a start sound once, leaving movement to the base class. Construct gives it 250 Life, which also
 * becomes its score and gauge maximum. Destruct plays a break sound only on a crash.
 */
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace Dorrilin.Historica.Enemies
{
    /// <summary>
    /// < 一定間隔で進行方向に弾を撃つ敵 > 
    /// </summary>
	[EnemyInfo(EnemyType.Zako11, "Enemy11.xml")]
    sealed public class Zako11 : EnemyHelper
    {
        public override void Construct()
        {
            this._score = 0;    // てきとー
            this._size = 25.0F;  // 当判定の半径を設定します。

			Life = 250;
			_score = _maxlife = Life;
			_gaugeSize = 75;
        }

        public override void Destruct(CommitResult result)
        {
            switch (result)
            {
                case CommitResult.DropByCrash:
                    {
                        Dorrilin.audio.AudioController.PlaySE("敵11.破壊", 100);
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

            float speed = 6.5f;
            // Age % 8 == 1 fires on frames 1, 9, 17, …, so the first shot lands on the same frame
            // as the start sound below.
            if (Age % 8 == 1)
            {
                GameHelper.AddNewEnemyShot(EnemyShotType.Shot2, this.Position, Direction, speed, 10, this.UniqueID);
            }

			if (Age == 1)
			{
				Dorrilin.audio.AudioController.PlaySE("敵11.ショット開始", 100);
			}
        }

        public override void SetCollision()
        {
            this.AddCollision(this.Position, 25);   // 位置と大きさを指定するだけです。
        }

        public override void Draw(ShapeRenderer sr)
        {
            // Draws at (1 − Direction) × 3.14, e.g. Direction 0.5 gives about 1.57.
            this.Draw(sr, (1 - this.Direction) * 3.14F);
        }
    }
}
