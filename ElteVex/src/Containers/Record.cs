/*
 * Holds one latest record: a time that marks whether data exists, nullable value, volume and lop,
 * and a transaction number. A non-null series counts as tracked. Resets put tracked series back to
 * 0 and leave untracked ones null, so passing null to a setter makes that series untracked.
 */
using System;
using ElteVex.Interfaces;

namespace ElteVex.Containers
{
  public struct Record : IDataContainer
  {
    private DateTime? _time;
    private double? _value;
    private double? _volume;
    private double? _lop;
    private int _transactionNumber;

    #region IDataContainer Members

    public bool HasData
    {
      get
      {
        return _time.HasValue;
      }
    }

    public DateTime? Time
    {
      get
      {
        return _time;
      }
    }

    public double? Value
    {
      get
      {
        return _value;
      }
    }

    public double? Volume
    {
      get
      {
        return _volume;
      }
    }

    public double? Lop
    {
      get
      {
        return _lop;
      }
    }

    public int TransactionNumber
    {
      get
      {
        return _transactionNumber;
      }
    }

    /// <summary>
    /// Marks the requested series as tracked by setting them to 0. Other ids are ignored.
    /// </summary>
    public void Init(SeriesId[] recordSeries)
    {
      for (int i = 0; i < recordSeries.Length; i++)
      {
        switch (recordSeries[i])
        {
          case SeriesId.Value:
            _value = 0;
            break;
          case SeriesId.Volume:
            _volume = 0;
            break;
          case SeriesId.Lop:
            _lop = 0;
            break;
        }
      }
    }

    /// <summary>
    /// Resetuj wszystkie serie.
    /// </summary>
    public void ResetAllSeries()
    {
      _time = null;

      if (_value.HasValue)
        _value = 0;

      if (_volume.HasValue)
        _volume = 0;

      if (_lop.HasValue)
        _lop = 0;

      _transactionNumber = 0;
    }

    #endregion

    public void SetTime(DateTime? value)
    {
      _time = value;
    }

    public void SetValue(double? value)
    {
      _value = value;
    }

    public void SetVolume(double? value)
    {
      _volume = value;
    }

    public void SetLop(double? value)
    {
      _lop = value;
    }

    public void SetTransactionNumber(int value)
    {
      _transactionNumber = value;
    }

    /// <summary>
    /// Only raises the number. Example: with 10 stored, 12 updates it and returns true, while 8 or
    /// 10 leave it and return false.
    /// </summary>
    public bool SetLastTransactionNumber(int lastTransactionNumber)
    {
      if (_transactionNumber < lastTransactionNumber)
      {
        _transactionNumber = lastTransactionNumber;
        return true;
      }
      else
        return false;
    }
  }
}
