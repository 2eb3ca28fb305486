/*
 * Attaches a fault-only continuation that reads the task's exception, so the failure counts as
 * observed.
 */
using System.Threading.Tasks;

namespace ElteVex
{
	public static class TaskHelper
	{
		public static void HandleTaskExceptionIfOccurr(Task task)
		{
			task.ContinueWith(t =>
			{
				var aggException = t.Exception.Flatten();
			}, TaskContinuationOptions.OnlyOnFaulted);
		}
	}
}
