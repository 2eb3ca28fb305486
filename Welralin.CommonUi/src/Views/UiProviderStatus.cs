/*
 * Shows a status icon tinted by the provider's connection state, then an HH:MM clock and a
 * separate :SS, all taken from the provider's last message time. Parse copies markup attributes
 * into the definition file, and Init resolves them into fonts, colors, the icon and the provider
 * fetched from Services. Update polls the provider on a half-second countdown, picks the icon
 * color and rewrites the three digit buffers. Draw reads those buffers and lays the pieces out as
 * one horizontally centred group. Init has to run before Update or Draw, since both use the
 * provider and fonts it sets, and a tap inside the view opens the connection status screen.
 */
using System;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Welralin.CommonUi.Logic;
using ElteVex.Enums;
using Sitana.Framework;
using Sitana.Framework.Cs;
using Sitana.Framework.Graphics;
using Sitana.Framework.Input.TouchPad;
using Sitana.Framework.Tabs.Ui.Views;
using Sitana.Framework.Ui;
using Sitana.Framework.Ui.Core;
using Sitana.Framework.Ui.DefinitionFiles;
using Sitana.Framework.Ui.Views;
using Sitana.Framework.Ui.Views.Parameters;
using Sitana.Framework.Xml;

namespace Welralin.CommonUi.Views
{
    public class UiProviderStatus : UiView
    {
        #region Constants

        /// <summary>
        /// Layout slots are sized from "00", not from the current text, so slot widths don't depend
        /// on which digits are shown.
        /// </summary>
        private const string ClockNumberMeasureString = "00";
        private const string ClockSeparator = ":";
        /// <summary>
        /// Written into all three buffers while the provider reports no last message time.
        /// </summary>
        private const string ClockEmptyValue = "--";
        private const string ClockNumberFormat = "{0:00}";
        /// <summary>
        /// Seconds between provider polls; since the countdown field starts at zero, the first
        /// Update polls at once.
        /// </summary>
        private const double UpdateStatusTextInterval = 0.5;

        #endregion

        #region Public static methods

        /// <summary>
        /// Stores unresolved attribute values under the keys Init reads back, where they are
        /// resolved against the controller and binding.
        /// </summary>
        public static void Parse(XNode node, DefinitionFile file)
        {
            UiView.Parse(node, file);

            DefinitionParser parser = new DefinitionParser(node);

            file["Font"] = parser.ValueOrNull("Font");
            file["t.Font"] = parser.ValueOrNull("t.Font");
            file["hm.FontSize"] = parser.ParseInt("hm.FontSize");
            file["s.FontSize"] = parser.ParseInt("s.FontSize");
            file["t.FontSize"] = parser.ParseInt("t.FontSize");
            file["FontSpacing"] = parser.ParseInt("FontSpacing");
            file["TextColor"] = parser.ParseColor("TextColor");
            file["IconScale"] = parser.ParseDouble("IconScale");
            file["StatusIcon"] = parser.ParseResource<Texture2D>("StatusIcon");
            file["ConnectedColor"] = parser.ParseColor("ConnectedColor");
            file["ConnectingColor"] = parser.ParseColor("ConnectingColor");
            file["DisconnectedColor"] = parser.ParseColor("DisconnectedColor");
        }

        #endregion

        #region Public properties

        public ColorWrapper TextColor { get; private set; }

        #endregion

        #region Protected methods

