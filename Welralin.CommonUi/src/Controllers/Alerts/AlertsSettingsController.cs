/*
 * Drives a settings screen for cloud alert delivery. It loads the user's profile from the cloud
 * service, mirrors it into shared UI values, and on Process writes the edited values back through
 * the alert manager. The screen opens when the static ShowAlertsOptions flag is set. Its handler
 * installs an error callback, loads the profile and registers with the extended keyboard manager,
 * and clearing the flag undoes both. Two profile copies, UserSettings and _userToCompare, let
 * Process tell which of email, phone, confirmation resend or notification flags changed. Process
 * and PhoneTokenApply share a lock-guarded _processing flag and the wait overlay, and a successful
 * round refreshes both copies from the server.
 */
using AlertsModule.DataObjects;
using AlertsModule.DataObjects.Extension;
using Microsoft.Xna.Framework.Graphics;
using Welralin.CommonUi.Logic;
using Rsql;
using Rsql.Entities;
using Rsql.Enums;
using Sitana.Framework;
using Sitana.Framework.Content;
using Sitana.Framework.Cs;
using Sitana.Framework.Input.Interfaces;
using Sitana.Framework.Input.MotionSyntheser;
using Sitana.Framework.Misc;
using Sitana.Framework.Settings;
using Sitana.Framework.Ui.Containers;
using Sitana.Framework.Ui.Controllers;
using Sitana.Framework.Ui.Core;
using System;
using System.Globalization;
using System.Text;
using System.Threading.Tasks;


namespace Welralin.CommonUi.Controllers.Alerts
{
    public class AlertsSettingsController : UiController, IBackable
    {
        /// <summary>
        /// Guards _processing, which Process and the background task started by PhoneTokenApply
        /// both read and write.
        /// </summary>
        private object _alertSettingLock = new object();
        /// <summary>
        /// Pending phone text as last applied; UpdateData resets it to the server's pending number,
        /// or to the confirmed one when none is pending.
        /// </summary>
        private string _newPhoneNo = string.Empty;
        /// <summary>
        /// Pending email text, reset by UpdateData in the same way as _newPhoneNo.
        /// </summary>
        private string _newEmail = string.Empty;
        /// <summary>
        /// Second profile object, filled from the same server data as UserSettings; Process
        /// overwrites it with the UI values to detect edits.
        /// </summary>
        private AlertsModule.DataObjects.Extension.CloudUserModel _userToCompare;
        private bool _processing = false;
        /// <summary>
        /// Whichever of the three Highlighted values the last push or release targeted; set only
        /// through SetHighlighted.
        /// </summary>
        private SharedValue<bool> _highlighted;

        /// <summary>
        /// Profile fetched from the cloud; null before the first load and after Close.
        /// </summary>
        public AlertsModule.DataObjects.Extension.CloudUserModel UserSettings { get; private set; }

        /// <summary>
        /// Pressed-state flags for three buttons: index 0, index 1, and any other index.
        /// </summary>
        public readonly SharedValue<bool> Highlighted = new SharedValue<bool>(false);
        public readonly SharedValue<bool> Highlighted1 = new SharedValue<bool>(false);
        public readonly SharedValue<bool> Highlighted2 = new SharedValue<bool>(false);
        public readonly SharedValue<bool> ShowSms = new SharedValue<bool>(false);
        public readonly SharedValue<bool> ShowEmail = new SharedValue<bool>(true);
        public readonly SharedValue<bool> HideSmsEmailHeader = new SharedValue<bool>(false);
        public readonly SharedValue<bool> ShowCloudLogin = new SharedValue<bool>(true);

        public readonly SharedValue<bool> EnableReturn = new SharedValue<bool>();
        public readonly SharedString LoggedAs = new SharedString();
        public readonly SharedString PhoneToken = new SharedString();
        public readonly SharedValue<bool> isOnce = new SharedValue<bool>();
        public readonly SharedValue<bool> isSound = new SharedValue<bool>();
        public readonly SharedValue<bool> isEmail = new SharedValue<bool>();
        public readonly SharedValue<bool> isWindow = new SharedValue<bool>();
        public readonly SharedValue<bool> isPush = new SharedValue<bool>();
        public readonly SharedValue<bool> isSms = new SharedValue<bool>();
        public readonly SharedValue<bool> TokenExpanded = new SharedValue<bool>();
        public SharedString Email = new SharedString();
        public SharedString EmailHint = new SharedString();
        public SharedString PhoneNo = new SharedString();
        public SharedString PhoneNoHint = new SharedString();
        public SharedValue<bool> IsProcessEnabled = new SharedValue<bool>();
        public SharedValue<bool> isEmailFocused = new SharedValue<bool>();
        public SharedValue<bool> isPhoneFocused = new SharedValue<bool>();
        public SharedValue<Texture2D> MenuBackground = new SharedValue<Texture2D>();
        public SharedValue<bool> WaitForResponseVisible = new SharedValue<bool>();

