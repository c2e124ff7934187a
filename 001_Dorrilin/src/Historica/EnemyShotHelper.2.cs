using Dorrilin.orzEngine;
using Dorrilin.orzEngine.Graphical;
using Dorrilin.orzEngine.Collision;
using System.Windows.Forms;
using Microsoft.DirectX;
using G = Dorrilin.orzEngine.GlobalVariables;

namespace Dorrilin.Historica
{
	/// <summary>
	/// 敵弾はこのクラスを継承して作成します
	/// </summary>
	public abstract class EnemyShotHelper : GameObject
	{
		public override void Destruct(CommitResult result)
		{
			// Only a crash spawns an effect; escape and continue leave nothing behind.
			int ef = (int)EffectType.AddScore;
			switch (result)
			{
				case CommitResult.DropByCrash:
					// The score popup starts at the shot's position, drifts by (0,1,0) each frame
					// for 30 frames and is worth 200.
					var r = ParentManager.Effects.Instantiate(ef);
					r.Life = 30;
					r.Position = Position;
					r.Velocity = new Vector3(0, 1, 0);
					r.Score = 200;
					break;
			}
		}
	}
}
