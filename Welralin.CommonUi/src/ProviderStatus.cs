/*
 * Holds one provider's connection status, the time of its last message and its delay in seconds.
 * Setting a disconnected or lost status also resets the time and the delay.
 */
using ElteVex.Enums;
using System;

namespace Welralin.CommonUi
{
  public class ProviderStatus
  {
    private MainServerStatus _status = MainServerStatus.Disconnected;

    private static readonly int _delayedTime = 10;

    public DateTime? LastMessageTime;
    public int DelayInSecond;

    public MainServerStatus Status
    {
      get { return _status; }
      set
      {
        // Disconnected, Disconnecting and ConnectionLost reset LastMessageTime to null and
        // DelayInSecond to 0.
        if (value == MainServerStatus.Disconnected || value == MainServerStatus.Disconnecting || value == MainServerStatus.ConnectionLost)
        {
          ClearAdditionalInfo();
        }
        _status = value;
      }
    }

    public ProviderStatus()
    {
      Status = MainServerStatus.Disconnected;
      LastMessageTime = null;
      DelayInSecond = 0;
    }

    private void ClearAdditionalInfo()
    {
      LastMessageTime = null;
      DelayInSecond = 0;
    }

    /// <summary>
    /// A delay counts only above 10 seconds: 10 is not delayed, 10.5 is.
    /// </summary>
    public static bool IsDelayed(double delayInSecond)
    {
      return (delayInSecond > _delayedTime);
    }
  }
}
