/*
 * Data holders that can clear their series and report having data.
 */
namespace ElteVex.Interfaces
{
	public interface IDataContainer
	{
		void ResetAllSeries();
		bool HasData { get; }
	}
}
