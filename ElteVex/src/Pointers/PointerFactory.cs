/*
 * Builds the default description of each supported pointer type and turns a description into a
 * pointer object. CreateDescription switches on the type's enum value and fills a
 * PointerDescription with the input series it reads, one label per output series and a Param list
 * with starting values and bounds, using CreateMovingAverage for the six moving-average variants.
 * The CreatePointer overloads all end in the two-argument form, which builds a default description
 * when none is given and then picks the implementation class by the same enum value. Unknown types
 * raise InvalidOperationException in either switch.
 */
using System;
using System.Collections.Generic;
using Sitana.Framework.Ui.Core;
using System.Linq;
using System.Linq.Expressions;
using Sitana.Framework.Diagnostics;
using ElteVex.EnumTools;

namespace ElteVex.Pointers
{
    /// <summary>
    /// Implementuje fabrykę tworząca wskaźniki
    /// </summary>
    public static class PointerFactory
    {
        /// <summary>
        /// Common upper bound for period params, so Validate rejects any period above 100000.
        /// </summary>
        const int _maxParam = 100000;

        /// <summary>
        /// Tworzy deskryptor parametrów SMA lub EMA
        /// </summary>
        /// <param name="avPointerType"></param>
        /// <param name="period"></param>
        /// <returns></returns>
        private static PointerDescription CreateMovingAverage(PointerType pointerType, PointerType avPointerType, double period, bool isDefault = false)
        {
            // Builds the three-param description shared by the MA variants: a visible period, a
            // hidden average-type choice limited to SMA and EMA, and a hidden default flag. The
            // single output series takes the label of avPointerType, not of pointerType, so MA1SMA
            // and MA2SMA both show the SMA label.
            PointerDescription res = new PointerDescription(pointerType)
            {
                InputSeriesType = new List<SeriesId>() { SeriesId.Value },
                OutputSeriesLabel = new List<string> { avPointerType.Label() },
                Params = new List<Param>()
                {
                    new Param()
                    {
                        // The period comes from the caller (15 or 30 in CreateDescription) and
                        // must lie in 1..100000 to pass Validate.
                        Value = period,
                        Label = AppDictionary.Instance[":Pointerperiod"],
                        RangeMin = 1,
                        RangeMax = _maxParam
                    },
                    new Param()
                    {
                        IsHidden = true,
                        Label = AppDictionary.Instance[":PointerAvgType"],
                        Value = (int)(avPointerType.Value),
                        RangeMin = (int)(PointerType.PointerTypeValue.SMA),
                        RangeMax = (int)(PointerType.PointerTypeValue.EMA),
                        AvailableValues = new List<Param.ParamAvailableValues>()
                        {
                            new Param.ParamAvailableValues()
                            {
                                // Both choices are built from the same SMA and EMA enum entries as
                                // this param's bounds, each taking its number from the entry's
                                // value and its name from the entry's label.
                                Value = (int)(ElteVex.EnumTools.EnumerationType<PointerType, PointerType.PointerTypeValue>.Create(PointerType.PointerTypeValue.SMA).Value),
                                Name = ElteVex.EnumTools.EnumerationType<PointerType, PointerType.PointerTypeValue>.Create(PointerType.PointerTypeValue.SMA).Label()
                            },
                            new Param.ParamAvailableValues()
                            {
                                Value = (int)(ElteVex.EnumTools.EnumerationType<PointerType, PointerType.PointerTypeValue>.Create(PointerType.PointerTypeValue.EMA).Value),
                                Name = ElteVex.EnumTools.EnumerationType<PointerType, PointerType.PointerTypeValue>.Create(PointerType.PointerTypeValue.EMA).Label()
                            }
                        }
                    },
                    new Param()
                    {
                        IsHidden = true,
                        Label = "default",
                        Value = isDefault ? 1 : 0,
                        RangeMin = 0,  // 0 - false, 1 - true , 2 - undef
                        RangeMax = 3
                    },
                },
            };

            // A new description with new Param objects is built on each call, so edits to one
            // returned description never reach another.
            return res;
        }


