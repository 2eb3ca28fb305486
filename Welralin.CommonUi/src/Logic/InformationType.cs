/*
 * Status levels; the alias names share the values of Green, Yellow and Red, so Waiting and Warning
 * are equal.
 */
using Microsoft.Xna.Framework.Graphics;
using Android.Widget;
using Android.App;

namespace Welralin.CommonUi.Logic
{
    public enum InformationType
    {
        Green,
        Yellow,
        Red,
        DisconnectedFinal,
        // Names the brand status analyzers use
        Ok = Green,
        Waiting = Yellow,
        Warning = Yellow,
        Error = Red
    }
}
