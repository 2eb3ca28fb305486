/*
 * Turns alert-definition validation errors and HTTP failure codes from the cloud service into
 * localized user messages, and delivers them through a replaceable sink that defaults to a message
 * box. Error keys are the JSON property names of AlertDefinitionData and CloudUserData fields plus
 * two request-factory labels, resolved once into static fields. A lazily built static table maps
 * each key to its localized description and a flag that decides whether the server's own text is
 * appended. Every public Send method ends in the SendError sink, except the 401 branch, which goes
 * to the alert connection's service channel.
 */
using AlertsModule.DataObjects;
using AlertsModule.DataObjects.Extension;
using AlertsModule.Factories;
using AlertsModule.Helpers;
using Sitana.Framework;
using Sitana.Framework.Cs;
using Sitana.Framework.Ui.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;

namespace Welralin.CommonUi
{
    public class AlertExceptionMessageProvider : IExceptionMessageProvider
    {
        /// <summary>
        /// JSON names the server uses as keys when it rejects a field; they must all differ, since
        /// ErrorDescriptions adds them with Dictionary.Add, which throws on a duplicate key.
        /// </summary>
        static readonly string name = AlertsModule.Helpers.JsonHelper<AlertDefinitionData>.GetJsonPropertyName(x => x.Name);
        static readonly string isin = AlertsModule.Helpers.JsonHelper<AlertDefinitionData>.GetJsonPropertyName(x => x.Isin);
        static readonly string once = AlertsModule.Helpers.JsonHelper<AlertDefinitionData>.GetJsonPropertyName(x => x.Once);
        static readonly string start_from_side = AlertsModule.Helpers.JsonHelper<AlertDefinitionData>.GetJsonPropertyName(x => x.Side);
        static readonly string buy_item_type = AlertsModule.Helpers.JsonHelper<AlertDefinitionData>.GetJsonPropertyName(x => x.BuyItemType);
        static readonly string buy_operator = AlertsModule.Helpers.JsonHelper<AlertDefinitionData>.GetJsonPropertyName(x => x.BuyOperator);
        static readonly string buy_value = AlertsModule.Helpers.JsonHelper<AlertDefinitionData>.GetJsonPropertyName(x => x.BuyValue);
        static readonly string sell_item_type = AlertsModule.Helpers.JsonHelper<AlertDefinitionData>.GetJsonPropertyName(x => x.SellItemType);
        static readonly string sell_operator = AlertsModule.Helpers.JsonHelper<AlertDefinitionData>.GetJsonPropertyName(x => x.SellOperator);
        static readonly string sell_value = AlertsModule.Helpers.JsonHelper<AlertDefinitionData>.GetJsonPropertyName(x => x.SellValue);
        static readonly string notifications = AlertsModule.Helpers.JsonHelper<AlertDefinitionData>.GetJsonPropertyName(x => x.Notifications);

        static readonly string new_email = AlertsModule.Helpers.JsonHelper<CloudUserData>.GetJsonPropertyName(x => x.NewEmail);
        static readonly string new_phoneno = AlertsModule.Helpers.JsonHelper<CloudUserData>.GetJsonPropertyName(x => x.NewPhoneNo);
        static readonly string default_notifications = AlertsModule.Helpers.JsonHelper<CloudUserData>.GetJsonPropertyName(x => x.DefaultNotifications);
        static readonly string active_notifications = AlertsModule.Helpers.JsonHelper<CloudUserData>.GetJsonPropertyName(x => x.ActiveNotifications);
        /// <summary>
        /// These two keys are request labels rather than JSON properties, so phone-token failures
        /// can be reported under the same lookup.
        /// </summary>
        static readonly string new_phoneno_token = AlertsRequestFactory.LabelNewPhonenoToken;
        static readonly string new_phoneno_token_resend = AlertsRequestFactory.LabelNewPhonenoTokenResend;
        /// <summary>
        /// Per-instance lock guarding only the _sendError field.
        /// </summary>
        private object _errorProviderLock = new object();

