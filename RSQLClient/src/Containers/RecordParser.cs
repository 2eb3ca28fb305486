/*
 * Applies trade messages to a chart Record, but only when the record accepts the message's
 * transaction number. The time is kept strictly after the record's current time. Value, volume and
 * Lop are updated only if the record already holds them.
 */
using System;
using ElteVex.Containers;
using ElteVex.Containers.ChartField;
using ElteVex.Enums;
using RSQLClient.Receivers;
using RSQLClient.ReceivedMessagesParams;

namespace RSQLClient.Containers
{
    public static class RecordParser
    {
        /// <summary>
        /// Returns true only when SetLastTransactionNumber accepts the number. On false, the record
        /// is left as it was.
        /// </summary>
        internal static bool SetDataT2(this ref Record record, ref T2Params paramsT2)
        {
            if (record.SetLastTransactionNumber(paramsT2.TransactionNumber))
            {
                if (record.Time.HasValue)
                {//Nie możemy rysować danych na podwójnej dacie:
                    // The time is passed by ref, so the caller's T2Params.DateTime is also
                    // changed. Example: record 10:00:00, message 10:00:00 gives 10:00:00.001 for
                    // both.
                    TimeHelper.ShiftTimeIfNeed(record.Time.Value, ref paramsT2.DateTime);
                }

                record.SetTime(paramsT2.DateTime);
                // Fields the record does not already hold are not created here. They stay empty.
                if (record.Value.HasValue)
                {
                    record.SetValue(paramsT2.Value);
                }
                if (record.Volume.HasValue)
                {
                    record.SetVolume(paramsT2.Volume);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same flow as SetDataT2, with Lop as an extra field that is updated only when present.
        /// </summary>
        internal static bool SetDataT3(this ref Record record, ref T3Params paramsT3)
        {
            if (record.SetLastTransactionNumber(paramsT3.TransactionNumber))
            {
                if (record.Time.HasValue)
                {//Nie możemy rysować danych na podwójnej dacie:
                    TimeHelper.ShiftTimeIfNeed(record.Time.Value, ref paramsT3.DateTime);
                }

                record.SetTime(paramsT3.DateTime);
                if (record.Value.HasValue)
                {
                    record.SetValue(paramsT3.Value);
                }
                if (record.Volume.HasValue)
                {
                    record.SetVolume(paramsT3.Volume);
                }
                if (record.Lop.HasValue)
                {
                    record.SetLop(paramsT3.Lop);
                }
                return true;
            }
            return false;
        }
    }
}
