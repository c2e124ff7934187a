/*
 * An enemy with 3000 life, which also becomes its score and max life. It turns 0.01 per update
 * and, while alive, fires a four-shot fan every 15 updates. Its rotation is kept in the record's
 * Float9 slot, and being destroyed by a crash plays a sound.
 */
using Microsoft.DirectX;
using System;
using Dorrilin.audio;
using Point = System.Drawing.Point;
using Random = System.Random;
namespace Dorrilin.Historica.Enemies
{
	[EnemyInfo( EnemyType.Zako04, "Enemy04.xml" )]
	public sealed class Zako04 : EnemyHelper
	{

		public float Rotation
		{
			set { _enemy.Float9 = value; }
			get { return _enemy.Float9; }
		}
		#region 関数
		public override void Construct()
		{
			_size = 45f;
			Rotation = 0.0f;
			Life = 3000;
			_score = _maxlife = Life;
			_gaugeSize = 120f;
		}
		public override void Destruct( CommitResult result )
		{
			switch ( result )
			{
				case CommitResult.ContinueExisting:
					break;
				case CommitResult.DropByCrash:
					AudioController.PlaySE( "敵04.破壊", 100f );
					break;
				case CommitResult.DropByEscape:
					break;
			}
		}

		public override void Update()
		{
			if ( Life <= 0 )
				return;

			// Shots fire at Age 14, 29, 44 and so on; each of the four angles is 0.5 apart,
			// starting from -Rotation.
			if ( Age % 15 == 14 )
			{
				for ( int i = 0; i < 4; ++i )
				{
					GameHelper.AddNewEnemyShot( EnemyShotType.Shot5, Position, -Rotation + i * 0.5f, 3f, 30, UniqueID );
				}
				AudioController.PlaySE( "敵04.ショット", 100f );
			}
			Rotation += 0.01f;
		}

		public override void SetCollision()
		{
			AddCollision( Position, 60f );
		}

		public override void Draw( ShapeRenderer sr )
		{
			Draw( sr, Rotation );
		}
		#endregion
	}
}
