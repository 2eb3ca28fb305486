using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Welralin.Tests.Host
{
    // The Norsavan wallet on the stand-in servers, opened from the main menu after logging in as
    // a user of Data/users.json (jan: 50 000 PLN cash, 100 KGHM, a credit line; anna: two share
    // accounts, a derivatives one with earlier operations and a multi-currency one): the account summary
    // and papers as Tallelio reports them, an order from a position, a credit draw and payback, a
    // transfer between accounts and one from the multi-currency account's USD, the financial
    // history, its filter and pages, and the choice of the active account, from the menu and from
    // the wallet's header, where AAPL bought and then sold settled in PLN, at the rates their
    // summaries show, move the PLN cash and position and not the USD ones, and are still there
    // after a restart.
    [Collection("Host")]
    public class NorsavanWalletTests
    {
        static string LogIn(string user, string password) => $@"
type UserName {user}
type Password {password}
tap Login
wait 2
tap MessageBoxButton2
wait 3
tap Menu
";

        static readonly string Login = LogIn("jan", "tajne123");

        const string Transfer100 = @"
tap MenuWallet
wait 1
tap WalletTabTransfers
wait 1
tap TransferDo
wait 1
type TransferAmount 100
tap Accept
wait 1
tap MessageBoxOk
wait 1
";

        [Fact]
        public void AccountSummaryShowsTheCashAndTheWholeValue()
        {
            string screen = HostRun.Run("Norsavan", Login + "tap MenuWallet\nwait 2\nquit\n").Last().Screen;
            Assert.Contains("UiRadioButton #WalletTabSummary: (o) Podsumowanie rachunku", screen);
            Assert.Contains("UiValueLabel #SummaryCash: 50 000.00", screen);
            // The whole account is the cash plus 100 KGHM at the last price.
            var papers = Regex.Match(screen, @"#SummaryPapersValue: ([\d ]+\.\d\d)\n.*\n.*#SummaryAllCash: ([\d ]+\.\d\d)");
            Assert.True(papers.Success, screen);
            double value = double.Parse(papers.Groups[1].Value.Replace(" ", ""));
            Assert.True(value > 0);
            Assert.Equal(50000 + value, double.Parse(papers.Groups[2].Value.Replace(" ", "")), 2);
        }

        [Fact]
        public void PapersPageShowsTheHeldPosition()
        {
            var screens = HostRun.Run("Norsavan", Login + "tap MenuPapers\nwait 2\ntap PaperBuy\nwait 1\nquit\n");
            string screen = screens.Last(s => s.Command == "wait 2").Screen;
            Assert.Contains("UiRadioButton #WalletTabPapers: (o) Papiery wartościowe", screen);
            Assert.Matches(new Regex(@"UiListBox #Papers\n *UiLabel: KGHM POLSKA MIEDZ\n *UiValueLabel: 100\n *UiValueLabel: [1-9][\d ]*\.\d\d\n *UiButton #PaperBuy: Kupno\n *UiButton #PaperSell: Sprzedaż\n *UiLabel: PLN"), screen);
            // The row's Buy opens the order form on the instrument, buying.
            Assert.Matches(new Regex(@"#OrderAsset: KGHM POLSKA MIEDZ\n(.*\n)*? *UiRadioButton #OrderBuy: \(o\) Kupno"), screens.Last().Screen);
        }

        [Fact]
        public void CreditDrawAndPaybackMoveTheCash()
        {
            var screens = HostRun.Run("Norsavan", Login + @"
tap MenuWallet
wait 1
tap WalletTabCredits
wait 2
tap CreditDraw
wait 1
type CreditAmount 20000
type CreditAmount 1000
tap CreditAccept
tap MessageBoxButton1
wait 1
tap MessageBoxOk
tap CreditPayback
wait 1
type CreditAmount 400
tap CreditAccept
tap MessageBoxButton1
wait 1
tap MessageBoxOk
tap WalletTabSummary
wait 1
tap WalletTabHistory
wait 1
tap Operacje
tap Payments
tap HistoryFilterAccept
wait 2
tap HistoryFilterCaption
tap Operacje
tap Repayments
tap HistoryFilterAccept
wait 2
quit
");
            // Above the line's 10 000 the draw cannot be sent.
            Assert.Contains("UiButton #CreditAccept: Uruchomienie kredytu (disabled)", screens.First(s => s.Command == "type CreditAmount 20000").Screen);
            Assert.Contains("Czy uruchomić z rachunku 00-22-123456 kwotę 1 000.00 w ramach kredytu K/00-22-123456?", screens.First(s => s.Command == "tap CreditAccept").Screen);
            Assert.Contains(screens, s => s.Screen.Contains("UiLabel #MessageBoxText: Dyspozycja uruchomienia kredytu została przyjęta."));
            // The stand-in's new credit info lets the draw be paid back in the same session.
            Assert.Contains("UiLabel #CreditMaxAmount: 1 000.00", screens.First(s => s.Command == "tap CreditPayback").Screen);
            Assert.Matches(new Regex(@"#CreditsMaxDraw: 9 400.00\n.*\n *UiLabel #CreditsMaxPayBack: 600.00"), screens.Last(s => s.Command == "tap MessageBoxOk").Screen);
            Assert.Contains("UiValueLabel #SummaryCash: 50 600.00", screens[screens.FindIndex(s => s.Command == "tap WalletTabHistory") - 1].Screen);
            // In the financial history the draw is money paid in, the payback a repayment.
            Assert.Matches(new Regex(@"#HistoryFilterCaption: Wpłaty, .*\n *UiListBox #History\n *UiLabel: .*\n *UiLabel: Kredyt\n *UiLabel: 1 000.00\n *UiLabel: pln\n *UiLabel: PLN\n"),
                screens[screens.FindLastIndex(s => s.Command == "tap HistoryFilterCaption") - 1].Screen);
            Assert.Matches(new Regex(@"#HistoryFilterCaption: Spłaty, .*\n *UiListBox #History\n *UiLabel: .*\n *UiLabel: Splata kredytu\n *UiLabel: -400.00\n *UiLabel: pln\n *UiLabel: PLN\n"), screens.Last().Screen);
        }

        [Fact]
        public void TransferBetweenAccountsMovesTheFunds()
        {
            var screens = HostRun.Run("Norsavan", LogIn("anna", "haslo456") + @"
tap MenuWallet
wait 1
tap WalletTabTransfers
wait 2
tap TransferDo
wait 1
tap TransferDestination
tap 00-22-654321
type TransferAmount 250
tap Accept
wait 1
tap MessageBoxOk
wait 1
tap TransferDo#3
wait 1
type TransferAmount 100
tap Accept
wait 1
tap MessageBoxOk
wait 1
tap TransferDo
wait 1
type TransferAmount 0.01
tap Accept
wait 1
tap MessageBoxOk
wait 1
tap TransferDo
wait 1
type TransferAmount 4749.99
tap Accept
wait 1
tap MessageBoxOk
wait 1
quit
");
            // The last row's account (rows follow the accounts' kinds, then numbers), its bank
            // account offered first, then the user's other accounts.
            string form = screens.First(s => s.Command == "tap TransferDestination").Screen;
            Assert.Contains("UiLabel #TransferAccountNumber: 00-22-654322", form);
            Assert.Contains("UiValueLabel #TransferFreeFunds: 5 000.00", form);
            Assert.Contains("UiButton #TransferDestination: 27...355395", form);
            Assert.Contains("UiButton #00-22-654321: 00...654321", form);
            Assert.Contains("UiButton #TransferDestination: 00...654321", screens.First(s => s.Command == "type TransferAmount 250").Screen);
            Assert.Contains(screens, s => s.Screen.Contains("UiLabel #MessageBoxText: Dyspozycja przelewu została przyjęta."));
            Assert.Matches(new Regex(@"UiLabel: 00-22-654321\n *UiLabel: Rachunek inwestycyjny\n *UiValueLabel: 20 250.00\n(.*\n)*? *UiLabel: 00-22-654322\n *UiLabel: Rachunek inwestycyjny\n *UiValueLabel: 4 750.00"), screens[screens.FindIndex(s => s.Command == "tap TransferDo#3") - 1].Screen);
            // The multi-currency account's USD row: its USD bank account, and the transfer leaves
            // the USD cash.
            string usd = screens.Single(s => s.Command == "type TransferAmount 100").Screen;
            Assert.Contains("UiLabel #TransferAccount: Rachunek inwestycyjny (USD)", usd);
            Assert.Contains("UiButton #TransferDestination: 27...355840", usd);
            Assert.Matches(new Regex(@"UiLabel: 00-22-654320\n *UiLabel: Rachunek inwestycyjny\n *UiValueLabel: 2 900.00\n *UiLabel: USD"), screens.Last().Screen);
            // An amount with cents is sent as typed, so the whole of the free funds can be sent.
            Assert.Matches(new Regex(@"UiLabel: 00-22-654322\n *UiLabel: Rachunek inwestycyjny\n *UiValueLabel: 0.00\n"), screens.Last().Screen);
        }

        [Fact]
        public void FinancialHistoryListsTheTransfer()
        {
            var screens = HostRun.Run("Norsavan", Login + Transfer100 + @"
tap WalletTabHistory
wait 1
tap HistoryFilterAccept
wait 2
tap HistoryFilterCaption
tap Operacje
tap Payments
tap HistoryFilterAccept
wait 2
tap HistoryFilterCaption
tap Operacje
tap Withdrawals
tap HistoryFilterAccept
wait 2
tap HistoryFilterCaption
tap Operacje
tap WithoutTransactions
tap HistoryFilterAccept
wait 2
quit
");
            string screen = screens.First(s => s.Command == "wait 2" && s.Screen.Contains("#History\n")).Screen;
            Assert.DoesNotContain("#HistoryEmpty", screen);
            // The operation (date, description, value, currency), then the summary by currency,
            // ending with its minus and balance.
            Assert.Matches(new Regex(@"UiListBox #History\n *UiLabel: .*\n *UiLabel: Przelew 61109010140000071219812874\n *UiLabel: -100.00\n *UiLabel: pln\n(.*\n)*? *UiLabel: -100.00\n *UiLabel: -100.00\n *UiDispositionNavigation"), screen);
            // Filtered by operation, then reopened and filtered again.
            Assert.Contains("UiLabel #HistoryEmpty: Brak operacji w wybranym okresie", screens.Last(s => s.Screen.Contains("#HistoryFilterCaption: Wpłaty, ")).Screen);
            Assert.Matches(new Regex(@"#HistoryFilterCaption: Wypłaty, .*\n *UiListBox #History\n *UiLabel: .*\n *UiLabel: Przelew "), screens[screens.FindLastIndex(s => s.Command == "tap HistoryFilterCaption") - 1].Screen);
            // Every operation but trades.
            Assert.Matches(new Regex(@"#HistoryFilterCaption: Bez transakcji, .*\n *UiListBox #History\n *UiLabel: .*\n *UiLabel: Przelew "), screens.Last().Screen);
        }

        [Fact]
        public void FinancialHistoryPagesWithoutRepeats()
        {
            // anna's derivatives account has 92 earlier operations (Data/tallelio.json), four pages
            // of 30; back on the page, the 90 rows shown come again as one page before the last.
            var screens = HostRun.Run("Norsavan", LogIn("anna", "haslo456") + @"
tap MenuWallet
wait 1
tap WalletAccount
tap 00-22-654323
wait 1
tap WalletTabHistory
wait 1
tap HistoryFilterAccept
wait 2
tap HistoryMore
wait 2
tap HistoryMore
wait 2
tap WalletTabSummary
tap WalletTabHistory
wait 2
tap HistoryMore
wait 2
quit
");
            foreach (var (screen, count) in new[] { (screens[screens.FindIndex(s => s.Command == "tap WalletTabSummary") - 1].Screen, 90), (screens.Last().Screen, 92) })
            {
                var rows = Regex.Matches(screen, @"UiLabel: .*\n *UiLabel: .*\n *UiLabel: pln\n").Select(m => m.Value).ToList();
                Assert.Equal(count, rows.Count);
                Assert.Equal(count, rows.Distinct().Count());
            }
            Assert.DoesNotContain("#HistoryMore", screens.Last().Screen);
        }

        // An AAPL order on the multi-currency account, settled in PLN: side, count and limit.
        static string Aapl(string side, int count, int limit) => $@"
tap MenuMakeOrder
type AssetName AAPL
tap OrderAssetItem
wait 2
tap Order{side}
wait 1
tap AccountsPopupTargetWhenAlot
tap 00-22-654320
wait 1
type OrderCount {count}
type OrderLimit {limit}
tap OrderProcess
wait 2
tap SummarySend
wait 2
tap MessageBoxOk
drag NotificationRealisation -0.6
tap Menu
";

        [Fact]
        public void ChosenAccountIsShownInTheWallet()
        {
            var runs = HostRun.Restarted("Norsavan", LogIn("anna", "haslo456") + Aapl("Buy", 3, 300) + Aapl("Sell", 2, 200) + @"
tap MenuWallet
wait 2
tap Menu
tap MenuAccount
tap 00-22-654322
wait 2
tap WalletTabPapers
wait 1
tap WalletTabSummary
tap WalletAccount
tap 00-22-654320
wait 1
tap CurrencyPLN
tap CurrencyUSD
quit
", LogIn("anna", "haslo456") + "tap MenuWallet\nwait 2\ntap WalletAccount\ntap 00-22-654320\nwait 1\ntap WalletTabPapers\nwait 1\nquit\n");
            var screens = runs[0];
            Assert.Contains("UiValueLabel #SummaryCash: 20 000.00", screens.First(s => s.Command == "tap MenuWallet").Screen);
            Assert.Contains("UiCheckBox #MenuAccount: [ ] Rachunek 00-22-654322", screens.First(s => s.Command == "tap 00-22-654322").Screen);
            Assert.Contains("UiValueLabel #SummaryCash: 5 000.00", screens.Last(s => s.Command == "wait 2").Screen);
            Assert.Matches(new Regex(@"UiListBox #Papers\n *UiLabel: ORLEN\n *UiValueLabel: 10\n"), screens[screens.FindIndex(s => s.Command == "tap WalletTabPapers") + 1].Screen);
            // The wallet's header lists the accounts; the multi-currency one shows a page a currency.
            Assert.Contains("UiButton #00-22-654320: 00-22-654320", screens.First(s => s.Command == "tap WalletAccount").Screen);
            Assert.Contains("UiButton #WalletAccount: 00-22-654320 Rachunek inwestycyjny", screens.Last().Screen);
            // The 3 AAPL bought and the 2 sold at the start are settled in PLN at the USD buy's and
            // sale's rates of the session (Data/tallelio.json), shown on the form, and paid in PLN
            // with the commission; the USD stays.
            Assert.Contains("UiLabel #OrderExchangeRate: Kurs wymiany 3.908", screens.Single(s => s.Command == "type OrderCount 2").Screen);
            Assert.Matches(new Regex(@"#SummaryExchangeRate: Kurs wymiany 3.908\n(.*\n)*? *UiLabel: Wartość z prowizją\n *UiLabel: 1 557.10\n *UiLabel: pln"), screens[screens.FindLastIndex(s => s.Command == "tap SummarySend") - 1].Screen);
            // The trades' prices from their toasts.
            var prices = new[] { "Kupno", "Sprzedaż" }.Select(side => double.Parse(screens.Select(s => Regex.Match(s.Screen, "UiLabel: " + side + @"\n.*\n.*\n *UiLabel #NotificationPrice: ([\d.]+)"))
                .First(m => m.Success).Groups[1].Value, CultureInfo.InvariantCulture)).ToList();
            double bought = Math.Round(3 * prices[0] * 3.952, 2), sold = Math.Round(2 * prices[1] * 3.908, 2);
            string cash = (10000 - bought - Math.Round(Math.Max(3, bought * 0.0039), 2) + sold - Math.Round(Math.Max(3, sold * 0.0039), 2))
                .ToString("0.00", CultureInfo.InvariantCulture).Insert(1, " ");
            Assert.Matches(new Regex(@"#CurrencyPLN: \(o\) PLN\n(.*\n)*? *UiLabel: Gotówka\n *UiValueLabel: " + cash + @"\n"), screens.Single(s => s.Command == "tap CurrencyPLN").Screen);
            Assert.Matches(new Regex(@"#CurrencyUSD: \(o\) USD\n(.*\n)*? *UiLabel: Gotówka\n *UiValueLabel: 3 000.00\n *UiLabel: Wartość rachunku USD"), screens.Last().Screen);
            // After a restart the papers: the USD position as it was, and the one AAPL left settled
            // in PLN in a row of its own, valued at the reference price and the sale's rate.
            Assert.Matches(new Regex(@"UiLabel: AAPL\n *UiValueLabel: 5\n *UiValueLabel: 1 157.00\n(.*\n)* *UiLabel: AAPL\n *UiValueLabel: 1\n *UiValueLabel: 904.31\n(.*\n)* *UiLabel: PLN\n *UiValueLabel: 904.31\n"), runs[1].Last().Screen);
        }
    }
}
