/*
 * Delivery targets for session dates per market code and for parsed operations per symbol code.
 */
using System;
using ElteVex.DataOperations;

namespace WasClient.Interfaces
{
    internal interface IReceiverManager
    {
        void SendSessionDateToReceivers(string marketCode, DateTime sessionDate);
        void SendOperationsToReceivers(string symbolCode, DataOperations operations);
    }
}
