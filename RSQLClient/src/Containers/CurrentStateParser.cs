/*
 * Applies parsed incoming messages to a CurrentState, one extension method per message type, each
 * writing only the fields that message carries. Almost every field goes through SetValueEx, which
 * drops the exact value -10 so that the field keeps its earlier content. The flag passed with a
 * field is forwarded to SetValue unchanged: EmptyValueAllowed for some fields, true for Reference
 * in the full snapshot, and false by default. Several methods also set or clear the date and time,
 * the status and the TkoPriority flag. TkoPriority is worked out from the Tko that the state holds
 * after the update.
 */
using ElteVex.Containers;
using RSQLClient.Receivers;
using ElteVex.Enums;
using RSQLClient.ReceivedMessagesParams;
using System;

namespace RSQLClient.Containers
{
    public static class CurrentStateParser
    {
        /// <summary>
        /// Full snapshot: unlike the other methods, it writes every field, the status and
        /// TkoPriority.
        /// </summary>
        internal static void SetDataCS(this ref CurrentState state, ref CSParams paramsCS)
        {
            // NoTransactionsReceived becomes true only when the snapshot reports exactly zero
            // transactions; the other setters that touch it always set it to false.
            state.SetNoTransactionsReceived(paramsCS.TransactionsCount == 0);
            // The snapshot time is optional. When it is missing, the time already stored in the
            // state is kept.
            if (paramsCS.DateTime != null)
            {
                state.SetDateTime(paramsCS.DateTime.Value);
            }

            SetValueEx(ref state, CurrentState.CurrentStateField.Value, paramsCS.Value, state.EmptyValueAllowed);
            SetValueEx(ref state, CurrentState.CurrentStateField.Tko, paramsCS.Tko, state.EmptyValueAllowed);
            SetValueEx(ref state, CurrentState.CurrentStateField.Two, paramsCS.Two, state.EmptyValueAllowed);
            SetValueEx(ref state, CurrentState.CurrentStateField.Volume, paramsCS.Volume, state.EmptyValueAllowed);
            SetValueEx(ref state, CurrentState.CurrentStateField.TotalVolume, paramsCS.TotalVolume);
            // The integer count is widened to double for SetValueEx. A count of -10 could not
            // reach -10 as a real count, so it is always written.
            SetValueEx(ref state, CurrentState.CurrentStateField.TransactionsCount, paramsCS.TransactionsCount);
            SetValueEx(ref state, CurrentState.CurrentStateField.TurnOver, paramsCS.TurnOver);
            SetValueEx(ref state, CurrentState.CurrentStateField.Lop, paramsCS.Lop);
            SetValueEx(ref state, CurrentState.CurrentStateField.Open, paramsCS.DailyOpen, state.EmptyValueAllowed);
            SetValueEx(ref state, CurrentState.CurrentStateField.Max, paramsCS.DailyMax, state.EmptyValueAllowed);
            SetValueEx(ref state, CurrentState.CurrentStateField.Min, paramsCS.DailyMin, state.EmptyValueAllowed);
            SetValueEx(ref state, CurrentState.CurrentStateField.Close, paramsCS.DailyClose);
            // Reference is the only field here that always passes true, whatever EmptyValueAllowed
            // holds.
            SetValueEx(ref state, CurrentState.CurrentStateField.Reference, paramsCS.Reference, true);
            SetValueEx(ref state, CurrentState.CurrentStateField.LimitMin, paramsCS.LimitMin);
            SetValueEx(ref state, CurrentState.CurrentStateField.LimitMax, paramsCS.LimitMax);
            SetValueEx(ref state, CurrentState.CurrentStateField.DynamicMax, paramsCS.DynamicMax);
            SetValueEx(ref state, CurrentState.CurrentStateField.DynamicMin, paramsCS.DynamicMin);
            SetValueEx(ref state, CurrentState.CurrentStateField.DailySettlements, paramsCS.SettlementsValue);
            state.SetStatus(paramsCS.SymbolStatus);
            state.SetTkoPriority(paramsCS.TkoPriority);
        }