        private static CultureInfo EditNumberCulture = new CultureInfo("en-US");
        /// <summary>
        /// Static, so Show can open the screen without a reference to an instance; each constructed
        /// controller reacts through its own handler.
        /// </summary>
        public static SharedValue<bool> ShowAlertsOptions = new SharedValue<bool>();

        public static void Show()
        {
            // Setting true raises ShowAlertsOptions_ValueChangedAsync, which loads the profile and
            // shows the screen's data.
            ShowAlertsOptions.Value = true;
        }

        public AlertsSettingsController()
        {
            // The theme value becomes the suffix of the background path, so theme "2" loads
            // Background.Menu2.
            string idx = Services.Get<AppBehavior>().Theme;
            MenuBackground.Value = ContentLoader.Current.Load<Texture2D>($"[BRAND]/Ui/Background.Menu{idx}");
            EnableReturn.Value = true;
            ShowEmail.Value = Services.Get<AppBehavior>().AlertEmailEnabled;
            ShowCloudLogin.Value = Services.Get<AppBehavior>().CloudShowID;
            // OnRemoved detaches this and the availability handler; the remaining subscriptions
            // are on this instance's own values.
            ShowAlertsOptions.ValueChanged += ShowAlertsOptions_ValueChangedAsync;
            isSms.ValueChanged += isSms_ValueChanged;
            isEmail.ValueChanged += isEMail_ValueChanged;
            isEmailFocused.ValueChanged += IsEmailFocused_ValueChanged;
            isPhoneFocused.ValueChanged += IsPhoneFocused_ValueChanged;
        }
        /// <summary>
        /// Drops both profile copies and clears the static flag, whose handler clears the error
        /// callback and removes this controller from the keyboard manager.
        /// </summary>
        public void Close()
        {
            UserSettings = null;
            _userToCompare = null;
            ShowAlertsOptions.Value = false;
        }
        /// <summary>
        /// Detaches from the static flag and the service's availability value, both of which can
        /// outlive this controller.
        /// </summary>
        public void OnRemoved()
        {
            ShowAlertsOptions.ValueChanged -= ShowAlertsOptions_ValueChangedAsync;
            Singleton<CloudService>.Instance.IsAvailable.ValueChanged -= IsAvailable_ValueChanged;
        }

