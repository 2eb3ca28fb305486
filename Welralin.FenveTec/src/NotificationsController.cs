/*
 * Keeps the visible list showing only the newest notification of each concrete type, while
 * _notifications keeps every pushed one. Pushing replaces the shown item of that type, carrying
 * its expanded state and raising its count; if that item is being dragged, the new one is queued
 * and retried on each Update. A click removes the whole type once the item reports it handled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sitana.Framework;
using Sitana.Framework.Cs;
using Sitana.Framework.Ui.Binding;
using Sitana.Framework.Ui.Controllers;
using Welralin.FenveTec.Notifications;

namespace Welralin.FenveTec
{
	public class NotificationsController : UiController
	{
		public static NotificationsController Current
		{
			get;
			private set;
		}

		public SharedValue<bool> ShowNotifications
		{
			get { return Welralin.CommonUi.MainController.Current.ShowOverlay; }
		}

		public ItemsList<NotificationBase> List = new ItemsList<NotificationBase>();

		List<NotificationBase> _notifications = new List<NotificationBase>();

		Queue<NotificationBase> _notificationsToAdd = new Queue<NotificationBase>();

		/// <summary>
		/// Enforces one instance; Current is set here and nowhere else.
		/// </summary>
		public NotificationsController()
		{
			if (Current != null)
				throw new Exception("There can be only one Notifications controller.");

			Current = this;
		}
		
		public void PushNotification(NotificationBase notification)
		{
			Type type = notification.GetType();
			NotificationBase previous = _notifications.FindLast(l => l.GetType() == type);

			if (previous != null)
			{
				if (previous.Dragged)
				{
					// Deferred while the shown item is dragged; Update retries it, and it queues
					// again if the drag continues.
					_notificationsToAdd.Enqueue(notification);
					return;
				}

				notification.Init(previous);
				notification.Expanded.Value = previous.Expanded.Value;
				List.Remove(previous);
				List.Add(notification);
			}
			else
			{
				notification.Init(null);
				List.Add(notification);
			}

			_notifications.Add(notification);
		}

		public void Clicked(NotificationBase notification)
		{
			if (notification.Clicked())
				UiTask.BeginInvoke(() => RemoveAll(notification));
		}
		
		public void Remove(NotificationBase notification)
		{
			Type type = notification.GetType();
			_notifications.Remove(notification);
			List.Remove(notification);

			try
			{
				// Last throws when no item of this type remains; the empty catch then leaves
				// nothing shown for that type.
				NotificationBase last = _notifications.Last(l => l.GetType() == type);
				last.Expanded.Value = notification.Expanded.Value;
				if (last != null)
					List.Add(last);
			}
			catch { }
		}

		public void RemoveAll(NotificationBase notification)
		{
			Type type = notification.GetType();
			List.Remove(notification);
			_notifications.RemoveAll(l => l.GetType() == type);
		}

		public void Clear()
		{
			List.Clear();
			_notifications.Clear();
		}

		protected override void Update(float time)
		{
			int count = _notificationsToAdd.Count;
			while (count-- > 0)
				PushNotification(_notificationsToAdd.Dequeue());
		}
	}
}