        /// <summary>
        /// Tworzy deskryptor wskaźnika na podstawie typu wskaźnika
        /// </summary>
        /// <param name="pointerType">Typ wskaźnika</param>
        /// <returns>Deskryptor wskaźnika</returns>
        public static PointerDescription CreateDescription(PointerType pointerType)
        {
            // Every case returns directly; none falls through, and a type without a case reaches
            // default and throws.
            switch (pointerType.Value)
            {
                // The six MA variants differ only in average kind, starting period and default
                // flag: MA1SMA SMA/15/1, MA2SMA SMA/30/1, MA3SMA SMA/30/0, MA1EMA EMA/30/0, MA2EMA
                // EMA/30/0, MA3EMA EMA/30/1.
                case PointerType.PointerTypeValue.MA1SMA:
                    {
                        // MA1SMA is the only variant that starts with a period of 15; all the
                        // others start at 30.
                        return CreateMovingAverage(pointerType, PointerType.PointerTypeValue.SMA, 15.0, true);
                    }
                case PointerType.PointerTypeValue.MA2SMA:
                    {
                        return CreateMovingAverage(pointerType, PointerType.PointerTypeValue.SMA, 30.0, true);
                    }
                case PointerType.PointerTypeValue.MA3SMA:
                    {
                        return CreateMovingAverage(pointerType, PointerType.PointerTypeValue.SMA, 30.0, false);
                    }
                case PointerType.PointerTypeValue.MA1EMA:
                    {
                        return CreateMovingAverage(pointerType, PointerType.PointerTypeValue.EMA, 30.0, false);
                    }
                case PointerType.PointerTypeValue.MA2EMA:
                    {
                        return CreateMovingAverage(pointerType, PointerType.PointerTypeValue.EMA, 30.0, false);
                    }
                case PointerType.PointerTypeValue.MA3EMA:
                    {
                        // MA3EMA is the one EMA variant whose default flag starts at 1.
                        return CreateMovingAverage(pointerType, PointerType.PointerTypeValue.EMA, 30.0, true);
                    }
                // Plain SMA has a single period param and neither the average-type nor the default
                // param, and its description is marked Hidden.
                case PointerType.PointerTypeValue.SMA:
                    {
                        return new PointerDescription(pointerType)
                        {
                            InputSeriesType = new List<SeriesId>() { SeriesId.Value },
                            OutputSeriesLabel = new List<string> { AppDictionary.Instance[":SMAoutputLabel"] },
                            Params = new List<Param>()
                            {
                                new Param()
                                {
                                    Value = 30.0,
                                    Label = AppDictionary.Instance[":Pointerperiod"],
                                    RangeMin = 1,
                                    RangeMax = _maxParam
                                },
                            },
                            Hidden = true
                        };
                    }
                // Same shape as SMA; only the output label and the period label, which gets an "
                // EMA" suffix, differ.
                case PointerType.PointerTypeValue.EMA:
                    {
                        return new PointerDescription(pointerType)
                        {
                            InputSeriesType = new List<SeriesId>() { SeriesId.Value },
                            OutputSeriesLabel = new List<string> { AppDictionary.Instance[":EMAoutputLabel"] },
                            Params = new List<Param>()
                            {
                                new Param()
                                {
                                    Value = 30.0,
                                    Label = AppDictionary.Instance[":Pointerperiod"]+" EMA",
                                    RangeMin = 1,
                                    RangeMax = _maxParam
                                },
                            },
                            Hidden = true
                        };
                    }
                // ROC and RSI each read the value series, set OwnView and take one period; they
                // differ in starting period (10 vs 14) and minimum (1 vs 2).
                case PointerType.PointerTypeValue.ROC:
                    {
                        return new PointerDescription(pointerType)
                        {
                            InputSeriesType = new List<SeriesId>() { SeriesId.Value },
                            OwnView = true,
                            OutputSeriesLabel = new List<string> { AppDictionary.Instance[":ROCoutputLabel"] },
                            Params = new List<Param>()
                            {
                                new Param()
                                {
                                    Value = 10,
                                        Label = AppDictionary.Instance[":Pointerperiod"],
                                        RangeMin = 1,
                                        RangeMax = _maxParam
                                },
                            },
                        };
                    }

                case PointerType.PointerTypeValue.RSI:
                    {
                        return new PointerDescription(pointerType)
                        {
                            InputSeriesType = new List<SeriesId>() { SeriesId.Value },
                            OwnView = true,
                            OutputSeriesLabel = new List<string> { AppDictionary.Instance[":RSIoutputLabel"] },
                            Params = new List<Param>()
                            {
                                new Param()
                                {
                                    // With a minimum of 2, a period of 1 fails Validate for RSI,
                                    // while ROC accepts it.
                                    Value = 14,
                                        Label = AppDictionary.Instance[":Pointerperiod"],
                                        RangeMin = 2,
                                        RangeMax = _maxParam
                                },
                            },
                        };
                    }

                //= ParabolicSAR

                case PointerType.PointerTypeValue.SAR:
                    {
                        // SAR reads the max and min series instead of the value series, takes two
                        // fractional params and does not set OwnView.
                        return new PointerDescription(pointerType)
                        {
                            InputSeriesType = new List<SeriesId>() { SeriesId.Max, SeriesId.Min },
                            OutputSeriesLabel = new List<string> { AppDictionary.Instance[":SARoutputLabel"] },
                            Params = new List<Param>()
                            {
                                new Param()
                                {
                                    // IsDouble keeps the fraction when formatting: without it
                                    // FormatValue would cast 0.02 to int and show "0". With
                                    // double.MaxValue as the upper bound, Validate rejects only
                                    // negative values, NaN and infinity. The second param's label
                                    // "maximum" is a literal, not a dictionary lookup.
                                    Label = AppDictionary.Instance[":Acceleration"],
                                    RangeMin = 0,
                                    RangeMax = double.MaxValue,
                                    Value = 0.02,
                                    IsDouble = true
                                },
                                new Param()
                                {
                                    Label = "maximum",
                                    RangeMin = 0,
                                    RangeMax = double.MaxValue,
                                    Value = 0.2,
                                    IsDouble=true
                                },
                            },
                        };
                    }

                // MINUS_DM reads max and min, sets both OwnView and Hidden, and has one period
                // starting at 14 under its own dictionary label.
                case PointerType.PointerTypeValue.MINUS_DM:
                    {
                        return new PointerDescription(pointerType)
                        {
                            InputSeriesType = new List<SeriesId>() { SeriesId.Max, SeriesId.Min },
                            OwnView = true,
                            Hidden = true,
                            OutputSeriesLabel = new List<string> { AppDictionary.Instance[":MINUS_DMoutputLabel"] },
                            Params = new List<Param>()
                            {
                                new Param()
                                {
                                    Label = AppDictionary.Instance[":MINUS_DMparam"],
                                    RangeMin = 1,
                                    RangeMax = _maxParam,
                                    Value = 14
                                },
                            },
                        };
                    }
                // ULTOSC reads max, min and value in that order and takes three periods, 7, 14 and
                // 28, that differ only by the " 1", " 2" and " 3" label suffix besides their order
                // in the list.
                case PointerType.PointerTypeValue.ULTOSC:
                    {
                        return new PointerDescription(pointerType)
                        {
                            InputSeriesType = new List<SeriesId>() { SeriesId.Max, SeriesId.Min, SeriesId.Value },
                            OwnView = true,
                            OutputSeriesLabel = new List<string> { AppDictionary.Instance[":ULTOSCoutputLabel"] },
                            Params = new List<Param>()
                            {
                                new Param()
                                {
                                    Label = AppDictionary.Instance[":Pointerperiod"] + " 1",
                                    RangeMin = 1,
                                    RangeMax = _maxParam,
                                    Value = 7
                                },
                                new Param()
                                {
                                    Label = AppDictionary.Instance[":Pointerperiod"] + " 2",
                                    RangeMin = 1,
                                    RangeMax = _maxParam,
                                    Value = 14
                                },
                                new Param()
                                {
                                    Label = AppDictionary.Instance[":Pointerperiod"] + " 3",
                                    RangeMin = 1,
                                    RangeMax = _maxParam,
                                    Value = 28
                                }
                            },
                        };
                    }

                // STOCHBASE is hidden, emits two output series and has %K and %D periods starting
                // at 14 and 3; both minimums are 0, so Validate accepts a period of 0 here, unlike
                // the %K period of STOCHS.
                case PointerType.PointerTypeValue.STOCHBASE:
                    {
                        return new PointerDescription(pointerType)
                        {
                            InputSeriesType = new List<SeriesId>() { SeriesId.Max, SeriesId.Min, SeriesId.Value },
                            OwnView = true,
                            Hidden = true,
                            OutputSeriesLabel = new List<string> { AppDictionary.Instance[":STOCHBASECoutputLabel1"], AppDictionary.Instance[":STOCHBASECoutputLabel2"] },
                            Params = new List<Param>()
                            {
                                new Param()
                                {
                                    // The %K and %D labels share the period text and differ only
                                    // in suffix; the third, hidden param holds the %K average type
                                    // with bounds from SMA to EMA.
                                    Label = AppDictionary.Instance[":Pointerperiod"] + " %K",
                                    RangeMin = 0,
                                    RangeMax = _maxParam,
                                    Value = 14
                                },
                                new Param()
                                {
                                    Label = AppDictionary.Instance[":Pointerperiod"] + " %D",
                                    RangeMin = 0,
                                    RangeMax = _maxParam,
                                    Value = 3
                                },
                                new Param()
                                {
                                    Label = AppDictionary.Instance[":PointerAvgType"] + " %K",
                                    Value = (int)(PointerType.PointerTypeValue.SMA), //7
                                    RangeMin = (int)(PointerType.PointerTypeValue.SMA),
                                    RangeMax = (int)(PointerType.PointerTypeValue.EMA),
                                    IsHidden = true
                                },
                            },
                        };
                    }

                // STOCHS has five params in this order: %K period, slowdown, hidden %K average
                // type, %D period, hidden %D average type. Its average-type params have no
                // AvailableValues, so unlike the MA variants they carry only the numeric range
                // from SMA to EMA.
                case PointerType.PointerTypeValue.STOCHS:
                    {
                        return new PointerDescription(pointerType)
                        {
                            InputSeriesType = new List<SeriesId>() { SeriesId.Max, SeriesId.Min, SeriesId.Value },
                            OwnView = true,
                            OutputSeriesLabel = new List<string> { AppDictionary.Instance[":STOCHSoutputLabel1"], AppDictionary.Instance[":STOCHSoutputLabel2"] },
                            Params = new List<Param>()
                            {
                                new Param()
                                {
                                    // The %K period must be at least 1, while the slowdown may be
                                    // 0.
                                    Label = AppDictionary.Instance[":Pointerperiod"] + " %K",
                                    RangeMin = 1,
                                    RangeMax = _maxParam,
                                    Value = 14
                                },
                                new Param()
                                {
                                    Label = AppDictionary.Instance[":SlowDown"],
                                    RangeMin = 0,
                                    RangeMax = _maxParam,
                                    Value = 3
                                },
                                new Param()
                                {
                                    Label = AppDictionary.Instance[":PointerAvgType"] + " %K",
                                    Value = (int)(PointerType.PointerTypeValue.SMA), //7
                                    RangeMin = (int)(PointerType.PointerTypeValue.SMA),
                                    RangeMax = (int)(PointerType.PointerTypeValue.EMA),
                                    IsHidden = true
                                },
                                new Param()
                                {
                                    Label = AppDictionary.Instance[":Pointerperiod"] + " %D",
                                    Value =3,
                                    RangeMin = 1,
                                    RangeMax = _maxParam,
                                },
                                new Param()
                                {
                                    Label = AppDictionary.Instance[":PointerAvgType"] + " %D",
                                    Value = (int)(PointerType.PointerTypeValue.SMA), //7
                                    RangeMin = (int)(PointerType.PointerTypeValue.SMA),
                                    RangeMax = (int)(PointerType.PointerTypeValue.EMA),
                                    IsHidden = true
                                },
                            },
                        };
                    }

                // VAR reads only the value series, takes a period starting at 30 and a hidden
                // average-type param that starts at SMA.
                case PointerType.PointerTypeValue.VAR:
                    {
                        return new PointerDescription(pointerType)
                        {
                            InputSeriesType = new List<SeriesId>() { SeriesId.Value },
                            OwnView = true,
                            OutputSeriesLabel = new List<string> { AppDictionary.Instance[":VARoutputLabel"] },
                            Params = new List<Param>()
                            {
                                new Param()
                                {
                                    Label = AppDictionary.Instance[":Pointerperiod"],
                                    Value = 30,
                                    RangeMin = 1,
                                    RangeMax = _maxParam
                                },
                                new Param()
                                {
                                    Label = AppDictionary.Instance[":PointerAvgType"],
                                    Value = (int)(PointerType.PointerTypeValue.SMA), //7
                                    RangeMin = (int)(PointerType.PointerTypeValue.SMA),
                                    RangeMax = (int)(PointerType.PointerTypeValue.EMA),
                                    IsHidden = true
                                },
                            },
                        };
                    }

                // STDDEV and BBANDS share the same two params, a period with minimum 2 and a
                // multiplier; STDDEV starts the multiplier at 1 and BBANDS at 2.
                case PointerType.PointerTypeValue.STDDEV:
                    {
                        return new PointerDescription(pointerType)
                        {
                            InputSeriesType = new List<SeriesId>() { SeriesId.Value },
                            OwnView = true,
                            OutputSeriesLabel = new List<string> { AppDictionary.Instance[":STDDEVoutputLabel"] },
                            Params = new List<Param>()
                            {
                                new Param()
                                {
                                    // The period starts at 5; a value of 1 fails Validate.
                                    Label = AppDictionary.Instance[":Pointerperiod"],
                                    Value = 5,
                                    RangeMin = 2,
                                    RangeMax = _maxParam
                                },
                                new Param()
                                {
                                    Label = AppDictionary.Instance[":Multiplier"],
                                    Value = 1,
                                    RangeMin = double.MinValue,
                                    RangeMax = double.MaxValue
                               }
                            },
                        };
                    }

                // BBANDS reads only the value series, emits three output series and, unlike
                // STDDEV, leaves OwnView unset. Its multiplier spans
                // double.MinValue..double.MaxValue, so Validate accepts any finite number,
                // negatives included, and rejects only NaN and infinities.
                case PointerType.PointerTypeValue.BBANDS:
                    {
                        return new PointerDescription(pointerType)
                        {
                            InputSeriesType = new List<SeriesId>() { SeriesId.Value },
                            OutputSeriesLabel = new List<string> { AppDictionary.Instance[":BBANDSoutputLabel1"], AppDictionary.Instance[":BBANDSoutputLabel2"], AppDictionary.Instance[":BBANDSoutputLabel3"] },
                            Params = new List<Param>()
                            {
                                new Param()
                                {
                                    Label = AppDictionary.Instance[":Pointerperiod"],
                                     Value = 5,
                                     RangeMin = 2,
                                     RangeMax = _maxParam
                                },
                                new Param()
                               {
                                    Label = AppDictionary.Instance[":Multiplier"],
                                    Value = 2,
                                    RangeMin = double.MinValue,
                                    RangeMax = double.MaxValue
                               }
                            },
                        };
                    }
                // CCI reads max, min and value and has a single period starting at 14 with minimum
                // 2.
                case PointerType.PointerTypeValue.CCI:
                    {
                        return new PointerDescription(pointerType)
                        {
                            InputSeriesType = new List<SeriesId>() { SeriesId.Max, SeriesId.Min, SeriesId.Value },
                            OwnView = true,
                            OutputSeriesLabel = new List<string> { AppDictionary.Instance[":CCIoutputLabel"] },
                            Params = new List<Param>()
                            {
                                new Param()
                                {
                                    Label = AppDictionary.Instance[":Pointerperiod"],
                                    Value = 14,
                                    RangeMin = 2,
                                    RangeMax = _maxParam
                                },
                            },
                        };
                    }
                // MACD reads only the value series, emits three series and takes fast, slow and
                // signal periods in that order, starting at 12, 26 and 9; fast and slow need at
                // least 2, the signal at least 1.
                case PointerType.PointerTypeValue.MACD:
                    {
                        return new PointerDescription(pointerType)
                        {
                            InputSeriesType = new List<SeriesId>() { SeriesId.Value },
                            OwnView = true,
                            OutputSeriesLabel = new List<string> { AppDictionary.Instance[":MACDoutputLabel1"], AppDictionary.Instance[":MACDoutputLabel2"], AppDictionary.Instance[":MACDoutputLabel3"] },
                            Params = new List<Param>()
                            {
                                new Param()
                                {
                                    // These labels use MACD-specific dictionary keys rather than
                                    // the shared period key.
                                    Label = AppDictionary.Instance[":PointerperiodMACDFast"],
                                    Value = 12,
                                    RangeMin = 2,
                                    RangeMax = _maxParam
                                },
                                new Param()
                                {
                                    Label = AppDictionary.Instance[":PointerperiodMACDSlow"],
                                    Value = 26,
                                    RangeMin = 2,
                                    RangeMax = _maxParam
                                },
                                new Param()
                                {
                                    Label = AppDictionary.Instance[":PointerperiodMACDSignal"],
                                    Value = 9,
                                    RangeMin = 1,
                                    RangeMax = _maxParam
                                },
                            },
                        };
                    }
                // OBV reads the value and volume series and is the one case that assigns no Params
                // list, so its Params stays whatever PointerDescription starts with.
                case PointerType.PointerTypeValue.OBV:
                    {
                        return new PointerDescription(pointerType)
                        {
                            InputSeriesType = new List<SeriesId>() { SeriesId.Value, SeriesId.Volume },
                            OwnView = true,
                            OutputSeriesLabel = new List<string> { AppDictionary.Instance[":OBVoutputLabel"] },
                        };
                    }
                // ADX reads max, min and value and has one period starting at 14 with minimum 2.
                case PointerType.PointerTypeValue.ADX:
                    {
                        return new PointerDescription(pointerType)
                        {
                            InputSeriesType = new List<SeriesId>() { SeriesId.Max, SeriesId.Min, SeriesId.Value },
                            OwnView = true,
                            OutputSeriesLabel = new List<string> { AppDictionary.Instance[":ADXoutputLabel"] },
                            Params = new List<Param>()
                            {
                                new Param()
                                {
                                    Label = AppDictionary.Instance[":Pointerperiod"],
                                    Value = 14,
                                    RangeMax = _maxParam,
                                    RangeMin = 2
                                },
                            },
                        };
                    }

                // Also raised when CreatePointer builds a default description, so an unknown type
                // fails there before any pointer object is created.
                default:
                    {
                        throw new InvalidOperationException("Nieznany typ wskaźnika");
                    }
            }
        }

