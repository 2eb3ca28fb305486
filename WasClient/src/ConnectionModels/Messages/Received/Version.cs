using System;

namespace WasClient.ConnectionModels.Messages.Received
{
    /// <summary>
    /// Informacja o wersji protokołu
    /// </summary>
    class Version : BaseWasMessage
    {
        /// <summary>
        /// Wersja protokołu
        /// </summary>
        public string version;
    }
}
