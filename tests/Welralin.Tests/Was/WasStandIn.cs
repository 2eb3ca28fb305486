/*
 * WasStandIn starts a WasServer over a freshly loaded market and user store. It then points the
 * WAS client's static and singleton server settings at the server's feed, cookie, history and
 * operations addresses. Tests read Market and Users to predict what the server sends, use WaitFor
 * to poll for results from other threads, and Dispose stops the server.
 */
using System;
using System.Diagnostics;
using System.Threading;
using ElteVex.Debugging;
using Servers.Market;
using Servers.Users;
using Servers.Was;
using WasClient.ConnectionEngine;

namespace Welralin.Tests.Was
{
    // Starts the WAS stand-in on 127.0.0.1 and points the client's server settings at it.
    public class WasStandIn : IDisposable
    {
        public MarketState Market { get; } = MarketState.Load();
        public UserStore Users { get; } = UserStore.Load();
        public WasServer Server { get; }

        public WasStandIn()
        {
            // The server takes its operations key from a new WasConnectionData, so client and
            // server use the same key.
            Server = new WasServer(Market, Users, new WasConnectionData().OperationsAuthKey);
            Server.Start();
            // The process-wide addresses are set only after Start, so the addresses the server
            // reports are the ones the client gets.
            CustomServerIPHandler.Instance.GlobalServerIP = Server.FeedAddress;
            CustomServerIPHandler.Instance.GlobalCookieServerIP = Server.CookieAddress;
            CustomServerIPHandler.Instance.GlobalHistoryServerIP = Server.HistoryAddress;
            WasConnectionData.OperationsServer = Server.OperationsAddress;
        }

        /// <summary>
        /// Polls the condition every 20 ms and returns true as soon as it holds. It returns false
        /// once more than the limit has passed, so with the default of 10000 ms there are about 500
        /// checks.
        /// </summary>
        public static bool WaitFor(Func<bool> condition, int milliseconds = 10000)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                // Time is checked only after a failed check, so a condition that is already true
                // returns at once, whatever the limit.
                if (watch.ElapsedMilliseconds > milliseconds)
                {
                    return false;
                }
                Thread.Sleep(20);
            }
            return true;
        }

        public void Dispose()
        {
            Server.Stop();
        }
    }
}
