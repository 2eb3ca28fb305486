/*
 * Base for chart pointers that turn an input series into one or more output series of doubles,
 * each as long as the input. A full pass, Calculate, checks the length and inputs, sizes every
 * output list to that length with NaN as the fill value, and resets the output length. It then
 * runs the subclass's Initialize and OnCalculate. CalculateLast runs only OnCalculateLast, unless
 * the last full pass left a NaN at the end of some output. The description fixes how many output
 * lists exist, and Init binds the input series before either pass.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ElteVex.Signals;
using Sitana.Framework.Serialization;
using Sitana.Framework.Xml;

#nullable disable warnings

namespace ElteVex.Pointers
{
    public abstract class PointerBase
    {
        /// <summary>
        /// Length given to the latest pass, set by ResizeOutput; MoveOutput and the all-NaN
        /// fallback in Calculate size lists by it.
        /// </summary>
        protected int _inputLength = 0;

        protected PointerDescription _description;

        /// <summary>
        /// The pointer's own input holder, bound through Init; its Valid is called before every
        /// pass.
        /// </summary>
        protected InputSeries _inputSeries = new InputSeries();

        /// <summary>
        /// One list per output label, created in the constructor. DeSerializeOutputSeries swaps in
        /// new list objects, so a list obtained earlier from OutputSeries is no longer the one
        /// being filled.
        /// </summary>
        protected List<List<double>> _outputSeries = new List<List<double>>();

        /// <summary>
        /// This class only resets it to 0 at the start of each full pass; subclasses read and
        /// advance it.
        /// </summary>
        protected int _lastLength = 0;

        /// <summary>
        /// Set at the end of each full pass; while true, CalculateLast runs a full Calculate
        /// instead of the incremental step.
        /// </summary>
        protected bool _reinitAll;

        /// <summary>
        /// Subclasses set this in OnCalculate; Calculate resets it to 0 first, and a value still 0
        /// afterwards turns every output into NaN.
        /// </summary>
        public int OutputLength { get { return _outputLength; } protected set { _outputLength = value; } }

        public int OutputSeriesCount { get => _description.OutputSeriesLabel.Count; }

        /// <summary>
        /// Value of the first parameter, so the description must hold at least one parameter when
        /// this is read.
        /// </summary>
        public double OutputFirstIndex { get => _description.Params[0].Value; }

        public bool HasOwnView { get { return _description.OwnView; } }

        public PointerType Type { get { return _description.Type; } }

        public bool NeedsAggregationSeries { get { return _description.NeedsAggregationSeries; } }

        private int _outputLength;

        public PointerDescription Description => _description;

        /// <summary>
        /// Valid throws InvalidOperationException for a blank name, a bad parameter, or missing
        /// input or output series, so an incomplete description fails here rather than at
        /// calculation time.
        /// </summary>
        public PointerBase( PointerDescription description )
        {
            if( description == null )
                throw new ArgumentNullException( "Nie zdefiniowano parametrów wskażnika" );

            description.Valid();

            _description = description;

            for( int i = 0; i < _description.OutputSeriesLabel.Count; i++ )
                _outputSeries.Add( new List<double>() );
        }

        public void ChangeParamValue( int paramIdx, Param param )
        {
            _description.ChangeParamValue( paramIdx, param);
        }

        public void ChangeParamValue(int paramIdx, double value)
        {
            _description.ChangeParamValue( paramIdx, value );
        }

        /// <summary>
        /// Full recalculation over length input items. Any exception from validation or from the
        /// subclass ends the pass with no error; outputs stay as far as they got, and _reinitAll
        /// keeps its old value.
        /// </summary>
        public void Calculate( int length )
        {
            try
            {
                ValidateInputOutput( length );
                // Sizing before Initialize lets the subclass write by index over the whole range.
                ResizeOutput( length );

                InitializeBase();

                OnCalculate();

                // A subclass that left OutputLength at 0 produced nothing, so every output is
                // cleared and refilled with _inputLength NaN values.
                if( _outputLength == 0 )
                {
                    foreach( var l in _outputSeries )
                    {
                        l.Clear();
                        l.Resize( _inputLength, double.NaN );
                    }
                }

                // If any output ends in NaN, the next CalculateLast repeats this full pass instead
                // of only updating the tail.
                _reinitAll = _outputSeries.Any(o => double.IsNaN( o.Last() ) );
            }
            catch( Exception )
            {
            }
        }

        /// <summary>
        /// Subclasses may override this to add their own reasons for a full pass.
        /// </summary>
        protected virtual bool IsReinitRequired() { return _reinitAll; }

        private void InitializeBase()
        {
            _lastLength = 0;

            OutputLength = 0;

            Initialize();
        }
        
        protected abstract void Initialize();

        protected abstract void OnCalculate();

        /// <summary>
        /// Incremental path. Outputs are resized to the new length, and OutputLength and
        /// _lastLength keep their values from the previous pass for OnCalculateLast to use.
        /// </summary>
        public void CalculateLast( int length )
        {
            try
            {
                if( !IsReinitRequired() )
                {
                    ValidateInputOutput( length );
                    ResizeOutput( length );
                    OnCalculateLast();
                }
                else
                    Calculate( length );
            }
            catch( Exception )
            {
            }
        }
        
        protected abstract void OnCalculateLast();

        /// <summary>
        /// Throws for a length of 0 or less, for inputs rejected by Valid, and when there are no
        /// output lists; the catch blocks in both calculation paths absorb these.
        /// </summary>
        private void ValidateInputOutput( int length )
        {
            if( length <= 0 )
                throw new ArgumentException( "Wyjątek TAPointerBase! Długość serii wejściowej <= 0." );

            _inputSeries.Valid();

            if( _outputSeries.Count == 0 )
                throw new InvalidOperationException( "Nie zainicjalizowano serii wyjściowych" );
        }

        private void ResizeOutput( int length )
        {
            _inputLength = length;

            foreach( var o in _outputSeries )
                o.Resize( _inputLength, double.NaN );
        }

        public virtual bool Init( InputSeries inputSeries )
        {
            if( !_inputSeries.InitForPointer( inputSeries, _description ) )
                return false;

            return true;
        }

        /// <summary>
        /// Returns the live list, not a copy; seriesIndex must be below OutputSeriesCount.
        /// </summary>
        public List<double> OutputSeries( int seriesIndex )
        {
            return _outputSeries[seriesIndex];
        }

        public string GetLabel( CultureInfo numericCulture )
        {
            return _description.GetLabel( numericCulture );
        }

        /// <summary>
        /// Moves one output right by shift and fills the gap with NaN, keeping the length at
        /// _inputLength. Example: with length 10 and shift 3, the list is cut to 7 items and 3 NaNs
        /// are inserted at the front, so old item 0 ends up at index 3. A shift of 0 or less leaves
        /// the list unchanged.
        /// </summary>
        protected void MoveOutput( int index, int shift )
        {
            if( shift > 0 )
            {
                _outputSeries[index].Resize( _inputLength - shift, double.NaN );

                // shift right
                _outputSeries[index].InsertRange(0, Enumerable.Repeat(double.NaN, shift) );
            }
        }

        /// <summary>
        /// Each output is written under the key "output0", "output1", and so on;
        /// DeSerializeOutputSeries reads the same keys.
        /// </summary>
        public void SerializeOutputSeries( XNode node )
        {
            var serializer = new XSerializer( node );

            for( int i=0; i < _outputSeries.Count; i++ )
            {
                BinarySerializeHelper.WriteList( serializer, $"output{i}", _outputSeries[i] );
            }
        }

        /// <summary>
        /// A failure while reading any output is treated like deserializeData being false, so the
        /// outputs are rebuilt instead of being left partly loaded.
        /// </summary>
        public void DeSerializeOutputSeries(XNode node, bool deserializeData, int recordCount)
        {
            var serializer = new XSerializer(node);

            try
            {
                if (deserializeData)
                {
                    for (int i = 0; i < _outputSeries.Count; i++)
                    {
                        _outputSeries[i] = BinarySerializeHelper.ReadBinaryDoubleList(serializer, $"output{i}");
                    }
                }
            }
            catch (Exception)
            {
                deserializeData = false;
            }
            // The outputs start empty. When recordCount is above 0, a full Calculate over that
            // many items fills them again; otherwise they stay empty until the next calculation.
            if (!deserializeData)
            {
                for (int i = 0; i < _outputSeries.Count; i++)
                {
                    _outputSeries[i] = new List<double>();
                }

                if (recordCount > 0)
                {
                    Calculate(recordCount);
                }
            }
        }

        private void DumpData(bool all)
        {
        }
    }
}
