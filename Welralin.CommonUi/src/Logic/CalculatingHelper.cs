/*
 * Numeric helpers for price editing and market data. They step a value by 0.01 or by one tick,
 * test for zero with a tolerance, and compute a volume-weighted average price into a shared field.
 */
using ElteVex.Containers;
using ElteVex.Enums;
using System;

namespace Welralin.CommonUi.Logic
{
    public static class CalculatingHelper
    {
        /// <summary>
        /// Adds or subtracts 0.01 with no rounding, e.g. 1.50 up gives 1.51.
        /// </summary>
        public static double ComputePercentStep(bool up, double value)
        {
            return value + 0.01 * (up ? 1 : -1);
        }

        /// <summary>
        /// Moves value one tick in the direction of sign, snapping off-grid values to the grid
        /// first. With tick 0.05, 10.03 up gives floor(200.6)=200 plus 1, so 10.05. 10.03 down gets
        /// correction 1, so 200 ticks, which is 10.00. 10.05 down moves a full tick to 10.00. A
        /// tick of 0 or less adds sign directly.
        /// </summary>
        public static double ComputeStep(int sign, double value, double tick)
        {
            int  correction;
            if(tick > 0)
            {
                correction = 0;
                decimal div = (decimal)value / (decimal)tick;
                decimal mod = (decimal)value % (decimal)tick;
                CorectionAlgorytm(ref correction, mod, sign);
                // The quotient is floored before the int cast, so values above 2^31 ticks overflow.
                value = (((int)Math.Floor(div)) + (sign + correction)) * tick;
            }
            else
            {
                value += sign;
            }
            
            // The result is rounded to as many decimals as the tick has, e.g. 2 for tick 0.05 and
            // 3 for tick 0.125; with tick 0 or less the rounding is skipped.
            var roundDigits = tick > 0 ? -((decimal.GetBits((decimal)tick)[3] >> 16) & 0xFF) : 0;

            if (tick > 0 && roundDigits < 0)
                value = Math.Round(value, -roundDigits);

            return value < 0 ? Math.Min(0, value) : Math.Max(0, value);
        }


        /// <summary>
        /// Only a nonzero remainder on a downward step sets 1, which cancels the -1 because
        /// flooring has already moved the value down; otherwise the caller's 0 stays.
        /// </summary>
        private static void CorectionAlgorytm(ref int x, decimal modulo, int sign)
        {
            if(modulo != 0)
            {
                if(sign == -1)
                {
                    x = 1;
                }
                else
                {
                    x = 0;
                }
            }
        }

        /// <summary>
        /// Uses an absolute tolerance of 1e-9, so tiny floating-point residues count as zero.
        /// </summary>
        public static bool EqualsZero(double val)
        {
            return Math.Abs(val) < 1e-9;
        }

        /// <summary>
        /// Returns 0 instead of dividing when volume or multiplier is zero. For example, turnover
        /// 1000, volume 50 and multiplier 1 give 20.
        /// </summary>
        private static double CalculateVWAPValue(double turnover, double totalVolume, double multiplier)
        {
            if (totalVolume != 0 && multiplier != 0)
                return turnover / totalVolume / multiplier;
            else
                return 0;
        }

        /// <summary>
        /// Indexes get no VWAP. Once the field holds a value, it is recomputed only when volume or
        /// turnover changed; before that, it is computed as soon as both are known.
        /// </summary>
        public static void CalculateVWAP(CurrentState currentState, AssetCategory.CategoryValue category, double multiplier, DataObjects.SharedFieldValue vwap)
        {
            if (category != AssetCategory.CategoryValue.Index)
            {
                var totalVolume = currentState.TotalVolume;
                var turnOver = currentState.TurnOver;

                if (vwap.Value.Value.HasValue)
                {
                    if (totalVolume.IsChanged || turnOver.IsChanged)
                    {
                        vwap.Set(CalculateVWAPValue(turnOver.Value, totalVolume.Value, GetMultiplierForVWAP(category, multiplier)));
                    }
                }
                else
                {
                    if (totalVolume.HasValue && turnOver.HasValue)
                    {
                        vwap.Set(CalculateVWAPValue(turnOver.Value, totalVolume.Value, GetMultiplierForVWAP(category, multiplier)));
                    }
                }
            }
        }

        /// <summary>
        /// The multiplier applies only to commodities and FX, and only when positive; every other
        /// case divides by 1.
        /// </summary>
        private static double GetMultiplierForVWAP(AssetCategory.CategoryValue category, double multiplier)
        {
            if (category == AssetCategory.CategoryValue.Commodities || category == AssetCategory.CategoryValue.Fx)
            {
                if (multiplier > 0)
                    return multiplier;
            }
            return 1;

        }
    }
}
