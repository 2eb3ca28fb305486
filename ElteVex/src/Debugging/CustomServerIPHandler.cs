/*
 * Holds one shared set of optional server address overrides; setting an address field to a
 * non-null string turns on its matching Use flag, and Clear switches every override off.
 */
using System.Xml.Serialization;
using Sitana.Framework.Threads;
using Sitana.Framework.Serialization;
using Android.Content;
using ElteVex.Provider;

namespace ElteVex.Debugging
{
    public class CustomServerIPHandler
    {
        /// <summary>
        /// Single instance behind a private constructor; the fields are public and mutable, so a
        /// change made by any caller is seen by all.
        /// </summary>
        public static readonly CustomServerIPHandler Instance = new CustomServerIPHandler();

        public string MainServerIP;
        public string HistoryServerIP;
        public string CloudServerIP;
        public string GlobalServerIP;
        public string GlobalHistoryServerIP;
        public string GlobalCookieServerIP;

        private CustomServerIPHandler()
        {
        }

        /// <summary>
        /// Only null means unset; an empty string still counts as an override.
        /// </summary>
        public bool UseCustomMainServerIP
        { get { return (MainServerIP != null); }}

        public bool UseCustomHistoryServerIP
        { get { return (HistoryServerIP != null); }}

        public bool UseCustomCloudServerIP
        { get { return (CloudServerIP != null); }}

        public bool UseCustomGlobalServerIP
        { get { return (GlobalServerIP != null); }}

        public bool UseCustomGlobalHistoryServerIP
        { get { return (GlobalHistoryServerIP != null); }}

        public bool UseCustomGlobalCookieServerIP
        { get { return (GlobalCookieServerIP != null); }}

        public void Clear()
        {
            MainServerIP = null;
            GlobalServerIP = null;
            GlobalHistoryServerIP = null;
            GlobalCookieServerIP = null;
            HistoryServerIP = null;
            CloudServerIP = null;
        }
    }
}
