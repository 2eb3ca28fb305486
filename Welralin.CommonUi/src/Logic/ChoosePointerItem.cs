/*
 * Backs one selectable row in a pointer-choosing list. It wraps a PointerDescription, exposes the
 * row's name, checked, enabled and expanded state as shared values for binding, and turns the
 * pointer's shown params into ParameterItem entries. Plain params become edit fields in
 * Parameters, while a param with a list of available values becomes one option item per value in
 * AdditParameters, all tied to CurrentParamIndex. An edit moves from ParamTextApply through
 * CheckValueChanged into the Param, then to ParamValueChanged, which rebuilds the label, pushes
 * the value into Pointer and raises ParameterChanged. Picking another option swaps Pointer inside
 * a CheckedChanged false/true pair.
 */
using System.Linq;
using ElteVex.Extensions;
using System;

using ElteVex.Pointers;
using Sitana.Framework.Cs;
using Sitana.Framework.Input;
using Microsoft.Xna.Framework;
using Sitana.Framework.Ui.Binding;
using Sitana.Framework.Cs.MathUtils;
using System.Globalization;

namespace Welralin.CommonUi.Logic
{
    public class ChoosePointerItem
    {
        public static Color TextColor = Color.White;
        public static Color MatchColor = Color.Yellow;
        /// <summary>
        /// Multiplying an XNA Color by 0.5f scales every channel, alpha included, giving
        /// half-transparent white.
        /// </summary>
        public static Color DisabledColor = Color.White * 0.5f;

        public readonly string ShortName;
        public readonly Color[] NameColors;
        public readonly Color[] ShortNameColors;
        public readonly Color PointerColor;
        public PointerDescription Pointer;

        /// <summary>
        /// The two descriptions the row switches between: First when CurrentParamIndex is 0, Second
        /// for any other index. Only the pair constructor sets it.
        /// </summary>
        readonly Pair<PointerDescription, PointerDescription> _availablePointers;

        public readonly SharedString Name = new SharedString();
        public readonly SharedValue<bool> HasParams = new SharedValue<bool>();
        public readonly ItemsList<ParameterItem> Parameters = new ItemsList<ParameterItem>();
        public readonly ItemsList<ParameterItem> AdditParameters = new ItemsList<ParameterItem>();
        public readonly SharedValue<int> CurrentParamIndex = new SharedValue<int>();
        public readonly SharedValue<bool> Checked = new SharedValue<bool>();
        public readonly SharedValue<bool> Enabled = new SharedValue<bool>();
        public readonly SharedValue<bool> Expanded = new SharedValue<bool>();

        public event CheckedDelegate CheckedChanged;
        public event ExpandDelegate ExpandChanged;
        public event ParameterChangedDelegate ParameterChanged;

        /// <summary>
        /// Cached label suffix such as " (14,3)" built by UpdateLabel and appended to the pointer
        /// name. It stays null until UpdateLabel sees at least one plain parameter.
        /// </summary>
        string _parameterValues;
        /// <summary>
        /// Starts as Unknown and takes the description's type when a description is given.
        /// </summary>
        PointerType _ownerType = (PointerType)PointerType.PointerTypeValue.Unknown;

        /// <summary>
        /// Edit id of the field after the one just applied, or null after the last one.
        /// ParamValueChanged sets it for the caller to read.
        /// </summary>
        public string NextEdit { get; set; }

        /// <summary>
        /// True only while the pair constructor sets the first CurrentParamIndex. During that time
        /// the change handler updates the name but does not swap pointers or raise events.
        /// </summary>
        bool _init;
        /// <summary>
        /// Fixed en-US culture, so parameter text is written and parsed with '.' decimals whatever
        /// the device culture is.
        /// </summary>
        private static CultureInfo EditNumberCulture = new CultureInfo("en-US");

        /// <summary>
        /// Builds a row with no pointer. The chained constructor skips all description work, and
        /// the given name becomes both the displayed Name and ShortName.
        /// </summary>
        public ChoosePointerItem(bool isChecked, bool enabled, CheckedDelegate checkChanged, ParameterChangedDelegate parameterChanged, ExpandDelegate expandChanged, string name)
            : this((PointerDescription)null, isChecked, enabled, checkChanged, parameterChanged, expandChanged)
        {
            this.Name.StringValue = name;
            this.ShortName = name;
        }

