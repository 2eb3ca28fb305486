/*
 * Maps the single-character access state of one notification channel to enum values.
 * NotificationStatus.ChangeOption uses these states to decide which changes are allowed.
 */
using ElteVex.EnumTools;

namespace EvroMex
{
	public class NotificationAccess : EnumerationChar<NotificationAccess, NotificationAccess.NotificationAccessValue>
	{
		public enum NotificationAccessValue
		{
			Unknow = -1,

			/// <summary>
			/// AlwaysChosen and NeverChosen are fixed. Each Default state pairs with one client
			/// state: DefaultChosen with UnchosenByClient, and DefaultNotChosen with
			/// ChosenByClient.
			/// </summary>
			AlwaysChosen = 'Z',
			NeverChosen = 'N',
			DefaultChosen = 'A',
			DefaultNotChosen = 'B',
			ChosenByClient = 'P',
			UnchosenByClient = 'M',
		}

		public static implicit operator NotificationAccess(NotificationAccessValue someValue)
		{
			return new NotificationAccess { _value = someValue };
		}
	}
}