        /// <summary>
        /// Saves the screen's edits and ends with the wait overlay hidden and the busy flag
        /// released; the summary message appears only when every attempted server step reports
        /// success.
        /// </summary>
        public async Task Process()
        {
            // Only one save or token confirmation runs at a time; a second call while one is
            // running returns at once and leaves the flag and the wait overlay to the first.
            lock (_alertSettingLock)
            {
                if (_processing) return;
                _processing = true;
            }
            try
            {
                ShowWaitForResponse();
                // Writes the UI values into _userToCompare while UserSettings still holds the
                // loaded profile, so the comparison below sees exactly the user's edits.
                UpdateCloudUser(_userToCompare);
                bool sendNewEmail = UserSettings.IsNewEmailNotification(_newEmail);
                bool sendNewPhone = UserSettings.IsNewPhoneNotification(_newPhoneNo);
                bool sendNewAlertNotification = !UserSettings.IsEqualNotifications(_userToCompare);
                bool sendEmailConfirm = !sendNewEmail && string.Equals(UserSettings.NewEmail, _newEmail, StringComparison.InvariantCultureIgnoreCase) && !string.IsNullOrEmpty(_newEmail);
                bool sendPhoneConfirm = !sendNewPhone && string.Equals(UserSettings.NewPhoneNo, _newPhoneNo, StringComparison.InvariantCultureIgnoreCase) && !string.IsNullOrEmpty(_newPhoneNo);
                // When nothing changed, saving just closes the screen.
                if (sendNewEmail || sendNewPhone || sendNewAlertNotification || sendEmailConfirm || sendPhoneConfirm)
                {
                    // Starts true; because of the && short-circuit, once a step returns false the
                    // later awaits are skipped and no summary is shown.
                    bool alertPopup = true;
                    StringBuilder processMessage = new StringBuilder();
                    if (sendNewEmail)
                        alertPopup = alertPopup && await SendNewEmail(_newEmail, processMessage);

                    if (sendNewPhone)
                        alertPopup = alertPopup && await SendNewPhoneNo(_newPhoneNo, processMessage);

                    if (sendPhoneConfirm || sendEmailConfirm)
                        alertPopup = alertPopup && await SendPhoneEmailConfirm(sendEmailConfirm, sendPhoneConfirm, processMessage);

                    if (sendNewAlertNotification)
                    {
                        // Only now do the UI values reach UserSettings, the object sent to the
                        // server.
                        UpdateCloudUser(UserSettings);
                        alertPopup = alertPopup && await SendNewAlertNotification(UserSettings, processMessage);
                    }

                    if (alertPopup)
                        MessageBox.Message(processMessage.ToString(), AppDictionary.Instance[":AlertsSettingsMsgTitle"]);

                    // Reloads both copies so the next Process compares against the server's
                    // current state.
                    await UpdateDataFromServerAsync();
                }
                else
                {
                    Close();
                }
            }
            catch (Exception)
            {

            }
            finally
            {
                // Released in finally so a thrown step does not leave later saves blocked.
                lock (_alertSettingLock)
                {
                    _processing = false;
                }
                HideWaitForResponse();
            }
        }
        /// <summary>
        /// Stores the applied email as pending. A field equal to its hint is cleared so the hint
        /// shows, and an empty field restores the default hint and turns the email channel off.
        /// Nothing happens while the service is unavailable.
        /// </summary>
        public void EmailApply(string NewValue)
        {
            if (Singleton<CloudService>.Instance.IsAvailable.Value)
            {
                if (!string.IsNullOrEmpty(Email.StringValue))
                {
                    // After UpdateData the hint can hold the pending address, so re-entering that
                    // address clears the field and leaves it shown as the hint.
                    if (string.Equals(EmailHint.StringValue, Email.StringValue, StringComparison.InvariantCultureIgnoreCase))
                        Email.StringValue = string.Empty;
                }
                else
                {
                    EmailHint.StringValue = AppDictionary.Instance[":AlertsSettingsEmailHint"];
                    isEmail.Value = false;
                }
                // Stored whatever the field edits above did; Process reads it later.
                _newEmail = NewValue;
            }
        }
        /// <summary>
        /// Phone counterpart of EmailApply; an empty field turns the SMS channel off.
        /// </summary>
        public void PhoneApply(string NewValue)
        {
            if (Singleton<CloudService>.Instance.IsAvailable.Value)
            {
                if (!string.IsNullOrEmpty(PhoneNo.StringValue))
                {
                    if (string.Equals(PhoneNoHint.StringValue, PhoneNo.StringValue, StringComparison.InvariantCultureIgnoreCase))
                        PhoneNo.StringValue = string.Empty;
                }
                else
                {
                    PhoneNoHint.StringValue = AppDictionary.Instance[":AlertsSettingsPhoneHint"];
                    isSms.Value = false;
                }
                _newPhoneNo = NewValue;
            }
        }
        /// <summary>
        /// Confirms an SMS token on a background task, sharing the busy flag with Process; an empty
        /// token or an unavailable service is ignored.
        /// </summary>
        public void PhoneTokenApply(string newPhoneToken)
        {
            if (Singleton<CloudService>.Instance.IsAvailable.Value)
                if (!string.IsNullOrEmpty(newPhoneToken))
                {
                    lock (_alertSettingLock)
                    {
                        if (_processing) return;
                        _processing = true;
                    }

                    // Not awaited: the caller returns before the confirmation finishes.
                    Task.Run(async () =>
                    {
                        try
                        {
                            ShowWaitForResponse();
                            bool done = await Singleton<CloudService>.Instance.AlertManager.ConfirmUserPhoneno(newPhoneToken);
                            if (done)
                            {
                                // Refreshes before the message so the screen already shows the
                                // confirmed number.
                                await UpdateDataFromServerAsync();
                                MessageBox.Message(AppDictionary.Instance[":CloudSettingsNewPhoneNo_Active"], AppDictionary.Instance[":AlertsSettingsMsgTitle"]);
                            }
                        }
                        catch (Exception)
                        {

                        }
                        finally
                        {
                            lock (_alertSettingLock)
                            {
                                _processing = false;
                            }
                            HideWaitForResponse();
                        }
                    });
                }
        }


