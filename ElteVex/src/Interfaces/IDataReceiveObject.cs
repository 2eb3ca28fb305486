/*
 * Objects that add and remove IDataReceiver subscriptions, report whether any exist, collect
 * receivers into a HashSet and reset data.
 */
namespace ElteVex.Interfaces
{
	using System.Collections.Generic;

	public interface IDataReceiveObject
	{
		bool AddSubscribtion(IDataReceiver dataReceiver);
		bool RemoveSubscribtion(IDataReceiver dataReceiver);
		bool AreSubscriptedData();
		void CollectAllReceivers(HashSet<IDataReceiver> receivers);
		void ResetAllData();
	}
}