        /// <summary>
        /// Builds a row for a pair of alternative pointers. description supplies the parameter
        /// rows, and choosenIdx picks which option of the pair starts as current.
        /// </summary>
        public ChoosePointerItem(PointerDescription description, Pair<PointerDescription, PointerDescription> availablePointers, bool isChecked, bool enabled, int choosenIdx, CheckedDelegate checkChanged, ParameterChangedDelegate parameterChanged, ExpandDelegate expandChanged)
            : this(description, isChecked, enabled, checkChanged, parameterChanged, expandChanged)
        {
            this._availablePointers = availablePointers;
            // Both variants share a short name with the other pairs, so the row is named by its
            // slot: MA1, MA2, MA3 (the number of the slot's first type, MA1SMA..MA3SMA).
            this.ShortName = "MA" + (int)availablePointers.First.Type.Value;

            // The chained constructor has already attached the CurrentParamIndex handler. Without
            // this bracket, the first index would swap Pointer and fire CheckedChanged during
            // construction.
            this._init = true;
            this.CurrentParamIndex.Value = choosenIdx;
            this._init = false;
        }

        /// <summary>
        /// The caller's handlers are wired before any state is set. Checked starts true only when
        /// the row is both checked and enabled.
        /// </summary>
        public ChoosePointerItem(PointerDescription description, bool isChecked, bool enabled, CheckedDelegate checkChanged, ParameterChangedDelegate parameterChanged, ExpandDelegate expandChanged)
        {
            bool hasparams = true;

            this.CheckedChanged += checkChanged;
            this.ExpandChanged += expandChanged;
            this.PointerColor = Color.Red;

            this.Checked.Value = isChecked && enabled;

            this.ParameterChanged += parameterChanged;

            this.Checked.ValueChanged += Checked_ValueChanged;
            this.Expanded.ValueChanged += Expanded_ValueChanged;
            this.Enabled.Value = enabled;

            if (description != null)
            {
                this._ownerType = description.Type;

                if (description.Params != null)
                {
                    int idx = 0;

                    for (int n = 0; n < description.Params.Count; n++) 
                    {
                        Param param = description.Params[n];

                        // A param gets UI only if it is visible or offers a list of values. Hidden
                        // params with no list are skipped and do not advance idx, so Index counts
                        // shown params while RealIndex keeps n, the position in
                        // description.Params. Example: params [visible, hidden, visible] give
                        // Index 0 and 1 with RealIndex 0 and 2.
                        if (!param.IsHidden || param.HasAvailableValues)
                        {
                            this.HasParams.Value |= hasparams;
                            if (!param.HasAvailableValues)
                            {
                                // The edit id is the type text followed by the shown index, so the
                                // second shown param gets the type text plus "1".
                                string editid = string.Format(EditNumberCulture, "{0}{1}", description.Type.ToString(), idx);

                                this.Parameters.Add(new ParameterItem(param.Label, idx, n, param.Value, null, param, ParamValueChanged, editid));
                            }
                            else
                            {
                                // Each available value becomes one option item sharing the row's
                                // CurrentParamIndex. Its Index i is the option number that
                                // CurrentParamIndex selects.
                                for (int i = 0; i < param.AvailableValues.Count; i++)
                                {
                                    Param.ParamAvailableValues value = param.AvailableValues[i];

                                    this.AdditParameters.Add(new ParameterItem(value.Name, i, n, value.Value, this.CurrentParamIndex, param, null, null));
                                }
                            }

                            // idx advances for both kinds of shown param.
                            idx++;
                        }
                    }
                }

                // Pointer must be set before UpdateLabel, which reads Pointer.Name. ShortName then
                // takes the description's name, which the pair constructor later replaces.
                this.Pointer = description;
                this.UpdateLabel();
                this.ShortName = description.Name;
            }

            // Attached last, so both parameter lists are complete before any index change is
            // handled.
            this.CurrentParamIndex.ValueChanged += CurrentParamIndex_ValueChanged;
        }