        /// <summary>
        /// Keeps the save control enabled only while the cloud service is reachable.
        /// </summary>
        private void IsAvailable_ValueChanged(bool newValue)
        {
            IsProcessEnabled.Value = newValue;
        }
        /// <summary>
        /// Returns the server's result and appends one line: a revoke notice when the new address
        /// equals the confirmed one, a removal notice when it is empty, otherwise activation
        /// instructions.
        /// </summary>
        private async Task<bool> SendNewEmail(string NewEmail, StringBuilder Message)
        {
            bool done = await Singleton<CloudService>.Instance.AlertManager.ModifyUserEmail(NewEmail);
            if (done)
            {
                if (!string.IsNullOrEmpty(UserSettings.Email) && string.Equals(UserSettings.Email, NewEmail, StringComparison.InvariantCultureIgnoreCase))
                {
                    Message?.AppendLine(string.Format(AppDictionary.Instance[":CloudSettingsNewEmailRevoke"], NewEmail));
                }
                else
                {
                    if (string.IsNullOrEmpty(NewEmail))
                        Message?.AppendLine(AppDictionary.Instance[":CloudSettingsEmailRemoved"]);
                    else
                        Message?.AppendLine($"{AppDictionary.Instance[":CloudSettingsNewEmail"]} {AppDictionary.Instance[":CloudSettingsNewEmailActivate"]}");
                }
            }
            return done;
        }
        /// <summary>
        /// Returns the server's result; the appended line tells removal (empty number) from a new
        /// number awaiting its token.
        /// </summary>
        private async Task<bool> SendNewPhoneNo(string NewPhoneNo, StringBuilder Message)
        {
            bool done = await Singleton<CloudService>.Instance.AlertManager.ModifyUserPhoneno(NewPhoneNo);
            if (done)
                Message?.AppendLine(string.IsNullOrEmpty(NewPhoneNo) ? AppDictionary.Instance[":CloudSettingsPhoneNoRemoved"] : AppDictionary.Instance[":CloudSettingsNewPhoneNo"]);
            return done;
        }
        /// <summary>
        /// Sends the whole model, including contact and channel fields copied in by
        /// UpdateCloudUser.
        /// </summary>
        private async Task<bool> SendNewAlertNotification(CloudUserModel Data, StringBuilder Message)
        {
            bool done = await Singleton<CloudService>.Instance.AlertManager.ModifyUserAsync(Data);
            if (done)
                Message?.AppendLine(AppDictionary.Instance[":CloudSettingsDefaultSettings_OK"]);
            return done;
        }
        /// <summary>
        /// One server call resends either or both codes; a message line is added only for each code
        /// requested.
        /// </summary>
        private async Task<bool> SendPhoneEmailConfirm(bool EmailConfirm, bool PhoneConfirm, StringBuilder Message)
        {
            bool done = await Singleton<CloudService>.Instance.AlertManager.ResendUserConfirm(EmailConfirm, PhoneConfirm);
            if (done)
            {
                if (EmailConfirm)
                    Message?.AppendLine(AppDictionary.Instance[":CloudSettingsNewEmail_Resend"]);
                if (PhoneConfirm)
                    Message?.AppendLine(AppDictionary.Instance[":CloudSettingsNewPhoneNo_Token_Resend"]);
            }
            return done;
        }
        /// <summary>
        /// Loads the profile and its comparison copy when the service is available. A null profile
        /// closes the screen and returns before the availability subscription. When the service is
        /// unavailable at open, no profile is loaded but the subscription still happens.
        /// </summary>
        private async Task InitAsync()
        {
            if (Singleton<CloudService>.Instance.IsAvailable.Value)
            {
                // A separate object, so edits written into it later do not touch UserSettings.
                _userToCompare = new AlertsModule.DataObjects.Extension.CloudUserModel();
                UserSettings = await Singleton<CloudService>.Instance.GetProfileAsync();
                if (UserSettings != null)
                {
                    _userToCompare.CopyFrom(UserSettings);
                    UpdateData();
                }
                else
                {
                    Close();
                    return;
                }
            }
            Singleton<CloudService>.Instance.IsAvailable.ValueChanged += IsAvailable_ValueChanged;
            IsProcessEnabled.Value = Singleton<CloudService>.Instance.IsAvailable.Value;
            // The header hides only when both the SMS and email sections are hidden; ShowSms was
            // set by UpdateData.
            HideSmsEmailHeader.Value = !ShowEmail.Value & !ShowSms.Value;
        }
        /// <summary>
        /// Both copies receive the same server data, so they compare equal until the next edit.
        /// </summary>
        private async Task UpdateDataFromServerAsync()
        {
            if (Singleton<CloudService>.Instance.IsAvailable.Value)
            {
                var cloudData = await Singleton<CloudService>.Instance.GetProfileAsync();
                UserSettings.CopyFrom(cloudData);
                _userToCompare.CopyFrom(cloudData);
                UpdateData();
            }
        }
        /// <summary>
        /// Pushes UserSettings into the shared UI values. The pending strings are set before
        /// isEmail and isSms, so their validation handlers see the current pending values.
        /// </summary>
        private void UpdateData()
        {
            ShowSms.Value = UserSettings.IsEnableSms;
            LoggedAs.StringValue = AppDictionary.Instance[":CloudId"] + " " + UserSettings.Login;
            SetEmailPhoneValue(PhoneNo, PhoneNoHint, ref _newPhoneNo, UserSettings.PhoneNo, UserSettings.NewPhoneNo, AppDictionary.Instance[":AlertsSettingsPhoneHint"]);
            SetEmailPhoneValue(Email, EmailHint, ref _newEmail, UserSettings.Email, UserSettings.NewEmail, AppDictionary.Instance[":AlertsSettingsEmailHint"]);
            TokenExpanded.Value = UserSettings.IsTokenVisible;
            isOnce.Value = UserSettings.IsDefaultOnce;
            isSound.Value = UserSettings.IsSound;
            isWindow.Value = UserSettings.IsWindow;
            isEmail.Value = UserSettings.IsEmail;
            isPush.Value = UserSettings.IsPush;
            isSms.Value = UserSettings.IsSms;
        }
        /// <summary>
        /// With no pending value, the field shows the confirmed value, the hint shows the
        /// dictionary text, and the pending string equals the confirmed one. With pending "x", the
        /// field is empty, the hint shows "x" and the pending string becomes "x", so the
        /// unconfirmed address appears as a placeholder.
        /// </summary>
        private void SetEmailPhoneValue(SharedString Value, SharedString ValueHint, ref string PrivateNewValue, string UserValue, string UserNewValue, string DictValue)
        {
            if (string.IsNullOrEmpty(UserNewValue))
            {
                Value.StringValue = UserValue;
                ValueHint.StringValue = DictValue;
                PrivateNewValue = UserValue;
            }
            else
            {
                Value.StringValue = string.Empty;
                ValueHint.StringValue = UserNewValue;
                PrivateNewValue = UserNewValue;
            }
        }
        /// <summary>
        /// Copies UI state into the given model; contact text goes only to NewPhoneNo and NewEmail,
        /// leaving the confirmed values as loaded.
        /// </summary>
        private void UpdateCloudUser(CloudUserModel UserData)
        {
            UserData.NewPhoneNo = _newPhoneNo;
            UserData.NewEmail = _newEmail;
            UserData.IsDefaultOnce = isOnce.Value;
            UserData.IsSound = isSound.Value;
            UserData.IsWindow = isWindow.Value;
            UserData.IsEmail = isEmail.Value;
            UserData.IsPush = isPush.Value;
            UserData.IsSms = isSms.Value;
        }
        /// <summary>
        /// On focus, an empty phone field is filled with the pending number so it can be edited
        /// instead of retyped.
        /// </summary>
        private void IsPhoneFocused_ValueChanged(bool newValue)
        {
            if (newValue && PhoneNo.StringValue.IsNullOrEmpty() && !UserSettings.NewPhoneNo.IsNullOrEmpty())
                PhoneNo.StringValue = UserSettings.NewPhoneNo;
        }
        /// <summary>
        /// Email counterpart of the phone focus handler.
        /// </summary>
        private void IsEmailFocused_ValueChanged(bool newValue)
        {
            if (newValue && string.IsNullOrEmpty(Email.StringValue) && !string.IsNullOrEmpty(UserSettings.NewEmail))
                Email.StringValue = UserSettings.NewEmail;
        }
        /// <summary>
        /// While the screen is open, service errors are routed to a message box; closing clears
        /// that callback. The finally block hides the overlay whether or not loading completes.
        /// Keyboard removal is posted to the UI task.
        /// </summary>
        private async void ShowAlertsOptions_ValueChangedAsync(bool newValue)
        {
            if (newValue)
            {
                try
                {
                    ShowWaitForResponse();
                    Singleton<CloudService>.Instance.ExceptionProvider.SendError = (string message) =>
                    {
                        MessageBox.Message(message, AppDictionary.Instance[":AlertsSettingsMsgTitle"]);
                    };
                    await InitAsync();
                    Singleton<ExtendedKeyboardManager>.Instance.Add(this);
                }
                finally
                {
                    HideWaitForResponse();
                }
            }
            else
            {
                Singleton<CloudService>.Instance.ExceptionProvider.SendError = null;
                UiTask.BeginInvoke(() =>
                {
                    Singleton<ExtendedKeyboardManager>.Instance.Remove(this);
                });
            }
        }
        /// <summary>
        /// Turning SMS on is reverted when validation fails and no pending number exists. Resetting
        /// to false re-enters this handler with false, which does nothing.
        /// </summary>
        private void isSms_ValueChanged(bool newValue)
        {
            if (Singleton<CloudService>.Instance.IsAvailable.Value)
                if (newValue)
                {
                    bool isValid = AlertsModule.DataObjects.Extension.CloudUserValidation.PhoneChannel(UserSettings, out string message) || !string.IsNullOrEmpty(_newPhoneNo);
                    if (!isValid)
                    {
                        if (!string.IsNullOrEmpty(message))
                            MessageBox.Message(message, AppDictionary.Instance[":AlertsSettingsMsgTitle"]);
                        isSms.Value = false;
                    }
                }
        }
        /// <summary>
        /// Email counterpart of the SMS check, using the email validation and the pending email.
        /// </summary>
        private void isEMail_ValueChanged(bool newValue)
        {
            if (Singleton<CloudService>.Instance.IsAvailable.Value)
                if (newValue)
                {
                    bool isValid = AlertsModule.DataObjects.Extension.CloudUserValidation.EmailChannel(UserSettings, out string message) || !string.IsNullOrEmpty(_newEmail);
                    if (!isValid)
                    {
                        if (!string.IsNullOrEmpty(message))
                            MessageBox.Message(message, AppDictionary.Instance[":AlertsSettingsMsgTitle"]);
                        isEmail.Value = false;
                    }
                }
        }
        private void ShowWaitForResponse()
        {
            WaitForResponseVisible.Value = true;
        }

