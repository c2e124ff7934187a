/*
 * Shot type Shot4 has size 20 and moves by its Velocity each update. While Age is under 90 it
 * turns its Direction toward the player by at most 0.01 half-turns per frame, and it uses a 15 by
 * 25 hit box rotated like its drawing.
 */
using Dorrilin.orzEngine;

namespace Dorrilin.Historica.EnemyShots
{
	[EnemyShotInfo(EnemyShotType.Shot4, "EnemyShot4.xml")]
	public sealed class EnemyShot4 : EnemyShotHelper
	{
		/// <summary>
		/// 初期化します
		/// </summary>
		public override void Construct()
		{
			// 弾のサイズをセットします
			// このサイズは当り判定などの完全な基準となりますので
			// あまりに自由にいじるのはお勧めしません
			_size = 20;
		}

		public override void Update()
		{
			Position += Velocity;
			//撃たれてから90フレームの間は、自機の方向へ少しずつ向きを変える。
			if (Age < 90)
				Direction = Util.RotateDirection(Direction, Util.GetDirection(Position, GameHelper.GetPlayer().Position), 0.01f);
		}


		/// <summary>
		/// 当り判定の設定です
		/// </summary>

		public override void SetCollision()
		{
			float width = 15;
			float height = 25;
			AddCollision(Position, width, height, -Direction * 3.14f);
		}
	}
}