        /// <summary>
        /// Runs after a plain ParameterItem has accepted new text; option items are given no
        /// handler. It records the next field's edit id, rebuilds the label, copies the Param into
        /// Pointer at its real position, then notifies the owner. It does nothing when no
        /// ParameterChanged handler is attached.
        /// </summary>
        void ParamValueChanged(ParameterItem item)
        {
            if (this.ParameterChanged != null)
            {
                int pp = item.Index + 1;
                if (pp < this.Parameters.Count)
                {
                    NextEdit = this.Parameters[pp].EditId;
                }
                else
                    NextEdit = null;

                this.UpdateLabel();
                this.Pointer.ChangeParamValue(item.RealIndex, item.Parameter);

                this.ParameterChanged(this);
            }
        }

        public void Expand()
        {
            this.Expanded.Value = !this.Expanded.Value;
        }

        /// <summary>
        /// Collapsing clears the cached suffix so that UpdateLabel rebuilds it from current values.
        /// ExpandChanged is raised on every change, open or closed.
        /// </summary>
        void Expanded_ValueChanged(bool newValue)
        {
            if (!newValue && this._parameterValues != null)
            {
                this._parameterValues = "";
                this.UpdateLabel();
            }

            if (ExpandChanged != null)
                ExpandChanged(this, newValue);
        }

        /// <summary>
        /// Mirrors the chosen option into every option item, then shows that option's name plus the
        /// current suffix. newValue must be a valid index into AdditParameters.
        /// </summary>
        void CurrentParamIndex_ValueChanged(int newValue)
        {
            for (int n = 0; n < this.AdditParameters.Count; n++) { this.AdditParameters[n].CurrentParamIndex.Value = newValue; }

            ParameterItem item = this.AdditParameters[newValue];

            this.Name.StringValue = item.Name + this._parameterValues;

            if (!this._init)
            {
                // Outside construction it commits the option's text and raises CheckedChanged
                // false. It then swaps Pointer to the matching description, carries over the first
                // plain parameter's value, and raises CheckedChanged true, so listeners see the
                // swap between the two calls. This needs at least one plain parameter and a pair.
                item.CheckValueChanged();

                this.CheckedChanged.Invoke(this, false);

                PointerDescription desc = this.CurrentParamIndex.Value == 0 ? this._availablePointers.First : this._availablePointers.Second;
                desc.ChangeParamValue(0, this.Parameters[0].ParamValue);
                this.Pointer = desc;
                this.UpdateLabel();

                this.CheckedChanged.Invoke(this, true);
            }
        }

        /// <summary>
        /// Commits every field's text into its Param and returns true if at least one value was
        /// accepted. Each field is checked, so a later field is still committed after an earlier
        /// one changed.
        /// </summary>
        public bool ParamChanged()
        {
            bool changed = false;

            for (int n = 0; n < this.Parameters.Count; n++)
            {
                if (this.Parameters[n].CheckValueChanged())
                    changed = true;
            }

            return changed;
        }

        /// <summary>
        /// Builds the label as the pointer name followed by the plain values in parentheses,
        /// separated by commas. With no plain parameters the suffix keeps its last value, or stays
        /// null and adds nothing.
        /// </summary>
        private void UpdateLabel()
        {
            if (this.Parameters.Count > 0)
            {
                this._parameterValues = "";

                for (int n = 0; n < this.Parameters.Count; n++)
                {
                    ParameterItem item = this.Parameters[n];

                    this._parameterValues += string.Format(EditNumberCulture, "{0},", item.Value);
                }

                if (this._parameterValues != null)
                {
                    // Drops the trailing comma left by the loop before wrapping the values in
                    // parentheses.
                    this._parameterValues = String.Format(" ({0})", this._parameterValues.TrimEnd(','));
                }
            }

            this.Name.StringValue = this.Pointer.Name + this._parameterValues;
        }

        /// <summary>
        /// Unchecking a row also collapses it, and this happens before CheckedChanged is raised.
        /// </summary>
        void Checked_ValueChanged(bool newValue)
        {
            if (!newValue)
                this.Expanded.Value = false;

            if (this.CheckedChanged != null)
                this.CheckedChanged(this, newValue);
        }

