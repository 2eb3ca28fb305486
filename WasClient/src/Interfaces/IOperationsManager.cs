/*
 * Lets a caller trigger an operations refresh when a market reaches a new session date.
 */
using System;
using ElteVex;

namespace WasClient.Interfaces
{
    internal interface IOperationsManager
    {
        void SubscribeOperationsOnSession(Market market, DateTime sessionDate);
    }
}
