/*
 * Callbacks for session changes, session statistics and index change values.
 */
namespace ElteVex.Interfaces
{
	using ElteVex.Containers;
	using System;

	public interface IStatisticsReceiver
	{
		void OnSessionChanged(DateTime date);
		void OnStatistics(SessionStatistics sessionStatistics);
		void OnIndexChange(double change);
	}
}
