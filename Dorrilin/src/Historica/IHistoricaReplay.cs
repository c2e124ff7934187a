/*
 * Contract for writing a replay to a stream and reading it back.
 */
using System.IO;

namespace Dorrilin.Historica
{
	public interface IHistoricaReplay
	{
		void Save(Stream stream);

		void Load(Stream stream);

	}
}
