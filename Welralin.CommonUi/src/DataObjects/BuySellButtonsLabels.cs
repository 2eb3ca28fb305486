/*
 * Turns an instrument's value, volume and offer-count fields into display strings for a buy or
 * sell button. Update is the main entry point: it formats or clears Value, Unit, Volume and
 * NumberOfOffers, or shows the no-offers text when no value exists. The unit text arrives
 * separately through UpdateUnitString. It is shown only while the last Update produced a numeric
 * value, so both methods share _showUnitString. A handler set up in the constructor keeps
 * VolumeLabel in step with Volume.
 */
using Welralin.CommonUi.Logic;
using Sitana.Framework.Cs;
using Sitana.Framework.Ui.Core;

namespace Welralin.CommonUi.DataObjects
{
    /// <summary>
    /// Contain shared string to represent BuySellButtons
    /// </summary>
    public class BuySellButtonsLabels
    {
        /// <summary>
        /// Value to display
        /// </summary>
        public readonly SharedString Value = new SharedString();

        /// <summary>
        /// Volume string of formatted value.
        /// </summary>
        public readonly SharedString Volume = new SharedString();

        /// <summary>
        /// Volume label.
        /// </summary>
        public readonly SharedString VolumeLabel = new SharedString();

        /// <summary>
        /// Units of formated value.
        /// </summary>
        public readonly SharedString Unit = new SharedString();

        /// <summary>
        /// No offers label.
        /// </summary>
        public readonly SharedString NoOffers = new SharedString();

        /// <summary>
        /// Number of offers.
        /// </summary>
        public readonly SharedString NumberOfOffers = new SharedString();

        /// <summary>
        /// True if trading is possible.
        /// </summary>
        protected virtual bool ShouldEnable
        {
            get
            {
                // Enabled whenever Volume holds any formatted text; subclasses may override the
                // rule.
                return Volume.Length > 0;
            }
        }

        /// <summary>
        /// Last unit passed to UpdateUnitString, kept so that Update can show it again once a
        /// number is displayed.
        /// </summary>
        string _currentUnitString = string.Empty;
        bool _showUnitString;
        /// <summary>
        /// Static, so the dictionary lookup happens on the first construction and every instance
        /// shares the text.
        /// </summary>
        static string _noOffersText;

        /// <summary>
        /// constructor
        /// </summary>
        public BuySellButtonsLabels()
        {
            if( _noOffersText == null )
            {
                _noOffersText = AppDictionary.Instance[":noOffers"];
            }

            // VolumeLabel follows Volume: it is hidden when the volume text is empty or longer
            // than seven characters, e.g. "12 345" keeps the label while "1 234 567" hides it.
            Volume.ValueChanged += () =>
            {
                if( ( Volume.Length > 7 ) || ( Volume.Length == 0 ) )
                {
                    VolumeLabel.Clear();
                }
                else
                {
                    VolumeLabel.StringValue = AppDictionary.Instance[ ":volume"];
                }
            };
        }

        /// <summary>
        /// Update from current state of instrument data.
        /// </summary>
        /// <param name="value">Current value</param>
        /// <param name="volume">Current volume</param>
        /// <param name="numOffers">Number of offers, could be null.</param>
        public void Update( SharedFieldValue value, SharedFieldValue volume, SharedFieldValue numOffers )
        {
            if( value.Value.Value.HasValue)
            {
                // The cast truncates toward zero, so -100.4 becomes -100 and matches that case;
                // only the whole-number part is compared.
                var valueToFormat = (int)value.Value.Value.Value;
                switch (valueToFormat)
                {
                    // The values -100 and -20 are shown as dictionary texts instead of a formatted
                    // number, and the unit is hidden for them.
                    case -100:
                        Value.StringValue = AppDictionary.Instance[":PKC"];
                        _showUnitString = false;
                        break;

                    case -20:
                        Value.StringValue = AppDictionary.Instance[":PCR"];
                        _showUnitString = false;
                        break;

                    default:
                        Value.Format( NomConstants.NumberCultureInfo, value.Format, value.Value.Value.Value, string.Empty );
                        _showUnitString = true;
                        break;
                }

                // The flag set in the switch also decides whether later UpdateUnitString calls
                // display the unit.
                if (_showUnitString)
                {
                    Unit.StringValue = _currentUnitString;
                }
                else
                {
                    Unit.Clear();
                }

                if (volume.Value.Value.HasValue)
                {
                    Volume.Format(NomConstants.NumberCultureInfo, volume.Format, volume.Value.Value.Value, string.Empty);
                }
                else
                {
                    Volume.Clear();
                }

                // numOffers may be null; then, as with an empty field, the offer count is cleared.
                if (numOffers != null && numOffers.Value.Value.HasValue)
                {
                    var numOffs = (int)numOffers.Value.Value.Value;

                    NumberOfOffers.Format(@"{0}", numOffs);
                }
                else
                {
                    NumberOfOffers.Clear();
                }

                // A present value means offers exist, so the no-offers text is removed.
                NoOffers.Clear();
            }
            else
            {
                // With no value, every numeric label is emptied and only the no-offers text
                // remains.
                Value.Clear();
                Volume.Clear();
                Unit.Clear();
                NumberOfOffers.Clear();
                NoOffers.StringValue = _noOffersText;
            }
        }

        /// <summary>
        /// Refresh NoOffers
        /// </summary>
        public void RefreshNoOffersString()
        {
            // Sets the text only when both value and volume are empty; this method never clears
            // NoOffers.
            if( ( Value.Length == 0 ) && ( Volume.Length == 0 ) )
            {
                NoOffers.StringValue = _noOffersText;
            }
        }

        /// <summary>
        /// Update unit string.
        /// </summary>
        /// <param name="unitString">Unit string.</param>
        public void UpdateUnitString(string unitString)
        {
            _currentUnitString = unitString;

            // The new unit is always stored but displayed only if the last Update showed a number.
            if (_showUnitString)
            {
                Unit.StringValue = _currentUnitString;
            }
        }
    }
}
