/*
 * A straight-moving enemy shot: each update adds its velocity to its position, and its collision
 * uses sizes 10 and 50 at angle -Direction × 3.14.
 */
using Microsoft.DirectX;
namespace Dorrilin.Historica.EnemyShots
{
	[EnemyShotInfo( EnemyShotType.Shot2, "EnemyShot2.xml" )]
	public sealed class EnemyShot2 : EnemyShotHelper
	{

		#region 関数
		public override void Construct()
		{
			_size = 30f;
		}
		public override void Update()
		{
			Position += Velocity;
		}

		public override void SetCollision()
		{
			AddCollision( Position, 10f, 50f, -Direction * 3.14f );
		}
		#endregion

	}
}
