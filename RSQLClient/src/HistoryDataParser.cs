/*
 * Turns fully received history-stream messages into calls on an IHistoryMessagesProcesor. The base
 * DataParser calls CreateObjMsgToProcess once a body is complete, and the two-byte message type
 * picks the processor method. Nested parsers for decompressed content share the same processor.
 */
using System;
using System.Text;
using RSQLClient.Interfaces;
using ElteVex;
using ElteVex.Containers;
using ElteVex.Interfaces;
using ElteVex.Enums;
using Sitana.Framework;


namespace RSQLClient
{
    class HistoryDataParser: DataParser
    {
        #region private fields

        /// <summary>
        /// These are compared with GetMessageType, which builds the value as the first type byte
        /// ORed with the second byte shifted left by 8.
        /// </summary>
        private const int _H0 = 0x3048;
        private const int _H1 = 0x3148;
        private const int _H2 = 0x3248;
        private const int _H3 = 0x3348;
        private const int _H4 = 0x3448;
        private const int _HC = 0x4348;
        private const int _OP = 0x504F;
        private readonly IHistoryMessagesProcesor _messageProcessor;

        #endregion
        
        #region constructor


        public HistoryDataParser(IHistoryMessagesProcesor messageProcessor)
        {
            if (messageProcessor == null)
                throw new ArgumentNullException("messageProcessor");

            _messageProcessor = messageProcessor;
        }

        #endregion
         
        #region public / internal / private methods

        protected override void CreateObjMsgToProcess()
        {
            int messageType = GetMessageType();
            //tworzenie obiektu z wiadomościami i za jego pomocą wysyłanie ich do poszczególnych odbiorców
            switch (messageType)
            {
                case _H0:
                case _H1:
                case _H2:
                case _H3:
                case _H4:
                    _messageProcessor.ProcessHistoryBody(_data, _dataSize);
                    break;
                case _HC:
                    _messageProcessor.ProcessHistoryBeginEnd(_data, _dataSize);
                    break;
                case _OP:
                    // Only the first _dataSize bytes are decoded; _data may be larger because the
                    // buffer is reused.
                    string message = Encoding.ASCII.GetString(_data, 0, _dataSize);
                    _messageProcessor.OnMessageOP(message);
                    break;

            }
            _messageProcessor.ProcessMessageCompleted();
            // Returns the parser to waiting for a message class; without it the next bytes would
            // be read as part of this message.
            ClearBuffers();
        }

       

        #endregion


        protected override DataParser CreateNewParser()
        {
            // The new parser gets the same processor, so messages unpacked from a compressed block
            // reach the same target.
            return new HistoryDataParser(this._messageProcessor);
        }
    }
}
