/*
 * A shot that moves in a straight line, adding its velocity to its position on every update, and
 * registers a size-10 collision at its position.
 */
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace Dorrilin.Historica.EnemyShots
{
    [EnemyShotInfo(EnemyShotType.Shot6, "EnemyShot6.xml")]
    public sealed class EnemyShot6 : EnemyShotHelper
    {
        public override void Construct()
        {
            _size = 20;
        }

        public override void Update()
        {
            Position += Velocity;
        }

        public override void SetCollision()
        {
            AddCollision(Position, 10);
        }
    }
}
