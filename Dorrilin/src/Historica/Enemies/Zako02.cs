/*
 * Enemy helper with 400 life that fires one shot aimed at the player every 60 updates, at a phase
 * picked at random per enemy. It draws its shape with a 0 argument.
 */
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
namespace Dorrilin.Historica.Enemies
{
    [EnemyInfo(EnemyType.Zako02, "Enemy02.xml")]
    public unsafe sealed class Zako02 : EnemyHelper
    {
        /// <summary>
        /// Stored in the enemy record's Int9 rather than in the helper, because the dispatcher
        /// keeps one helper instance for every enemy of this type.
        /// </summary>
        public int ShotPhase
        {
            get
            {
                return _enemy.Int9;
            }
            set
            {
                _enemy.Int9 = value;
            }
        }
        public override void Construct()
        {
            _size = 35F;
            Life = 400;
            _score = _maxlife = Life;
            // Random.Next(30, 50) excludes 50, so the phase is 30 to 49.
            ShotPhase = GameHelper.rand.Next(30, 50);
            _gaugeSize = 110F;
        }

        public override void Destruct(CommitResult result)
        {
            switch (result)
            {
                case CommitResult.ContinueExisting:
                case CommitResult.DropByEscape:
                    break;
                case CommitResult.DropByCrash:
                    Dorrilin.audio.AudioController.PlaySE("敵02.破壊", 100F);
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
            int cycle = 60;
            float speed = 3F;
            // With ShotPhase 42, shots leave at Age 42, 102 and 162, each aimed at the player's
            // position at that moment.
            if (Age % cycle == ShotPhase)
            {
                GameHelper.AddNewEnemyShot(EnemyShotType.Shot5, Position, Util.GetDirection(Position, GameHelper.GetPlayer().Position), speed, 50, UniqueID);
                Dorrilin.audio.AudioController.PlaySE("敵02.ショット", 100F);
            }
        }

        public override void SetCollision()
        {
            AddCollision(Position, 70F, 70F);
        }

        public override void Draw(ShapeRenderer sr)
        {
            Draw(sr, 0F);
        }
    }
}
