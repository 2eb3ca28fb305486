/*
 * Runs the asset-picking screen. The Show overloads open it with different parameter sets, and
 * InitPage stores them. The view registers a ChooseAssetListController that gets the list
 * settings, and each edit-box change regenerates that list. A pick from a list click, Done or
 * Return goes through OnSymbol, which calls the OnAsset callback. The screen then either navigates
 * away or clears the input and shows the added symbol so another can be picked. Close calls the
 * OnCancel callback.
 */
using System;
using System.Collections.Generic;
using Sitana.Framework;
using Sitana.Framework.Ui.Core;
using Sitana.Framework.Ui.Controllers;
using Sitana.Framework.Cs;
using Sitana.Framework.Ui.DefinitionFiles;
using Sitana.Framework.Ui.Views;
using Sitana.Framework.Ui.Binding;
using static Welralin.CommonUi.Views.UiDispositionAndContent;
using ElteVex.Provider;
using ElteVex.Containers;

namespace Welralin.CommonUi
	{
	public class ChooseAssetController : DispositionNavigationController
		{
		public delegate void OnAssetDelegate(Symbol symbol);

		private const string SymbolNamePanelId = "SymbolNamePanel";
		private const string AssetNameId = "AssetName";

		private ChooseAssetListController _assetListController;
		
		private OnAssetDelegate _onAssetDelegate;
		private EmptyArgsVoidDelegate _onCancel;
		private ChooseAssetListController.DisableDelegate _disableSymbol;
		/// <summary>
		/// When false, the screen stays open after each pick so that more symbols can be added;
		/// ShowCloseOnTop is its inverse.
		/// </summary>
		private bool _closeOnAsset;
		private bool _showAllSubscribedSymbolsWhenEmpty;
		private IEnumerable<Symbol> _initialSymbolList;

		public bool ShowCloseOnTop
			{
			get
				{
				return !_closeOnAsset;
				}
			}

		/// <summary>
		/// Shows the panel for the last added symbol; OnAssetNameChanged hides it as soon as the
		/// text changes.
		/// </summary>
		public SharedValue<bool> ShowAddedSymbol = new SharedValue<bool>(false);
		
		public SharedString AddedSymbolValue = new SharedString();
		public SharedString AddedSymbolSuffix = new SharedString();
		public SharedString AddedSymbolDescription = new SharedString();

		public ChooseAssetController()
			{
			Title = (SharedString)AppDictionary.Instance[":ChooseAssetHeader.Title"];
			Icon = "Ui/Icon.AddInstrument";
			}

		public override void Close()
			{
			base.Close();
			// OnCancel runs on every Close, including the Close that OnSymbol makes when it
			// receives a null symbol.
			if (_onCancel != null)
				{
				_onCancel();
				}
			}

		/// <summary>
		/// Each Show overload passes only some of these keys, for example the third passes neither
		/// "CloseOnAsset" nor "InitialSymbolList".
		/// </summary>
		public override void InitPage(InvokeParameters parameters)
			{
			_onAssetDelegate = parameters.Get<OnAssetDelegate>("OnAsset");
			_onCancel = parameters.Get<EmptyArgsVoidDelegate>("OnCancel");
			_disableSymbol = parameters.Get<ChooseAssetListController.DisableDelegate>("DisableSymbol");
			_showAllSubscribedSymbolsWhenEmpty = parameters.Get<bool>("ShowAllSubscribedSymbolsWhenEmpty");
			_initialSymbolList = parameters.Get<IEnumerable<Symbol>>("InitialSymbolList");
			_closeOnAsset = parameters.Get<bool>("CloseOnAsset");

			// Either this method or RegisterChooseAssetList can run first, so both push the list
			// settings whenever the list controller is present. This way the list ends up with the
			// parameters whichever runs last.
			if (_assetListController != null)
				{
				_assetListController.ShowAllSubscribedSymbolsWhenEmpty = _showAllSubscribedSymbolsWhenEmpty;
				_assetListController.InitialSymbolList = _initialSymbolList;
				_assetListController.Clear();
				}
			}
		
		public void RegisterChooseAssetList(UiView view)
			{
			_assetListController = view.Controller as ChooseAssetListController;

			if (_assetListController != null)
				{
				_assetListController.ShowAllSubscribedSymbolsWhenEmpty = _showAllSubscribedSymbolsWhenEmpty;
				_assetListController.InitialSymbolList = _initialSymbolList;
				_assetListController.Clear();
				}
			}

		public String OnAssetNameChanged(String text)
			{
			if (ShowAddedSymbol.Value)
				{
				ShowAddedSymbol.Value = false;
				}

			// Generate may swap text for the last search that had results, and returning it puts
			// that text back into the edit box. For example, typing "ABQ" with no matches after
			// "AB" returns "AB".
			_assetListController.Generate(ref text, _disableSymbol);
			return text;
			}

		public void OnPageShown()
			{
			_assetListController.OnSymbolChoosen += OnSymbol;
            if (EnableInput)
                {
                Find<UiEditBox>(AssetNameId).Focus();
                }
			}

		/// <summary>
		/// FirstSymbol may be null here, and OnSymbol then closes the screen.
		/// </summary>
		public void OnDone()
			{
			OnSymbol(_assetListController.FirstSymbol);
			}

		public bool OnReturn()
			{
			if(_assetListController.FirstSymbol != null)
				{
				OnSymbol(_assetListController.FirstSymbol);
				}
			else
				{
				Find<UiEditBox>(AssetNameId).Focus();
				}

			// Returns true when the screen stays open for more picks.
			return !_closeOnAsset;
			}

		void OnSymbol(Symbol symbol)
			{
			if (symbol == null)
				{
				Close();
				return;
				}

			if (_onAssetDelegate != null)
				{
				_onAssetDelegate(symbol);
				}

			if (_closeOnAsset)
				{
				NavigateTo(null);
				}
			else
				{
				// In multi-pick mode the input is emptied, the added symbol is shown and the list
				// is reset for the next search.
				Find<UiEditBox>(AssetNameId).SetText(string.Empty);
				ShowAddedSymbol.Value = true;
				FillAddedSymbolInfo(symbol);

				// Focus is returned to the edit box after a 0.2-second delay rather than at once.
				DelayedActionInvoker.Instance.AddAction(0.2f, (f) => { Find<UiEditBox>(AssetNameId).Focus(); });
				_assetListController.Clear();
				}
			}

		private void FillAddedSymbolInfo(Symbol symbol)
			{
			// Nom symbols show the shortened long name as the main text with no market suffix.
			// Others show the short name with the market's short name in parentheses, and the long
			// name cut to 30 characters.
			if (symbol.ProviderCode == AvailableProviders.ProviderCode.Nom)
				{
				AddedSymbolSuffix.Clear();
				AddedSymbolValue.StringValue = NomStringsHelper.AssetNameEllipsis(symbol.LongName);
				AddedSymbolDescription.StringValue = symbol.ShortName;
				}
			else
				{
				AddedSymbolSuffix.StringValue = "(" + symbol.Market.ShortName + ")";
				AddedSymbolValue.StringValue = symbol.ShortName;
				AddedSymbolDescription.StringValue = NomStringsHelper.Ellipsis(symbol.LongName, 30);
				}

			// The text lengths have changed, so the name panel is laid out again.
			Find<UiStackPanel>(SymbolNamePanelId).RecalcLayout();
			}

		public bool EnableInput
			{
			get
				{
				return !Services.Get<Welralin.CommonUi.Logic.AppBehavior>().DisableAssetManagement;
				}
			}

		public String EditText
			{
			get
				{
				// When asset management is disabled the edit box gets the demo-mode notice from
				// the dictionary instead of empty text.
				if (!EnableInput)
					{
					return AppDictionary.Instance[":demoModeAssetDisabled"];
					}
				return string.Empty;
				}
			}

		public static void Show(Side side, OnAssetDelegate onAsset, EmptyArgsVoidDelegate onCancel, IEnumerable<Symbol> initialSymbolList)
			{
            Disposition.ShowScreen("Views/ChooseAsset", false, side,
				new InvokeParam("OnAsset", onAsset),
				new InvokeParam("OnCancel", onCancel),
				new InvokeParam("CloseOnAsset", true),
				new InvokeParam("InitialSymbolList", initialSymbolList));
			}

		public static void Show(Side side, OnAssetDelegate onAsset, bool showAllSubscribedSymbolsWhenEmpty = false)
			{
            Disposition.ShowScreen("Views/ChooseAsset", false, side,
				new InvokeParam("OnAsset", onAsset),
				new InvokeParam("CloseOnAsset", true),
				new InvokeParam("ShowAllSubscribedSymbolsWhenEmpty", showAllSubscribedSymbolsWhenEmpty));
			}

		public static void Show(Side side, OnAssetDelegate onAsset, ChooseAssetListController.DisableDelegate disableSymbol)
			{
            Disposition.ShowScreen("Views/ChooseAsset", false, side,
				new InvokeParam("OnAsset", onAsset),
				new InvokeParam("DisableSymbol", disableSymbol));
			}
		}
	}
