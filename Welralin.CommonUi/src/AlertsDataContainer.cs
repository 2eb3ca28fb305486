/*
 * Holds the state of a one-symbol alert wizard as a singleton and receives that symbol's market
 * data as an IDataReceiver. InitSymbol subscribes the symbol and creates three wait events.
 * OnCurrentState, OnOffersLine and OnSymbolProperties each process their data on a background
 * task, fill the shared field values and the offer arrays, and then set their own event, which
 * WaitForRecivedSymbol awaits. SetCurrentData and InitData load an AlertDefinitionData into
 * CurrentData and fill an unused side with defaults taken from that market data. CurrentScreen
 * picks whether the buy or the sell definition is edited while NextStep and PrevStep move through
 * the screens, and Drop resets the wizard state.
 */
using AlertsModule.DataObjects;
using AlertsModule.DataObjects.Extension;
using ElteVex.Containers;
using ElteVex.DataOperations;
using ElteVex.Enums;
using ElteVex.Interfaces;
using ElteVex.Provider;
using Welralin.CommonUi.DataObjects;
using Welralin.CommonUi.Logic;
using Sitana.Framework;
using Sitana.Framework.Cs;
using Sitana.Framework.Settings;
using Sitana.Framework.Ui.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Symbol = ElteVex.Provider.Symbol;

namespace Welralin.CommonUi
{
    /// <summary>
    /// Dane wymienione w wystawianych alertach
    /// </summary>
    public class AlertsDataContainer : Singleton<AlertsDataContainer>, IDataReceiver
    {
        /// <summary>
        /// Per-event limit for WaitForRecivedSymbol. After 500 ms the wait returns even if the
        /// callback has not finished, and it still counts as success.
        /// </summary>
        private const int _waitForRecivedSymbolTimeOutMs = 500;

        /// <summary>
        /// Guards InitSymbol's swap of subscription, flags and events against Drop clearing
        /// _symbolWasInit at the same time.
        /// </summary>
        private readonly object _symbolInitLock = new object();
        /// <summary>
        /// Five offer levels per side, indexed like the received offer lines. OnOffersLine writes
        /// level i from line i and zeroes the levels past the received count. GetDefValue reads
        /// only level 0 of the two value arrays.
        /// </summary>
        private readonly double[] _buyValue = new double[5];
        private readonly double[] _sellValue = new double[5];
        private readonly double[] _buyVolume = new double[5];
        private readonly double[] _sellVolume = new double[5];

        /// <summary>
        /// ScreenStep moves through these values by integer plus or minus one, so the order 0, 1, 2
        /// is the wizard order. enterScreen is only another name for buySelecion (0).
        /// </summary>
        public enum Screens
        {
            buySelecion,
            sellSelecion,
            detailScreen,
            enterScreen = buySelecion,
        };

        /// <summary>
        /// Set by OnOffersLine after a full pass and cleared by InitSymbol. Until it is set,
        /// GetDefValue returns 0 for the offer-based kinds.
        /// </summary>
        public bool SymbolOffersReceived { get; private set; }

        /// <summary>
        /// Set by OnSymbolProperties only when the properties match the requested symbol. Cleared
        /// by InitSymbol.
        /// </summary>
        public bool SymbolPropertiesReceived { get; private set; }

        // Bieżąca operacja (kupno/sprzedaż)
        public IAlertOperationDefinition CurrentOperationData => CurrentScreen == Screens.buySelecion ? CurrentData.BuyDefinition : CurrentData.SellDefinition;

        /// <summary>
        /// Set directly by SetCurrentData and again by OnSymbolProperties once matching properties
        /// arrive. Drop clears it.
        /// </summary>
        public Symbol CurrentSymbol { get; private set; }

        public SymbolProperties CurrentSymbolProperties { get; private set; }

        /// <summary>
        /// Clone of CurrentData taken by InitData before any edits. CompareWithPrevData compares
        /// against it.
        /// </summary>
        private AlertDefinitionData _prevData;

        // Bieżące ustawienia alertu
        public AlertDefinitionModel CurrentData { get; set; }

        // Aktualnie wyświetlany ekran
        public Screens CurrentScreen { get; protected set; } = Screens.buySelecion;

        // Flaga informuje czy inicjalizacja została już wykonana
        public bool IsInitialized
        {
            // Reads true only when the flag is set and a symbol is also present. Setting true
            // while CurrentSymbol is null still reads false.
            get => _isInitialized && CurrentSymbol != null;
            set
            {
                _isInitialized = value;
            }
        }

