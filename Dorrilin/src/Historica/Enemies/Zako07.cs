/*
 * Defines an enemy whose life is set very high and whose gauge size is zero. Each frame it does
 * nothing, and it draws with a zero argument. Its collision is added at its position with the
 * values 71, 71 and 0.
 */
using Dorrilin.orzEngine;
using Microsoft.DirectX;

namespace Dorrilin.Historica.Enemies
{
	[EnemyInfo(EnemyType.Zako07, "Enemy07.xml")]
	public sealed class Zako07 : EnemyHelper
	{
		public override void Construct()
		{
			_score = 0;
			_size = 35f;
			Life = 10000000;
			// This sets _score and _maxlife to Life, so the earlier zero given to _score does not
			// last.
			_score = _maxlife = Life;
			_gaugeSize = 0f;
		}

		public override void Destruct(CommitResult result)
		{
			// Every result reaches an empty case, so destruction adds no effect or score.
			switch (result)
			{
				case CommitResult.ContinueExisting:
					break;
				case CommitResult.DropByCrash:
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
			AddCollision(Position, 71f, 71f, 0f);
		}

		public override void Draw(ShapeRenderer sr)
		{
			Draw(sr, 0f);
		}
	}
}
