/*
 * Maps the single-character notification category codes to enum values.
 */
using ElteVex.EnumTools;

namespace EvroMex
{
	public class NotificationCategory : EnumerationChar<NotificationCategory, NotificationCategory.NotificationCategoryValue>
	{
		public enum NotificationCategoryValue
		{
			Unknow = -1,

			AccauntBlocade = 'A',
			Logging = 'B',
			DmNorsavanMessages = 'C',
			Transactions = 'D',
			LoanExpiration = 'E',
			PersonalData = 'F',
			BankAccounts = 'G',
			Outlook = 'H',
			Applications = 'I',
			AccountStateChange = 'J',
			PriceAlert = 'K',

			// Names the notification list uses for the same categories
			Helpdesk = DmNorsavanMessages,
			ExecutionReport = Transactions,
			System = Applications,
			Alert = PriceAlert,
			CompanyRelation = AccountStateChange,
		}

		public static implicit operator NotificationCategory(NotificationCategoryValue someValue)
		{
			return new NotificationCategory { _value = someValue };
		}



	}
}
