/*
 * Defines the basic enemy shot, with size 30. Each frame it moves by its own velocity, and it
 * registers a collision of 8 around its position.
 */
using Microsoft.DirectX;

namespace Dorrilin.Historica.EnemyShots
{
    [EnemyShotInfo(EnemyShotType.Shot1, @"EnemyShot1.xml")]
    public sealed class EnemyShot1 : EnemyShotHelper
    {
		public override void Construct()
		{
			_size = 30;
		}
        public override void Update()
        {
            Position += Velocity;
        }
		
		public override void SetCollision()
		{
			AddCollision(Position, 8);
		}
    }
}