        /// <summary>
        /// Tworzy wskaźnik na podstawie typu wskaźnika
        /// </summary>
        /// <param name="pointerType">Typ wskaźnika</param>
        /// <returns>Wskaźnik</returns>
        public static PointerBase CreatePointer(PointerDescription pointerDescription)
        {
            // Checked before Type is read, which would otherwise throw NullReferenceException
            // instead of this clearer exception.
            if (pointerDescription == null)
            {
                throw new ArgumentNullException("pointerDescription");
            }
            // The description's own Type selects the implementation class.
            return CreatePointer(pointerDescription.Type, pointerDescription);
        }

        /// <summary>
        /// Tworzy wskaźnik na podstawie typu wskaźnika
        /// </summary>
        /// <param name="pointerType">Typ wskaźnika</param>
        /// <returns>Wskaźnik</returns>
        public static PointerBase CreatePointer(PointerType pointerType)
        {
            // Passing null makes the two-argument overload build the default description for this
            // type.
            return CreatePointer(pointerType, null);
        }

        /// <summary>
        /// Tworzy wskaźnik na podstawie typu wskaźnika
        /// </summary>
        /// <param name="pointerType">Typ wskaźnika</param>
        /// <returns>Wskaźnik</returns>
        public static PointerBase CreatePointer(PointerType pointerType, PointerDescription pointerDescription)
        {
            // Only a null description triggers CreateDescription; a supplied one is used as given,
            // with its current param values.
            if (pointerDescription == null)
            {
                pointerDescription = CreateDescription(pointerType);
            }
            // The implementation is chosen from pointerType, not from pointerDescription.Type; the
            // two are not compared, so a mismatched pair builds the class for pointerType with the
            // other type's description.
            switch (pointerType.Value)
            {
                // All six MA variants map to ShapeShiftPointer, which receives the description
                // carrying the average kind, period and default flag.
                case PointerType.PointerTypeValue.MA1SMA:
                    {
                        return new Implementation.ShapeShiftPointer(pointerDescription);
                    }
                case PointerType.PointerTypeValue.MA2SMA:
                    {
                        return new Implementation.ShapeShiftPointer(pointerDescription);
                    }

                case PointerType.PointerTypeValue.MA3SMA:
                    {
                        return new Implementation.ShapeShiftPointer(pointerDescription);
                    }
                case PointerType.PointerTypeValue.MA1EMA:
                    {
                        return new Implementation.ShapeShiftPointer(pointerDescription);
                    }
                case PointerType.PointerTypeValue.MA2EMA:
                    {
                        return new Implementation.ShapeShiftPointer(pointerDescription);
                    }
                case PointerType.PointerTypeValue.MA3EMA:
                    {
                        return new Implementation.ShapeShiftPointer(pointerDescription);
                    }
                // Each remaining case passes the description straight to its own class in the
                // Implementation namespace.
                case PointerType.PointerTypeValue.SMA:
                    {
                        return new Implementation.SMAPointer(pointerDescription);
                    }
                case PointerType.PointerTypeValue.EMA:
                    {
                        return new Implementation.EmaPointer(pointerDescription);
                    }
                case PointerType.PointerTypeValue.ROC:
                    {
                        return new Implementation.RocPointer(pointerDescription);
                    }
                case PointerType.PointerTypeValue.RSI:
                    {
                        return new Implementation.RsiPointer(pointerDescription);
                    }
                case PointerType.PointerTypeValue.SAR:
                    {
                        return new Implementation.SarPointer(pointerDescription);
                    }

                case PointerType.PointerTypeValue.MINUS_DM:
                    {
                        return new Implementation.MinusDmPointer(pointerDescription);
                    }
                case PointerType.PointerTypeValue.ULTOSC:
                    {
                        return new Implementation.UltOscPointer(pointerDescription);
                       
                    }

                case PointerType.PointerTypeValue.STOCHBASE:
                    {
                        return new Implementation.StochBasePointer(pointerDescription);
                    }

                case PointerType.PointerTypeValue.STOCHS:
                    {
                        return new Implementation.StochSPointer(pointerDescription);
                    }

                case PointerType.PointerTypeValue.VAR:
                    {
                        return new Implementation.VarPointer(pointerDescription);
                    }

                case PointerType.PointerTypeValue.STDDEV:
                    {
                        return new Implementation.StddevPointer(pointerDescription);
                    }

                case PointerType.PointerTypeValue.BBANDS:
                    {
                        return new Implementation.BbandsPointer(pointerDescription);
                    }
                case PointerType.PointerTypeValue.CCI:
                    {
                        return new Implementation.CCiPointer(pointerDescription);
                    }
                case PointerType.PointerTypeValue.MACD:
                    {
                        return new Implementation.MacdPointer(pointerDescription);
                    }
                case PointerType.PointerTypeValue.OBV:
                    {
                        return new Implementation.ObvPointer(pointerDescription);
                    }
                case PointerType.PointerTypeValue.ADX:
                    {
                        return new Implementation.AdxPointer(pointerDescription);
                    }

                // Reachable only when a description was supplied, since with a null one
                // CreateDescription has already thrown for an unknown type.
                default:
                    {
                        throw new InvalidOperationException("Nieznany typ wskaźnika");
                    }
            }
        }
    }
}
