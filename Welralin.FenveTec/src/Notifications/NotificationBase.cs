/*
 * Base for stacked notifications: Init chains a new item to the previous one of the same type to
 * count repeats, and Expanded decides whether a click runs the subclass action.
 */
using System;
using EvroMex.MessagesReceived;
using Sitana.Framework;
using Sitana.Framework.Cs;
using EvroMex;

namespace Welralin.FenveTec.Notifications
{
	public abstract class NotificationBase
	{
		public int Count { get; private set; }

		public string Number { get; private set; }

		public bool NumberVisible { get; private set; }

		public bool Dragged { get; private set; }

		public SharedValue<bool> Expanded = new SharedValue<bool>();

		public SharedValue<bool> Flash = new SharedValue<bool>(true);

		public NotificationBase()
		{
			// Turns Flash off after a 0.1 delay on the shared invoker, so each new item flashes
			// briefly.
			Singleton<DelayedActionInvoker>.Instance.AddAction(0.1f, (float v) =>
				{
					Flash.Value = false;
				});
		}

		public void Init(NotificationBase previous)
		{
			if (previous == null)
			{
				Count = 1;
				NumberVisible = false;
			}
			else
			{
				// Counts stack per concrete type, so a previous item of another type throws.
				if (previous.GetType() != GetType())
					throw new Exception("Types not matching.");

				Count = previous.Count + 1;
				NumberVisible = true;
				Number = String.Format("{0}", Count);
			}
		}

		public void OnDrag(bool drag)
		{
			Dragged = drag;
		}

		public bool Clicked()
		{
			if (Expanded.Value)
			{
				OnClicked();
				return true;
			}

			return false;
		}

		protected virtual void OnClicked()
		{
		}
	}
}
