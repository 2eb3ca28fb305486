/*
 * Backs the main menu screen with shared values that the view binds to. The constructor lists the
 * broker accounts that have statement rights, loads two brand text resources, and restores the
 * order and instrument options from settings. It also wires the section flags as an accordion, so
 * opening one section closes the others and recomputes the separators. Handlers write user edits
 * back to the Norsavan or authorization settings. The Cboe state is refreshed when the view
 * attaches and on each config event until it detaches. Biometric confirmation blocks the calling
 * thread for up to 30 seconds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using EvroMex;
using EvroMex.Accounts;
using EvroMex.Enums;
using EvroMex.MessagesReceived;
using EvroMex.MessagesSend;
using Welralin.FenveTec.Logic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Welralin.FenveTec.Panels;
using ElteVex.Enums;
using Sitana.Framework;
using Sitana.Framework.Content;
using Sitana.Framework.Cs;
using Sitana.Framework.Management;
using Sitana.Framework.Settings;
using Sitana.Framework.Ui;
using Sitana.Framework.Ui.DefinitionFiles;
using Sitana.Framework.Ui.Views;
using Sitana.Framework.Validators.Errors;
using Welralin.CommonUi;
using Welralin.CommonUi.BiometricAuthentication;
using Welralin.CommonUi.Controllers;
using Welralin.CommonUi.DataObjects;
using Welralin.CommonUi.Logic;
using Welralin.CommonUi.Views;
using static Welralin.CommonUi.Views.UiDispositionAndContent;
using Sitana.Framework.Ui.Binding;
using Sitana.Framework.Ui.Core;

namespace Welralin.FenveTec.Controllers
{
	/// <summary>
	/// Adds Norsavan accounts, order defaults, Cboe access, template currencies and Face ID
	/// start-up to the shared main menu. Every public SharedValue or SharedString is bound state
	/// that the constructor, the handlers or the menu actions keep up to date.
	/// </summary>
	public class MainMenuNorsavanController : MainMenuController
	{
		/// <summary>
		/// InitPage reads this key. When it is true and the init state is None, the Cboe options
		/// panel opens as soon as the page starts.
		/// </summary>
		public const string ShowCboeInvokeParamName = "ShowCboe";

		/// <summary>
		/// One row in the account picker. Id is the broker account number, compared with
		/// NorsavanSettings.ActiveAccountNumber to decide which row is Selected.
		/// </summary>
		public class AccountInfo
		{
			public readonly string Id;
			public readonly string Text;
			/// <summary>
			/// UpdateAccount sets this on every row, to true only for the row whose Id equals the
			/// stored active account number.
			/// </summary>
			public SharedValue<bool> Selected = new SharedValue<bool>();

			public AccountInfo(string id, string text)
			{
				Id = id;
				Text = text;
			}
		}

		/// <summary>
		/// Both texts are read once in the constructor with carriage returns removed, so they never
		/// change for the life of the controller.
		/// </summary>
		public string SecurityInfoText { get; }
		public string CboeInfoText { get; }

		/// <summary>
		/// Holds only accounts for which HasRightToStatment is true. SelectedAccount is filled from
		/// all broker accounts, so it can name an account that has no row here.
		/// </summary>
		public readonly ItemsList<AccountInfo> Accounts = new ItemsList<AccountInfo>();
		public readonly SharedString SelectedAccount = new SharedString();
		/// <summary>
		/// The constructor's handlers keep at most one of these eight section flags true. Setting
		/// one to true clears the other seven.
		/// </summary>
		public readonly SharedValue<bool> AccountExpanded = new SharedValue<bool>();
		public readonly SharedValue<bool> WalletExpanded = new SharedValue<bool>();
		public readonly SharedValue<bool> OrdersExpanded = new SharedValue<bool>();
		public readonly SharedValue<bool> PanelsExpanded = new SharedValue<bool>();
		public readonly SharedValue<bool> MessagesExpanded = new SharedValue<bool>();
		public readonly SharedValue<bool> InformationServicesExpanded = new SharedValue<bool>();
		public readonly SharedValue<bool> TemplatesExpanded = new SharedValue<bool>();
		public readonly SharedValue<bool> OptionsExpanded = new SharedValue<bool>();

		/// <summary>
		/// Each flag is true only while neither of the two sections it separates is expanded.
		/// UpdateSeparators recomputes all of them.
		/// </summary>
		public readonly SharedValue<bool> ShowAccountWalletSeparator = new SharedValue<bool>();
		public readonly SharedValue<bool> ShowWalletOrdersSeparator = new SharedValue<bool>();
		public readonly SharedValue<bool> ShowOrdersPanelsSeparator = new SharedValue<bool>();
		public readonly SharedValue<bool> ShowPanelsOptionsSeparator = new SharedValue<bool>();
		public readonly SharedValue<bool> ShowOptionsRestSeparator = new SharedValue<bool>();
		public readonly SharedValue<bool> ShowMessagesPanelSeparator = new SharedValue<bool>();
		public readonly SharedValue<bool> ShowInformationServicesPanelSeparator = new SharedValue<bool>();
		public readonly SharedValue<bool> ShowTemplatesPanelSeparator = new SharedValue<bool>();

		public readonly SharedValue<bool> ShowCboeOptions = new SharedValue<bool>();
		public readonly SharedValue<bool> SyncMyInstruments = new SharedValue<bool>();
		public readonly SharedValue<bool> ShowBrokerOptions = new SharedValue<bool>();
		public readonly SharedValue<bool> OrderOptionsVisibility = new SharedValue<bool>();
		public readonly SharedValue<bool> OrderCurrencyOptionsVisibility = new SharedValue<bool>();
		/// <summary>
		/// Set to true in the constructor if any broker account is multicurrency. Nothing here sets
		/// it back to false.
		/// </summary>
		public readonly SharedValue<bool> EnableCurrencyOptions = new SharedValue<bool>();
		public readonly SharedValue<Texture2D> MessagesCenterIcon = new SharedValue<Texture2D>();

		/// <summary>
		/// Integer mirrors of the ShareOrderValueType and DerivateOrderValueType settings for the
		/// option selector. A value of 1 enables the matching amount field.
		/// </summary>
		public readonly SharedValue<int> ShareOrderValue = new SharedValue<int>();
		public readonly SharedValue<int> DerivateOrderValue = new SharedValue<int>();
		public readonly SharedString OrderShareAmount = new SharedString();
		public readonly SharedString OrderDerivateAmount = new SharedString();
		public readonly SharedValue<bool> ShareOrderAmountEnabled = new SharedValue<bool>(false);
		public readonly SharedValue<bool> DerivateOrderAmountEnabled = new SharedValue<bool>(false);

		public readonly SharedValue<bool> FaceIDOnStartAppVisible = new SharedValue<bool>(false);
		public readonly SharedValue<bool> FaceIDOnStartAppChecked = new SharedValue<bool>(false);

		public readonly SharedValue<bool> CboeOptionsEnabled = new SharedValue<bool>();
		public readonly SharedValue<bool> CboeIsChecked = new SharedValue<bool>(false);
		public readonly SharedValue<bool> CboeIsEnabled = new SharedValue<bool>(true);
		public readonly SharedString CboeCheckBoxCaption = new SharedString();

		/// <summary>
		/// A fixed en-US culture makes the integer parsing of order amounts independent of the
		/// device's regional settings.
		/// </summary>
		private static readonly System.Globalization.CultureInfo EditNumberCulture = new System.Globalization.CultureInfo("en-US");

		public static InvokeParam GetShowCboeInvokeParam() => new InvokeParam(ShowCboeInvokeParamName, true);

		public MainMenuNorsavanController()
		{
			// The loop does two things: it adds rows only for accounts with statement rights, and
			// it turns on the currency options if any account is multicurrency, even one without a
			// row.
			foreach (BrokerAccount account in Services.Get<NorsavanServiceProvider>().GetAllBrokerAccounts())
			{
				if (account.HasRightToStatment())
				{
					AccountInfo info = new AccountInfo(account.Number, CreateAccountDescription(account));
					Accounts.Add(info);
				}

				if (account.IsMulticurrencyAccount)
				{
					EnableCurrencyOptions.Value = true;
				}
			}

			// Removing "\r" turns CRLF line endings into plain LF, so the text looks the same
			// whichever line endings the resource was saved with.
			using (System.IO.Stream stream = ContentLoader.Current.Open("[BRAND]/Text/SecurityInfo.txt"))
			{
				System.IO.StreamReader sr = new System.IO.StreamReader(stream);
				SecurityInfoText = sr.ReadToEnd().Replace("\r", ""); ;
			}

			using (System.IO.Stream stream = ContentLoader.Current.Open("[BRAND]/Text/CboeInfo.txt"))
			{
				System.IO.StreamReader sr = new System.IO.StreamReader(stream);
				CboeInfoText = sr.ReadToEnd().Replace("\r", ""); ;
			}

			// Runs before any handler is attached, so the selected-account caption and the row
			// flags already match the stored active account when the view first binds.
			UpdateAccount();

			// Clearing another flag fires that flag's own handler with false, which only
			// recomputes separators. The cascade therefore stops after one level.
			AccountExpanded.ValueChanged += (v) =>
			{
				if (v)
				{
					WalletExpanded.Value = false;
					OrdersExpanded.Value = false;
					PanelsExpanded.Value = false;
					OptionsExpanded.Value = false;
					MessagesExpanded.Value = false;
					InformationServicesExpanded.Value = false;
					TemplatesExpanded.Value = false;
				}

				UpdateSeparators();
			};

			WalletExpanded.ValueChanged += (v) =>
			{
				if (v)
				{
					AccountExpanded.Value = false;
					OrdersExpanded.Value = false;
					PanelsExpanded.Value = false;
					OptionsExpanded.Value = false;
					MessagesExpanded.Value = false;
					InformationServicesExpanded.Value = false;
					TemplatesExpanded.Value = false;
				}

				UpdateSeparators();
			};

			OrdersExpanded.ValueChanged += (v) =>
			{
				if (v)
				{
					AccountExpanded.Value = false;
					WalletExpanded.Value = false;
					PanelsExpanded.Value = false;
					OptionsExpanded.Value = false;
					MessagesExpanded.Value = false;
					InformationServicesExpanded.Value = false;
					TemplatesExpanded.Value = false;
				}

				UpdateSeparators();
			};

			PanelsExpanded.ValueChanged += (v) =>
			{
				if (v)
				{
					AccountExpanded.Value = false;
					WalletExpanded.Value = false;
					OrdersExpanded.Value = false;
					OptionsExpanded.Value = false;
					MessagesExpanded.Value = false;
					InformationServicesExpanded.Value = false;
					TemplatesExpanded.Value = false;
				}

				UpdateSeparators();
			};

			OptionsExpanded.ValueChanged += (v) =>
			{
				if (v)
				{
					AccountExpanded.Value = false;
					WalletExpanded.Value = false;
					OrdersExpanded.Value = false;
					PanelsExpanded.Value = false;
					MessagesExpanded.Value = false;
					InformationServicesExpanded.Value = false;
					TemplatesExpanded.Value = false;
				}

				UpdateSeparators();
			};

			MessagesExpanded.ValueChanged += (v) =>
			{
				if (v)
				{
					AccountExpanded.Value = false;
					WalletExpanded.Value = false;
					OrdersExpanded.Value = false;
					PanelsExpanded.Value = false;
					OptionsExpanded.Value = false;
					InformationServicesExpanded.Value = false;
					TemplatesExpanded.Value = false;
				}

				UpdateSeparators();
			};

			InformationServicesExpanded.ValueChanged += (v) =>
			{
				if (v)
				{
					AccountExpanded.Value = false;
					WalletExpanded.Value = false;
					OrdersExpanded.Value = false;
					PanelsExpanded.Value = false;
					OptionsExpanded.Value = false;
					MessagesExpanded.Value = false;
					TemplatesExpanded.Value = false;
				}

				UpdateSeparators();
			};

			TemplatesExpanded.ValueChanged += (v) =>
			{
				if (v)
				{
					AccountExpanded.Value = false;
					WalletExpanded.Value = false;
					OrdersExpanded.Value = false;
					PanelsExpanded.Value = false;
					OptionsExpanded.Value = false;
					InformationServicesExpanded.Value = false;
					MessagesExpanded.Value = false;
				}

				UpdateSeparators();
			};

			// The handlers run only on changes, so the separators need this first calculation from
			// the initial all-collapsed state.
			UpdateSeparators();

			// The value is assigned before the handler is subscribed. Loading it therefore neither
			// writes back to settings nor triggers a table refresh.
			SyncMyInstruments.Value = SingletonSettings<NorsavanSettings>.Instance.ShowMyInstruments;
			SyncMyInstruments.ValueChanged += (v) =>
			{
				SingletonSettings<NorsavanSettings>.Instance.ShowMyInstruments = v;
				Singleton<PanelsContentManager>.Instance.TableContent.UpdateMyAssets(true);
			};

			// The stored enum is cast to int for the selector, and the amount field starts enabled
			// only when that int is 1. The handler casts it back when the user picks another
			// option.
			ShareOrderValue.Value = (int)SingletonSettings<NorsavanSettings>.Instance.ShareOrderValueType;
			ShareOrderAmountEnabled.Value = ShareOrderValue.Value == 1;
			ShareOrderValue.ValueChanged += (v) =>
			{
				ShareOrderAmountEnabled.Value = ShareOrderValue.Value == 1;
				SingletonSettings<NorsavanSettings>.Instance.ShareOrderValueType = (ShareOrderValueType)v;
			};

			DerivateOrderValue.Value = (int)SingletonSettings<NorsavanSettings>.Instance.DerivateOrderValueType;
			DerivateOrderAmountEnabled.Value = DerivateOrderValue.Value == 1;
			DerivateOrderValue.ValueChanged += (v) =>
			{
				DerivateOrderAmountEnabled.Value = DerivateOrderValue.Value == 1;
				SingletonSettings<NorsavanSettings>.Instance.DerivateOrderValueType = (DerivateOrderValueType)v;
			};

			// Both amounts are shown with 0 decimal places.
			OrderShareAmount.StringValue = NumberFormatter.FormatNumberWithoutSpaces(SingletonSettings<NorsavanSettings>.Instance.ShareOrderValue, 0);
			OrderDerivateAmount.StringValue = NumberFormatter.FormatNumberWithoutSpaces(SingletonSettings<NorsavanSettings>.Instance.DerivateOrderValue, 0);

			UpdateMessagesCenterIcon();
		}

		/// <summary>
		/// Builds the icon resource name from the unread welcome-news count, capped at 10. With 0
		/// unread it loads "[BRAND]/Ui/MessagesCenter". With 3 unread it loads
		/// "[BRAND]/Ui/MessagesCenter3". With 14 unread it loads "[BRAND]/Ui/MessagesCenter10".
		/// </summary>
		private void UpdateMessagesCenterIcon()
		{
			string urlItem = "[BRAND]/Ui/MessagesCenter";
			int msgCount = Services.Get<TallelioClient>().ReceivedWelcomeNews.Where(msg => msg.NewsState.Value == NewsState.NewsStateValue.toRead).Count();
			if (msgCount > 10) msgCount = 10;
			if (msgCount > 0) urlItem += msgCount.ToString();
			MessagesCenterIcon.Value = ContentLoader.Current.Load<Texture2D>(urlItem);
		}

		/// <summary>
		/// The Face ID start-up option is visible only when the device's biometric type is FaceId.
		/// Its checked state comes from the stored authorization settings.
		/// </summary>
		public override void InitPage(InvokeParameters parameters)
		{
			base.InitPage(parameters);

			AuthorizationSettingsNorsavan authSettings = Services.Get<AuthorizationSettingsNorsavan>();
			IBiometricAuthenticationHelper biometricHelper = Services.Get<IBiometricAuthenticationHelper>();
			FaceIDOnStartAppVisible.Value = biometricHelper.Type == BiometricAuthenticationType.FaceId;
			FaceIDOnStartAppChecked.Value = authSettings.AutomaticFaceIDStartOnAppStartup;

			// The Cboe panel opens only on a plain start (InitState None) whose parameters carry
			// ShowCboe set to true.
			if (parameters.Get<Welralin.CommonUi.MainMenuInitState>("InitState") == Welralin.CommonUi.MainMenuInitState.None &&
				parameters.Get<bool>(ShowCboeInvokeParamName))
			{
				CboeOptions();
			}
		}

		/// <summary>
		/// The id must be the name of a WalletContent.ContentIndex member, because Enum.Parse
		/// throws for any other string. Full screen is closed before the content is shown, and then
		/// this menu closes.
		/// </summary>
		public void ShowWallet(string id)
		{
			CommonUi.MainController.Current.CloseFullScreen();
			WalletContent.Show((WalletContent.ContentIndex)Enum.Parse(typeof(WalletContent.ContentIndex), id));
			this.Close();
		}

		public void ShowOrders(string id)
		{
			CommonUi.MainController.Current.CloseFullScreen();
			OrdersContent.Show((OrdersContent.ContentIndex)Enum.Parse(typeof(OrdersContent.ContentIndex), id));
			this.Close();
		}

		/// <summary>
		/// Stores the chosen account as active, refreshes the caption and row flags through
		/// UpdateAccount, then collapses the account section.
		/// </summary>
		public void OnAccount(AccountInfo accountInfo)
		{
			SingletonSettings<NorsavanSettings>.Instance.ActiveAccountNumber = accountInfo.Id;
			UpdateAccount();
			AccountExpanded.Value = false;
		}

		/// <summary>
		/// Unlike the content-opening actions, the two order actions leave this menu open after
		/// showing their screen on the right side.
		/// </summary>
		public void OnMakeOrder()
		{
			CommonUi.MainController.Current.CloseFullScreen();
			MakeOrderController.Show(Side.Right);
		}

		public void OnMakeDdmOrder()
		{
			CommonUi.MainController.Current.CloseFullScreen();
			MakeDdmOrder.Show(Side.Right);
		}

		/// <summary>
		/// These Show and Hide pairs only toggle the visibility flags that the view binds to its
		/// option panels.
		/// </summary>
		public void BrokerOptions()
		{
			ShowBrokerOptions.Value = true;
		}

		public void HideBrokerOptions()
		{
			ShowBrokerOptions.Value = false;
		}

		public void ShowOrderOptions()
		{
			OrderOptionsVisibility.Value = true;
		}

		public void HideOrderOptions()
		{
			OrderOptionsVisibility.Value = false;
		}
		
		public void ShowOrderCurrencyOptions()
		{
			OrderCurrencyOptionsVisibility.Value = true;
		}

		public void HideOrderCurrencyOptions()
		{
			OrderCurrencyOptionsVisibility.Value = false;
		}

		public void CboeOptions()
		{
			ShowCboeOptions.Value = true;
		}

		public void HideCboeOptions()
		{
			ShowCboeOptions.Value = false;
		}

		/// <summary>
		/// Runs after the base handler has updated SecurityBiometricChecked. If biometrics ended up
		/// off, Face ID start-up is turned off as well, both in the checkbox and in the saved
		/// settings.
		/// </summary>
		public override async Task SecurityAuthenticationActivateRemove()
		{
			await base.SecurityAuthenticationActivateRemove();

			if (!SecurityBiometricChecked.Value)
			{
				AuthorizationSettingsNorsavan authSettings = Services.Get<AuthorizationSettingsNorsavan>();
				authSettings.AutomaticFaceIDStartOnAppStartup = false;
				FaceIDOnStartAppChecked.Value = false;
				authSettings.Serialize();
			}
		}

		/// <summary>
		/// Saves the checkbox state at once, so the choice survives a restart without any other
		/// save.
		/// </summary>
		public void OnFaceIDOnStartApp()
		{
			AuthorizationSettingsNorsavan authSettings = Services.Get<AuthorizationSettingsNorsavan>();
			authSettings.AutomaticFaceIDStartOnAppStartup = FaceIDOnStartAppChecked.Value;
			authSettings.Serialize();
		}

		/// <summary>
		/// Reads the current Cboe state first and then subscribes for config updates.
		/// OnViewDetached removes the same handler, which stops updates to this controller once its
		/// view is gone.
		/// </summary>
		protected override void OnViewAttached()
		{
			base.OnViewAttached();

			UpdateCboeData();
			TallelioClient tallelioClient = Services.Get<TallelioClient>();
			if (tallelioClient != null)
			{
				tallelioClient.NorsavanConfigHandler += OnTallelioClientNorsavanConfigHandler;
			}
		}

		public override void OnViewDetached()
		{
			base.OnViewDetached();

			TallelioClient tallelioClient = Services.Get<TallelioClient>();
			if (tallelioClient != null)
			{
				tallelioClient.NorsavanConfigHandler -= OnTallelioClientNorsavanConfigHandler;
			}
		}

		/// <summary>
		/// Sections run in this order: Account, Wallet, Orders, Panels, Messages,
		/// InformationServices, Templates, Options. For example, when only Orders is expanded, the
		/// Wallet/Orders and Orders/Panels separators are false and all the others are true.
		/// </summary>
		private void UpdateSeparators()
		{
			ShowAccountWalletSeparator.Value = (!WalletExpanded.Value && !AccountExpanded.Value);
			ShowWalletOrdersSeparator.Value = (!WalletExpanded.Value && !OrdersExpanded.Value);
			ShowOrdersPanelsSeparator.Value = (!OrdersExpanded.Value && !PanelsExpanded.Value);
			ShowMessagesPanelSeparator.Value = (!PanelsExpanded.Value && !MessagesExpanded.Value);
			ShowInformationServicesPanelSeparator.Value = (!MessagesExpanded.Value && !InformationServicesExpanded.Value);
			ShowTemplatesPanelSeparator.Value = (!InformationServicesExpanded.Value && !TemplatesExpanded.Value);
			ShowPanelsOptionsSeparator.Value = (!TemplatesExpanded.Value && !OptionsExpanded.Value);
			ShowOptionsRestSeparator.Value = !OptionsExpanded.Value;
		}

		/// <summary>
		/// When no broker account matches the active number, SelectedAccount keeps its previous
		/// text. The row loop still clears every Selected flag in that case.
		/// </summary>
		private void UpdateAccount()
		{
			foreach (BrokerAccount account in Services.Get<NorsavanServiceProvider>().GetAllBrokerAccounts())
			{
				if (account.Number == SingletonSettings<NorsavanSettings>.Instance.ActiveAccountNumber)
				{
					SelectedAccount.StringValue = AppDictionary.Instance[":NorsaVanSettingsAccount"] + " " + account.Number;
					break;
				}
			}

			for (int i = 0; i < Accounts.Count; i++)
			{
				if (Accounts[i].Id == SingletonSettings<NorsavanSettings>.Instance.ActiveAccountNumber)
				{
					Accounts[i].Selected.Value = true;
				}
				else
				{
					Accounts[i].Selected.Value = false;
				}
			}
		}

		/// <summary>
		/// Row text is the account number, a space, then the account's NumberDescription(false).
		/// </summary>
		private string CreateAccountDescription(BrokerAccount account)
		{
			return account.Number + " " + account.NumberDescription(false);
		}

		private void OnTallelioClientNorsavanConfigHandler(object sender, EventArgs? e)
		{
			UpdateCboeData();
		}

		/// <summary>
		/// Skips all updates when the client or its config is null. Once Cboe quotes are enabled,
		/// the checkbox shows checked and becomes disabled. The caption follows the checked state.
		/// </summary>
		private void UpdateCboeData()
		{
			NorsavanConfig? setting = Services.Get<TallelioClient>()?.ConfigData;
			if (setting != null)
			{
				CboeOptionsEnabled.Value = setting.PermissionData.CboeQuotesAllowed;
				CboeIsChecked.Value = setting.PermissionData.CboeQuotesEnabled;
				CboeIsEnabled.Value = !setting.PermissionData.CboeQuotesEnabled;
				CboeCheckBoxCaption.StringValue = CboeIsChecked.Value ? AppDictionary.Instance[":CboeCheckBoxIsActive"] : AppDictionary.Instance[":CboeCheckBoxCanActive"];
			}
		}

		public void AddMessagesCentes()
		{
			CommonUi.MainController.Current.CloseFullScreen();

			SinglePanelContent<MessagesCenterController, MessagesCenterContent>.Show();
			this.Close();
		}

		public void SendMessages()
		{
			Disposition.ShowScreen("[BRAND]/Views/SendMessage", false, Side.Right);
		}

		public void OpenStraightFromMarket()
		{
			CommonUi.MainController.Current.CloseFullScreen();

			SinglePanelContent<StraightFromMarketController, StraightFromMarketContent>.Show();
			this.Close();
		}

		public void OpenStockCalendar()
		{
			CommonUi.MainController.Current.CloseFullScreen();

			SinglePanelContent<StockCalendarController, StockCalendarContent>.Show();
			this.Close();
		}

		public void OpenMacroCalendar()
		{
			CommonUi.MainController.Current.CloseFullScreen();

			SinglePanelContent<MacroCalendarController, MacroCalendarContent>.Show();
			this.Close();
		}

		public void OpenPap()
		{
			CommonUi.MainController.Current.CloseFullScreen();

			SinglePanelContent<PapController, PapContent>.Show();
			this.Close();
		}

		public void OpenVideo()
		{
			CommonUi.MainController.Current.CloseFullScreen();

			SinglePanelContent<VideoCommentsController, VideoCommentsContent>.Show();
			this.Close();
		}

		/// <summary>
		/// Returns the button caption for a market's template currency: the dictionary's
		/// quote-selection label for Quote, otherwise the currency's ValueDesc.
		/// </summary>
		public string GetTemplateCurrency(string market)
		{
			Currency currency = new Currency(SingletonSettings<NorsavanSettings>.Instance.GetMarketCurrency(market));

			if (currency.Value == Currency.ValueType.Quote)
			{
				return AppDictionary.Instance[":MenuOrderCurrencyQuoteSelection"];
			}
			else
			{
				return currency.ValueDesc;
			}
		}

		/// <summary>
		/// Offers PLN, USD, EUR and GBP, in that order, plus Quote where allowed. The selected item
		/// is saved for the market, and the button text is updated by the same rule
		/// GetTemplateCurrency uses.
		/// </summary>
		public void ChangeTemplateCurrency(string market, UiButton sender)
		{
			List<ChoosePopupController.Item> items = new List<ChoosePopupController.Item>();
			foreach (Currency.ValueType valueType in new Currency.ValueType[] { Currency.ValueType.PLN, Currency.ValueType.USD, Currency.ValueType.EUR, Currency.ValueType.GBP })
			{
				Currency currency = new Currency(valueType);
				items.Add(new ChoosePopupController.DefaultItem(currency.Value, currency.ValueDesc));
			}

			// for SIX and TMX currency type only PLN, USD, EUR, GBP is allowed
			if (market != "SIX" && market != "TMX")
			{
				items.Add(new ChoosePopupController.DefaultItem(Currency.ValueType.Quote, AppDictionary.Instance[":MenuOrderCurrencyQuote"]));
			}

			ChooseOption.ShowPopup(items, sender.Parent!, (item) =>
			{
				Currency.ValueType currency = (Currency.ValueType)item;
				SingletonSettings<NorsavanSettings>.Instance.SetMarketCurrency(market, currency);
				sender.Text = (currency != Currency.ValueType.Quote ? new Currency(currency).ValueDesc : AppDictionary.Instance[":MenuOrderCurrencyQuoteSelection"]);
			});
		}

		/// <summary>
		/// The checkbox is cleared first, so it shows checked only after the server accepts. The
		/// request runs on a background task. Only its success callback shows the confirmation and
		/// locks the checkbox as active.
		/// </summary>
		public void OnCboeClicked()
		{
			if (CboeIsChecked.Value)
			{
				CboeIsChecked.Value = false;
			}
			Task.Run(() =>
			{
				Services.Get<NorsavanServiceProvider>().SendDispositionRequest(
					NorsavanAppRequestType.CboeAccess,
					() =>
					{
						CommonUi.MessageBox.Message(":CboeMessageActivationCorrect", ":CboeMessageCaption");
						CboeIsChecked.Value = true;
						CboeIsEnabled.Value = false;
						CboeCheckBoxCaption.StringValue = AppDictionary.Instance[":CboeCheckBoxIsActive"];
					});
			});
		}

		/// <summary>
		/// Whatever TryParse produces is saved. For text that doesn't parse as an integer, such as
		/// an empty string, that value is 0.
		/// </summary>
		private static void OrderValueApply(string text, Action<int> saveSettingsAction)
		{
			int.TryParse(text, System.Globalization.NumberStyles.Integer, EditNumberCulture, out var intValue);
			saveSettingsAction.Invoke(intValue);
		}

		/// <summary>
		/// Returns the text the edit field should show. Rejected input returns the last accepted
		/// string and saves nothing. Accepted text is saved and becomes the new SharedString value.
		/// </summary>
		private static string OrderValueChanged(SharedString orderAmountString, string text, int precision, Action<int> saveSettingsAction)
		{
			// FixAndValidate takes text by ref, so the parsing and saving below work on its
			// possibly adjusted form.
			if (!NumberFormatter.FixAndValidate(ref text, precision))
			{
				return orderAmountString.StringValue;
			}

			int.TryParse(text, System.Globalization.NumberStyles.Integer, EditNumberCulture, out var intValue);

			// Accepted amounts run from 0 to 9999999. For example, "12000000" is rejected and the
			// field keeps its previous value.
			if (intValue < 0 || 9999999 < intValue)
			{
				return orderAmountString.StringValue;
			}

			saveSettingsAction.Invoke(intValue);
			orderAmountString.StringValue = text;
			return text;
		}

		/// <summary>
		/// The share and derivative wrappers differ only in which setting they write and which
		/// SharedString they update. Both use precision 0.
		/// </summary>
		public void OrderShareValueApply(string text)
		{
			OrderValueApply(text, value => SingletonSettings<NorsavanSettings>.Instance.ShareOrderValue = value);
		}

		public string OrderShareValueChanged(string text)
		{
			return OrderValueChanged(OrderShareAmount, text, 0, value => SingletonSettings<NorsavanSettings>.Instance.ShareOrderValue = value);
		}

		public void OrderDerivateValueApply(string text)
		{
			OrderValueApply(text, value => SingletonSettings<NorsavanSettings>.Instance.DerivateOrderValue = value);
		}

		public string OrderDerivateValueChanged(string text)
		{
			return OrderValueChanged(OrderDerivateAmount, text, 0, value => SingletonSettings<NorsavanSettings>.Instance.DerivateOrderValue = value);
		}

		/// <summary>
		/// Returns false at once when the factory yields no request or an invalid one. Otherwise it
		/// shows the wait indicator, sends the request, and blocks this thread until the reply
		/// arrives or 30000 ms pass.
		/// </summary>
		public override bool CheckAdditionalConfirm(bool Active, IBiometricAuthenticationHelper Helper)
		{
			NorsavanApp? confirmMsg = NorsavanAppFactory.Create(Active ? NorsavanAppRequestType.AutorizeAccess : NorsavanAppRequestType.AutorizeTurnoffAccess, Helper.Type);

			bool confirm;
			if (confirmMsg != null && confirmMsg.IsValid)
			{
				try
				{
					CommonUi.MainController.Current.ShowWait(true);

					// The handler is attached before sending, so a reply that arrives immediately
					// is still caught. If the wait times out, confirm stays false.
					ManualResetEventSlim resetEvent = new ManualResetEventSlim(false);
					confirm = false;
					confirmMsg.ConfirmHandler += (obj, args) =>
					{
						confirm = args.IsValid;
						// A rejected reply also shows a message box with the reply arguments under
						// the biometric title.
						if (!confirm) Logic.BosMessageBox.Show(string.Empty, Helper.Dictionary(":BiometricAuthneticationTitle"), args);
						resetEvent.Set();
					};
					Services.Get<TallelioClient>().SendNorsavanApp(confirmMsg);
					resetEvent.Wait(30000); // 30s
				}
				finally
				{
					// Runs even if sending throws, so the wait indicator is always hidden again.
					CommonUi.MainController.Current.ShowWait(false);
				}
			}
			else
			{
				return false;
			}

			return confirm;
		}

		protected override void ResetSettingsToDefaults()
		{
			// The Face ID start-up flag is cleared before the base reset runs, and the Norsavan
			// settings are reset after it.
			Services.Get<AuthorizationSettingsNorsavan>().AutomaticFaceIDStartOnAppStartup = false;
			base.ResetSettingsToDefaults();

			SingletonSettings<NorsavanSettings>.Instance.Reset();
		}
	}
}
