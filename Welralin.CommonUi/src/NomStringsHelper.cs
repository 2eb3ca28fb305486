/*
 * Shortens names to a fixed length and gives localized display names for symbol statuses. The
 * status names are read from AppDictionary on first use and kept in a static dictionary for later
 * calls.
 */
using ElteVex.Enums;
using ElteVex.Provider;
using Sitana.Framework;
using Sitana.Framework.Ui.Core;
using System;
using System.Collections.Generic;

namespace Welralin.CommonUi
{
  public static class NomStringsHelper
  {
    private const int k_assetNameMaxLength = 13;

    private static Dictionary<SymbolStatus, string> _statuses = null;

    public static string AssetNameEllipsis(string name)
    {
      return Ellipsis(name, k_assetNameMaxLength);
    }

    public static bool IsAssetNameEllipsis(string name)
    {
      return name.Length > k_assetNameMaxLength;
    }

    /// <summary>
    /// Keeps maxLength - 1 characters and adds "..": a 20-character name with maxLength 13 becomes
    /// 12 characters plus "..", 14 in all. Names no longer than maxLength come back unchanged.
    /// </summary>
    public static string Ellipsis(string name, int maxLength)
    {
      if (name.Length > maxLength)
      {
        return name.Substring(0, maxLength - 1) + "..";
      }
      return name;
    }

    /// <summary>
    /// Built once, with one entry for each SymbolStatus value under the key ":SymbolStatus_" plus
    /// the value's name.
    /// </summary>
    private static void InitStatuses()
    {
      if (_statuses == null)
      {
        _statuses = new Dictionary<SymbolStatus, string>();

        foreach (var value in Enum.GetValues(typeof(SymbolStatus)))
        {
          _statuses.Add((SymbolStatus)value, AppDictionary.Instance[":SymbolStatus_" + value.ToString()]);
        }
      }
    }

    public static string StatusName(SymbolStatus status)
    {
      InitStatuses();

      // Returns an empty string for a value that has no entry.
      if (_statuses.TryGetValue(status, out var result))
      {
        return result;
      }

      return string.Empty;
    }
  }
}
