using Sitana.Framework.Serialization;
using Sitana.Framework.Settings;

namespace EvroMex
{
	/// <summary>
	/// Hands out request ids. The last id is saved with the settings on every call, so ids stay
	/// unique across runs.
	/// </summary>
	public class RequestIdGenerator : SingletonSettings<RequestIdGenerator>
	{
		readonly object _requestIdGeneratorSynchronization = new object();

		[XSerializable]
		public long LastId { get; set; }

		public RequestId GetNewId()
		{
			lock (_requestIdGeneratorSynchronization)
			{
				LastId++;
				Serialize();
				return new RequestId(LastId.ToString());
			}
		}
	}
}
