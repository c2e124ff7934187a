/*
 * Generic arithmetic over T: adding, subtracting, and scaling by a float.
 */
namespace Dorrilin.Util
{
	public interface ICalculator<T>
	{
		T Add(T a, T b);

		T Sub(T a, T b);

		T Mul(float a, T b);

		T Div(T a, float b);

	}
}
