/*
 * Holds offer lines as a list that callers fill by position after InitializeOffersLine. Until
 * then, and after ResetAllSeries, the list is null and the methods that change it fail.
 */
using System;
using System.Collections.Generic;
using ElteVex.Interfaces;

namespace ElteVex.Containers
{
  public struct OffersLines : IDataContainer
  {
    public struct Line
    {
      public double Buy;
      public double Sell;
      public double QBuy;
      public double QSell;
      public double NBuy;
      public double NSell;

      public override string ToString()
      {
        return $"{Buy} {Sell} {QBuy} {QSell} {NBuy} {NSell}";
      }
    }

    private List<Line> _offersLine;

    #region IDataContainer Members

    public bool HasData
    {
      get { return _offersLine != null && _offersLine.Count > 0; }
    }
    
    public List<Line> OffersLine
    {
      get
      {
        if(HasData)
          return _offersLine;
        
        return null;
      }
    }

    public void ResetAllSeries()
    {
      _offersLine = null;
    }

    #endregion

    /// <summary>
    /// Zeroes every line from position to the end; the count does not change.
    /// </summary>
    public void ResetLinesAtAfterPosition(int position)
    {
      for (int i = position; i < _offersLine.Count; ++i)
        _offersLine[i] = new Line();
    }

    public void InitializeOffersLine(int startingOffersCount)
    {
      _offersLine = startingOffersCount > 0
        ? new List<Line>(startingOffersCount)
        : new List<Line>();
    }

    /// <summary>
    /// A position equal to the count appends, and a lower one overwrites. Example: with 3 lines,
    /// position 3 appends and position 5 throws IndexOutOfRangeException.
    /// </summary>
    public void InsertLine(Line line, int position)
    {
      if (position == _offersLine.Count)
        _offersLine.Add(line);
      else if (position < _offersLine.Count)
        _offersLine[position] = line;
      else
        throw new IndexOutOfRangeException();
    }
  }
}
