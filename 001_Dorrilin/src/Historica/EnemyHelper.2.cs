using Dorrilin.orzEngine;
using Dorrilin.orzEngine.Graphical;
using Dorrilin.orzEngine.Collision;
using System.Windows.Forms;
using Microsoft.DirectX;
using G = Dorrilin.orzEngine.GlobalVariables;

namespace Dorrilin.Historica
{
	/// <summary>
	/// 敵をこのクラスを継承して作成します
	/// </summary>
	public abstract class EnemyHelper : GameObject
	{
		/// <summary>
		/// Lifeが減るときはこいつを呼ばないといけない(···メソッド分けろよ)
		/// </summary>
		/// <param name="num"></param>
		protected void DecrementLife(int num)
		{
			// No clamp at zero, so Life can go negative; passing a negative num raises Life
			// instead of lowering it.
			Life -= num;
		}
	}
}
