/*
 * Holds shared numeric constants for the UI logic: fixed sentinel values, the indices of the
 * details sections, and an en-US number culture that groups thousands with spaces.
 */
using System;
using System.Globalization;
using ElteVex.Enums;

namespace Welralin.CommonUi.Logic
{
    public static class NomConstants
    {
        public const int PkcValue = -100;
        public const int PcrValue = -20;


        public const int AlertPkcValue          = 9999999;

        public const int DetailsDetailsIndex     = 0;
        public const int DetailsOffersIndex      = 1;
        public const int DetailsTransactionsIndex = 2;
        public const int DetailsChartIndex      = 3;

        public static readonly CultureInfo NumberCultureInfo;

        /// <summary>
        /// Compares the magnitude, so values of 9999999 or more count as the alert value with
        /// either sign.
        /// </summary>
        public static bool IsAlertPkcValue(double testValue)
        {
            return (Math.Abs(testValue) >= AlertPkcValue);
        }

        static NomConstants()
        {
            NumberCultureInfo = new CultureInfo("en-US");
            NumberCultureInfo.NumberFormat.NumberGroupSeparator = " ";
        }
    }
}
