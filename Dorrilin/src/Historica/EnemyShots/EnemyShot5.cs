/*
 * Defines an enemy shot that moves in a straight line, adding its velocity to its position each
 * update, with collision size 10.
 */
using Dorrilin.orzEngine;
using Microsoft.DirectX;

namespace Dorrilin.Historica.EnemyShots
{
	[EnemyShotInfo(EnemyShotType.Shot5, "EnemyShot5.xml")]
	public sealed class EnemyShot5 : EnemyShotHelper
	{
		public override void Construct()
		{
			_size = 20f;
		}

		public override void Update()
		{
			Position += Velocity;
		}

		public override void SetCollision()
		{
			AddCollision(Position, 10f);
		}
	}
}
