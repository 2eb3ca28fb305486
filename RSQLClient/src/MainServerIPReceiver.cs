/*
 * Obtains the main server address by connecting to one of two cluster endpoints and reading a
 * zero-terminated reply. GetIP sets ShouldConnect and tries cluster one. If that connect reports
 * an error, or its timer elapses first, cluster two is tried; cluster two's timer in turn falls
 * back to cluster one. Attempts alternate until an address arrives or ShouldConnect is cleared by
 * Disconnect or SilentDisconnect. Bytes from either connector collect in one shared buffer. Once
 * the buffer ends in a zero byte, it is decoded, optionally replaced by a custom address and
 * raised through IPEventHandler, and the connectors are then shut down on a background task.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ElteVex;
using ElteVex.Debugging;
using ElteVex.Enums;
using ElteVex.EventArguments;

namespace RSQLClient {
	class MainServerIPReceiver : IDisposable {
		/// <summary>
		/// Both timers share one interval and one handler, which tells them apart by sender.
		/// </summary>
		private NomTimer _connectWithClusterOneTimer;
		private NomTimer _connectWithClusterTwoTimer;

		public event EventHandler<IPEventArgs> IPEventHandler;
		public event EventHandler<ProviderStatusEventArgs> StatusEventHandler;

		public bool ShouldConnect {
			get { return _shouldConnect; }

			set { _shouldConnect = value; }
		}

		/// <summary>
		/// Field initializers run before the constructor body, so both connectors exist when
		/// InitConnectors subscribes to them.
		/// </summary>
		private SocketConnector _clusterOneConnector = new SocketConnector(false) {
			Port = Defines.ClusterPort,
			ServerIp = Defines.IPCluster1
		};

		private SocketConnector _clusterTwoConnector = new SocketConnector(false) {
			Port = Defines.ClusterPort,
			ServerIp = Defines.IPCluster2
		};

		public MainServerIPReceiver() {
			InitTimers();
			InitConnectors();
		}

		private void InitTimers() {
			_connectWithClusterOneTimer = new NomTimer(Defines.IntervalConnectedToServer);
			_connectWithClusterOneTimer.Callback += new EventHandler(_connectWithClusterTimer_Elapsed);

			_connectWithClusterTwoTimer = new NomTimer(Defines.IntervalConnectedToServer);
			_connectWithClusterTwoTimer.Callback += new EventHandler(_connectWithClusterTimer_Elapsed);
		}

		private void InitConnectors()	{
			_clusterOneConnector.ConnectEventHandler += _clusterConnector_Connect;
			_clusterTwoConnector.ConnectEventHandler += _clusterConnector_Connect;

			_clusterOneConnector.ReceiveEventHandler += _clusterConnector_ReceiveData;
			_clusterTwoConnector.ReceiveEventHandler += _clusterConnector_ReceiveData;
		}

		/// <summary>
		/// Returns early once ShouldConnect is false, so late callbacks cannot restart an attempt.
		/// The timer is started before Connect so that a connect that never completes still hands
		/// over to cluster two when the timer elapses.
		/// </summary>
		private void	ConnectClusterOne() {
			if (ShouldConnect == false) {
				return;
			}

			NotifyChangeStatus(MainServerStatus.Connection);

			StartClusterOneTimer();
			_clusterOneConnector.Connect();
		}

		private void	ConnectClusterTwo() {
			if (ShouldConnect == false) {
				return;
			}

			NotifyChangeStatus(MainServerStatus.SecondConnection);

			StartClusterTwoTimer();
			_clusterTwoConnector.Connect();
		}

		/// <summary>
		/// Volatile so that a write from Disconnect is seen by reads in timer and connector
		/// callbacks without locking.
		/// </summary>
		volatile bool _shouldConnect;

		public void		GetIP() {
			// This must be set before ConnectClusterOne, which otherwise returns immediately.
			ShouldConnect = true;

			ConnectClusterOne();
		}

		private void	StartClusterOneTimer() {
			_connectWithClusterOneTimer.Start();
		}

		private void	StopClusterOneTimer() {
			_connectWithClusterOneTimer.Stop();
		}

		private void	StartClusterTwoTimer() {
			if (ShouldConnect == false) {
				return;
			}

			_connectWithClusterTwoTimer.Start();
		}

		private void	StopClusterTwoTimer() {
			_connectWithClusterTwoTimer.Stop();
		}

		/// <summary>
		/// An elapsed timer means that attempt took too long: its connector is dropped silently and
		/// the other cluster is tried. Any other sender throws.
		/// </summary>
		private void _connectWithClusterTimer_Elapsed(object sender, EventArgs e) {
			if (ShouldConnect == false) {
				return;
			}

			if (sender == _connectWithClusterOneTimer) {
				_clusterOneConnector.SilentDisconnect();
				ConnectClusterTwo();
			}	else 
				if (sender == _connectWithClusterTwoTimer) {
					_clusterTwoConnector.SilentDisconnect();
					ConnectClusterOne();
				}	else
					throw new ArgumentException("sender");
		}

		/// <summary>
		/// Only a failure carrying a non-null error is acted on; a successful connect just waits
		/// for data. A failure on cluster one moves on to cluster two. A failure on cluster two
		/// reports ConnectionFail, but the timer started for that attempt is not stopped here, so
		/// when it elapses cluster one is tried again.
		/// </summary>
		private void _clusterConnector_Connect(object sender, ConnectionEventArgs eventArgs) {
			if (ShouldConnect == false) {
				return;
			}

			if (sender == _clusterOneConnector) {
				if (eventArgs.IsConnected == false &&
					  eventArgs.ConnectionError != null) {
					// Drops any partial reply so bytes from the two servers never mix in the
					// shared buffer.
					_ipServerBuffer.Clear();
					ConnectClusterTwo();
				}
			}	else
				if (sender == _clusterTwoConnector) {
					if (eventArgs.IsConnected == false && 
					    eventArgs.ConnectionError != null) {
						_ipServerBuffer.Clear();
						NotifyChangeStatus(MainServerStatus.ConnectionFail);
					}
				} else
					throw new ArgumentException("sender");
		}

		public void Disconnect() {
			// Cleared first so that callbacks arriving during teardown return early.
			ShouldConnect = false;

			StopClusterOneTimer();
			StopClusterTwoTimer();

			_clusterOneConnector.Disconnect();
			_clusterTwoConnector.Disconnect();
			_ipServerBuffer.Clear();
		}

		/// <summary>
		/// Runs the same steps as Disconnect but calls SilentDisconnect on the connectors.
		/// </summary>
		internal void SilentDisconnect() {
			ShouldConnect = false;

			StopClusterOneTimer();
			StopClusterTwoTimer();

			_clusterOneConnector.SilentDisconnect();
			_clusterTwoConnector.SilentDisconnect();

			_ipServerBuffer.Clear();
		}

		/// <summary>
		/// Shared by both connectors; it holds bytes until a reply ending in a zero byte is
		/// complete.
		/// </summary>
		List<byte> _ipServerBuffer = new List<byte>();
		/// <summary>
		/// Copies length bytes starting at index. For example, data {1,2,3,4} with index 1 and
		/// length 2 gives {2,3}. Array.Copy throws if the range runs past the source.
		/// </summary>
		public static byte[] SubArray(byte[] data, int index, int length) {
			byte[] result = new byte[length];
			Array.Copy(data, index, result, 0, length);
			return result;
		}

		/// <summary>
		/// A reply may arrive in pieces, such as 5 bytes and then 3 bytes ending in zero. Only when
		/// the buffer's last byte is zero is all 8 bytes decoded as one string. Trim then removes
		/// zero characters from both ends.
		/// </summary>
		private void _clusterConnector_ReceiveData(byte[] data, int byteCount) {
			_ipServerBuffer.AddRange(SubArray(data, 0, byteCount));

			if (_ipServerBuffer.Count > 0 && _ipServerBuffer[_ipServerBuffer.Count - 1] == 0) {
				String ip = ReceivedMessageHelper.GetMessage(_ipServerBuffer);
				ip = ip.Trim('\0');

				// A configured custom address replaces the received one, but a reply must still
				// arrive before the event fires.
				if (CustomServerIPHandler.Instance.UseCustomMainServerIP) {
					ip = CustomServerIPHandler.Instance.MainServerIP;
				}

				if (IPEventHandler != null) {
					IPEventHandler(this, new IPEventArgs(ip));
				}

				_ipServerBuffer.Clear();
				// The teardown runs on a separate task, so this callback returns before the
				// connectors are disconnected. Exceptions from that task are passed to TaskHelper.
				TaskHelper.HandleTaskExceptionIfOccurr(Task.Factory.StartNew(SilentDisconnect));
			}
		}

		private void NotifyChangeStatus(MainServerStatus newStatus) {
			if (StatusEventHandler != null) {
				StatusEventHandler(this, new ProviderStatusEventArgs(newStatus));
			}
		}

		#region IDisposable Members

		public void Dispose() {
			// Disconnect runs first, and then each timer and connector is disposed and its field
			// set to null.
			Disconnect();

			if (_connectWithClusterOneTimer != null) {
				_connectWithClusterOneTimer.Dispose();
				_connectWithClusterOneTimer = null;
			}

			if (_connectWithClusterTwoTimer != null) {
				_connectWithClusterTwoTimer.Dispose();
				_connectWithClusterTwoTimer = null;
			}

			if (_clusterOneConnector != null) {
				_clusterOneConnector.Dispose();
				_clusterOneConnector = null;
			}

			if (_clusterTwoConnector != null) {
				_clusterTwoConnector.Dispose();
				_clusterTwoConnector = null;
			}
		}

		#endregion
	}
}
