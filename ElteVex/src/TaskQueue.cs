using System.Threading.Tasks;

namespace ElteVex
{
	//You can synchronize task in single thread.
	//In normal scenario (without awaitable task) in fact it works similar to work queue (Enqueue has not strict ordered).
	//But some of this task has awaitable task - so order may accur. For example:
	//Enqueue( () => {run1} )
	//Enqueue( () => {awaiting some work} )
	//Enqueue( () => {run2} )
	//Enqueue( () => {awaiting some work} )
	//Enqueue( () => {run3} )
	//result execution: run1 run3 awaited run2 awaited
	//
	//with TaskQueue:
	//Enqueue( () => {run1} )   execution: run1, release thread
	//Enqueue( () => {awaiting some work} )    queue, run task
	//Enqueue( () => {run2} )   queue
	//Enqueue( () => {awaiting some work} )    queue
	//Enqueue( () => {run3} )   queue
	//result execution: run1
	//<after task ends> (next, on a pool thread, never inline under the queue's lock): run2
	//<after task ends> (next, on a pool thread, never inline under the queue's lock): run3
	//It often used for operations on passed resource or just for writes subscriptions in serial port communication
	//


	/// <summary>
	/// Represent thread that perform sync asynchronous operation
	/// </summary>
	/// <remarks>
	/// <para>The implementation of this struktur was created as reaction into the problem with ContinueWith method. Now the thread proceeding operation only if Task are running, otherwise next thread is running.</para>
	/// <para>For additional information <see cref="https://channel9.msdn.com/Shows/Going+Deep/Stephen-Toub-Patterns-of-Parallel-Programming"/>.</para>
	/// </remarks>
	/// <code>
	/// TaskQueue queue = new TaskQueue();
	/// queue.Enqueue(() => {list.Add(1); Task.Delay(15); });
	/// queue.Enqueue(() => {list.Add(2);} );
	/// queue.Enqueue(() => {list.Add(3);} );
	/// queue.Enqueue(() => {list.Add(4);} );
	/// </code>
	public class TaskQueue
	{
		private readonly object _sync = new object ();
		/// <summary>
		/// Only the last task is tracked weakly; if it has been collected, the next action starts
		/// with Task.Run instead of continuing it.
		/// </summary>
		private readonly System.WeakReference<Task> _task = new System.WeakReference<Task>(null);

		/// <summary>
		/// Enqueue action that is to perform in next task thread
		/// </summary>
		public Task Enqueue (System.Action action)
		{
			lock (this._sync)
			{
				Task newTask, last;
				
				// Each action continues the previous task, so actions run one after another in
				// order even when earlier ones fault. An action that starts async work and returns
				// does not hold back the next one.
				newTask = this._task.TryGetTarget(out last) ? 
					last.ContinueWith(_ => action(), TaskScheduler.Default) : 
					Task.Run(action);

				this._task.SetTarget(newTask);

				return newTask;
			}
		}
	}
}
