/*
 * Holds the settings of one pointer: its type, parameter list, the kinds of input series it reads,
 * the labels of its output series, and display flags. Valid checks that these settings are
 * complete; pointers run it when they are built and after every parameter change. GetLabel builds
 * display text from the name and the visible parameter values. The settings can be copied with
 * cloned parameters and written to or read from an XML node through IXSerializable.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using Sitana.Framework.Serialization;
using Sitana.Framework.Xml;

#nullable disable warnings

namespace ElteVex.Pointers
{
    public class PointerDescription : IXSerializable
    {
        public PointerType Type = PointerType.None;

        public bool OwnView = false;

        /// <summary>
        /// May be null; Valid, GetLabel and GetParamsCopy all accept that.
        /// </summary>
        public List<Param> Params;

        public List<SeriesId> InputSeriesType;

        /// <summary>
        /// PointerBase creates one output list per label, so this count sets how many series a
        /// pointer produces.
        /// </summary>
        public List<string> OutputSeriesLabel;

        public bool Hidden;

        /// <summary>
        /// Set only through UpdateName; Serialize and Clone do not carry it, so those copies fall
        /// back to the type's label.
        /// </summary>
        private string _name;

        /// <summary>
        /// Type.Label returns empty text for types it does not list, and Valid then throws unless a
        /// name was set.
        /// </summary>
        [XmlIgnore]
        public string Name => _name ?? Type.Label();

        /// <summary>
        /// True when any input kind is Max, Min or Open.
        /// </summary>
        [XmlIgnore]
        public bool NeedsAggregationSeries =>
            InputSeriesType.Exists(seriesType =>
                seriesType is SeriesId.Max or SeriesId.Min or SeriesId.Open);

        [XmlIgnore]
        public bool NeedsVolume =>
            InputSeriesType.Exists(seriesType => seriesType == SeriesId.Volume);

        [XmlIgnore]
        public int InputStartIndex { get; set; } = 0;

        /// <summary>
        /// Reused buffer. GetLabel clears it on every call, so only the returned string keeps a
        /// label.
        /// </summary>
        private StringBuilder _label = new StringBuilder();

        public PointerDescription()
        {
        }

        public PointerDescription(PointerType type)
        {
            Type = type;
        }

        public void ChangeParamValue( int idx, Param param )
        {
            ChangeParamValue( idx, param.Value );
        }

        /// <summary>
        /// The new value is validated after it is written, and Valid throws
        /// InvalidOperationException if any parameter is out of its range.
        /// </summary>
        public void ChangeParamValue( int idx, double newValue )
        {
            Params[ idx ].Value = newValue;
            Valid();
            _label.Clear();
        }

        /// <summary>
        /// Every check throws InvalidOperationException. A null Params list passes, but inputs and
        /// outputs must each have at least one entry, and output labels must not be blank.
        /// </summary>
        internal void Valid()
        {
            if( string.IsNullOrWhiteSpace( Name ) )
                throw new InvalidOperationException( "Nie zdefiniowano nazy wskaźnika" );

            if( Params != null )
                foreach( var param in Params )
                {
                    if( string.IsNullOrWhiteSpace( param.Label ) )
                        throw new InvalidOperationException( "Nie zdefiniowano nazwy parametru wskaźnika" );

                    if( !param.Validate() )
                        throw new InvalidOperationException( "Niepoprawna wartość parametru " + param.Label );
                }

            if( InputSeriesType == null || InputSeriesType.Count == 0 )
                throw new InvalidOperationException( "Nie zdefiniowano serii wejściowych wskaźnika" );

            if( OutputSeriesLabel == null || OutputSeriesLabel.Count == 0 )
                throw new InvalidOperationException( "Nie zdefiniowano serii wyściowych wskaźnika" );

            foreach( var label in OutputSeriesLabel )
                if( string.IsNullOrWhiteSpace( label ) )
                    throw new InvalidOperationException( "Nie zdefiniowano nazwy serii wyściowej wskaźnika" );
        }

        internal void UpdateName( string newName )
        {
            _name = newName;
        }

        /// <summary>
        /// Builds the name without any bracketed suffix, followed by the visible parameter values
        /// in brackets. Example: name "SMA (Simple)" with visible values 14 and 3 gives "SMA(14,
        /// 3)".
        /// </summary>
        internal string GetLabel( CultureInfo numericCulture )
        {
            _label.Clear();

            string name = this.Name;

            // For "SMA (Simple)", '(' is at index 4, so Remove(3, 9) drops the space before it and
            // everything after. A '(' at index 0 leaves the name whole.
            int index = this.Name.IndexOf( '(' );
            if( index > 0 )
                name = this.Name.Remove( index - 1, this.Name.Length - index + 1 );

            _label.Append( name );

            // If every parameter is hidden, the label still gets empty brackets, as in "SMA()".
            if( Params != null && Params.Count > 0 )
            {
                _label.Append( "(" );
                for( int parIdx = 0; parIdx < Params.Count; parIdx++ )
                {
                    if( !Params[parIdx].IsHidden )
                    {
                        if( parIdx > 0 )
                            _label.Append( ", " );

                        _label.AppendFormat( "{0}", Params[parIdx].FormatValue(numericCulture) );
                    }
                }

                _label.Append( ")" );
            }

            return _label.ToString();
        }

        public void ChangeParams( List<Param> pointerParams)
        {
            Params = pointerParams;
        }

        public List<Param> GetParamsCopy()
        {
            if(Params != null)
            {
                // Each parameter is cloned, so editing the copy does not touch this description; a
                // null Params list gives null.
                return new List<Param>( Params.Select( param => { return param.Clone(); } ) );
            }

            return null;
        }

        /// <summary>
        /// Hidden, the name set by UpdateName and InputStartIndex are not copied, so the copy
        /// starts with their defaults. Type.Value goes through the implicit conversion, which gives
        /// the copy its own PointerType object.
        /// </summary>
        public PointerDescription Clone()
        {
            return new PointerDescription()
            {
                Type = Type.Value, 
                OwnView = OwnView, 
                Params = GetParamsCopy(),
                InputSeriesType = new List<SeriesId>(InputSeriesType), 
                OutputSeriesLabel = new List<string>(OutputSeriesLabel.Select(label => { return label; }))
            };
        }        

        void IXSerializable.Serialize( XNode node )
        {
            var serializer = new XSerializer( node );

            // The type is stored as the number of its PointerTypeValue member; Deserialize casts
            // it back.
            serializer.Serialize( "Type", (int)Type.Value );
            serializer.Serialize( "OwnView", OwnView );
            serializer.Serialize( "Hidden", Hidden );

            serializer.SerializeList( "Params", Params );
            serializer.SerializeList( "OutputSeriesLabel", OutputSeriesLabel );
            serializer.SerializeList( "InputSeriesType", InputSeriesType );
        }

        void IXSerializable.Deserialize( XNode node )
        {
            var serializer = new XSerializer( node );

            // A missing "Type" entry reads as 0, which is None.
            Type = (PointerType.PointerTypeValue)serializer.Deserialize<int>( "Type", 0);
            OwnView = serializer.Deserialize<bool>( "OwnView", false );
            Hidden = serializer.Deserialize<bool>("Hidden", false);

            Params = serializer.DeserializeList<Param>( "Params", null );
            OutputSeriesLabel = serializer.DeserializeList<string>( "OutputSeriesLabel", null );
            InputSeriesType = serializer.DeserializeList<SeriesId>( "InputSeriesType", SeriesId.Value );
        }
    }
}
