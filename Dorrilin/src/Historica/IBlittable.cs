/*
 * Exposes an object's state as NumDWORD ints, read and written by index.
 */
namespace Dorrilin.Historica
{
	/// <summary>
	/// リプレイに利用する場合に、頻繁な変換を避けるためにクラスを構造体として取り出すのに使います。
	/// </summary>
	public unsafe interface IBlittable
	{
		void Set(int index, int value);

		int GetInt(int index);

		int NumDWORD { get; }

	}
}
