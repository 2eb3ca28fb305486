/*
 * Android color choices and matching date-time picker themes, both declared in the same order:
 * Green, Blue, White.
 */
using Microsoft.Xna.Framework.Graphics;
using Android.Graphics;
using Android.App;
using Microsoft.Xna.Framework;
using Sitana.Framework;
using Sitana.Framework.Cs;
using ElteVex.Provider;
using ElteVex;
using ElteVex.Enums;
using Welralin.CommonUi.BiometricAuthentication;

namespace Welralin.CommonUi.Logic
{
    public enum AndroidColorsEnum
    {
        Green,
        Blue,
        White
    }

    public enum AndroidStylesEnum
    {
        ThemeDateTimePickerGreen,
        ThemeDateTimePickerBlue,
        ThemeDateTimePickerWhite
    }
}