        /// <summary>
        /// One value of a Param. A plain item holds typed text in Value, which is parsed and
        /// validated into the Param only when committed. An option item gets a detailsIndex and
        /// relays its own CurrentParamIndex changes to the row's shared index.
        /// </summary>
        public class ParameterItem
        {
            public readonly TextInputType InputType;
            public readonly int Index;
            public readonly int RealIndex;
            public readonly SharedString Name = new SharedString();
            public readonly SharedString Value = new SharedString();
            public string EditId;
            /// <summary>
            /// Null for plain items. For option items it is the row's CurrentParamIndex.
            /// </summary>
            private SharedValue<int> parentDetailsIndex;

            public readonly SharedValue<int> CurrentParamIndex = new SharedValue<int>(0);
            public event ParamValueChangedDelegate ParamValueChanged;
            private Param _param;

            public ParameterItem(string name, int idx, int realParamIdx, double value, SharedValue<int> detailsIndex, Param param, ParamValueChangedDelegate valueChanged, string editId)
            {
                this.Name = name;
                Index = idx;
                this.EditId = editId;
                this.RealIndex = realParamIdx;
                this.InputType = param.IsDouble ? TextInputType.NumberUnsigned : TextInputType.Number;
                this.ParamValueChanged = valueChanged;
                _param = param;
                // Value starts as the given number, written with '.' decimals.
                this.Value.Format(ChoosePointerItem.EditNumberCulture, "{0}", value);

                this.Value.ValueChanged += Value_ValueChanged;

                if (detailsIndex != null)
                {
                    this.parentDetailsIndex = detailsIndex;
                    this.CurrentParamIndex.ValueChanged += CurrentParamIndex_ValueChanged;
                }
            }

            public double ParamValue
            {
                get { return this._param.Value; }
            }

            void Value_ValueChanged()
            {
                // NECESARIO SINO NO RECIBE EL EVENTO PARA PASAR A RECALCULAR
            }

            /// <summary>
            /// Parses the text with en-US rules that allow a leading sign and a decimal point, but
            /// no grouping or exponent. Unparsable or unchanged text returns false. A new number is
            /// written to the Param and kept only if Validate accepts it; otherwise the old value
            /// is restored and false returned. Example: "2.5" over 2 with Validate passing stores
            /// 2.5 and returns true.
            /// </summary>
            internal bool CheckValueChanged()
            {
                double val = 0.0;
                if (double.TryParse(this.Value.StringValue, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, ChoosePointerItem.EditNumberCulture, out val))
                {
                    if (val != _param.Value)
                    {
                        double old = _param.Value;
                        _param.Value = val;
                        if (!_param.Validate())
                        {
                            _param.Value = old;
                            return false;
                        }

                        return true;
                    }
                }

                return false;
            }

            /// <summary>
            /// Relays an option's index change to the row's shared index, whose handler updates all
            /// option items and swaps the pointer.
            /// </summary>
            void CurrentParamIndex_ValueChanged(int newValue)
            {
                parentDetailsIndex.Value = newValue;
            }

            public Param Parameter { get { return _param; } }

            /// <summary>
            /// Commits the bound Value text. If the item has no handler, or the text is rejected or
            /// unchanged, Value is rewritten from the Param's current number, which undoes the
            /// typed text.
            /// </summary>
            public void ParamTextApply(string text)
            {
                if (this.ParamValueChanged != null && this.CheckValueChanged())
                {
                    this.ParamValueChanged(this);
                }
                else
                {
                    this.Value.Format(ChoosePointerItem.EditNumberCulture, "{0}", _param.Value);
                }
            }

            /// <summary>
            /// Discards typed text by rewriting Value from the Param.
            /// </summary>
            public void ParamTextCancel()
            {
                this.Value.Format(ChoosePointerItem.EditNumberCulture, "{0}", _param.Value);
            }

            public delegate void ParamValueChangedDelegate(ParameterItem item);
        }

        public delegate void CheckedDelegate(ChoosePointerItem item, bool isChecked);
        public delegate void ExpandDelegate(ChoosePointerItem item, bool isExpanded);
        public delegate void ParameterChangedDelegate(ChoosePointerItem item);
    }
}
