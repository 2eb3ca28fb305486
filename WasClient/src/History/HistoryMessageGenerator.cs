/*
 * Builds the HistoryRequest for one instrument's history download: a request id, a REST query path
 * and the local file location. GenerateSubscriptionRequestMessage checks the market code and then
 * fills the request from GenerateMessageId and GenerateRestPath. Both of these branch the same
 * way: an end-of-day interval gives a dateless result, and any other interval embeds HistoryDate.
 * The date is written two ways, as compact digits in the id and as unpadded year-month-day in the
 * query.
 */
using System;
using ElteVex;
using ElteVex.HistoryData.Column;
using ElteVex.Provider;
using static WasClient.ConnectionEngine.WasHistory;

namespace WasClient.History
{
    internal static class HistoryMessageGenerator
    {
        /// <summary>
        /// EOD requests have no date in the id or path and are checked against sessionDate.
        /// Intraday requests need HistoryDate; without it they throw.
        /// </summary>
        public static HistoryRequest GenerateSubscriptionRequestMessage(SubscribeParams parameters, DateTime sessionDate, string targetMarketCode )
        {
            // The market code goes into the id, the path and the directory, so a null or empty
            // value is rejected before any of them is built.
            if( string.IsNullOrEmpty( targetMarketCode ) )
            {
                throw new Exception( "Nie odnaleziono prawidłowego kodu rynku dla danego instrumentu" );
            }

            // GenerateMessageId runs first in this initializer, so an intraday request with no
            // HistoryDate throws there, before the path or file name are built.
            HistoryRequest request = new HistoryRequest
            {
                RequestId = GenerateMessageId( targetMarketCode, parameters ),
                RestPath = GenerateRestPath( targetMarketCode, parameters ),
                FileDirectory = HistoryStorageHelper.GetDirectoryForHistory( AvailableProviders.ProviderCode.Was, parameters.Symbol.Isin, targetMarketCode ),
                FileName = HistoryStorageHelper.GetFilenameForHistory( parameters.SubscribeDataTypeAndInterval.HistoryDate ?? HistoryStorageHelper.EODDateTime, (int) HistoryDefines.IntervalToProviderInterval( parameters ) )
            };

            // This test looks only at whether HistoryDate is null, not at the interval type.
            if( parameters.SubscribeDataTypeAndInterval.HistoryDate == null )
            {
                request.VerifySessionDate = sessionDate;
            }
            return request;
        }

        private static string GenerateMessageId( string targetMarketCode, SubscribeParams parameters )
        {
            if( parameters.SubscribeDataTypeAndInterval.IntervalData.IsEoDInterval( ) )
            {
                // This id uses the enum name "EOD", whereas intraday ids use the number, for
                // example "MKT:ISIN:10:20240105".
                return $"{targetMarketCode}:{parameters.Symbol.Isin}:{HistoryDefines.ProviderInterval.EOD}";
            }

            if( parameters.SubscribeDataTypeAndInterval.HistoryDate == null )
            {
                throw new Exception( "Brak daty" );
            }
            return $"{targetMarketCode}:{parameters.Symbol.Isin}:{(int)HistoryDefines.IntervalToProviderInterval( parameters )}:{FormatDateToMessageId( (DateTime)parameters.SubscribeDataTypeAndInterval.HistoryDate )}";
        }

        private static string GenerateRestPath( string targetMarketCode, SubscribeParams parameters )
        {
            // The "market:isin" pair is the same prefix the message id starts with.
            string partForSecurity = $"{targetMarketCode}:{parameters.Symbol.Isin}";
            if( parameters.SubscribeDataTypeAndInterval.IntervalData.IsEoDInterval() )
            {
                return $"/stockquotes/{partForSecurity}?type=eod&format=short";
            }

            if( parameters.SubscribeDataTypeAndInterval.HistoryDate == null )
            {
                throw new Exception( "Brak daty" );
            }
            string partForDate = FormatDateToRestPath( (DateTime) parameters.SubscribeDataTypeAndInterval.HistoryDate );
            // With interval text T and 5 January 2024 this gives
            // "?type=T&dt_from=2024-1-5&dt_to=2024-1-5&format=short". dt_from and dt_to are equal,
            // so exactly one day is requested.
            return $"/stockquotes/{partForSecurity}?type={HistoryDefines.ProviderIntervalToTextInterval(HistoryDefines.IntervalToProviderInterval( parameters ) )}&dt_from={partForDate}&dt_to={partForDate}&format=short";
        }

        private static string FormatDateToMessageId( DateTime time )
        {
            // The format string is not culture-invariant, so the output depends on the current
            // culture's calendar.
            return time.ToString( "yyyyMMdd" );
        }

        private static string FormatDateToRestPath( DateTime time )
        {
            // This format has no zero padding; 5 January 2024 becomes "2024-1-5".
            return $"{time.Year}-{time.Month}-{time.Day}";
        }
    }
}
