/*
 * Defines an enemy type bound to its type value and shape file. It sets fixed size, life and gauge
 * values, and its own Update does nothing. It collides as a 71 by 71 box at its position and plays
 * a sound only when destroyed by a crash.
 */
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Dorrilin.orzEngine;
using Dorrilin.audio;

namespace Dorrilin.Historica.Enemies
{
    [EnemyInfo(EnemyType.Zako08, "Enemy08.xml")]
    public sealed class Zako08 : EnemyHelper
    {
        public override void Construct()
        {
            _size = 35;
            Life = 1000;
            // Life is set first, so both score and maximum life come out as 1000.
            _score = _maxlife = Life;
            _gaugeSize = 120;
        }

        public override void Destruct(CommitResult result)
        {
            switch (result)
            {
                case CommitResult.ContinueExisting:
                    break;
                case CommitResult.DropByCrash:
                    AudioController.PlaySE("敵08.破壊", 100f);
                    break;
                case CommitResult.DropByEscape:
                    break;
            }
        }

        public override void Update()
        {
        }

        public override void SetCollision()
        {
            AddCollision(Position, 71, 71, 0);
        }

        public override void Draw(ShapeRenderer sr)
        {
            Draw(sr, 0);
        }
    }
}