        /// <summary>
        /// Posted to the UI task because PhoneTokenApply calls it from a background task.
        /// </summary>
        private void HideWaitForResponse()
        {
            UiTask.BeginInvoke(() =>
            {
                WaitForResponseVisible.Value = false;
            });
        }
        
        /// <summary>
        /// Index 0 and 1 map directly; every other value, negatives included, maps to Highlighted2.
        /// </summary>
        void SetHighlighted(int idx)
        {
            switch (idx)
            {
                case 0:
                    _highlighted = Highlighted;
                    break;
                case 1:
                    _highlighted = Highlighted1;
                    break;
                default:
                    _highlighted = Highlighted2;
                    break;
            }
        }

        /// <summary>
        /// Cleared by a release; the delayed action checks it, so a release before the delay
        /// elapses cancels the highlight.
        /// </summary>
        public bool _waitToHighlight = true;

        public void OnPushed(int idx)
        {
            SetHighlighted(idx);

            _waitToHighlight = true;
            // The highlight is set only after a 0.1 delay, so quick taps never show it.
            Singleton<DelayedActionInvoker>.Instance.AddAction(0.1f, (float v) =>
            {
                if (_waitToHighlight)
                    _highlighted.Value = true;
            });
        }

        public void OnReleased(int idx)
        {
            SetHighlighted(idx);

            _waitToHighlight = false;
            _highlighted.Value = false;
        }

        /// <summary>
        /// Back closes the screen the same way as an unchanged save.
        /// </summary>
        public bool OnBack()
        {
            Close();
            return false;
        }
    }
}
