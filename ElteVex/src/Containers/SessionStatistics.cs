/*
 * Gathers session statistics: three ChangeData buckets for increase, decrease and no change, whose
 * totals the properties sum, plus four lists of top symbols filled through AddSymbolsStatistics.
 * The buckets are required at construction and kept by reference, so later edits or Reset calls on
 * them show up in the totals.
 */
using System;
using System.Collections.Generic;

namespace ElteVex.Containers
{
  public class SessionStatistics
  {
    public enum SymbolStatisticType
    {
      TheHighestIncrease,
      TheHighestDecrease,
      TheHighestTurnOver,
      TheHighestTransactionCount,
      /// <summary>
      /// Has value 4, one past the four list categories; AddSymbolsStatistics rejects it.
      /// </summary>
      ETheHighestStatisticsAmount,
      // Names of the block positions 0..3 of the RSQL statistics message, in the same order.
      Trend = TheHighestIncrease,
      Ascendant = TheHighestDecrease,
      Descendant = TheHighestTurnOver,
      Neutral = TheHighestTransactionCount,
    }

    /// <summary>
    /// readonly fixes only the references; the fields of each ChangeData stay mutable.
    /// </summary>
    public readonly ChangeData DecreaseData;
    public readonly ChangeData IncreaseData;
    public readonly ChangeData NoChangeData;

    public double TurnOver
    {
      get
      {
        return IncreaseData.TurnOver + DecreaseData.TurnOver + NoChangeData.TurnOver;
      }
    }

    /// <summary>
    /// Integer counts are summed and returned as double; TransactionsCount does the same.
    /// </summary>
    public double SymbolsCount
    {
      get
      {
        return IncreaseData.SymbolCount + DecreaseData.SymbolCount + NoChangeData.SymbolCount;
      }
    }

    public double TransactionsCount
    {
      get
      {
        return IncreaseData.TransactionCount + DecreaseData.TransactionCount + NoChangeData.TransactionCount;
      }
    }

    public readonly List<SymbolStatistics> SymbolsTheHighesIncrease = new List<SymbolStatistics>();
    public readonly List<SymbolStatistics> SymbolsTheHighesDecrease = new List<SymbolStatistics>();
    public readonly List<SymbolStatistics> SymbolsTheHighesTurnOver = new List<SymbolStatistics>();
    public readonly List<SymbolStatistics> SymbolsTheHighesTransactionCount = new List<SymbolStatistics>();

    public SessionStatistics(ChangeData decreaseData, ChangeData increaseData, ChangeData noChangeData)
    {
      if (decreaseData == null)
        throw new ArgumentNullException("decreaseData");

      if (increaseData == null)
        throw new ArgumentNullException("increaseData");

      if (noChangeData == null)
        throw new ArgumentNullException("noChangeData");

      DecreaseData = decreaseData;
      IncreaseData = increaseData;
      NoChangeData = noChangeData;
    }

    /// <summary>
    /// Alias names reach the same cases because they share values. ETheHighestStatisticsAmount or
    /// any other value throws ArgumentOutOfRangeException.
    /// </summary>
    public void AddSymbolsStatistics(SymbolStatistics symbolStatistics, SymbolStatisticType symbolStatisticType)
    {
      switch (symbolStatisticType)
      {
        case SymbolStatisticType.TheHighestIncrease:
          SymbolsTheHighesIncrease.Add(symbolStatistics);
          break;

        case SymbolStatisticType.TheHighestDecrease:
          SymbolsTheHighesDecrease.Add(symbolStatistics);
          break;

        case SymbolStatisticType.TheHighestTurnOver:
          SymbolsTheHighesTurnOver.Add(symbolStatistics);
          break;

        case SymbolStatisticType.TheHighestTransactionCount:
          SymbolsTheHighesTransactionCount.Add(symbolStatistics);
          break;

        default:
          throw new ArgumentOutOfRangeException("Niepoprawny typ statystyki waloru");
      }
    }

    public class ChangeData
    {
      public int SymbolCount;
      public double TurnOver;
      public double TransactionVolume;
      public int TransactionCount;

      public ChangeData(int symbolCount, double turnOver, double transactionVolume, int transactionCount)
      {
        SymbolCount = symbolCount;
        TurnOver = turnOver;
        TransactionVolume = transactionVolume;
        TransactionCount = transactionCount;
      }

      /// <summary>
      /// Zeroes the bucket in place, and the owning SessionStatistics totals reflect the change.
      /// </summary>
      public void Reset()
      {
        SymbolCount = 0;
        TurnOver = 0;
        TransactionVolume = 0;
        TransactionCount = 0;
      }
    }
  }
}
