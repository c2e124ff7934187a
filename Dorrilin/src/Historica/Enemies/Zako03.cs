/*
 * Defines an enemy with 400 life whose score equals its starting life. It fires two Shot3 bullets
 * from its position every 5 frames and plays a sound only when dropped by a crash.
 */
using Microsoft.DirectX;

using Dorrilin.orzEngine;

namespace Dorrilin.Historica.Enemies
{
	[EnemyInfo(EnemyType.Zako03, @"Enemy03.xml")]
	public sealed class Zako03 : EnemyHelper
	{
		public override void Construct()
		{
			this._size = 35;

			Life = 400;
			_score = _maxlife = Life;

			_gaugeSize = 110;
		}

		public override void Destruct(CommitResult result)
		{
			switch (result)
			{
			case CommitResult.ContinueExisting:
			case CommitResult.DropByEscape:
				break;

			case CommitResult.DropByCrash:
				audio.AudioController.PlaySE("敵03.破壊", 100);
				break;
			}
		}

		public override void Update()
		{
			// Once Life is 0 or below, it no longer fires.
			if (Life <= 0) { return; }

			float speed = 5;
			
			// Fires on ages 1, 6, 11 and so on, each time two shots at direction arguments 0.5 and
			// 1.5 with speed 5.
			if (Age % 5 == 1)
			{
				GameHelper.AddNewEnemyShot(EnemyShotType.Shot3, Position, 0.5f, speed, 30, UniqueID);
				GameHelper.AddNewEnemyShot(EnemyShotType.Shot3, Position, 1.5f, speed, 30, UniqueID);
				audio.AudioController.PlaySE("敵03.ショット", 100);
			}
		}

		public override void SetCollision()
		{
			AddCollision(Position, 70.0f, 70.0f);
		}
	}

}
