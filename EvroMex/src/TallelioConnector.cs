/*
 * Socket connection that sends requests and keeps a list of those not yet sent. SendData
 * serializes a request and records it before handing the bytes to the base class. NotifySend drops
 * the matching record once the base class reports the bytes as sent. Clear stops the response
 * timers of all still-pending requests. One lock guards the list across all three.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ElteVex;

namespace EvroMex
{
	/// <summary>
	/// base(true) is passed to the SocketConnector constructor. The host and port are fixed here.
	/// </summary>
	class TallelioConnector : SocketConnector
	{
		private object _tallelioConnectorSynchronization = new object();
		private List<EvroMex.MessagesSend.Request> _requests = new List<MessagesSend.Request>();

		internal TallelioConnector()
			: base(true)
		{
			this.ServerIp = "fix.api.example";
			this.Port = Defines.NorsavanServerPort;
		}

		/// <summary>
		/// A request whose ToByteArray returns null is neither sent nor tracked. Any exception is
		/// caught and dropped, so the caller gets no sign of failure.
		/// </summary>
		public void SendData(EvroMex.MessagesSend.Request request)
		{
			try
			{
				lock (_tallelioConnectorSynchronization)
				{
					byte[] data = request.ToByteArray();

					if (data != null)
					{
						// The request is recorded before the send so that NotifySend, which may
						// run as soon as the bytes go out, can find it.
						_requests.Add(request);
						base.SendData(data);
					}
				}

			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// The base clear runs first, then every pending request has its response timer stopped and
		/// the list is emptied.
		/// </summary>
		protected override void Clear()
		{
			base.Clear();
			lock (_tallelioConnectorSynchronization)
			{
				_requests.ForEach(request => request.StopResponseTimer());
				_requests.Clear();
			}
		}

		/// <summary>
		/// The removal runs on a separate task, so base.NotifySend may run before the request
		/// leaves the list.
		/// </summary>
		protected override void NotifySend(byte[] sendData)
		{
			TaskHelper.HandleTaskExceptionIfOccurr(Task.Run(() =>
			{
				lock (_tallelioConnectorSynchronization)
				{
					// Compares arrays by reference, so only a request whose Buffor is the very
					// array that was sent matches. Only the first match is removed.
					int index = _requests.FindIndex(reques => reques.Buffor == sendData);
					if (index >= 0)
					{
						_requests.RemoveAt(index);
					}
				}
			}));
			base.NotifySend(sendData);
		}
	}
}