        protected override bool Init(object controller, object binding, DefinitionFile definition)
        {
            if (!base.Init(controller, binding, definition))
            {
                return false;
            }

            DefinitionFileWithStyle file = new DefinitionFileWithStyle(definition, typeof(UiProviderStatus));

            // Base font
            string baseFont = file["Font"] as string;

            // A missing size falls back to 0, and line height below falls back to 100.
            int hourMinutesFontSize = DefinitionResolver.Get(Controller, Binding, file["hm.FontSize"]
                , 0);
            int secondsFontSize = DefinitionResolver.Get(Controller, Binding, file["s.FontSize"]
                , 0);

            int fontSpacing = DefinitionResolver.Get(Controller, Binding, file["FontSpacing"], 0);
            int fontLineHeight = DefinitionResolver.Get(Controller, Binding, file["LineHeight"], 100);

            // Both fonts share face, spacing and line height; only the size differs between the
            // hour-minute and seconds text.
            _hourMinutesFont = new UiFont(baseFont, hourMinutesFontSize, fontSpacing, fontLineHeight);
            _secondsFont = new UiFont(baseFont, secondsFontSize, fontSpacing, fontLineHeight);

            TextColor = DefinitionResolver.GetColorWrapper(Controller, Binding, file["TextColor"])
                ?? new ColorWrapper(Color.White);

            // Defaults to 0.5 when unset, and this always replaces the field's 1.0 initializer.
            _iconScale = (float) DefinitionResolver.Get(Controller, Binding, file["IconScale"], 0.5);

            _statusIcon = DefinitionResolver.Get(Controller, Binding, file["StatusIcon"]
                , (Texture2D)null);

            // Each state color falls back to white, so without configured colors the icon looks
            // the same in every state.
            _connectedColor = DefinitionResolver.GetColorWrapper(Controller, Binding, file["ConnectedColor"])
               ?? new ColorWrapper(Color.White);
            _connectingColor = DefinitionResolver.GetColorWrapper(Controller, Binding, file["ConnectingColor"])
                ?? new ColorWrapper(Color.White);
            _disconnectedColor = DefinitionResolver.GetColorWrapper(Controller, Binding, file["DisconnectedColor"])
                ?? new ColorWrapper(Color.White);

            // Fetched once here; every poll in Update dereferences it.
            _provider = Services.Get<NomServiceProvider>();

            // Enabling Tap is what lets OnGesture receive taps.
            EnabledGestures = GestureType.Tap;

            return true;
        }

        protected override void OnGesture(Gesture gesture)
        {
            Rectangle bound = ScreenBounds;
            // Only taps whose position falls inside the view's screen rectangle navigate.
            if (bound.Contains(gesture.Position.ToPoint()))
            {
                Services.Get<AppBehavior>().NavigateToConnectionStatus(true);
            }
        }

        protected override void Update(float time)
        {
            base.Update(time);

            // Update status text
            _updateStatusText -= time;
            // The countdown is reset to the full interval, not topped up, so overshoot is dropped:
            // with 0.3 s frames it goes 0 → -0.3 (poll, reset to 0.5) → 0.2 → -0.1 (poll), polling
            // every second frame, i.e. every 0.6 s.
            if (_updateStatusText <= 0)
            {
                _updateStatusText = UpdateStatusTextInterval;

                MainServerStatus status = _provider.ProviderStatus;
                int delay = _provider.DelayInSecond;
                DateTime? lastMessageTime = _provider.LastMessageTime;

                // The delay in seconds is turned into a delayed flag, which together with the
                // status picks the icon color.
                UpdateColor(status, ProviderStatus.IsDelayed(delay));

                // The buffers are rebuilt only when the time of day differs from _lastTime in
                // whole seconds, so 10:15:30.2 followed by 10:15:30.9 leaves the text unchanged.
                if (lastMessageTime.HasValue)
                {
                    // Update when second is change
                    if ((int)lastMessageTime.Value.TimeOfDay.TotalSeconds != (int)_lastTime.TotalSeconds)
                    {
                        // Store last time
                        _lastTime = lastMessageTime.Value.TimeOfDay;

                        _hour.Clear();
                        // The "{0:00}" format pads to two digits, e.g. 9 becomes "09".
                        _hour.AppendFormat(ClockNumberFormat, _lastTime.Hours);

                        _minutes.Clear();
                        _minutes.AppendFormat(ClockNumberFormat, _lastTime.Minutes);

                        _seconds.Clear();
                        _seconds.AppendFormat(ClockNumberFormat, _lastTime.Seconds);
                    }
                }
                else
                {
                    _hour.Clear();
                    _hour.Append(ClockEmptyValue);

                    _minutes.Clear();
                    _minutes.Append(ClockEmptyValue);

                    _seconds.Clear();
                    _seconds.Append(ClockEmptyValue);
                }
            }
        }

