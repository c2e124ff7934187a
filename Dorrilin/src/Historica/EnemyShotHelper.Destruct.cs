using Dorrilin.orzEngine;
using System.Windows.Forms;
using Microsoft.DirectX;

namespace Dorrilin.Historica
{
	/// <summary>
	/// 敵弾はこのクラスを継承して作成します
	/// </summary>
	public abstract partial class EnemyShotHelper
	{
		public virtual void Destruct(CommitResult result)
		{
			// Only a crash spawns an effect; escape and continue leave nothing behind.
			switch (result)
			{
				case CommitResult.DropByCrash:
					// The score popup is shown at the shot's position and is worth 200.
					Effects.AddScore e = new Effects.AddScore();
					e.Position = Position;
					e.Value = 200;
					e.Ratio = 100;
					GameHelper.AddNewEffect(EffectType.AddScore, ref e._effect);
					break;
			}
		}
	}
}
