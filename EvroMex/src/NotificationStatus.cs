/*
 * Holds one notification category's settings for three access fields and enforces which changes a
 * client may make. Fields arrive through ParseSpecificField by numeric code. Every write to an
 * access field passes through ChangeOption, which allows only a switch between paired states.
 * SetUpOptionsIfCan builds a copy that turns each DefaultNotChosen field into ChosenByClient, and
 * CreateFixMessageBody writes a status out under the same codes.
 */
using System;
using EvroMex.MessagesSend;
using Sitana.Framework;
using Sitana.Framework.Ui.Core;
using ElteVex.EnumTools;

namespace EvroMex
{
	public class NotificationStatus
	{
		public NotificationCategory NotoficationCategory { get; private set; }

		private NotificationAccess _notificationAccessNormetor;
		/// <summary>
		/// Assignments, including those made while parsing, go through ChangeOption, so they can
		/// throw if the current state forbids the new one.
		/// </summary>
		public NotificationAccess NotificationAccessNormetor
		{
			get
			{
				return _notificationAccessNormetor;
			}

			set
			{
				ChangeOption(ref _notificationAccessNormetor, value);
			}
		}

		private NotificationAccess _notificationAccessBtm;
		public NotificationAccess NotificationAccessBtm
		{
			get
			{
				return _notificationAccessBtm;
			}

			set
			{
				ChangeOption(ref _notificationAccessBtm, value);
			}
		}

		private NotificationAccess _notificationAccessBtmPush;
		public NotificationAccess NotificationAccessBtmPush
		{
			get
			{
				return _notificationAccessBtmPush;
			}

			set
			{
				ChangeOption(ref _notificationAccessBtmPush, value);
			}
		}

		public string Name { get; private set; }

		/// <summary>
		/// Returns false for an unknown code so the caller can tell the field was not consumed.
		/// Parsing into a field that already holds AlwaysChosen or NeverChosen throws, because the
		/// property setter applies the transition rules.
		/// </summary>
		internal bool ParseSpecificField(int code, string value)
		{
			switch (code)
			{
				case 10612:
					NotoficationCategory = NotificationCategory.FromString(value);
					return true;
				case 10616:
					NotificationAccessNormetor = NotificationAccess.FromString(value);
					return true;
				case 10617:
					NotificationAccessBtm = NotificationAccess.FromString(value);
					return true;
				case 10618:
					NotificationAccessBtmPush = NotificationAccess.FromString(value);
					return true;
				case 10615:
					this.Name = value;
					return true;
				default:
					return false;
			}
		}

		/// <summary>
		/// The category code is always written, and NotoficationCategory must be set. Access fields
		/// that are null are left out, so a copy from SetUpOptionsIfCan sends only the fields it
		/// switched.
		/// </summary>
		internal void CreateFixMessageBody(NotoficationChangeRequest notoficationChangeRequest)
		{
			notoficationChangeRequest.AddFixValue(10612, NotoficationCategory.ValueToString());

			if (NotificationAccessNormetor != null)
			{
				notoficationChangeRequest.AddFixValue(10616, NotificationAccessNormetor.ValueToString());
			}

			if (NotificationAccessBtm != null)
			{
				notoficationChangeRequest.AddFixValue(10617, NotificationAccessBtm.ValueToString());
			}

			if (NotificationAccessBtmPush != null)
			{
				notoficationChangeRequest.AddFixValue(10618, NotificationAccessBtmPush.ValueToString());
			}
		}

		public override string ToString()
		{
			// Pads Name to 25 characters and the next three values to 20, all left-aligned, so
			// lines form columns. Null values print as empty text.
			return string.Format("{0,-25}   {1,-20}   {2,-20}   {3,-20}   {4}", Name, NotoficationCategory, NotificationAccessNormetor, NotificationAccessBtm, NotificationAccessBtmPush);
		}

