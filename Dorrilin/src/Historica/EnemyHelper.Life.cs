using Dorrilin.orzEngine;
using System.Windows.Forms;
using Microsoft.DirectX;

namespace Dorrilin.Historica
{
	/// <summary>
	/// 敵をこのクラスを継承して作成します
	/// </summary>
	public abstract partial class EnemyHelper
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