        /// <summary>
        /// Key → (localized description, standalone); when Second is true, the description is shown
        /// alone and the server's value for that key is dropped.
        /// </summary>
        private static Dictionary<String, Pair<String, bool>> _errorDescriptions;
        static public Dictionary<String, Pair<String, bool>> ErrorDescriptions
        {
            get
            {
                // Built on first read and cached for the process; later reads return the same
                // dictionary.
                if (_errorDescriptions == null)
                {
                    Dictionary<String, Pair<String, bool>> descrpitions = new Dictionary<string, Pair<string, bool>>();
                    descrpitions.Add(name, new Pair<string, bool>(AppDictionary.Instance[":newAlertElemName"], false));
                    descrpitions.Add(isin, new Pair<string, bool>(AppDictionary.Instance[":newAlertElemInstrument"], false));
                    descrpitions.Add(once, new Pair<string, bool>(AppDictionary.Instance[":newAlertElemOnce"], false));
                    descrpitions.Add(start_from_side, new Pair<string, bool>(AppDictionary.Instance[":newAlertElemSide"], false));

                    descrpitions.Add(buy_item_type, new Pair<string, bool>(AppDictionary.Instance[":newAlertElemBuyKind"], false));
                    descrpitions.Add(buy_operator, new Pair<string, bool>(AppDictionary.Instance[":newAlertElemBuyOperator"], false));
                    descrpitions.Add(buy_value, new Pair<string, bool>(AppDictionary.Instance[":newAlertElemBuyValue"], false));

                    descrpitions.Add(sell_item_type, new Pair<string, bool>(AppDictionary.Instance[":newAlertElemSellKind"], false));
                    descrpitions.Add(sell_operator, new Pair<string, bool>(AppDictionary.Instance[":newAlertElemSellOperator"], false));
                    descrpitions.Add(sell_value, new Pair<string, bool>(AppDictionary.Instance[":newAlertElemSellValue"], false));

                    descrpitions.Add(notifications, new Pair<string, bool>(AppDictionary.Instance[":newAlertNotifications"], false));
                    // Both phone-token keys deliberately map to the same localized text.
                    descrpitions.Add(new_phoneno_token, new Pair<string, bool>(AppDictionary.Instance[":CloudSettingsNewPhoneNo_Token_NOK"], true));

                    descrpitions.Add(new_email, new Pair<string, bool>(AppDictionary.Instance[":CloudSettingsNewEmail_Format"], true));
                    descrpitions.Add(new_phoneno, new Pair<string, bool>(AppDictionary.Instance[":CloudSettingsNewPhoneNo_Format"], true));
                    descrpitions.Add(new_phoneno_token_resend, new Pair<string, bool>(AppDictionary.Instance[":CloudSettingsNewPhoneNo_Token_NOK"], true));
                    
                    descrpitions.Add(default_notifications, new Pair<string, bool>(AppDictionary.Instance[":CloudSettingsDefaultSettings_NOK"], true));
                    descrpitions.Add(active_notifications, new Pair<string, bool>(AppDictionary.Instance[":CloudSettingsActiveSettings_NOK"], true));

                    _errorDescriptions = descrpitions;
                }
                return _errorDescriptions;
            }
        }
        private Action<string> _sendError = null;
        public Action<string> SendError
        {
            // The stored delegate is read under the lock; when none is set, a new delegate is
            // returned that shows the text in a message box with the cloud-service title, so
            // assigning null restores this default.
            get
            {
                lock (_errorProviderLock)
                {
                    if (_sendError != null)
                        return _sendError;
                }

                return delegate (string x)
                {
                    MessageBox.Message(x, AppDictionary.Instance[":CloudServiceMessageTitle"]);
                };
            }
            set
            {
                lock (_errorProviderLock)
                {
                    _sendError = value;
                }
            }
        }

        /// <summary>
        /// Builds one message from a header and one line per recognized error key; keys missing
        /// from ErrorDescriptions are skipped silently, and a null Errors yields only the header.
        /// Example: Errors = {(buy_value key, "must be &gt; 0")} gives header + " " + buy-value
        /// description + " must be &gt; 0" and a line break.
        /// </summary>
        public void SendDefinitionError(AlertResponseData Response, IEnumerable<KeyValuePair<String, String>> Errors)
        {
            StringBuilder errorMessage = new StringBuilder(AppDictionary.Instance[":newAlertErrorInDefinition"] + " ");

            if (Errors != null)
            {
                foreach (var item in Errors)
                {
                    Pair<string, bool> errorDescription;
                    if (ErrorDescriptions.TryGetValue(item.Key, out errorDescription))
                    {
                        if (errorDescription.Second)
                        {
                            errorMessage.AppendLine(errorDescription.First);
                        }
                        else
                        {
                            // Non-standalone entries carry the server's explanation after the
                            // localized field name.
                            errorMessage.AppendLine(errorDescription.First + " " + item.Value);
                        }
                    }
                }
            }

            SendError(errorMessage.ToString());
        }

        public void SendServiceError(HttpStatusCode ErrorCode)
        {
            // 401 is reported to the connection's service channel rather than the user; 403 is
            // shown as too many changes; everything else is split at 500.
            switch (ErrorCode)
            {
                case HttpStatusCode.Unauthorized:
                    Singleton<CloudService>.Instance.AlertManager.Connection.SendServiceMsg("AutorizationFails");
                    break;
                case HttpStatusCode.Forbidden:
                    SendError(AppDictionary.Instance[":CloudSettingsTooManyChanges"]);
                    break;
                // This label shares the default branch, so 500 is handled by the >= 500 check
                // below along with any other 5xx, e.g. 503 shows the combined server-error text,
                // while 404 falls to SendUndefinedError(null).
                case HttpStatusCode.InternalServerError:
                default:
                    if (ErrorCode >= HttpStatusCode.InternalServerError)
                    {
                        SendError($"{AppDictionary.Instance[":CloudServiceNoConnServerError"]}{" "}{AppDictionary.Instance[":CloudServiceServerError"]}");
                    }
                    else
                    {
                        SendUndefinedError(null);
                    }
                    break;
            }
        }

        public void SendUndefinedError(WebException Excep)
        {
        }

        /// <summary>
        /// Null or empty text is replaced by the generic undefined-error message, so the sink
        /// always receives non-empty text.
        /// </summary>
        public void SendErrorMessage(string Message)
        {
            if (!String.IsNullOrEmpty(Message))
                SendError(Message);
            else
                SendError(AppDictionary.Instance[":CloudServiceUndefinedError"]);
        }
    }
}