        /// <summary>
        /// UiStatusAnalyzer maps status and delay to an InformationType; Green and any value not
        /// listed use the connected color, Yellow the connecting color and Red the disconnected
        /// color, and Draw tints the icon with the result.
        /// </summary>
        private void UpdateColor(MainServerStatus status, bool isDelayed)
        {
            var colorType = UiStatusAnalyzer.StatusToInformationType(status, isDelayed);
            switch (colorType)
            {
                case InformationType.Green:
                default:
                    _currentStatusColor = _connectedColor;
                    break;
                case InformationType.Yellow:
                    _currentStatusColor = _connectingColor;
                    break;
                case InformationType.Red:
                    _currentStatusColor = _disconnectedColor;
                    break;
            }
        }

        protected override void Draw(ref UiViewDrawParameters parameters)
        {
            float opacity = parameters.Opacity;

            // Returns before base.Draw, so a fully transparent view or text color draws nothing at
            // all, not even the base.
            if (opacity == 0.0f || TextColor.Value.A == 0)
            {
                return;
            }

            base.Draw(ref parameters);
            
            // Converts the configured scale to screen units by multiplying by UiUnit.Unit.
            float iconScale = (float)UiUnit.Unit * _iconScale;
            
            int numberWidth = (int)Math.Ceiling(_hourMinutesFont.MeasureString(ClockNumberMeasureString).X);
            // Each separator slot is three colon widths wide; the colon itself is placed one third
            // of the way into its slot.
            int separatorHourMinutesWidth = (int)Math.Ceiling(_hourMinutesFont.MeasureString(ClockSeparator).X) * 3;
            int separatorSecondsWidth = (int)Math.Ceiling(_secondsFont.MeasureString(ClockSeparator).X) * 3;
            // Measures the same "00" as numberWidth: one value sizes the hour slot, the other the
            // minute slot.
            int hourMinutesWidth = (int)Math.Ceiling(_hourMinutesFont.MeasureString(ClockNumberMeasureString).X);
            // Measures ":00" in the seconds font.
            int secondsWidth = (int)Math.Ceiling(_secondsFont.MeasureString(ClockSeparator + ClockNumberMeasureString).X);

            int currentHourWidth = (int)Math.Ceiling(_hourMinutesFont.MeasureString(_hour.ToString()).X);
            int currentMinutesWidth = (int)Math.Ceiling(_hourMinutesFont.MeasureString(_minutes.ToString()).X);

            // Without a status icon the icon takes no width or height.
            int statusIconWidth = _statusIcon != null ? (int)Math.Ceiling(_statusIcon.Width * iconScale) : 0;
            int statusIconHeight = _statusIcon != null ? (int)Math.Ceiling(_statusIcon.Height * iconScale) : 0;

            int totalWidth = numberWidth + separatorHourMinutesWidth + hourMinutesWidth + secondsWidth + separatorSecondsWidth;
            // The icon reserves 7/4 of its width, leaving three quarters of it as a gap before the
            // digits; e.g. a 40 px icon takes 70 px, and without an icon this adds 0.
            totalWidth += (statusIconWidth * 7) / 4;

            Rectangle bounds = ScreenBounds;

            // Starts the group half its total width left of the view's centre, so the group is
            // centred horizontally.
            int startX = bounds.Center.X - (totalWidth / 2);

            // _currentStatusColor stays null until the first poll, so the icon is skipped until
            // then; it is drawn vertically centred and then shifted down by two units.
            if (_statusIcon != null && _currentStatusColor != null)
            {
                parameters.DrawBatch.DrawImage(_statusIcon,
                    new Point(startX, bounds.Center.Y - (statusIconHeight / 2) + (int)(UiUnit.Unit * 2)),
                    new Point(statusIconWidth, statusIconHeight),
                    Point.Zero,
                    iconScale,
                    (_currentStatusColor.Value * opacity));
            }

            startX += (statusIconWidth * 7) / 4;

            // bounds becomes a zero-height anchor half a "00" height below the view centre; the
            // text calls below only move its X, apart from raising it once for the seconds.
            bounds.Y = bounds.Center.Y + (int)Math.Ceiling(_hourMinutesFont.MeasureString(ClockNumberMeasureString).Y / 2);
            bounds.Height = 0;
            // Centres the hour in its slot by half the width difference; e.g. slot 40 and "--" 30
            // gives an offset of 5.
            bounds.X = startX + ((numberWidth - currentHourWidth) / 2);

            parameters.DrawBatch.DrawText(_hourMinutesFont.Font, _hour, bounds, TextAlign.CENTER,
                (TextColor.Value * opacity),
                _hourMinutesFont.Spacing, _hourMinutesFont.LineHeight, _hourMinutesFont.Scale);

            // The colon goes after the hour slot, pulled back by a quarter of the hour's width
            // difference and pushed one third into the separator slot.
            bounds.X = startX + (numberWidth) - ((numberWidth - currentHourWidth) / 4)
                + (separatorHourMinutesWidth / 3);

            parameters.DrawBatch.DrawText(_hourMinutesFont.Font, ClockSeparator, bounds, TextAlign.CENTER,
                TextColor.Value * opacity,
                _hourMinutesFont.Spacing, _hourMinutesFont.LineHeight, _hourMinutesFont.Scale);

            // Minutes start after the hour and separator slots and are centred in their slot the
            // same way as the hour.
            bounds.X = startX + (numberWidth) + separatorHourMinutesWidth
                + ((hourMinutesWidth - currentMinutesWidth) / 2);

            parameters.DrawBatch.DrawText(_hourMinutesFont.Font, _minutes,
                bounds, TextAlign.CENTER,
                (TextColor.Value * opacity),
                _hourMinutesFont.Spacing, _hourMinutesFont.LineHeight, _hourMinutesFont.Scale);

            // The seconds text sits one unit higher than the hour and minutes.
            bounds.Y -= (int)UiUnit.Unit;

            bounds.X = startX + numberWidth + separatorHourMinutesWidth + hourMinutesWidth
                + (separatorSecondsWidth / 3);

            parameters.DrawBatch.DrawText(_secondsFont.Font, ClockSeparator, bounds
                , TextAlign.CENTER,
                TextColor.Value * opacity,
                _secondsFont.Spacing, _secondsFont.LineHeight, _secondsFont.Scale);

            // The seconds digits follow their separator slot directly, with no centring offset.
            bounds.X = startX + numberWidth + separatorHourMinutesWidth + hourMinutesWidth
                + separatorSecondsWidth ;

            parameters.DrawBatch.DrawText(_secondsFont.Font, _seconds, bounds
                , TextAlign.CENTER,
                TextColor.Value * opacity,
                _secondsFont.Spacing, _secondsFont.LineHeight, _secondsFont.Scale);
        }

        #endregion

        #region Fields

        // Base
        private UiFont _hourMinutesFont;
        private UiFont _secondsFont;
        // Others
        private Texture2D _statusIcon;
        private ColorWrapper _connectedColor;
        private ColorWrapper _connectingColor;
        private ColorWrapper _disconnectedColor;
        /// <summary>
        /// Null until the first poll in Update, and Draw skips the icon while it is null.
        /// </summary>
        private ColorWrapper _currentStatusColor;
        // Binding datas
        private readonly StringBuilder _hour = new StringBuilder("00");
        private readonly StringBuilder _minutes = new StringBuilder("00");
        /// <summary>
        /// The three buffers are rewritten in place on each poll and handed straight to DrawText.
        /// </summary>
        private readonly StringBuilder _seconds = new StringBuilder("00");
        // Others
        private NomServiceProvider _provider;
        /// <summary>
        /// Seconds left until the next poll; it starts at zero.
        /// </summary>
        private double _updateStatusText;
        // Settings
        private TimeSpan _lastTime = TimeSpan.FromSeconds(0);

        /// <summary>
        /// Overwritten in Init, which defaults to 0.5 instead.
        /// </summary>
        private float _iconScale = 1.0f;

        #endregion
    }
}
