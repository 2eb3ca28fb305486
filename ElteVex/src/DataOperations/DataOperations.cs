/*
 * Keeps, for one symbol, a list of dated operations, each with an id, a type and a correction
 * factor. The list is filled by parsing comma-separated text or by XML deserialization, then
 * filtered against a session date so that only operations dated strictly before it are used.
 * Version either comes from the first line of a file or is taken from the last operation's id. Any
 * parse that returns false leaves the list empty and Version 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using ElteVex.Enums;
using ElteVex.Provider;
using Sitana.Framework.Serialization;
using Sitana.Framework.Xml;

namespace ElteVex.DataOperations
{
    public class DataOperations : IXSerializable
    {
        private List<SingleDataOperation> _operations = new List<SingleDataOperation>();

        [XmlIgnore]
        public int Version { get; private set; }

        public int Count
        {
            get { return _operations.Count; }
        }

        /// <summary>
        /// Latest date in the list, not the last entry's; null only when the list is empty.
        /// </summary>
        public DateTime? MaxDate
        {
            get
            {
                if (_operations.Count > 0)
                {
                    return _operations.Max(operation => operation.Date);
                }
                return null;
            }
        }

        public SingleDataOperation this[int index]
        {
            get { return _operations[index]; }
            set { _operations[index] = value; }
        }

        public bool Parse(string file)
        {
            _operations.Clear();
            Version = 0;
            // Splits on \n only and drops blank lines; the first remaining line is the version
            // number, the rest are operations.
            string[] lines = file.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
            if (lines.Length < 1)
            {
                return false;
            }
            Version = Int32.Parse(lines[0]);

            for (int i = 1; i < lines.Length; i++)
            {
                if (false == ParseLine(lines[i]))
                {
                    _operations.Clear();
                    Version = 0;
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Variant without a version line: every element is an operation line, and Version is
        /// derived afterwards from the last one's id, e.g. ids 3, 7, 5 give Version 5.
        /// </summary>
        public bool Parse(string[] lines)
        {
            _operations.Clear();
            Version = 0;
            for(int i = 0; i<lines.Length; i++)
            {
                if (false == ParseLine(lines[i]))
                {
                    _operations.Clear();
                    Version = 0;
                    return false;
                }
            }
            SetOperationVersionFromLastOperationId();
            return true;
        }

        /// <summary>
        /// Expects id,date,type,factor; fields after the fourth are ignored and an empty line
        /// counts as success. Example: "12,150630,Split,2" adds id 12 with type Split and factor 2.
        /// </summary>
        private bool ParseLine(string line)
        {
            if (line.Length > 0)
            {
                string[] data = line.Split(',');
                // Too few fields and a date that is not six characters are the failures reported
                // as false; a bad number, type name or calendar value throws instead.
                if (data.Length < 4)
                {
                    return false;
                }
                DateTime date;
                if (false == ParseDateRRMMDD(data[1], out date))
                {
                    return false;
                }
                int id = Int32.Parse(data[0]);
                var type = (DataOperationType) Enum.Parse(typeof (DataOperationType), data[2]);
                // Invariant culture, so the decimal separator is a dot whatever the device locale.
                double factor = Double.Parse(data[3], System.Globalization.CultureInfo.InvariantCulture);
                _operations.Add(new SingleDataOperation(id, date, type, factor));
            }
            return true;
        }

        /// <summary>
        /// Strictly before: an operation dated on the session day blocks it. An empty list gives
        /// true.
        /// </summary>
        public bool CanBeUse(DateTime sessionDate)
        {
            return _operations.All(operation => operation.Date < sessionDate);
        }

        /// <summary>
        /// Builds a new instance holding only operations dated strictly before sessionDate, in
        /// their original order; Version is copied unless the flag asks for it to be recomputed
        /// from the kept operations' last id, which is 0 if none remain.
        /// </summary>
        public DataOperations PrepareOperationThatCanBeUse(DateTime sessionDate, bool recalculateVersionFromOperations = false)
        {
            var result = new DataOperations { Version = Version };
            _operations.ForEach(
                    sho =>
                    {
                        if (sho.Date < sessionDate)
                        { // before session so it can be applied
                            result._operations.Add(sho);
                        }
                    }
                );
            if (recalculateVersionFromOperations)
            {
                result.SetOperationVersionFromLastOperationId();
            }
            return result;
        }

        #region IXSerializable Members

        public void Serialize(XNode node)
        {
            var serializer = new XSerializer(node);
            serializer.Serialize("Version", Version);
            serializer.SerializeList("Operations", _operations);
        }

        public void Deserialize(XNode node)
        {
            var serializer = new XSerializer(node);
            Version = serializer.Deserialize("Version", 0);
            _operations = serializer.DeserializeList("Operations", new SingleDataOperation());
        }

        #endregion

        public static string PrepareFileName(Symbol symbol)
        {
            return "Operations__"+symbol.Isin+".xml";
        }

        private void SetOperationVersionFromLastOperationId()
        {
            Version = _operations.Count>0 ? _operations.Last().Id : 0;
        }

        /// <summary>
        /// Reads six digits as yymmdd in the 2000s: 150630 splits into 15, 6 and 30, giving year
        /// 2015. Other lengths return false; an impossible month or day throws from the DateTime
        /// constructor.
        /// </summary>
        private bool ParseDateRRMMDD(string data, out DateTime date)
        {
            if (data.Length != 6)
            {
                date = new DateTime();
                return false;
            }

            int ddmmrr = Int32.Parse(data);
            int rr = ddmmrr / 10000;
            int mm = (ddmmrr % 10000) / 100;
            int dd = ddmmrr % 100;

            date = new DateTime(2000 + rr, mm, dd);
            return true;
        }
    }

    public struct SingleDataOperation : IXSerializable
    {
        [XmlIgnore]
        public int Id { get; private set; }
        [XmlIgnore]
        public DateTime Date { get; private set; }
        [XmlIgnore]
        public DataOperationType Type { get; private set; }
        private double _correctionFactor;

        public SingleDataOperation(int id, DateTime date, DataOperationType type, double correctionFactor)
        {
            Id = id;
            Date = date;
            Type = type;
            _correctionFactor = correctionFactor;
        }

        /// <summary>
        /// Split and PriceSplit invert the stored factor, so 2 becomes 0.5; every other type
        /// returns it unchanged. A factor of 0 on those two types yields infinity, since double
        /// division does not throw.
        /// </summary>
        public double GetFactor()
        {
            switch (Type)
            {
                case DataOperationType.Split:
                case DataOperationType.PriceSplit:
                    return 1/_correctionFactor;
                default:
                    return _correctionFactor;
            }
        }

        public void Serialize(XNode node)
        {
            var serializer = new XSerializer(node);
            serializer.Serialize("Id", Id);
            serializer.Serialize("Date", Date);
            serializer.Serialize("Type", Type);
            serializer.Serialize("CorrectionFactor", _correctionFactor);
        }

        public void Deserialize(XNode node)
        {
            var serializer = new XSerializer(node);
            Id = serializer.Deserialize("Id", Id);
            Date = serializer.Deserialize("Date", (DateTime) new DateTime());
            Type = serializer.Deserialize("Type", default(DataOperationType));
            _correctionFactor = serializer.Deserialize<double>("CorrectionFactor", 0.0);
        }
    }
}