        private Symbol _requestedSymbol;
        /// <summary>
        /// Falls back to CurrentSymbol while no InitSymbol call has stored a requested symbol.
        /// </summary>
        public Symbol RequestedSymbol => _requestedSymbol ?? CurrentSymbol;

        /// <summary>
        /// Created unset by InitSymbol, one per callback kind. Each callback sets its own event in
        /// a finally block, so a failed callback still releases waiters. Before the first
        /// InitSymbol they are null, which is why the callbacks use ?.
        /// </summary>
        ManualResetEventSlim _waitOnOffersLineEnd;
        ManualResetEventSlim _waitOnCurrentStateEnd;
        ManualResetEventSlim _waitOnPropertiesEnd;

        public bool CanAcceptNegativeValue
        {
            get
            {
                // Only the signed difference kinds can go below zero. CurrentDefValueString and
                // CalculateCurrentStep use this to reject negative values for every other kind.
                if (CurrentOperationData.Kind == AlertsModule.DataObjects.BuySellItemType.DifferenceValue ||
                    CurrentOperationData.Kind == AlertsModule.DataObjects.BuySellItemType.DifferencePercent)
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// Becomes true the first time the operator is set while not on the buy screen. From then
        /// on, buy-screen changes stop mirroring onto the sell side. Drop clears it.
        /// </summary>
        bool _sellCompareOperatorSet = false;

        /// <summary>
        /// Operator do porównań - alert wystrzeli gdy wskaźnik osiągnie pożądaną wartość
        /// </summary>
        public CompareOperator CurrentCompareOperator
        {
            get { return CurrentOperationData.CompareOperator; }
            set
            {
                // Until the sell operator has been set on its own screen, each buy-side change
                // also sets the sell operator to the opposite value. For example, choosing an
                // operator on the buy screen gives the sell side that operator's OpositeValue.
                if (!_sellCompareOperatorSet)
                {
                    if (CurrentScreen == Screens.buySelecion)
                        CurrentData.SellDefinition.CompareOperator = value.OpositeValue();
                    else
                        _sellCompareOperatorSet = true;
                }

                // Whatever the mirroring did, the side shown on the current screen always gets the
                // chosen operator.
                CurrentOperationData.CompareOperator = value;
            }
        }

        /// <summary>
        /// Pobiera domyślną wartość dla bieżącego warunku
        /// </summary>
        private double CurrentDefValue => GetDefValue(CurrentOperationData.Kind);

        /// <summary>
        /// Last plain value from OnCurrentState, used as the default for the Value kind. It is null
        /// until a state arrives, and GetDefValue then returns 0.
        /// </summary>
        private double? _currentValue;

        /// <summary>
        /// Side selection is offered only when both sides are active and the alert is not a
        /// one-time alert.
        /// </summary>
        public bool EnableSideSelection => CurrentData.BuyDefinition.Active && CurrentData.SellDefinition.Active && !CurrentData.IsOnce;

        public bool EnableNext(ref string message)
        {
            // The step passes when the current side has a value or is switched off.
            bool ret = CurrentOperationData.Value != null || !CurrentOperationData.Active;

            // On the sell screen the step also needs at least one active side. Otherwise the
            // localized message is returned through the ref parameter and the result is false.
            if (CurrentScreen == Screens.sellSelecion) // Kiedy wracam do ekranu wyboru kupna / sprzedaży może sie okazać że nie zaznaczono żadnego ich dotyczącego atrybutu
            {
                if (!CurrentData.BuyDefinition.Active && !CurrentData.SellDefinition.Active)
                {
                    message = ((StringsManager)AppDictionary.Instance)[":OneSideMustBeActive"];
                    ret = false;
                }
            }
            else
            {
                if (!CurrentOperationData.Active) // Gdy odznaczono, zezwalamy na przechodzenie dalej zawsze
                    ret = true;
            }

            return ret;
        }

        /// <summary>
        /// Validation happens only on the detail screen. Other screens always pass and leave the
        /// message untouched.
        /// </summary>
        public bool EnableProcess(ref string message)
        {
            bool ret = true;

            if (CurrentScreen == Screens.detailScreen)
            {
                ret = ValidateParametersDetailScreen();

                if (!ret)
                {
                    message = ((StringsManager)AppDictionary.Instance)[":OneParameterMustBeActive"];
                }
            }

            return ret;
        }

        public bool ValidateParametersDetailScreen()
        {
            // Needs at least one delivery channel (email, window, push or SMS) and the cloud
            // service reported as available.
            return
           (CurrentData.Email || CurrentData.Window || CurrentData.Push || CurrentData.Sms)
           && Sitana.Framework.Cs.Singleton<CloudService>.Instance.IsAvailable.Value;
        }

        /// <summary>
        /// Pobiera nazwę bieżącego warunku
        /// </summary>
        public string CurrentOperationLabel()
        {
            // Returns an empty label when there is no current operation instead of failing.
            return CurrentOperationData == null ? string.Empty : CurrentOperationData.Label;
        }

        /// <summary>
        /// Pobiera sformatowaną wartość domyślną dla bieżącego warunku
        /// </summary>
        public string CurrentDefValueString(System.Globalization.CultureInfo culture)
        {
            // The default comes from the latest market data for the current kind. For example, a
            // Value-kind default of -5 on a side that rejects negatives yields an empty string,
            // while ChangePercent 1.234 formats with "{0:n2}" as 1.23 in the invariant culture.
            var val = CurrentDefValue;
            if (val < 0 && !CanAcceptNegativeValue)
                return string.Empty;

            return string.Format(culture, CurrentValueformat, val);
        }

        public int WizardStepCount()
        {
            return 4;
        }

        public int ActivePageIndex()
        {
            // Converts the zero-based screen into a one-based page number: buySelecion 0 gives 1,
            // detailScreen 2 gives 3.
            return (int)CurrentScreen + 1;
        }

        public bool IsLastWindow()
        {
            return CurrentScreen == Screens.detailScreen;
        }

        public bool CompareWithPrevData(AlertDefinitionData Data)
        {
            // False when InitData has never stored a snapshot.
            return _prevData != null && _prevData.Compare(Data);
        }

        public void UpdateDefValues()
        {
            // Clearing the value makes the next SetActive or CalculateCurrentStep refill it from
            // the current default.
            CurrentOperationData.Value = null;
        }

        public void InitSymbol(Symbol symbol)
        {
            // Runs under the lock so that a concurrent Drop cannot interleave with the swap of the
            // symbol, flags and events.
            lock (_symbolInitLock)
            {
                // Switching symbols first unsubscribes the previous one and wipes its market data,
                // so no stale values feed the new symbol's defaults.
                if (_requestedSymbol != null)
                {
                    DeinitSymbol();
                }

                SymbolOffersReceived = false;
                SymbolPropertiesReceived = false;

                // The subscription is queued through UiTask.BeginInvoke rather than called here.
                // The data callbacks then arrive later and fill the fields for this receiver.
                UiTask.BeginInvoke(() => ProvidersManager.Instance.Get(symbol.ProviderCode).SubscribeSymbol(new SubscribeParams() { Symbol = symbol, DataReceiver = this, SubscribeDataTypeAndInterval = SubscribeType.Ultimate }));

                _requestedSymbol = symbol;
                // Setting each old event releases anyone still waiting on the previous symbol
                // before a fresh unset event replaces it.
                _waitOnOffersLineEnd?.Set(); _waitOnOffersLineEnd = new ManualResetEventSlim(false);
                _waitOnCurrentStateEnd?.Set(); _waitOnCurrentStateEnd = new ManualResetEventSlim(false);
                _waitOnPropertiesEnd?.Set(); _waitOnPropertiesEnd = new ManualResetEventSlim(false);
                // Allows WaitForRecivedSymbol to wait. Drop clears the flag again.
                _symbolWasInit = true;
            }
        }


        public async Task<bool> WaitForRecivedSymbol()
        {
            // Without a prior InitSymbol (or after Drop) the wait fails at once instead of
            // blocking.
            if (!_symbolWasInit)
                return false;

            // Wait's timed-out result is ignored, so a timeout still counts as true. Only an
            // exception, for example from a null event, gives false.
            Func<ManualResetEventSlim, bool> waitLambda = (x) =>
            {
                try
                {
                    x.Wait(_waitForRecivedSymbolTimeOutMs);
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            };

            // The three waits run in parallel on thread-pool tasks, so the total delay is about
            // one timeout rather than three. Each task reads its event field when it runs, so an
            // InitSymbol in between makes it wait on the new event.
            var taskWaitOnCurrentStateEnd = Task.Run(() => waitLambda(_waitOnCurrentStateEnd));
            var taskWaitOnOffersLineEnd = Task.Run(() =>  waitLambda(_waitOnOffersLineEnd));
            var taskWaitOnPropertiesEnd = Task.Run(() => waitLambda(_waitOnPropertiesEnd));
            
            await Task.WhenAll(taskWaitOnCurrentStateEnd, taskWaitOnOffersLineEnd, taskWaitOnPropertiesEnd).ConfigureAwait(false);

            // Succeeds only if all three waits returned true.
            return taskWaitOnCurrentStateEnd.Result && taskWaitOnOffersLineEnd.Result && taskWaitOnPropertiesEnd.Result;
        }

        private void DeinitSymbol()
        {
            // Unsubscribes using the same symbol and receiver that InitSymbol used to subscribe.
            if (_requestedSymbol != null)
                ProvidersManager.Instance.Get(_requestedSymbol.ProviderCode).StopSubscribeSymbol(new UnSubscribeParams() { Symbol = _requestedSymbol, DataReceiver = this });

            // The shared price, change, offer and trade fields go back to default so the screen
            // shows no values from the old symbol.
            Value.Set(default(FieldValue));
            ChangePt.Set(default(FieldValue));
            ChangePrc.Set(default(FieldValue));
            BuyValue.Set(default(FieldValue));
            SellValue.Set(default(FieldValue));
            BuyVolume.Set(default(FieldValue));
            SellVolume.Set(default(FieldValue));
            Trade.Set(default(FieldValue));

            _requestedSymbol = null;

            // Clearing the offer levels and _currentValue makes GetDefValue return 0 until the new
            // symbol's data arrives.
            Array.Clear(_sellValue, 0, _sellValue.Length);
            Array.Clear(_buyValue, 0, _buyValue.Length);
            Array.Clear(_sellVolume, 0, _sellVolume.Length);
            Array.Clear(_buyVolume, 0, _buyVolume.Length);

            _currentValue = null;
        }

        public void SetCurrentData(Symbol symbol, AlertDefinitionData data, bool GenerateNewName = false)
        {
            // The symbol is set before InitData so that name generation can use it.
            CurrentSymbol = symbol;

            InitData(new AlertDefinitionModel(data), GenerateNewName);

            // A side stored as Nothing gets a default: it copies the other side's kind (Value when
            // both are Nothing), takes the market-based default value and uses the opposite of the
            // other side's operator. Active is left as the model has it. For example, buy Nothing
            // and sell ChangePercent gives a buy side of ChangePercent, |ChangePrc| and the
            // opposite operator.
            if (data.BuyItemType == BuySellItemType.Nothing)
            {
                CompareOperator compOper = new CompareOperator();
                // Turns the stored operator label index of the other side into an operator object,
                // so its opposite can be taken.
                compOper.FromLabelIndex(data.SellOperator);

                CurrentData.BuyDefinition.Kind = data.SellItemType == BuySellItemType.Nothing ? BuySellItemType.Value : data.SellItemType;
                CurrentData.BuyDefinition.Value = GetDefValue(CurrentData.BuyDefinition.Kind);
                CurrentData.BuyDefinition.CompareOperator = compOper.OpositeValue();
            }
            else
            {
                // A side with a stored kind is marked active and restored exactly from the saved
                // kind, value and operator.
                CurrentData.BuyDefinition.Active = true;
                CurrentData.BuyDefinition.Kind = data.BuyItemType;
                CurrentData.BuyDefinition.Value = data.BuyValue;
                CurrentData.BuyDefinition.CompareOperator.FromLabelIndex(data.BuyOperator);
            }

            if (data.SellItemType == BuySellItemType.Nothing)
            {
                CompareOperator compOper = new CompareOperator();
                compOper.FromLabelIndex(data.BuyOperator);

                CurrentData.SellDefinition.Kind = data.BuyItemType == BuySellItemType.Nothing ? BuySellItemType.Value : data.BuyItemType;
                CurrentData.SellDefinition.Value = GetDefValue(CurrentData.SellDefinition.Kind);
                CurrentData.SellDefinition.CompareOperator = compOper.OpositeValue();
            }
            else
            {
                CurrentData.SellDefinition.Active = true;
                CurrentData.SellDefinition.Kind = data.SellItemType;
                CurrentData.SellDefinition.Value = data.SellValue;
                CurrentData.SellDefinition.CompareOperator.FromLabelIndex(data.SellOperator);
            }

            // Every load starts the wizard on the first screen.
            CurrentScreen = Screens.buySelecion;
        }

        /// <summary>
        /// Oblicza krok dla bieżącej wartości. Jeśli wartość nie jest ustawiona ustawia ją na wartość domyślną.
        /// </summary>
        public double CalculateCurrentStep(bool up)
        {
            // An empty value is first filled with the current default, so the step starts from
            // market data instead of from nothing.
            if (CurrentOperationData.Value == null)
                CurrentOperationData.Value = CurrentDefValue;

            double step;
            switch (CurrentOperationData.Kind)
            {
                case BuySellItemType.Value:
                case BuySellItemType.MarketValue:
                case BuySellItemType.MeanValue:
                case BuySellItemType.DifferenceValue:
                case BuySellItemType.TradeValue:
                    // Price kinds ask the NOM_DISTRIBUTED provider for the tick at the current
                    // value in the chosen direction. A zero answer falls back to one unit of the
                    // symbol's precision, for example precision 4 gives 0.0001, and missing
                    // properties use precision 2, giving 0.01.
                    ProvidersManager.Instance.Get(ElteVex.Provider.AvailableProviders.ProviderCode.NOM_DISTRIBUTED).GetStepTick(CurrentSymbol, CurrentOperationData.Value.Value, up ? 1 : -1, out step);
                    if (step == 0)
                    {
                        step = 1.0d / (Math.Pow(10, (CurrentSymbolProperties?.Precision ?? 2)));
                    }
                    break;
                case BuySellItemType.DifferencePercent:
                case BuySellItemType.ChangePercent:
                    // Fixed steps for the other kinds: 0.1 for percentages, 10 for volume and
                    // 10000 for trade counts. Any other kind throws.
                    step = 0.1d;
                    break;
                case BuySellItemType.VolumeInUnit:
                    step = 10.0d;
                    break;
                case BuySellItemType.TradesCount:
                    step = 10000.0d;
                    break;
                default:
                    throw new ArgumentException("BuySellItemType " + CurrentOperationData.Kind.ToString());
            }
            // If the stepped value would be negative for a kind that rejects negatives, the value
            // stays unchanged. For example, a volume of 5 stepped down by 10 stays 5.
            if (CalculatingHelper.ComputeStep(up ? 1 : -1, AlertsDataContainer.Instance.CurrentOperationData.Value.Value, step) < 0 && !CanAcceptNegativeValue)
                return CurrentOperationData.Value.Value;//jak oblicozony krok jest ujemny a na typie nie mozna ujemnych wartosci to nie zmieniamy 
            CurrentOperationData.Value = CalculatingHelper.ComputeStep(up ? 1 : -1, AlertsDataContainer.Instance.CurrentOperationData.Value.Value, step);
            return (double)CurrentOperationData.Value;
        }

        /// <summary>
        /// Formatuje bieżącą wartość
        /// </summary>
        public string CurrentValueformat
        {
            get
            {
                // Price kinds format with the symbol's precision (2 and 0 when properties have not
                // arrived), percentages with two decimals, and counts with none. For example,
                // "{0:n0}" turns 12345.6 into 12,346 in the invariant culture.
                switch (CurrentOperationData.Kind)
                {
                    case BuySellItemType.Value:
                    case BuySellItemType.MarketValue:
                    case BuySellItemType.MeanValue:
                    case BuySellItemType.DifferenceValue:
                    case BuySellItemType.TradeValue:
                        return NumberFormatter.GetPrecisionNumberFormat(CurrentSymbolProperties?.Precision ?? 2, CurrentSymbolProperties?.MaxPrecision ?? 0);
                    case BuySellItemType.DifferencePercent:
                    case BuySellItemType.ChangePercent:
                        return "{0:n2}";
                    case BuySellItemType.VolumeInUnit:
                    case BuySellItemType.TradesCount:
                        return "{0:n0}";
                    default:
                        throw new ArgumentException("Nieobsługiwany typ ");
                }
            }
        }

        public void SetActive(bool active)
        {
            // Turning a side off keeps its value, so turning it back on restores it. Turning it on
            // with no value takes the current default.
            CurrentOperationData.Active = active;

            if (active)
            {
                if (CurrentOperationData.Value == null)
                    CurrentOperationData.Value = CurrentDefValue;
            }
        }

        /// <summary>
        /// Pobiera wartośc domyślną dla danego symbolu i typu alertu
        /// </summary>
        private double GetDefValue(BuySellItemType Type)
        {
            // Defaults come from the latest received data. MarketValue is the best sell level and
            // MeanValue the best buy level, both 0 until offers arrive. The difference kinds keep
            // the sign, while TradeValue and ChangePercent use absolute values, and NaN becomes 0.
            // For example, a value of 98 against a reference of 100 gives DifferenceValue -2 and
            // TradeValue 2.
            switch (Type)
            {
                case BuySellItemType.Value: return _currentValue.GetValueOrDefault(0);
                case BuySellItemType.MarketValue: return SymbolOffersReceived ? _sellValue[0] : 0;
                case BuySellItemType.MeanValue: return SymbolOffersReceived ? _buyValue[0] : 0;
                case BuySellItemType.DifferenceValue: return !double.IsNaN(ChangePt.Value.Value.Value) ? ChangePt.Value.Value.Value : 0;
                case BuySellItemType.TradeValue: return Math.Abs(double.IsNaN(ChangePt.Value.Value.Value) ? 0 : ChangePt.Value.Value.Value);
                case BuySellItemType.ChangePercent: return Math.Abs(double.IsNaN(ChangePrc.Value.Value.Value) ? 0 : ChangePrc.Value.Value.Value);
                case BuySellItemType.DifferencePercent: return !double.IsNaN(ChangePrc.Value.Value.Value) ? ChangePrc.Value.Value.Value : 0;
                case BuySellItemType.VolumeInUnit: return Volume.Value.Value.Value;
                case BuySellItemType.TradesCount: return Trade.Value.Value.Value;
                default:
                    throw new ArgumentException("Nieobsługiwany typ ");
            }
        }

        /// <summary>
        /// Inicjalizuje dane alertu
        /// </summary>
        public void InitData(AlertDefinitionModel Base, bool GenerateName)
        {
            // The snapshot is taken before CurrentData is assigned, so CompareWithPrevData
            // compares against the loaded state.
            _prevData = Base.Clone();
            CurrentData = Base;
            // Name generation and setting IsInitialized happen only while the cloud service is
            // available. Otherwise IsInitialized keeps its previous flag.
            if (Sitana.Framework.Cs.Singleton<CloudService>.Instance.IsAvailable.Value)
            {
                if (GenerateName)
                {
                    // The new name is numbered against the alerts the cloud service already holds
                    // for this symbol.
                    CurrentData.Name = GenerateAlertName(CurrentSymbol ?? RequestedSymbol ,Sitana.Framework.Cs.Singleton<CloudService>.Instance.GetAlerts());
                }
                IsInitialized = true;
            }
        }

        /// <summary>
        /// Resets only the wizard state. The symbol subscription and the received market fields
        /// stay until the next InitSymbol.
        /// </summary>
        public void Drop()
        {
            IsInitialized = false;
            CurrentData = null;
            CurrentSymbol = null;
            CurrentSymbolProperties = null;
            CurrentScreen = Screens.buySelecion;
            _sellCompareOperatorSet = false;

            // With the flag cleared under the init lock, WaitForRecivedSymbol returns false until
            // InitSymbol runs again.
            lock (_symbolInitLock)
                _symbolWasInit = false;
        }

        /// <summary>
        /// The return value tells the caller whether the detail (last) screen is now shown.
        /// </summary>
        public bool NextStep()
        {
            ScreenStep(true);
            return IsLastWindow();
        }

        public bool PrevStep()
        {
            ScreenStep(false);
            return IsLastWindow();
        }

        /// <summary>
        /// Przejdź krok dalej/wstecz
        /// </summary>
        /// <param name="next">Dalej?</param>
        private Screens ScreenStep(bool next)
        {
            // Moves by one through the enum's integer order: buySelecion 0, sellSelecion 1,
            // detailScreen 2. The caller keeps the index inside that range.
            int index = (int)CurrentScreen;

            if (next)
                ++index;
            else
                --index;

            return CurrentScreen = (Screens)index;
        }

        /// <summary>
        /// Generuje nazwę dla nowego alertu - jakiś wewnętrzny wzorzec nazewnictwa
        /// </summary>
        private string GenerateAlertName(Symbol CurrentSymbol, IEnumerable<AlertDefinitionData> Alerts)
        {
            // Only alerts with the same Isin count, compared case-insensitively, and the symbol's
            // long or short name becomes the prefix depending on settings. The highest number in
            // parentheses plus one is used. For example, "ABC (1)" and "ABC (3)" give "ABC (4)".
            // Without a prefix, the localized format string receives the number.
            var selectedAlerts = Alerts.Where(alert => alert.Isin.Equals(CurrentSymbol?.Isin, StringComparison.InvariantCultureIgnoreCase));

            string prefix = SingletonSettings<CommonSettings>.Instance.LongNames ? CurrentSymbol?.LongName : CurrentSymbol?.ShortName;

            // Captures the text inside each pair of parentheses. Non-numeric captures are skipped
            // by ParseMaxNumber.
            Regex regex = new Regex(@"\(([^)]+)\)");
            int maxNumber = 0;

            foreach (var alert in selectedAlerts)
            {
                maxNumber = Math.Max(ParseMaxNumber(regex, alert.Name), maxNumber);
            }
            maxNumber += 1;

            return string.Format(!string.IsNullOrEmpty(prefix) ? prefix + " (" + "{0})" : ((StringsManager)AppDictionary.Instance)[":AlertNameFormat"], maxNumber);
        }

        private int ParseMaxNumber(Regex regex, string input)
        {
            // Returns the largest integer among the matches, or 0 when there is none. For example,
            // "X (2) (abc) (7)" gives 7.
            MatchCollection matches = regex.Matches(input);
            var maxValue = 0;

            foreach (Match match in matches)
            {
                if (int.TryParse(match.Groups[1].Value, out int number))
                {
                    maxValue = Math.Max(maxValue, number);
                }
            }

            return maxValue;
        }

        void IDataReceiver.OnCurrentState(ref CurrentState cs)
        {
            // The ref parameter is copied into a local because a lambda cannot capture a ref
            // parameter.
            var currentState = cs;
            Task.Run(() =>
            {
                try
                {
                    var vl = currentState.Value;
                    var tko = currentState.GetTko();

                    bool hasValue = tko.HasValue;
                    // The GetTko result wins when it has a value. Otherwise the plain value is
                    // used for the Value field and the change computation.
                    var val = hasValue ? tko : vl;
                    var refvalue = currentState.Reference;

                    _currentValue = null;
                    Value.Set(val, hasValue);
                    Trade.Set(currentState.TurnOver);
                    Volume.Set(currentState.Volume);

                    FieldValue d = new FieldValue();

                    // If the value or the reference is missing, both change fields and Trade are
                    // reset, which overrides the turnover set just above.
                    if (!val.HasValue || !refvalue.HasValue)
                    {
                        d.Reset();
                        ChangePt.Set(d);
                        ChangePrc.Set(d);
                        Trade.Set(d);
                    }
                    else if (val.IsChanged || refvalue.IsChanged)
                    {
                        // For example, a value of 105 against a reference of 100 gives ChangePt 5
                        // and ChangePrc 5 (percent). A NaN percentage, as from 0/0, is stored as
                        // 0.
                        double diff = val.Value - refvalue.Value;
                        d.SetValue(diff, true);
                        ChangePt.Set(d);
                        double newVal = (diff / refvalue.Value) * 100d;
                        d.SetValue(double.IsNaN(newVal) ? 0 : newVal, true);
                        ChangePrc.Set(d);
                    }

                    // _currentValue always comes from the plain value, not from the GetTko result,
                    // and it stays null when there is none.
                    if (vl.HasValue)
                        _currentValue = vl.Value;
                }
                catch (Exception )
                {

                }
                finally 
                {
                    // Set in finally so a waiter is released even when processing throws.
                    _waitOnCurrentStateEnd?.Set();
                }
            });
        }
        void IDataReceiver.OnOffersLine(ref OffersLines oL)
        {
            // Copied for the same reason as in OnCurrentState: the background task cannot capture
            // the ref parameter.
            var offersLines = oL;
            Task.Run(() =>
            {
                try
                {
                    for (int i = 0; i < offersLines.OffersLine.Count; i++)
                    {
                        var offer = offersLines.OffersLine[i];
                        // A zero price counts as no offer and clears that level. At level 0 the
                        // shared fields are reset to default.
                        if (offer.Sell != 0)
                        {
                            _sellValue[i] = offer.Sell;
                            _sellVolume[i] = offer.QSell;
                            if (i == 0)
                            {
                                FieldValue fieldValue = new FieldValue();
                                fieldValue.SetValue(offer.Sell, true);
                                SellValue.Set(fieldValue);

                                fieldValue.SetValue(offer.QSell, true);
                                SellVolume.Set(fieldValue);
                            }
                        }
                        else
                        {
                            _sellValue[i] = 0;
                            _sellVolume[i] = 0;
                            if (i == 0)
                            {
                                SellValue.Set(default(FieldValue));
                                SellVolume.Set(default(FieldValue));
                            }
                        }

                        if (offer.Buy != 0)
                        {
                            _buyValue[i] = offer.Buy;
                            _buyVolume[i] = offer.QBuy;

                            if (i == 0)
                            {
                                FieldValue fieldValue = new FieldValue();
                                fieldValue.SetValue(offer.Buy, true);
                                BuyValue.Set(fieldValue);

                                fieldValue.SetValue(offer.QBuy, true);
                                BuyVolume.Set(fieldValue);
                            }
                        }
                        else
                        {
                            _buyValue[i] = 0;
                            _buyVolume[i] = 0;
                            if (i == 0)
                            {
                                BuyValue.Set(default(FieldValue));
                                BuyVolume.Set(default(FieldValue));
                            }
                        }
                    }

                    // Levels beyond the received line count are zeroed, so a shorter book leaves
                    // no stale deeper levels.
                    for (int i = offersLines.OffersLine.Count; i < 5; i++)
                    {
                        _buyValue[i] = 0;
                        _sellValue[i] = 0;
                        _buyVolume[i] = 0;
                        _sellVolume[i] = 0;
                    }

                    // Set only after a full pass without an exception, which enables the
                    // offer-based defaults in GetDefValue.
                    SymbolOffersReceived = true;
                }
                catch (Exception )
                {

                }
                finally 
                {
                    _waitOnOffersLineEnd?.Set();
                }
            });
        }

        void IDataReceiver.OnSymbolProperties(Symbol symbolData, SymbolProperties symbolProperties)
        {
            Task.Run(() =>
            {
                try
                {
                    // Properties are accepted only for the symbol InitSymbol requested. A mismatch
                    // throws, is caught, and leaves the properties and CurrentSymbol untouched,
                    // but the finally block still sets the event.
                    if (symbolData.Equals(_requestedSymbol))
                    {
                        CurrentSymbolProperties = symbolProperties;
                    }
                    else
                        throw new Exception("Próba zapisania properties " + symbolData.Isin + " do " + _requestedSymbol.Isin);

                    // The price fields and ChangePt take the symbol's precision for display.
                    SellValue.UpdatePrecission(symbolProperties.Precision, symbolProperties.MaxPrecision);
                    BuyValue.UpdatePrecission(symbolProperties.Precision, symbolProperties.MaxPrecision);

                    Value.UpdatePrecission(symbolProperties.Precision, symbolProperties.MaxPrecision);
                    ChangePt.UpdatePrecission(symbolProperties.Precision, symbolProperties.MaxPrecision);

                    // CurrentSymbol switches to the requested symbol only after its properties are
                    // stored.
                    CurrentSymbol = _requestedSymbol;
                    SymbolPropertiesReceived = true;
                }
                catch (Exception )
                {

                }
                finally
                {
                    _waitOnPropertiesEnd?.Set();
                }
            });
        }

        /// <summary>
        /// The remaining receiver callbacks are accepted but ignored, since the wizard needs only
        /// state, offers and properties.
        /// </summary>
        void IDataReceiver.OnRecord(ref Record record)
        {

        }
        
        void IDataReceiver.OnSessionChanged(DateTime date)
        {

        }

        void IDataReceiver.OnSynchroniaztion(Synchronization synchronization)
        {
            
        }

        void IDataReceiver.OnSynchronizationStep(int step)
        {
            
        }

        void IDataReceiver.OnLastTransaction(LatestTransactions.LastTransaction[] transactions)
        {
            
        }

        void IDataReceiver.OnHistory(History history)
        {
            
        }

        void IDataReceiver.OnDataOperations(DataOperations historyOperations)
        {

        }

        bool _isInitialized;
        /// <summary>
        /// Set by InitSymbol and cleared by Drop under _symbolInitLock. WaitForRecivedSymbol checks
        /// it.
        /// </summary>
        bool _symbolWasInit = false;

        /// <summary>
        /// Public shared fields that the callbacks fill for display. GetDefValue reads
        /// Value-derived changes, Volume and Trade from them, and DeinitSymbol resets most of them.
        /// </summary>
        public SharedFieldValue Value = new SharedFieldValue();
        public SharedFieldValue ChangePt = new SharedFieldValue();
        public SharedFieldValue ChangePrc = new SharedFieldValue(2);
        public SharedFieldValue Trade = new SharedFieldValue();
        public SharedFieldValue Volume = new SharedFieldValue();

        /// <summary>
        /// Level-0 offer price and volume for each side, written only by OnOffersLine. The deeper
        /// levels live in the private arrays.
        /// </summary>
        public SharedFieldValue BuyValue = new SharedFieldValue(2);
        public SharedFieldValue SellValue = new SharedFieldValue(2);
        public SharedFieldValue BuyVolume = new SharedFieldValue();
        public SharedFieldValue SellVolume = new SharedFieldValue();
    }
}
