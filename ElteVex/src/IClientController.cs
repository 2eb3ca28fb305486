/*
 * Client-side hooks for order commands, logout, initialization and list handling, keyed by isin
 * where an instrument is involved.
 */
namespace ElteVex
{
	public interface IClientController
	{
		void OnSell(string isin, double value, int volume, int count);
		void OnBuy(string isin, double value, int volume, int count);
		void OnDDM(string isin);

		bool CanMakeOrders(string isin);
		bool ShowOrderCommands { get; }

		void Logout(bool intermediate);
		void Init();

        bool EnableOneOfferPanel { get; }
        void FillDefaultList();

        bool CanManipulateListInDemo { get; }
	}
}