        /// <summary>
        /// Trade update: the time, last value, volume, totals and daily open, max and min. Seeing a
        /// trade always clears NoTransactionsReceived and TkoPriority.
        /// </summary>
        internal static void SetDataT2(this ref CurrentState state, ref T2Params paramsT2)
        {
            state.SetNoTransactionsReceived(false);

            state.SetDateTime(paramsT2.DateTime);
            SetValueEx(ref state, CurrentState.CurrentStateField.Value, paramsT2.Value, state.EmptyValueAllowed);
            SetValueEx(ref state, CurrentState.CurrentStateField.Volume, paramsT2.Volume, state.EmptyValueAllowed);
            SetValueEx(ref state, CurrentState.CurrentStateField.TotalVolume, paramsT2.TotalVolume);
            SetValueEx(ref state, CurrentState.CurrentStateField.TransactionsCount, paramsT2.TransactionNumber);
            SetValueEx(ref state, CurrentState.CurrentStateField.TurnOver, paramsT2.TurnOver);
            SetValueEx(ref state, CurrentState.CurrentStateField.Open, paramsT2.DailyOpen, state.EmptyValueAllowed);
            SetValueEx(ref state, CurrentState.CurrentStateField.Max, paramsT2.DailyMax, state.EmptyValueAllowed);
            SetValueEx(ref state, CurrentState.CurrentStateField.Min, paramsT2.DailyMin, state.EmptyValueAllowed);
            state.SetTkoPriority(false);
        }

        /// <summary>
        /// Same as SetDataT2, but also updates Lop, which T3Params carries and T2Params does not.
        /// </summary>
        internal static void SetDataT3(this ref CurrentState state, ref T3Params paramsT3)
        {
            state.SetNoTransactionsReceived(false);

            state.SetDateTime(paramsT3.DateTime);
            SetValueEx(ref state, CurrentState.CurrentStateField.Value, paramsT3.Value, state.EmptyValueAllowed);
            SetValueEx(ref state, CurrentState.CurrentStateField.Volume, paramsT3.Volume, state.EmptyValueAllowed);
            SetValueEx(ref state, CurrentState.CurrentStateField.TotalVolume, paramsT3.TotalVolume);
            SetValueEx(ref state, CurrentState.CurrentStateField.TransactionsCount, paramsT3.TransactionNumber);
            SetValueEx(ref state, CurrentState.CurrentStateField.TurnOver, paramsT3.TurnOver);
            SetValueEx(ref state, CurrentState.CurrentStateField.Lop, paramsT3.Lop);
            SetValueEx(ref state, CurrentState.CurrentStateField.Open, paramsT3.DailyOpen, state.EmptyValueAllowed);
            SetValueEx(ref state, CurrentState.CurrentStateField.Max, paramsT3.DailyMax, state.EmptyValueAllowed);
            SetValueEx(ref state, CurrentState.CurrentStateField.Min, paramsT3.DailyMin, state.EmptyValueAllowed);
            state.SetTkoPriority(false);
        }

        internal static void SetEndSessionStatus(this ref CurrentState state)
        {
            state.SetStatus(ElteVex.Enums.SymbolStatusHelper.GetEndSessionStatus());
        }

        /// <summary>
        /// Updates only Lop; a value of -10 leaves it untouched.
        /// </summary>
        internal static void SetDataLO(this ref CurrentState state, ref LOParams paramsLO)
        {
            SetValueEx(ref state, CurrentState.CurrentStateField.Lop, paramsLO.Lop);
        }

        /// <summary>
        /// Sets the time, Tko and Two, then reads Tko back from the state to decide TkoPriority.
        /// </summary>
        internal static void SetDataM8(this ref CurrentState state, ref M8Params paramsM8)
        {
            state.SetDateTime(paramsM8.DateTime);
            SetValueEx(ref state, CurrentState.CurrentStateField.Tko, paramsM8.Tko);
            SetValueEx(ref state, CurrentState.CurrentStateField.Two, paramsM8.Two);
            // The value is read after the write on purpose. If the message carried -10, the old
            // Tko stays, and the priority follows it. Example: stored Tko 5, message Tko -10 gives
            // a priority of true.
            CurrentState.FieldValue<double> tko = state.GetTko(true);
            state.SetTkoPriority(tko.HasValue && tko.Value > 0);
        }