		/// <summary>
		/// A first assignment (old value null) is accepted as is. After that, AlwaysChosen and
		/// NeverChosen cannot change at all. Each Default state may move only to its client
		/// counterpart and back, so DefaultChosen goes only to UnchosenByClient, which returns only
		/// to DefaultChosen. Unknow and other values have no case and accept any new value.
		/// </summary>
		private void ChangeOption(ref NotificationAccess oldValue, NotificationAccess newValue)
		{
			if (oldValue != null)
			{
				switch (oldValue.Value)
				{
					case NotificationAccess.NotificationAccessValue.NeverChosen:
					case NotificationAccess.NotificationAccessValue.AlwaysChosen:
						throw new InvalidOperationException("Nie można zmienić podanej wartości");

					case NotificationAccess.NotificationAccessValue.DefaultChosen:
						if (newValue.Value != NotificationAccess.NotificationAccessValue.UnchosenByClient)
						{
							throw new ArgumentException("Niepoprawna wartość. Dozwolone tylko: " + NotificationAccess.NotificationAccessValue.UnchosenByClient.ToString());
						}
						break;

					case NotificationAccess.NotificationAccessValue.UnchosenByClient:
						if (newValue.Value != NotificationAccess.NotificationAccessValue.DefaultChosen)
						{
							throw new ArgumentException("Niepoprawna wartość. Dozwolone tylko: " + NotificationAccess.NotificationAccessValue.DefaultChosen.ToString());
						}
						break;

					case NotificationAccess.NotificationAccessValue.DefaultNotChosen:
						if (newValue.Value != NotificationAccess.NotificationAccessValue.ChosenByClient)
						{
							throw new ArgumentException("Niepoprawna wartość. Dozwolone tylko: " + NotificationAccess.NotificationAccessValue.ChosenByClient.ToString());
						}
						break;

					case NotificationAccess.NotificationAccessValue.ChosenByClient:
						if (newValue.Value != NotificationAccess.NotificationAccessValue.DefaultNotChosen)
						{
							throw new ArgumentException("Niepoprawna wartość. Dozwolone tylko: " + NotificationAccess.NotificationAccessValue.DefaultNotChosen.ToString());
						}
						break;
				}
			}

			// Assigns through ref, so the backing field of the calling property is updated.
			oldValue = newValue;
		}

		/// <summary>
		/// Returns null for every other state. In a new object a null passes ChangeOption and later
		/// makes CreateFixMessageBody skip that field.
		/// </summary>
		private NotificationAccess CreateNewValueIfCan(NotificationAccess oldValue)
		{
			if (oldValue != null && oldValue.Value == NotificationAccess.NotificationAccessValue.DefaultNotChosen)
			{
				return new NotificationAccess() { Value = NotificationAccess.NotificationAccessValue.ChosenByClient };
			}

			return null;
		}

		/// <summary>
		/// Returns null when no field is DefaultNotChosen. Otherwise it returns a new status with
		/// the same category. For example, if only the second field is DefaultNotChosen, the copy
		/// has ChosenByClient there and null in the other two. The original object is not changed.
		/// </summary>
		internal NotificationStatus SetUpOptionsIfCan()
		{
			if ((NotificationAccessNormetor != null && NotificationAccessNormetor.Value == NotificationAccess.NotificationAccessValue.DefaultNotChosen) ||
				(NotificationAccessBtm != null && NotificationAccessBtm.Value == NotificationAccess.NotificationAccessValue.DefaultNotChosen) ||
				(NotificationAccessBtmPush != null && NotificationAccessBtmPush.Value == NotificationAccess.NotificationAccessValue.DefaultNotChosen))
			{
				// The initializer runs on a fresh object whose fields are null, so ChangeOption
				// accepts each value without checks.
				return new NotificationStatus()
				{
					NotoficationCategory = new NotificationCategory() { Value = NotoficationCategory.Value },

					NotificationAccessNormetor = CreateNewValueIfCan(NotificationAccessNormetor),
					NotificationAccessBtm = CreateNewValueIfCan(NotificationAccessBtm),
					NotificationAccessBtmPush = CreateNewValueIfCan(NotificationAccessBtmPush),
				};
			}

			return null;
		}
	}
}
