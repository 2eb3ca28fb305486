/*
 * Keeps two copies of a symbol's current state: the base class's _data, which a new subscriber
 * receives whole, and _currentState, which is pushed to all receivers after each update. Every
 * handler applies the same CurrentStateParser setter (or SetStatus) to both copies and then
 * broadcasts, so the two stay in step. After each broadcast ClearChangeAfterSend is called on
 * _currentState only.
 */
using ElteVex.Containers;
using ElteVex.Interfaces;
using ElteVex.Enums;
using RSQLClient.Containers;
using RSQLClient.ReceivedMessagesParams;

namespace RSQLClient
{
    class DataReceivedCurrentState : DataReceiveObject<CurrentState>
    {
        #region DataReceiveObject<CurrentState> Members

        /// <summary>
        /// A new subscriber gets the accumulated _data, not _currentState.
        /// </summary>
        protected override void OnSubscribe(IDataReceiver dataReceiver)
        {
            dataReceiver.OnCurrentState(ref _data);
        }

        #endregion

        /// <summary>
        /// Dane aktualne symbolu do przetrzymania dla wysyłającego do odbiorców
        /// </summary>
        private CurrentState _currentState;

        /// <summary>
        /// Wysłanie aktualnych danych symbolu
        /// </summary>
        private void SendCurrentStateToReceivers()
        {
            // Each receiver gets the same _currentState by ref, in list order.
            for (int i = 0; i < _receiversList.Count; i++)
            {
                _receiversList[i].OnCurrentState(ref _currentState);
            }
            // Called once after the loop, so every receiver in one pass sees the object in the
            // same state before it is cleared for the next update.
            _currentState.ClearChangeAfterSend();
        }

        internal void OnMessageCS(ref CSParams csParams)
        {
            CurrentStateParser.SetDataCS(ref _data, ref csParams);
            // The update must reach _currentState as well, or the broadcast would differ from what
            // OnSubscribe later hands out from _data.
            CurrentStateParser.SetDataCS(ref _currentState, ref csParams);

            SendCurrentStateToReceivers();
        }

        internal void SetDataT2(ref T2Params paramsT2)
        {
            CurrentStateParser.SetDataT2(ref _data, ref paramsT2);
            CurrentStateParser.SetDataT2(ref _currentState, ref paramsT2);

            SendCurrentStateToReceivers();
        }

        internal void SetDataT3(ref T3Params paramsT3)
        {
            CurrentStateParser.SetDataT3(ref _data, ref paramsT3);
            CurrentStateParser.SetDataT3(ref _currentState, ref paramsT3);

            SendCurrentStateToReceivers();
        }

        /// <summary>
        /// Takes no params; both copies are marked through CurrentStateParser and then broadcast.
        /// </summary>
        internal void SetEndSessionStatus()
        {
            CurrentStateParser.SetEndSessionStatus(ref _data);
            CurrentStateParser.SetEndSessionStatus(ref _currentState);

            SendCurrentStateToReceivers();
        }

        internal void SetDataLO(ref LOParams paramsLO)
        {
            CurrentStateParser.SetDataLO(ref _data, ref paramsLO);
            CurrentStateParser.SetDataLO(ref _currentState, ref paramsLO);

            SendCurrentStateToReceivers();
        }

        internal void SetDataM8(ref M8Params paramsM8)
        {
            CurrentStateParser.SetDataM8(ref _data, ref paramsM8);
            CurrentStateParser.SetDataM8(ref _currentState, ref paramsM8);

            SendCurrentStateToReceivers();
        }

        internal void SetDataO2(ref O2Params paramsO2)
        {
            CurrentStateParser.SetDataO2(ref _data, ref paramsO2);
            CurrentStateParser.SetDataO2(ref _currentState, ref paramsO2);

            SendCurrentStateToReceivers();
        }

        internal void SetDataMi(ref MIParams paramsMI)
        {
            CurrentStateParser.SetDataMI(ref _data, ref paramsMI);
            CurrentStateParser.SetDataMI(ref _currentState, ref paramsMI);

            SendCurrentStateToReceivers();
        }

        internal void SetDataMM(ref MMParams paramsMM)
        {
            CurrentStateParser.SetDataMM(ref _data, ref paramsMM);
            CurrentStateParser.SetDataMM(ref _currentState, ref paramsMM);

            SendCurrentStateToReceivers();
        }

        internal void SetDataOD(ref ODParams paramsOD)
        {
            CurrentStateParser.SetDataOD(ref _data, ref paramsOD);
            CurrentStateParser.SetDataOD(ref _currentState, ref paramsOD);

            SendCurrentStateToReceivers();
        }

        internal void SetDataTI(ref TIParams paramsTI)
        {
            CurrentStateParser.SetDataTI(ref _data, ref paramsTI);
            CurrentStateParser.SetDataTI(ref _currentState, ref paramsTI);

            SendCurrentStateToReceivers();
        }

        /// <summary>
        /// Status is set directly on both copies rather than through CurrentStateParser, but the
        /// same broadcast follows.
        /// </summary>
        internal void SetSymbolStatus(SymbolStatus status)
        {
            _data.SetStatus(status);
            _currentState.SetStatus(status);
            SendCurrentStateToReceivers();
        }
        public override void ResetAllData()
        {
            // The series in _currentState are reset here, before the base reset runs.
            _currentState.ResetAllSeries();
            base.ResetAllData();
        }
    }
}
