/*
 * Runs a multi-step alert editor screen. Show opens the AlertCreate view. InitPage takes the
 * symbol either from a parameter or from the ISIN of an alert handed in for editing. OnSymbol
 * loads the symbol's properties and the user's profile, seeds the shared AlertsDataContainer
 * singleton and slides to the definition pages. Next and Less step through wizard pages held by
 * the container; popups, edit-box callbacks and checkbox handlers write kind, operator, limit
 * value, name, side and channels into the container's current data, each followed by UpdateUi,
 * which mirrors that data into the bound shared values. Process sends a create or modify request
 * on a background task, and the alert manager's add and modify events then close the screen or
 * show a message.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using AlertsModule;
using AlertsModule.DataObjects;
using AlertsModule.DataObjects.Extension;
using AlertsModule.Factories;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ElteVex;
using ElteVex.Enums;
using ElteVex.Provider;
using RSQLClient;
using Sitana.Framework;
using Sitana.Framework.Content;
using Sitana.Framework.Cs;
using Sitana.Framework.Settings;
using Sitana.Framework.Ui;
using Sitana.Framework.Ui.Core;
using Sitana.Framework.Ui.DefinitionFiles;
using Sitana.Framework.Ui.Interfaces;
using Sitana.Framework.Ui.Views;
using Welralin.CommonUi.Controllers.Popups;
using Welralin.CommonUi.DataObjects;
using Welralin.CommonUi.Logic;
using Welralin.CommonUi.Panels;
using Welralin.CommonUi.Views;

namespace Welralin.CommonUi.Controllers.Alerts
{
    internal class AlertEditController : DispositionNavigationController, IIndexedElement
    {
        /// <summary>
        /// Loaded once for the type; UpdateDataAndSwapPage switches the header between the
        /// new-alert and edit-alert icons according to the current data's edit mode.
        /// </summary>
        static readonly Texture2D _iconNewAlert = ContentLoader.Current.Load<Texture2D>("Ui/Alerts/Icon.NewAlert");
        static readonly Texture2D _iconEditAlert = ContentLoader.Current.Load<Texture2D>("Ui/Alerts/Icon.AlertEdit");
        static readonly Texture2D _iconAsset = ContentLoader.Current.Load<Texture2D>("Ui/Icon.AddInstrument");

        /// <summary>
        /// Culture used to format the limit value and its hint in UpdateUi; OnSymbol blanks its
        /// group separator, so 12345.5 is shown as "12345.5" rather than "12,345.5".
        /// </summary>
        static readonly CultureInfo EditNumberCulture = new CultureInfo("en-US");

        /// <summary>
        /// Order of the entries in the preferred-side popup; OnPrefferedSide leaves out Event
        /// unless the current alert already has an Id.
        /// </summary>
        List<StartfromSide> StartFromSidesEnums = new List<StartfromSide>
        {
            StartfromSide.Event,
            StartfromSide.Neutral,
            StartfromSide.Buy,
            StartfromSide.Sell,
        };

        /// <summary>
        /// OnCancel raises this with the current alert's Id, which is null for an alert that has
        /// not been stored yet.
        /// </summary>
        public delegate void ModificationCancelled(int? alertId);
        public event ModificationCancelled ModificationCancelledEvent;
        /// <summary>
        /// The open editor instance, set in the constructor and reset in Clear; while it is set,
        /// Show opens nothing and returns null.
        /// </summary>
        private static AlertEditController _current;

        readonly AlertsDataContainer _data;
        /// <summary>
        /// Alert passed as the "AlertData" invoke parameter; when present, its ISIN picks the
        /// symbol and it seeds the container instead of a blank model.
        /// </summary>
        AlertDefinitionModel _transferedAlertData;
        /// <summary>
        /// Profile fetched in OnSymbol; UpdateDataAndSwapPage reads its SMS flag and
        /// ValidateChannel checks its phone and email channels, so both rely on OnSymbol having
        /// run.
        /// </summary>
        CloudUserModel _userData;

        Symbol _prevSelectSymbol;
        /// <summary>
        /// Last limit text that passed validation, either typed or produced by AlertValue;
        /// LimitActChanged hands it back to reject a bad edit, and OnTypeChosen resets it.
        /// </summary>
        private string _lastLimitAct = string.Empty;

        public readonly IIndexedElement IndexContext;

        /// <summary>
        /// These reference the container's own SharedFieldValue instances, so views bound here and
        /// the container share the same values.
        /// </summary>
        public readonly SharedFieldValue Value;
        public readonly SharedFieldValue ChangePrc;
        public readonly SharedFieldValue ChangePt;
        public readonly SharedFieldValue BuyValue;
        public readonly SharedFieldValue SellValue;

        public readonly DispositionHeader ChooseAssetHeader = new DispositionHeader();
        public readonly DispositionHeader Header = new DispositionHeader();

        /// <summary>
        /// Becomes true once NextStep reports the last wizard step; while it is true, Next stops
        /// advancing DefinitionSliderIndex.
        /// </summary>
        public readonly SharedValue<bool> Finish = new SharedValue<bool>();
        public readonly SharedValue<bool> NextScreenEnabled = new SharedValue<bool>();

        public readonly SharedString Kind = new SharedString();
        public readonly SharedString Operator = new SharedString();
        public readonly SharedString ConditionLabel = new SharedString();
        public readonly ColorWrapper ActivityColor = new ColorWrapper();

        public readonly SharedString LimitAct = new SharedString();
        public readonly SharedString LimitActHint = new SharedString();
        public readonly SharedValue<bool> LimitActInvalid = new SharedValue<bool>();

        public readonly SharedValue<bool> SideEnabled = new SharedValue<bool>();
        public readonly SharedString AlertName = new SharedString();
        public readonly SharedString PrefferedSide = new SharedString();
        public readonly SharedString AssetName = new SharedString();

        public readonly SharedValue<bool> Once = new SharedValue<bool>();
        public readonly SharedValue<bool> Sound = new SharedValue<bool>();
        public readonly SharedValue<bool> Mail = new SharedValue<bool>();
        public readonly SharedValue<bool> Window = new SharedValue<bool>();
        public readonly SharedValue<bool> Push = new SharedValue<bool>();
        public readonly SharedValue<bool> Sms = new SharedValue<bool>();

        /// <summary>
        /// ContentSliderIndex 0 shows the asset chooser and 1 shows the definition pages;
        /// DefinitionSliderIndex follows the wizard step.
        /// </summary>
        public SharedValue<int> ContentSliderIndex = new SharedValue<int>();
        public SharedValue<int> DefinitionSliderIndex = new SharedValue<int>();

        public SharedValue<bool> ShowSms = new SharedValue<bool>();
        public SharedValue<bool> ShowEmail = new SharedValue<bool>(true);
        public SharedValue<bool> WaitForResponseVisible = new SharedValue<bool>();
        public SharedValue<bool> Active = new SharedValue<bool>();

        /// <summary>
        /// Set in UpdateUi when there is no current data and the operation is inactive; it also
        /// forces TickDisabled on.
        /// </summary>
        public SharedValue<bool> EditingDisabled = new SharedValue<bool>(false);
        public SharedValue<bool> TickDisabled = new SharedValue<bool>(false);

        /// <summary>
        /// The step count and the selected index both come from the container, so indexed views
        /// reflect the wizard position kept there.
        /// </summary>
        int IIndexedElement.Count => Singleton<AlertsDataContainer>.Instance.WizardStepCount();

        /// <summary>
        /// The setter ignores assignments; the position changes only through the container in Next
        /// and Less.
        /// </summary>
        public int SelectedIndex { get { return _data.ActivePageIndex(); } set { } }

        public bool IsClosed { get; set; }

        /// <summary>
        /// Registers itself as the open instance, binds to the container's value fields and
        /// subscribes to cloud service events; Clear, run from OnViewRemoved, removes these
        /// subscriptions.
        /// </summary>
        public AlertEditController()
        {
            IndexContext = this;
            _current = this;
            _data = Singleton<AlertsDataContainer>.Instance;            

            ChooseAssetHeader.Title.StringValue = AppDictionary.Instance[":ChooseAssetHeader.Title"];
            ChooseAssetHeader.Icon.Value = _iconAsset;

            Header.Title.StringValue = string.Empty;
            Header.Icon.Value = _iconNewAlert;

            Value = _data.Value;
            BuyValue = _data.BuyValue;
            SellValue = _data.SellValue;

            ChangePrc = _data.ChangePrc;
            ChangePt = _data.ChangePt;

            Singleton<CloudService>.Instance.AlertManager.AddAlertHandler += AlertManager_AddAlertHandler;
            Singleton<CloudService>.Instance.AlertManager.ModifyAlertHandler += AlertManager_ModifyAlertHandler;

            Singleton<CloudService>.Instance.AlertManager.Connection.NewAlertEventHandler += Connection_NewAlertEventHandler;

            Singleton<CloudService>.Instance.IsAvailable.ValueChanged += IsAvailable_ValueChanged;
        }

        public void OnViewAdded()
        {
            // Puts the raw enum name in Kind; UpdateUi later replaces it with the kind's label
            // once data is initialized.
            Kind.StringValue = _data.CurrentOperationData.Kind.ToString();
        }

        public void OnViewRemoved()
        {
            Clear();
        }

        /// <summary>
        /// IsClosed is set before closing so the delayed focus queued by ChangeAsset is skipped;
        /// the container's data is dropped after the base close.
        /// </summary>
        public override void Close()
        {
            IsClosed = true;
            base.Close();
            _data.Drop();
        }

        /// <summary>
        /// If an editor is already open, this returns null without showing anything; otherwise it
        /// opens the view with the symbol and alert data as invoke parameters and returns _current.
        /// </summary>
        public static AlertEditController Show(Views.UiDispositionAndContent.Side side, Symbol symbol = null, AlertDefinitionModel Data = null)
        {
            if (_current != null)
            {
                return null;
            }

            Disposition.ShowScreen("Views/Alerts/AlertCreate", false, side,
                new InvokeParam("Symbol", symbol), new InvokeParam("AlertData", Data));

            return _current;
        }

        /// <summary>
        /// The detail checkbox handlers are attached here. A transferred alert's ISIN overrides the
        /// symbol parameter, and with no symbol at all the screen stays on the asset chooser.
        /// </summary>
        public override void InitPage(InvokeParameters parameters)
        {
            Symbol symbol = parameters.Get<Symbol>("Symbol");
            _transferedAlertData = parameters.Get<AlertDefinitionModel>("AlertData");
            Active.ValueChanged += Active_ValueChanged;
            Once.ValueChanged += Once_ValueChanged;
            Sound.ValueChanged += Sound_ValueChanged;
            Mail.ValueChanged += Mail_ValueChanged;
            Window.ValueChanged += Window_ValueChanged;
            Push.ValueChanged += Push_ValueChanged;
            Sms.ValueChanged += Sms_ValueChanged;

            if (_transferedAlertData != null)
            {
                symbol = Services.Get<NomServiceProvider>().FindAlertSymbolByIsin(_transferedAlertData.Isin);
            }

            if (symbol != null)
            {
                OnSymbol(symbol);
                // The definition pages are shown at once; OnSymbol sets the same index again after
                // its asynchronous loading ends.
                ContentSliderIndex.Value = 1;
            }
        }

        /// <summary>
        /// EnableProcess vetoes with a message. Otherwise a create or modify request is built from
        /// current data with the buy and sell definitions' active flags, and success is reported
        /// later through the add and modify handlers.
        /// </summary>
        public void Process()
        {
            string msg = string.Empty;
            if (!_data.EnableProcess(ref msg))
            {
                MessageBox.Message(msg, WindowTitle());
                return;
            }

            ShowWaitForResponse();

            // Runs off the UI thread, so OnCancel is marshalled through UiTask, and
            // HideWaitForResponse does its own marshalling.
            Task.Run(async () =>
            {
                try
                {
                    if (_data.CurrentData.IsEditMode)
                    {
                        AlertDefinitionData dt = AlertDefinitionDataFactory.ForModification(_data.CurrentData,
                            _data.CurrentData.BuyDefinition.Active, _data.CurrentData.SellDefinition.Active);

                        // In edit mode the request is sent only when CompareWithPrevData reports a
                        // difference; unchanged data skips to OnCancel instead.
                        if (!_data.CompareWithPrevData(dt))
                        {
                            await Singleton<CloudService>.Instance.AlertManager.ModifyAlertAsync(dt);
                            return;
                        }
                    }
                    else
                    {
                        AlertDefinitionData dt = AlertDefinitionDataFactory.ForCreate(_data.CurrentData,
                            _data.CurrentData.BuyDefinition.Active, _data.CurrentData.SellDefinition.Active);

                        await Singleton<CloudService>.Instance.AlertManager.AddAlertAsync(dt);
                        return;
                    }

                    // Reached only in edit mode with unchanged data: the editor closes without
                    // sending anything.
                    UiTask.BeginInvoke(() => { OnCancel(); });
                }
                catch (Exception)
                {
                }
                finally
                {
                    // The wait overlay is hidden whether the request returned or threw; the add
                    // and modify handlers hide it as well.
                    HideWaitForResponse();
                }
            });
        }

        /// <summary>
        /// With current data, listeners get the alert's Id, and EndingProcessEventResponse with
        /// success closes the screen; Close then runs in either case.
        /// </summary>
        public void OnCancel()
        {
            if (_data.CurrentData != null)
            {
                ModificationCancelledEvent?.Invoke(_data.CurrentData.Id);

                EndingProcessEventResponse(null, true);
            }

            Close();
        }

        /// <summary>
        /// Focuses the asset search box only while the asset chooser page is showing.
        /// </summary>
        public void OnPageShown()
        {
            if (ContentSliderIndex.Value == 0)
            {
                Find<UiEditBox>("AssetName").Focus();
            }
        }

        ChooseAssetListController _assetListController;

        /// <summary>
        /// Links the asset list to this editor; OnAssetNameChanged, OnReturn and ChangeAsset use
        /// _assetListController, so the view must register it first. A chosen symbol goes to
        /// OnSymbol.
        /// </summary>
        public void RegisterChooseAssetList(UiView view)
        {
            _assetListController = view.Controller as ChooseAssetListController;
            _assetListController.ShowAllSubscribedSymbolsWhenEmpty = true;
            _assetListController.ShowOnlyFromRsql = true;
            _assetListController.OnSymbolChoosen += OnSymbol;
            _assetListController.Clear();
        }

        /// <summary>
        /// Generate receives the text by reference and may rewrite it; the returned text becomes
        /// the edit box content.
        /// </summary>
        public string OnAssetNameChanged(string text)
        {
            _assetListController.Generate(ref text, null);
            
            return text;
        }

        /// <summary>
        /// Enter picks the first symbol in the list; with an empty list, focus stays in the search
        /// box.
        /// </summary>
        public void OnReturn()
        {
            if (_assetListController.FirstSymbol != null)
            {
                OnSymbol(_assetListController.FirstSymbol);
            }
            else
            {
                Find<UiEditBox>("AssetName").Focus();
            }
        }

        /// <summary>
        /// Returns to the asset chooser with an empty list and search text; focus is delayed half a
        /// second and skipped if the screen closed meanwhile.
        /// </summary>
        public void ChangeAsset()
        {
            ContentSliderIndex.Value = 0;
            _assetListController.Clear();
            Find<UiEditBox>("AssetName").Text.StringValue = string.Empty;
            Singleton<DelayedActionInvoker>.Instance.AddAction(0.5f, s => {
                if (!IsClosed)
                {
                    Find<UiEditBox>("AssetName").Focus();
                }
            });
            UpdateUi();
        }

        /// <summary>
        /// Ignored while any edit box has focus. The container steps the value up or down, and the
        /// new value, formatted with the symbol's precision, becomes _lastLimitAct if it validates,
        /// so later rejected typing falls back to it.
        /// </summary>
        public void AlertValue(bool up)
        {
            UiHelpers.DoActionWhenNoEditBoxFocused(() =>
            {
                _data.CalculateCurrentStep(up);
                if (_data.CurrentOperationData.Value.HasValue)
                {
                    double num = _data.CurrentOperationData.Value.Value;
                    string num2 = string.Format(NumberFormatter.GetPrecisionNumberFormat(_data.CurrentSymbolProperties.Precision, _data.CurrentSymbolProperties.MaxPrecision), num);
                    if (NumberFormatter.FixAndValidate(ref num2, _data.CurrentSymbolProperties.Precision, _data.CurrentSymbolProperties.MaxPrecision, int.MaxValue, _data.CanAcceptNegativeValue))
                    {
                        _lastLimitAct = num2;
                    }
                }

                UpdateUi();
            });
        }

        /// <summary>
        /// Text that does not parse with the symbol's precision and sign rules clears the value to
        /// null, which UpdateUi then shows as an empty box with the default hint.
        /// </summary>
        public void LimitActApply(string text)
        {
            double result = 0.0;
            if (NumberFormatter.Parse(text, _data.CurrentSymbolProperties.Precision, _data.CurrentSymbolProperties.MaxPrecision,
                out result, _data.CanAcceptNegativeValue))
            {
                _data.CurrentOperationData.Value = result;
            }
            else
            {
                _data.CurrentOperationData.Value = null;
            }

            UpdateUi();
        }

        /// <summary>
        /// Returns the corrected text when it validates; otherwise the box reverts, so if
        /// _lastLimitAct is "1.25" and the new text fails FixAndValidate, "1.25" is shown again.
        /// </summary>
        public string LimitActChanged(string text)
        {
            if (!NumberFormatter.FixAndValidate(ref text, _data.CurrentSymbolProperties.Precision, _data.CurrentSymbolProperties.MaxPrecision,
                int.MaxValue, _data.CanAcceptNegativeValue))
            {
                return _lastLimitAct;
            }

            _lastLimitAct = text;
            return text;
        }

        public void NameTextApply(string text)
        {
            _data.CurrentData.Name = text;
            UpdateUi();
        }

        /// <summary>
        /// Offers the sides in StartFromSidesEnums order; choosing one stores it in current data
        /// and refreshes the screen.
        /// </summary>
        public void OnPrefferedSide(UiView sender)
        {
            List<ChoosePopupController.Item> list = new List<ChoosePopupController.Item>();
            foreach (StartfromSide side in StartFromSidesEnums)
            {
                if (side == StartfromSide.Event)
                {
                    if (!_data.CurrentData.Id.HasValue)
                    {
                        continue;
                    }
                }

                StartfromSide sides = 0;
                sides = side;
                list.Add(new ChoosePopupController.DefaultItem(sides, sides.GetLabel()));
            }

            ChooseOption.ShowPopup(list, sender, delegate (object id)
            {
                _data.CurrentData.Side = (StartfromSide)id;
                UpdateUi();
            }, VerticalAlignment.Top);
        }

        /// <summary>
        /// The help entry is appended after the kinds and uses the app's alert event type help
        /// address.
        /// </summary>
        public void ChangeType(UiView sender)
        {
            List<ChoosePopupController.Item> list = new List<ChoosePopupController.Item>();
            Array values = Enum.GetValues(typeof(BuySellItemType));
            // The enum's alias names give the same kinds again, so each value is taken once; NG is
            // never offered as a choice, nor a kind without a label (one the editor does not handle).
            foreach (BuySellItemType item in values.CastTo<BuySellItemType>().Distinct())
            {
                if (item != BuySellItemType.NG && item.GetLabel().Length > 0)
                {
                    list.Add(new ChoosePopupController.DefaultItem(item, item.GetLabel()));
                }
            }

            list.Add(new HelpPopupItem(new HelpPopupItem.HelpPopupItemLoc(Services.Get<AppBehavior>().HelpAlertEventTypeUrl)));

            ChooseOption.ShowPopup(list, sender, OnTypeChosen, VerticalAlignment.Center, new Length(20.0, 0.0));
        }

        /// <summary>
        /// Every operator value is offered, each wrapped in a CompareOperator so it can supply its
        /// own label; OnOperatorChosen unwraps the chosen one.
        /// </summary>
        public void ChangeOperator(UiView sender)
        {
            List<ChoosePopupController.Item> list = new List<ChoosePopupController.Item>();
            Array values = Enum.GetValues(typeof(CompareOperator.ValueType));
            foreach (CompareOperator.ValueType item in values.CastTo<CompareOperator.ValueType>())
            {
                CompareOperator op = new CompareOperator { Value = item };
                list.Add(new ChoosePopupController.DefaultItem(op, op.Label()));
            }

            ChooseOption.ShowPopup(list, sender, OnOperatorChosen, VerticalAlignment.Center);
        }

        /// <summary>
        /// A veto from EnableNext is shown through EndingProcessEventResponse without closing. The
        /// slider moves before NextStep: from step 0 with Finish false it goes to 1, and once
        /// NextStep returns true, further Next calls leave it where it is.
        /// </summary>
        public void Next()
        {
            string msg = string.Empty;
            if (!_data.EnableNext(ref msg))
            {
                EndingProcessEventResponse(msg, false);
                return;
            }

            if (!Finish.Value)
            {
                DefinitionSliderIndex.Value++;
            }

            Finish.Value = _data.NextStep();
            UpdateScreenAndUi();
        }

        /// <summary>
        /// On the enter screen, going back returns to the asset chooser; otherwise the slider moves
        /// down but never below 0, and PrevStep recomputes Finish.
        /// </summary>
        public void Less()
        {
            if (_data.CurrentScreen == AlertsDataContainer.Screens.enterScreen)
            {
                ChangeAsset();
                return;
            }

            if (DefinitionSliderIndex.Value > 0)
            {
                DefinitionSliderIndex.Value--;
            }

            Finish.Value = _data.PrevStep();
            UpdateScreenAndUi();
        }

        /// <summary>
        /// Every index label is left empty.
        /// </summary>
        public void GetText(SharedString text, int index)
        {
            text.StringValue = string.Empty;
        }

        /// <summary>
        /// Back cancels the editor when a page is on top; returning false leaves back handling to
        /// the caller.
        /// </summary>
        protected override bool OnBack()
        {
            if (Navigation.TopPage != null)
            {
                OnCancel();
                return true;
            }
            return false;
        }

        /// <summary>
        /// The asset name follows the long-names setting. If symbol properties have not arrived,
        /// the wait overlay is shown while waiting for them, and the finally block hides it
        /// whatever happens.
        /// </summary>
        private async void OnSymbol(Symbol symbol)
        {
            try
            {
                AssetName.StringValue = SingletonSettings<CommonSettings>.Instance.LongNames ? symbol.LongName : symbol.ShortName;

                _data.InitSymbol(symbol);
                if (!_data.SymbolPropertiesReceived)
                {
                    ShowWaitForResponse();
                    await _data.WaitForRecivedSymbol();
                }

                _userData = await Singleton<CloudService>.Instance.GetProfileAsync();

                // Alert data is only (re)built when the ISIN differs from the previous symbol picked.
                // Choosing the same asset again keeps the conditions already entered, and the ISIN
                // check ignores case.
                if (_prevSelectSymbol == null || !string.Equals(_prevSelectSymbol.Isin, symbol.Isin, StringComparison.InvariantCultureIgnoreCase))
                {
                    if (_transferedAlertData != null)
                    {
                        // A transferred alert seeds the container only when it has no current data
                        // yet; the third argument is the opposite of the model's edit-mode flag.
                        if (_data.CurrentData == null)
                        {
                            _data.SetCurrentData(symbol, _transferedAlertData, !_transferedAlertData.IsEditMode);
                        }
                    }
                    else
                    {
                        // A new alert starts from a model built from the user's profile, carrying
                        // the chosen symbol's ISIN.
                        AlertDefinitionModel model = new AlertDefinitionModel(_userData) { Isin = symbol.Isin };
                        _data.InitData(model, true);
                    }
                }

                // _prevSelectSymbol holds the last symbol chosen during this screen's life. A later
                // switch to a different asset is compared against that one.
                _prevSelectSymbol = symbol;

                EditNumberCulture.NumberFormat.NumberGroupSeparator = string.Empty;
                UpdateDataAndSwapPage();
            }
            catch (Exception)
            {
            }
            finally
            {
                HideWaitForResponse();
            }
        }

        /// <summary>
        /// Needs current data and the profile to be set, as OnSymbol ensures; it sets the header
        /// and channel visibility, then shows the definition pages.
        /// </summary>
        void UpdateDataAndSwapPage()
        {
            Header.Icon.Value = _data.CurrentData.IsEditMode ? _iconEditAlert : _iconNewAlert;
            Header.Title.StringValue = WindowTitle();
            ShowSms.Value = _userData.IsEnableSms;
            ShowEmail.Value = Services.Get<AppBehavior>().AlertEmailEnabled;
            ContentSliderIndex.Value = 1;
            UpdateScreenAndUi();
        }

        /// <summary>
        /// Also used as the caption for every message box shown by this editor.
        /// </summary>
        private string WindowTitle()
        {
            return !_data.CurrentData.IsEditMode ? AppDictionary.Instance[":AlertEditNewMessageTitle"] : AppDictionary.Instance[":AlertEditMessageTitle"];
        }

        /// <summary>
        /// Availability changes rerun UpdateUi because NextScreenEnabled follows IsAvailable.
        /// </summary>
        void IsAvailable_ValueChanged(bool newValue)
        {
            UpdateUi();
        }

        /// <summary>
        /// When a one-shot alert being edited fires, the editor closes; an alert without an Id
        /// never matches.
        /// </summary>
        void Connection_NewAlertEventHandler(AlertEventGenerate alert)
        {
            if (_data.CurrentData != null && _data.CurrentData.IsOnce)
            {
                if (_data.CurrentData.Id == (int)alert.AlertUID)
                {
                    OnCancel();
                }
            }
        }

        /// <summary>
        /// A non-null result counts as success and closes the screen; null shows the modified-alert
        /// message.
        /// </summary>
        void AlertManager_ModifyAlertHandler(AlertDefinitionData Data)
        {
            UiTask.BeginInvoke(() => { EndingProcessEventResponse(AppDictionary.Instance[":newAlertDefinitionModifed"], Data != null); });
        }

        /// <summary>
        /// ShowDefined runs after either outcome, so the defined-alerts list is shown even when
        /// adding failed.
        /// </summary>
        void AlertManager_AddAlertHandler(AlertDefinitionData Data)
        {
            UiTask.BeginInvoke(() =>
            {
                EndingProcessEventResponse(AppDictionary.Instance[":newAlertAddNewDefinition"], Data != null);
                AlertsManagerContent.ShowDefined();
            });
        }

        /// <summary>
        /// Hides the wait overlay, then either closes the screen or shows the message with the
        /// window title.
        /// </summary>
        void EndingProcessEventResponse(string message, bool success)
        {
            HideWaitForResponse();
            if (success)
            {
                Close();
            }
            else
            {
                MessageBox.Message(message, WindowTitle());
            }
        }

        /// <summary>
        /// A new kind invalidates the last accepted text, and the container recomputes its default
        /// values for that kind.
        /// </summary>
        void OnTypeChosen(object id)
        {
            _data.CurrentOperationData.Kind = (BuySellItemType)id;
            _lastLimitAct = string.Empty;
            _data.UpdateDefValues();

            UpdateUi();
        }

        void OnOperatorChosen(object id)
        {
            // The popup id is the wrapper built in ChangeOperator; its Value is converted back to
            // a CompareOperator for the container.
            _data.CurrentCompareOperator = (CompareOperator)((CompareOperator)id).Value;

            UpdateUi();
        }

        /// <summary>
        /// The container applies the active flag, and UpdateUi reads it back from the current
        /// operation data.
        /// </summary>
        void Active_ValueChanged(bool newValue)
        {
            _data.SetActive(newValue);
            UpdateUi();
        }

        void Once_ValueChanged(bool newValue)
        {
            _data.CurrentData.IsOnce = newValue;
            UpdateUi();
        }

        void Push_ValueChanged(bool newValue)
        {
            _data.CurrentData.Push = newValue;
            UpdateUi();
        }

        void Window_ValueChanged(bool newValue)
        {
            _data.CurrentData.Window = newValue;
            UpdateUi();
        }

        /// <summary>
        /// Turning email on requires a valid email channel; on failure the checkbox is switched
        /// back off and this call returns without writing Email.
        /// </summary>
        void Mail_ValueChanged(bool newValue)
        {
            if (newValue && !ValidateChannel(false))
            {
                Mail.Value = false;
                return;
            }

            _data.CurrentData.Email = newValue;
            UpdateUi();
        }

        void Sound_ValueChanged(bool newValue)
        {
            _data.CurrentData.Sound = newValue;
            UpdateUi();
        }

        /// <summary>
        /// Same rule as email, checked against the phone channel.
        /// </summary>
        void Sms_ValueChanged(bool newValue)
        {
            if (newValue && !ValidateChannel(true))
            {
                Sms.Value = false;
                return;
            }

            _data.CurrentData.Sms = newValue;
            UpdateUi();
        }

        /// <summary>
        /// Checks the profile's phone channel when phone is true, otherwise its email channel, and
        /// shows the returned message on failure.
        /// </summary>
        bool ValidateChannel(bool phone)
        {
            string msg = string.Empty;
            bool res = phone ? CloudUserValidation.PhoneChannel(_userData, out msg) : CloudUserValidation.EmailChannel(_userData, out msg);
            if (!res)
            {
                MessageBox.Message(msg, WindowTitle());
            }

            return res;
        }

        /// <summary>
        /// The enter screen uses the buy text colour and every other screen uses the sell text
        /// colour.
        /// </summary>
        void UpdateScreenAndUi()
        {
            if (_data.CurrentScreen == AlertsDataContainer.Screens.enterScreen)
            {
                ActivityColor.Value = Singleton<ColorsManager>.Instance[":BuyText"].Value;
            }
            else
            {
                ActivityColor.Value = Singleton<ColorsManager>.Instance[":SellText"].Value;
            }

            UpdateUi();
        }

        /// <summary>
        /// Does nothing until the container is initialized. Non-detail screens show the condition,
        /// operator and limit; the detail screen shows the name, side and notification flags.
        /// </summary>
        void UpdateUi()
        {
            if (!_data.IsInitialized)
            {
                return;
            }

            ConditionLabel.StringValue = _data.CurrentOperationLabel();

            if (_data.CurrentScreen != AlertsDataContainer.Screens.detailScreen)
            {
                Kind.StringValue = _data.CurrentOperationData.Kind.GetLabel();
                Operator.StringValue = _data.CurrentOperationData.CompareOperator.Label();

                if (!_data.CurrentOperationData.Value.HasValue)
                {
                    LimitAct.Clear();

                    // With no value, the box shows the default value as a hint; an empty hint
                    // disables the tick, so for example a kind with no default leaves TickDisabled
                    // true.
                    LimitActHint.StringValue = _data.CurrentDefValueString(EditNumberCulture);
                    if (LimitActHint.StringValue.IsNullOrEmpty())
                        TickDisabled.Value = true;
                    else
                        TickDisabled.Value = false;

                    NextScreenEnabled.Value = Singleton<CloudService>.Instance.IsAvailable.Value;
                }
                else
                {
                    LimitActHint.Clear();
                    LimitAct.Format(EditNumberCulture, _data.CurrentValueformat, _data.CurrentOperationData.Value);

                    NextScreenEnabled.Value = Singleton<CloudService>.Instance.IsAvailable.Value;
                    TickDisabled.Value = false;
                }
                
                Active.Value = _data.CurrentOperationData.Active;
                // For example, with no current data and an inactive operation, editing and the
                // tick are both disabled, whatever the value.
                EditingDisabled.Value = ((_data.CurrentData == null) && !Active.Value);
                TickDisabled.Value |= EditingDisabled.Value;
            }
            else
            {
                AlertName.StringValue = _data.CurrentData.Name;
                PrefferedSide.StringValue = _data.CurrentData.Side.GetLabel();
                SideEnabled.Value = _data.EnableSideSelection;
                Once.Value = _data.CurrentData.IsOnce;
                Sound.Value = _data.CurrentData.Sound;
                Mail.Value = _data.CurrentData.Email;
                Window.Value = _data.CurrentData.Window;
                Push.Value = _data.CurrentData.Push;
                Sms.Value = _data.CurrentData.Sms;

                // An empty name disables the next button; a name with valid detail parameters
                // enables it.
                if (AlertName.StringValue.IsNullOrEmpty())
                {
                    NextScreenEnabled.Value = false;
                }
                else if (_data.ValidateParametersDetailScreen())
                {
                    NextScreenEnabled.Value = true;
                }
            }
        }

        /// <summary>
        /// Removes the constructor's subscriptions and clears the previous symbol and the open
        /// instance, so Show can open a new editor.
        /// </summary>
        void Clear()
        {
            Singleton<CloudService>.Instance.AlertManager.AddAlertHandler -= AlertManager_AddAlertHandler;
            Singleton<CloudService>.Instance.AlertManager.ModifyAlertHandler -= AlertManager_ModifyAlertHandler;
            Singleton<CloudService>.Instance.AlertManager.Connection.NewAlertEventHandler -= Connection_NewAlertEventHandler;
            Singleton<CloudService>.Instance.IsAvailable.ValueChanged -= IsAvailable_ValueChanged;
            _prevSelectSymbol = null;
            _current = null;
        }

        void ShowWaitForResponse()
        {
            WaitForResponseVisible.Value = true;
        }

        /// <summary>
        /// Marshalled to the UI thread because Process and OnSymbol may call it from background
        /// continuations.
        /// </summary>
        void HideWaitForResponse()
        {
            UiTask.BeginInvoke(() => { WaitForResponseVisible.Value = false; });
        }
    }
}
