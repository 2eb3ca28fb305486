/*
 * Runs an action at once, or waits until the focused edit box loses focus, so that input still
 * being edited is finished first.
 */
using Sitana.Framework.Cs;
using Sitana.Framework.Ui.Core;
using Sitana.Framework.Ui.Views;
using System;

namespace Welralin.CommonUi
{
  public static class UiHelpers
  {
    public static void DoActionWhenNoEditBoxFocused(EmptyArgsVoidDelegate action)
    {
      if (UiEditBoxBase.CurrentlyFocused != null)
      {
        UiEditBoxBase.CurrentlyFocused.DoActionWhenUnfocused(action);
      }
      else
      {
        try
        {
          action();
        }
        catch(Exception ex)
        {
          // Wraps the error with the declaring type and name of the action's method; deferred
          // actions are not wrapped here.
          throw new Exception($"DoActionWhenNoEditBoxFocused exception at {action.Method.DeclaringType.FullName}.{action.Method.Name}", ex);
        }
      }
    }
  }
}