        internal static void SetDataMI(this ref CurrentState state, ref MIParams paramsMI)
        {
            SetValueEx(ref state, CurrentState.CurrentStateField.LimitMin, paramsMI.LimitMin);
            SetValueEx(ref state, CurrentState.CurrentStateField.LimitMax, paramsMI.LimitMax);

            // The dynamic limits are set after the fixed ones, in the reverse field order (max
            // before min) to SetDataCS.
            SetValueEx(ref state, CurrentState.CurrentStateField.DynamicMax, paramsMI.DynamicMax);
            SetValueEx(ref state, CurrentState.CurrentStateField.DynamicMin, paramsMI.DynamicMin);
        }

        /// <summary>
        /// Updates the daily max and min, settlements and Reference. Here Reference uses the
        /// default false flag, unlike SetDataCS.
        /// </summary>
        internal static void SetDataMM(this ref CurrentState state, ref MMParams paramsMM)
        {
            SetValueEx(ref state, CurrentState.CurrentStateField.Max, paramsMM.DailyMax, state.EmptyValueAllowed);
            SetValueEx(ref state, CurrentState.CurrentStateField.Min, paramsMM.DailyMin, state.EmptyValueAllowed);
            SetValueEx(ref state, CurrentState.CurrentStateField.DailySettlements, paramsMM.Settlement);
            SetValueEx(ref state, CurrentState.CurrentStateField.Reference, paramsMM.Reference);
        }

        /// <summary>
        /// Updates the daily OHLC and the totals, then zeroes Tko and Two and clears TkoPriority.
        /// </summary>
        internal static void SetDataO2(this ref CurrentState state, ref O2Params paramsO2)
        {
            SetValueEx(ref state, CurrentState.CurrentStateField.Open, paramsO2.DailyOpen, state.EmptyValueAllowed);
            SetValueEx(ref state, CurrentState.CurrentStateField.Min, paramsO2.DailyMin, state.EmptyValueAllowed);
            SetValueEx(ref state, CurrentState.CurrentStateField.Max, paramsO2.DailyMax, state.EmptyValueAllowed);
            SetValueEx(ref state, CurrentState.CurrentStateField.Close, paramsO2.DailyClose);
            SetValueEx(ref state, CurrentState.CurrentStateField.TotalVolume, paramsO2.TotalVolume);
            SetValueEx(ref state, CurrentState.CurrentStateField.TurnOver, paramsO2.TurnOver);
            // 0.0 is not -10, so these two writes always happen and overwrite any earlier Tko or
            // Two.
            SetValueEx(ref state, CurrentState.CurrentStateField.Tko, 0.0);
            SetValueEx(ref state, CurrentState.CurrentStateField.Two, 0.0);
            state.SetTkoPriority(false);
        }

        internal static void SetDataOD(this ref CurrentState state, ref ODParams paramsOD)
        {
            SetValueEx(ref state, CurrentState.CurrentStateField.Reference, paramsOD.Reference);
        }

        /// <summary>
        /// Writes Tko, Two and the totals, then makes the time and TkoPriority depend on the Tko
        /// now stored.
        /// </summary>
        internal static void SetDataTI(this ref CurrentState state, ref TIParams paramsTI)
        {
            SetValueEx(ref state, CurrentState.CurrentStateField.Tko, paramsTI.Tko);
            SetValueEx(ref state, CurrentState.CurrentStateField.Two, paramsTI.Two);
            SetValueEx(ref state, CurrentState.CurrentStateField.TotalVolume, paramsTI.TotalVolume);
            SetValueEx(ref state, CurrentState.CurrentStateField.TurnOver, paramsTI.TurnOver);

            CurrentState.FieldValue<double> tko = state.GetTko(true);
            // A positive Tko (possibly kept from before if the message sent -10) takes the message
            // time and sets priority. Otherwise the stored time is cleared rather than left stale.
            if (tko.HasValue && tko.Value > 0)
            {
                state.SetDateTime(paramsTI.DateTime);
                state.SetTkoPriority(true);
            }
            else
            {
                state.ClearDateTime();
                state.SetTkoPriority(false);
            }
        }

        /// <summary>
        /// Shared guard for every field write. Only a newValue exactly equal to -10 is skipped, and
        /// any other value, including 0 or other negatives, is forwarded with showDefault.
        /// </summary>
        internal static void SetValueEx(ref CurrentState state, CurrentState.CurrentStateField field, double newValue, bool showDefault = false)
        {
            if (newValue != -10)
            {
                state.SetValue(field, newValue, showDefault);
            }
        }
    }
}
