/*
 * Enemy helper with 200 life, which is also its score. It fires a fan of four shots every 70
 * updates and plays a sound only when destroyed by crash.
 */
using Microsoft.DirectX.Direct3D;
namespace Dorrilin.Historica.Enemies
{
    [EnemyInfo(EnemyType.Zako01, "Enemy01.xml")]
    public unsafe sealed class Zako01 : EnemyHelper
    {
        public override void Construct()
        {
            _size = 25F;
            Life = 200;
            _score = _maxlife = Life;
            _gaugeSize = 60F;
        }

        public override void Destruct(CommitResult result)
        {
            switch (result)
            {
                case CommitResult.ContinueExisting:
                case CommitResult.DropByEscape:
                    break;
                case CommitResult.DropByCrash:
                    Dorrilin.audio.AudioController.PlaySE("敵01.破壊", 100F);
                    break;
                default:
                    break;
            }
        }

        public override void Update()
        {
            if (Life <= 0)
            {
                return;
            }
            // Fires at Age 40, 110, 180 and so on. The four shots get direction arguments 0, 0.5,
            // 1.0 and 1.5 and carry this enemy's UniqueID.
            if (Age % 70 == 40)
            {
                for (int k = 0; k < 4; k++)
                    GameHelper.AddNewEnemyShot(EnemyShotType.Shot1, Position, k * 0.5F, 1.5F, 10, UniqueID);
                Dorrilin.audio.AudioController.PlaySE("敵01.ショット", 100F);
            }
        }

        public override void SetCollision()
        {
            // Same 25 as _size.
            AddCollision(Position, 25F);
        }


    }
}
