/*
 * Pins two CalculatingHelper routines with worked values. ComputeStep moves a value one tick up or
 * down and lands it on a multiple of the tick. CalculateVWAP writes turnover over volume into a
 * shared field, but only when the state marks its inputs as changed.
 */
using ElteVex.Containers;
using ElteVex.Enums;
using Welralin.CommonUi.DataObjects;
using Welralin.CommonUi.Logic;
using Xunit;

namespace Welralin.Tests.CommonUi
{
    public class CalculatingHelperTests
    {
        [Fact]
        public void StepSnapsToTheTickGrid()
        {
            // From 10.03, one tick up of 0.05 goes to the next multiple, 10.05, not to 10.08, and
            // one tick down goes to the multiple below, 10.00. A value already on the grid moves a
            // full tick: 10.00 down gives 9.95.
            Assert.Equal(10.05, CalculatingHelper.ComputeStep(1, 10.03, 0.05), 9);
            Assert.Equal(10.00, CalculatingHelper.ComputeStep(-1, 10.03, 0.05), 9);
            Assert.Equal(9.95, CalculatingHelper.ComputeStep(-1, 10.00, 0.05), 9);
            // 0.01 down snaps to 0, the multiple below it, rather than to -0.04.
            Assert.Equal(0, CalculatingHelper.ComputeStep(-1, 0.01, 0.05), 9);
            // Below zero, as an alert's change may be, the grid is the same.
            Assert.Equal(-10.00, CalculatingHelper.ComputeStep(1, -10.03, 0.05), 9);
            // The grid is the same below zero: up from -10.03 moves toward zero to -10.00, and
            // down moves away to -10.05.
            Assert.Equal(-10.05, CalculatingHelper.ComputeStep(-1, -10.03, 0.05), 9);
            // A tick of an eighth keeps its three decimals.
            Assert.Equal(10.125, CalculatingHelper.ComputeStep(1, 10.0, 0.125), 9);
            Assert.Equal(4, CalculatingHelper.ComputeStep(1, 3, 0), 9); // no tick: steps by one
        }

        /// <summary>
        /// A volume of 100 alone leaves VWAP empty; adding a turnover of 2500 gives 2500 / 100 =
        /// 25. After ClearChangeAfterSend nothing is marked changed, so a call keeps 25 even with
        /// another category and multiplier.
        /// </summary>
        [Fact]
        public void VwapNeedsBothInputsFirstAndThenFollowsChanges()
        {
            var state = new CurrentState();
            var vwap = new SharedFieldValue(2);

            state.SetValue(CurrentState.CurrentStateField.TotalVolume, 100, false);
            CalculatingHelper.CalculateVWAP(state, AssetCategory.CategoryValue.Share, 1, vwap);
            Assert.False(vwap.Value.Value.HasValue); // no turnover yet

            state.SetValue(CurrentState.CurrentStateField.Turnover, 2500, false);
            CalculatingHelper.CalculateVWAP(state, AssetCategory.CategoryValue.Share, 1, vwap);
            Assert.Equal(25, vwap.Value.Value.Value);

            state.ClearChangeAfterSend();
            CalculatingHelper.CalculateVWAP(state, AssetCategory.CategoryValue.Commodities, 10, vwap);
            Assert.Equal(25, vwap.Value.Value.Value); // nothing changed: kept

            // The new turnover marks a change: 3000 / 100 = 30, divided by the commodity
            // multiplier of 10, gives 3.
            state.SetValue(CurrentState.CurrentStateField.Turnover, 3000, false);
            CalculatingHelper.CalculateVWAP(state, AssetCategory.CategoryValue.Commodities, 10, vwap);
            Assert.Equal(3, vwap.Value.Value.Value); // commodity multiplier applies

            // For an index a new field stays empty even though volume and turnover are set.
            var index = new SharedFieldValue(2);
            CalculatingHelper.CalculateVWAP(state, AssetCategory.CategoryValue.Index, 1, index);
            Assert.False(index.Value.Value.HasValue);
        }
    }
}
