/*
 * Runs an execute action on a repeating timer until a second, error timer fires, which stops both
 * timers and runs the error action. Init must be called before Start or Reset: Start arms the
 * timers once per Init, and Reset rebuilds them with the same intervals.
 */
using System;
using System.Timers;

namespace Welralin.CommonUi.Controllers.Alerts
{
	public class AlertsManagerDelayInvoker
	{
		private Action _executeAction;
		private Action _errorAction;
		private Timer _executeTimer;
		private Timer _errorTimer;
		private Boolean _canStart;
		
		private Object _lock = new Object();
		
		public void Start() {
			lock (_lock) {
				if (_canStart) {
					_executeTimer.Start();
					_errorTimer.Start();
					_canStart = false;
				}
			}
		}
		
		public void Init( Action ExecuteAction, double ExecuteDelay,
		                   Action ErrorAction, double ErrorDelay ) {
			lock (_lock) {
				_executeAction = ExecuteAction;
				_errorAction = ErrorAction;
				// Execute timer
				_executeTimer = new Timer(ExecuteDelay);
				_executeTimer.Elapsed += (x,y) => {
					lock (_lock) {
						_executeAction?.Invoke();
					}
				};
				// Error timer
				_errorTimer = new Timer(ErrorDelay);
				_errorTimer.Elapsed += (x,y) => {
					// Stopping both timers first ends the repeating execute calls before the error
					// action runs.
					Stop();
					lock (_lock) {
						_errorAction?.Invoke();
					}
				};
				_canStart = true;
			}
		}
		
		public void Reset() {
			Stop();
			Init(_executeAction, _executeTimer.Interval, _errorAction, _errorTimer.Interval);
		}
		
		private void Stop() {
			lock (_lock) {
				_executeTimer.Stop();
				_errorTimer.Stop();
			}
		}
	}
}
