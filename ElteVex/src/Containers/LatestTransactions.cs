/*
 * Collects the latest transactions, either streamed as a multi-part batch through SetTransaction
 * or pushed one at a time through AddTransaction. The list can be read only after it is marked
 * complete. Because this is a struct, copies share the linked list once it is created, but each
 * copy has its own completion flag.
 */
using System;
using System.Linq;
using ElteVex.Interfaces;

namespace ElteVex.Containers
{
  public struct LatestTransactions : IDataContainer
  {
    public struct LastTransaction
    {
      public DateTime RecordTime;
      public double Value;
      private double? _volume;
      public double? Volume
      {
        get { return _volume; }
        set
        {
          if(value.HasValue == false)
          {
            _volume = null;
            return;
          }
          _volume = value;
        }
      }

      public override string ToString()
      {
        return $"LastTransaction. RecordTime: {RecordTime}, Value: {Value}";
      }
    }

    private const int _middleRecord = 0;
    private const int _firstRecord = 1;
    private const int _lastRecord = 2;
    private const int _firstAndLastRecord = 3;

    private System.Collections.Generic.LinkedList<LastTransaction> _latestTransactions;

    /// <summary>
    /// Returns a snapshot array, or null until the batch is complete.
    /// </summary>
    public LastTransaction[] Transaction
    { 
      get 
      {
        if (_latestTransactions != null && ReceivedAllRecords)
          return _latestTransactions.ToArray();

        return null;
      }
    }

    public bool ReceivedAllRecords { get; private set; }

    private int GetTransactionCount()
    {
      if (_latestTransactions != null)
        return _latestTransactions.Count;

      return 0;
    }

    /// <summary>
    /// Adds the newest entry first and trims the list to five entries by dropping the oldest. The
    /// data is marked complete at once.
    /// </summary>
    public void AddTransaction(ref LastTransaction transaction)
    {
      CreateInternal();

      ReceivedAllRecords = true;

      _latestTransactions.AddFirst(transaction);

      while (_latestTransactions.Count > 5)
        _latestTransactions.RemoveLast();
    }

    /// <summary>
    /// Types 0 and 2 append; types 1 and 3 clear first and then append. Types 2 and 3 end the
    /// batch, mark it complete and return true. Any other type throws ArgumentException.
    /// </summary>
    public bool SetTransaction(int recordType, ref LastTransaction transaction)
    {
      CreateInternal();

      switch (recordType)
      {
        case _middleRecord:
        {
          _latestTransactions.AddLast(transaction);
          return false;
        }
        case _firstRecord:
        {
          ResetAllSeries();

          _latestTransactions.AddLast(transaction);
          return false;
        }
        case _lastRecord:
        {
          _latestTransactions.AddLast(transaction);
          ReceivedAllRecords = true;
          return true;
        }
        case _firstAndLastRecord:
        {
          ResetAllSeries();

          _latestTransactions.AddLast(transaction);
          ReceivedAllRecords = true;
          return true;
        }
        default:
        {
          throw new ArgumentException("recordType - niepoprawny typ rekordu");
        }
      }
    }

    private void CreateInternal()
    {
      if (_latestTransactions == null)
        _latestTransactions = new System.Collections.Generic.LinkedList<LastTransaction>();
    }

    public void ResetAllSeries()
    {
      if (_latestTransactions != null)
        _latestTransactions.Clear();

      ReceivedAllRecords = false;
    }

    public bool HasData
    {
      get
      {
        return _latestTransactions != null && _latestTransactions.Count > 0 && ReceivedAllRecords;
      }
    }
  }
}
