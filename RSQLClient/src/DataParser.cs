using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Sitana.Framework;

namespace RSQLClient
{
    /// <summary>
    /// Streaming parser for the server protocol: each message is one class byte, a length header of
    /// 5 or 7 bytes, then a 2-byte type and body. Bytes may arrive split across any number of
    /// chunks, so every stage keeps its own fill counter and resumes where the previous chunk
    /// ended.
    /// </summary>
    abstract class DataParser : IDisposable
    {
        #region private fields

        /// <summary>
        /// Rezerwacja tablo na klasę
        /// </summary>
        private byte[] _classBuffer = new byte[1];

        /// <summary>
        /// Rezerwacja tablo ma maksymalną wielkość nagłówka
        /// </summary>
        private byte[] _header = new byte[_declaredHeaderSizeBig];

        /// <summary>
        /// Rezerwacja tablo na typ wiadomości
        /// </summary>
        private byte[] _type = new byte[_declaredTypeSize];


        /// <summary>
        /// Message class characters. '1' is plain; '2' and '3' carry zlib-packed messages that
        /// include their own class and headers; '4' and '5' have a plain type followed by a
        /// zlib-packed body.
        /// </summary>
        private const char _baseClass = '1';
        private const char _singleCompressed = '2';
        private const char _manyCompressed = '3';
        private const char _fileCompressed = '4';
        private const char _singleBigCompressed = '5';

        /// <summary>
        /// Only class '5' uses the 7-byte header; all other classes use 5 bytes. _header is sized
        /// for the larger one.
        /// </summary>
        private const int _declaredHeaderSizeSmall = 5;
        private const int _declaredHeaderSizeBig = 7;

        private const int _declaredTypeSize = 2;

        /// <summary>
        /// Minimalna wielkość bufferu w którym będziemy odbierać wiadomości
        /// </summary>
        private const int _minBufferSize = 10 * 1024;

        private int _classSize;
        private char _class;

        private int _headerSize;

        private int _typeSize;

        protected byte[] _data;
        protected int _dataSize;
        /// <summary>
        /// Number of body bytes copied so far. The body is complete when this equals _dataSize.
        /// </summary>
        protected int _currentSize;

        /// <summary>
        /// Obiekt wyżej poziomu zawierający wszystkie obiekty do których trzeba przekazać odebrane komunikaty
        /// </summary>
        protected abstract void CreateObjMsgToProcess();
        /// <summary>
        /// Inner parser for the content of a decompressed message. It must route messages to the
        /// same receivers as this parser but keep its own buffer state.
        /// </summary>
        protected abstract DataParser CreateNewParser();

        #endregion

        #region public methods


        /// <summary>
        /// Przejście do trybu oczekiwania na początek wiadomości, czyszczenie wszystkich buforów
        /// </summary>
        public void ClearBuffers()
        {
            // Reset to '0' so that GetDeclaredHeaderSize would throw until a new class byte has
            // been read.
            Array.Clear(_classBuffer, 0, _classBuffer.Length);
            _classSize = 0;
            _class = '0';

            Array.Clear(_header, 0, _header.Length);
            _headerSize = 0;

            Array.Clear(_type, 0, _type.Length);
            _typeSize = 0;

            // Only the used part of _data is cleared. The array is kept between messages so it
            // does not have to be allocated again.
            if (_data != null && _dataSize > 0)
            {
                Array.Clear(_data, 0, _dataSize);
            }
            _dataSize = 0;

            _currentSize = 0;

        }

        #endregion


        #region methods used while receiving current received message

        /// <summary>
        /// Parsowanie dostarczonych danych na poszczególne wiadomości
        /// </summary>
        /// <param name="receivedData">Odebrane dane z serwera. Obiekt zostanie wyzerowany bufor z danymi</param>
        private void ParseMessage(ref BufferManager receiveData)
        {
            if (receiveData.Size == 0)
            {
                return;
            }

            while (receiveData.Size > 0)
            {
                if (ReceivedClass())
                {
                    if (ReceivedHeader())
                    {
                        ReceiveAndProcessBody(ref receiveData);
                    }
                    else
                    {
                        ReceiveAndProcessHeader(ref receiveData);
                    }
                }
                else
                {
                    ReceiveAndProcessClass(ref receiveData);
                }
            }
        }

        /// <summary>
        /// Odebranie i przetwarzanie klasy powiadomienia
        /// </summary>
        /// <param name="receivedData">Obiekt z danymi odebranymi od serwera</param>
        private void ReceiveAndProcessClass (ref BufferManager receiveData)
        {
            CopyClassData(ref receiveData);
            _class = ReceivedMessageHelper.GetMessageClass(_classBuffer);
            // An unknown class byte would leave the stream out of step with no way to recover. The
            // exception ends this chunk; the worker loop swallows it.
            if (_class != _baseClass && _class != _singleCompressed && _class != _manyCompressed && _class != _fileCompressed && _class != _singleBigCompressed)
            {
                throw new InvalidOperationException("Nie odebrano poprawnie klasy wiadomości");
            }
        }

        /// <summary>
        /// Odebranie i przetwarzanie nagłówka powiadomienia
        /// </summary>
        /// <param name="receivedData">Obiekt z danymi odebranymi od serwera</param>
        private void ReceiveAndProcessHeader(ref BufferManager receiveData)
        {
            CopyHeaderData(ref receiveData);
            if (ReceivedHeader())
            {
                // The header length counts the 2 type bytes for classes '1', '4' and '5'. For
                // example, header "00012" on a class '1' message gives a body of 10 bytes. For '2'
                // and '3' the whole length is compressed payload and no separate type is read.
                _dataSize = ReceivedMessageHelper.GetMessageLengthFromHeader(_header, GetDeclaredHeaderSize());
                if (_class == _baseClass || _class == _fileCompressed || _class == _singleBigCompressed)
                {
                    _dataSize -= _declaredTypeSize;
                }
                if (_dataSize > 0)
                {
                    if (_data == null)
                    {
                        // The first buffer is at least 10 KB, so small messages do not cause a
                        // reallocation each time. Later the buffer only grows, to the exact size
                        // needed.
                        _data = new byte[Math.Max(_dataSize, _minBufferSize)];
                    }
                    else
                    {
                        if(_data.Length < _dataSize)
                        { 
                            Array.Resize(ref _data, _dataSize);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Odebranie i przetwarzanie powiadomienia
        /// </summary>
        /// <param name="receivedData">Obiekt z danymi odebranymi od serwera</param>
        private void ReceiveAndProcessBody(ref BufferManager receiveData)
        {
            if (IsCompressedMessage())
            {
                ReceiveAndProcessCompressedBody(ref receiveData);
            }
            else
            {
                ReceiveAndProcessUncompressedBody(ref receiveData);
            }
        }

        /// <summary>
        /// Odebranie i przetwarzanie powiadomienia niekompresowanego
        /// </summary>
        /// <param name="receivedData">Obiekt z danymi odebranymi od serwera</param>
        private void ReceiveAndProcessUncompressedBody(ref BufferManager receiveData)
        {
            // Type and body may also end at a chunk boundary, so each is checked again on the next
            // call.
            if(_typeSize < _declaredTypeSize)
            {
                CopyTypeData(ref receiveData);
            }
            if (_typeSize == _declaredTypeSize)
            {
                if (_currentSize < _dataSize)
                {
                    CopyMsgData(ref receiveData);
                }
                // A body with _dataSize of 0 is dispatched here at once, with no body copy.
                if (_currentSize == _dataSize)
                {
                    CreateObjMsgToProcess();
                }
            }        
        }

        /// <summary>
        /// Odebranie i przetwarzanie powiadomienia skompresowanego
        /// </summary>
        /// <param name="receivedData">Obiekt z danymi odebranymi od serwera</param>
        private void ReceiveAndProcessCompressedBody(ref BufferManager receiveData)
        {
            //czyszczenie danych jeśli ich ilość = 0
            if (_dataSize == 0)
            {
                // An empty compressed payload has nothing to decompress. The parser goes back to
                // waiting for the next class byte.
                if (_class == _fileCompressed || _class == _singleBigCompressed)
                {
                    if (_typeSize < _declaredTypeSize)
                    {
                        CopyTypeData(ref receiveData);
                    }
                    if (_typeSize < _declaredTypeSize)
                    {
                        return;
                    }
                }
                ClearBuffers();
                return;
            }

            switch (_class)
            {
                case _singleCompressed:
                    ProcessSingleCompressedMessage (ref receiveData);
                    break;
                case _manyCompressed:
                    ProcessManyCompressedMessage(ref receiveData);
                    break;
                case _fileCompressed:
                case _singleBigCompressed:
                    ProcessCompressedMessage(ref receiveData);
                    break;
            }
        }

        /// <summary>
        /// Odebranie i przetwarzanie pojedynczego powiadomienia skompresowanego
        /// </summary>
        /// <param name="receivedData">Obiekt z danymi odebranymi od serwera</param>
        private void ProcessSingleCompressedMessage(ref BufferManager receiveData)
        {
            if (_currentSize < _dataSize)
            {
                CopyMsgData(ref receiveData);
            }
            if (_currentSize < _dataSize)
            {
                return;
            }

            //pojedynczy odebrany blok
            try
            {
                // Decompression and inner parsing errors are dropped. The finally block still
                // clears state so the outer stream continues with the next message.
                byte[] decompressedBytesTable = Sitana.Framework.Compression.DecompressWithZlib(_data, _dataSize);
                if (decompressedBytesTable != null && decompressedBytesTable.Length > 0)
                {
                    DataParser innerMessageProcessor = CreateNewParser();

                    //klasa i nagłówek rozpakowanej wiadomości
                    string firstMessage = string.Format("1{0:00000}", decompressedBytesTable.Length);
                    BufferManager firstMessageBuffer = new BufferManager(Encoding.UTF8.GetBytes(firstMessage), 1 + _declaredHeaderSizeSmall);
                    innerMessageProcessor.ParseMessage(ref firstMessageBuffer);

                    //rozpakowane wiadomości
                    BufferManager unpackedMessageBuffer = new BufferManager(decompressedBytesTable, decompressedBytesTable.Length);
                    innerMessageProcessor.ParseMessage(ref unpackedMessageBuffer);
                }
            }
            catch (Exception)
            {
            }
            finally //zawsze czyścimy bufory
            {
                ClearBuffers();
            }
        }

        /// <summary>
        /// Odebranie i przetwarzanie wielu powiadomień skompresowanych (kilka w jednym powiadomieniu)
        /// </summary>
        /// <param name="receivedData">Obiekt z danymi odebranymi od serwera</param>
        private void ProcessManyCompressedMessage(ref BufferManager receiveData)
        {
            if (_currentSize < _dataSize)
            {
                CopyMsgData(ref receiveData);
            }
            if (_currentSize < _dataSize)
            {
                return;
            }
            //pojedynczy odebrany blok
            try
            {
                // For class '3' the unpacked bytes already hold complete messages with their own
                // class and headers, so they are parsed as they are.
                byte[] decompressedBytesTable = Sitana.Framework.Compression.DecompressWithZlib(_data, _dataSize);
                if (decompressedBytesTable != null && decompressedBytesTable.Length > 0)
                {
                    DataParser innerMessageProcessor = CreateNewParser();

                    //rozpakowane wiadomości
                    BufferManager unpackedMessageBuffer = new BufferManager(decompressedBytesTable, decompressedBytesTable.Length);
                    innerMessageProcessor.ParseMessage(ref unpackedMessageBuffer);
                }
            }
            catch (Exception)
            {
            }
            finally //zawsze czyścimy bufory
            {
                ClearBuffers();
            }
        }

        /// <summary>
        /// Odebranie i przetwarzanie powiadomienia (historii) skompresowanego
        /// </summary>
        /// <param name="receivedData">Obiekt z danymi odebranymi od serwera</param>
        private void ProcessCompressedMessage(ref BufferManager receiveData)
        {
            if (_typeSize < _declaredTypeSize)
            {
                CopyTypeData(ref receiveData);
            }
            if (_typeSize == _declaredTypeSize)
            {
                if (_currentSize < _dataSize)
                {
                    CopyMsgData(ref receiveData);
                }
                if (_currentSize == _dataSize)
                {
                    // Here, unlike classes '2' and '3', a decompression failure is not caught. If
                    // the result is null, the still-compressed body is dispatched.
                    byte[] decompressedBytesTable = Sitana.Framework.Compression.DecompressWithZlib(_data, _dataSize);
                    if (decompressedBytesTable != null)
                    {
                        // _data is replaced by the unpacked array. Later size checks and
                        // reallocation start from that array.
                        _data = decompressedBytesTable;
                        _currentSize = _dataSize = decompressedBytesTable.Length;
                    }
                    CreateObjMsgToProcess();
                }
            }
        }

        #endregion

        #region private methods

        /// <summary>
        /// Kopiowanie odebranej klasy komunikatu
        /// </summary>
        /// <param name="receivedData">Obiekt odebranym danymi od serwera</param>
        private void CopyMsgData(ref BufferManager receiveData)
        {
            // Copies as many bytes as are available, up to the target size, and advances the given
            // counter.
            receiveData.CopyData(_data, ref _currentSize, _dataSize);
        }

        /// <summary>
        /// Kopiowanie odebranych nagłówków komunikatu
        /// </summary>
        /// <param name="receivedData">Obiekt odebranym danymi od serwera</param>
        private void CopyHeaderData(ref BufferManager receiveData)
        {
            receiveData.CopyData(_header, ref _headerSize, GetDeclaredHeaderSize());
        }

        /// <summary>
        /// Kopiowanie odebranej klasy komunikatu
        /// </summary>
        /// <param name="receivedData">Obiekt z danymi odebranymi od serwera</param>
        private void CopyClassData(ref BufferManager receiveData)
        {
            receiveData.CopyData(_classBuffer, ref _classSize, _classBuffer.Length);
        }

        /// <summary>
        /// Kopiowanie odebranej typu komunikatu
        /// </summary>
        /// <param name="receivedData">Obiekt z danymi odebranymi od serwera</param>
        private void CopyTypeData(ref BufferManager receiveData)
        {
            receiveData.CopyData(_type, ref _typeSize, _declaredTypeSize);
        }

        /// <summary>
        /// Pobranie typu wiadomości
        /// </summary>
        /// <returns>W postaci wartości liczbowej</returns>
        protected int GetMessageType()
        {
            // Type is 2 bytes, low byte first. For example, bytes 'H','0' (0x48, 0x30) give
            // 0x3048.
            return _type[0] | (int)_type[1] << 8;
        }

        #endregion

        #region methods used for manipulation of the receiving received messages queue

        /// <summary>
        /// Metoda uruchamiana przez wątek tła, przetwarza kolejkę wiadomości otrzymywanych z serwera
        /// </summary>
        /// <param name="obj">Obiekt przekazywany do wątku</param>
        private void ProcessMessage(object obj)
        {
            BufferManager bufferManager = new BufferManager();

            while (true)
            {
                try
                {
                    //zatrzymywanie (jeżeli trzeba) w razie potrzeby
                    if (_stopAsSoonAssPossible)
                    {
                        break;
                    }
                    //oczekiwanie na pojawienie się wiadomości
                    if (GetMessage(ref bufferManager))
                    {
                        if (_stopAsSoonAssPossible)
                        {
                            break;
                        }

                        ParseMessage(ref bufferManager);
                    }
                    else
                    {
                        // With a normal stop (_run false but not stop-as-soon-as-possible), the
                        // queue is emptied first; the loop exits only once it is empty.
                        if (!_run)
                        {
                            break;
                        }
                        // Woken by AddMessage or StopWorkingThread. The 2-second timeout is a
                        // fallback so the flags are checked even without a signal.
                        _processDataEvent.WaitOne(2000);
                    }
                }
                catch (System.Exception)
                {
                    ClearBuffers();
                }
            }
        }

        /// <summary>
        /// Pobranie wiadomości z kolejki do przetworzenia
        /// </summary>
        /// <param name="bufferManager">Obiekt do którego zostanie przypisana pobrana wiadomość</param>
        /// <returns>czy pobrano wiadomość</returns>
        private bool GetMessage(ref BufferManager bufferManager)
        {
            lock (_synchObject)
            {
                if (_stopAsSoonAssPossible)
                {
                    return false;
                }
                if (_messageToProcess.Count > 0)
                {
                    bufferManager = _messageToProcess.Dequeue();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Dodanie wiadomości do przetworzenia
        /// </summary>
        /// <param name="data">Tablica bajtów do przetworzenia</param>
        /// <param name="byteCount">Ilość bajtów do przetworzenia</param>
        internal void AddMessage(byte[] data, int byteCount)
        {
            lock (_synchObject)
            {
                if (!_stopAsSoonAssPossible)
                {
                    _messageToProcess.Enqueue(new BufferManager(data, byteCount));
                }
            }
            // Set outside the lock. A signal that arrives while nothing is waiting stays set for
            // the next WaitOne, because the event auto-resets.
            _processDataEvent.Set();
        }

        /// <summary>
        /// Start wątku przetwarzania
        /// </summary>
        public void StartWorkingThread()
        {
            lock(_synchObject)
            {
                // A second start while the thread is running does nothing. The flags change under
                // the lock so that start and stop cannot interleave.
                if(_run)
                {
                    return;
                }
                _stopAsSoonAssPossible = false;
                _run = true;
            }
            _cancellationWorkingThreadTokenSource = new CancellationTokenSource();
            _runningTask = Task.Factory.StartNew(ProcessMessage, TaskCreationOptions.LongRunning, _cancellationWorkingThreadTokenSource.Token);
        }

        /// <summary>
        /// Zatrzymanie wątku przetwarzania
        /// </summary>
        public void StopWorkingThread(bool stopAsSoonAssPossible)
        {
            lock (_synchObject)
            {
                if (_run)
                {
                    _run = false;
                    _stopAsSoonAssPossible = stopAsSoonAssPossible;
                }
                else
                {
                    return;
                }
            }
            _processDataEvent.Set();
            // The token is passed only to StartNew, which the loop never reads. Stopping relies on
            // the flags and the event.
            _cancellationWorkingThreadTokenSource.CancelAfter(TimeSpan.FromMilliseconds(100));

            if (_runningTask != null)
            {
                // The wait is limited to 2 seconds. After that the task is forgotten even if it is
                // still running.
                _runningTask.Wait(2000);
                _runningTask = null;
            }

            // Messages not processed before the stop are dropped, also with a normal stop that
            // timed out.
            ClearReceivedMesssages();
        }

        /// <summary>
        /// Pozbywanie się wszystkich wiadomości w kolejce przetwarzania
        /// </summary>
        private void ClearReceivedMesssages()
        {
            //Synchronizacja bo jeżeli wątek przetwarzania nie zdąży zakończyć swoje obliczenia to istnieje możliwość ponownej inicalizacji sieci i odebrania kolejnych wiadomości
            lock (_synchObject)
            {
                _messageToProcess.Clear();
            }
        }
        /// <summary>
        /// Zatrzymanie wątku oraz czyszczenie kolejki
        /// </summary>
        public void Dispose()
        {
            StopWorkingThread(true);
            if (_processDataEvent != null)
            {
                _processDataEvent.Dispose();
            }
        }

        #endregion

        #region ReceiveProcess state methods

        /// <summary>
        /// Sprawdzenie czy wszystkie potrzebne dane od serwera już odebrano
        /// </summary>
        /// <returns>czy odebrano wszystkie potrzebne dane</returns>
        private bool ReceivedClass()
        {
            return _classSize == _classBuffer.Length;
        }

        /// <summary>
        /// Throws if no valid class has been read yet, for example right after ClearBuffers.
        /// </summary>
        private int GetDeclaredHeaderSize()
        {
            switch (_class)
            {
                case _baseClass:
                case _singleCompressed:
                case _manyCompressed:
                case _fileCompressed:
                    return _declaredHeaderSizeSmall;

                case _singleBigCompressed:
                    return _declaredHeaderSizeBig;
                    
                default:
                    throw new InvalidOperationException("Nie odebrano poprawnie klasy wiadomości");
            }
        }

        private bool ReceivedHeader()
        {
            return _headerSize == GetDeclaredHeaderSize();
        }

        private bool IsCompressedMessage()
        {
            switch (_class)
            {
                case _singleCompressed:
                case _manyCompressed:
                case _fileCompressed:
                case _singleBigCompressed:
                    return true;
                default:
                    return false;
            }
        }
        #endregion

        #region private fields and methods related to received messages queue

        /// <summary>
        /// Obiekt służący do synchronizacji
        /// </summary>
        private readonly object _synchObject = new object();

        /// <summary>
        /// Kolejka wiaadomości do przetworzenia
        /// </summary>
        private Queue<BufferManager> _messageToProcess = new Queue<BufferManager>();

        /// <summary>
        /// Obiekt w którym jest trzymane zadanie uruchomiane przez wątek tła przetwarzający odebrane wiadomości
        /// </summary>
        private Task _runningTask;

        /// <summary>
        /// Obiekt za pomocą którego mozna przywołać wątek ze stanu uśpienia, gdy wątek czeka na wiadomości do przetworzenia
        /// </summary>
        private AutoResetEvent _processDataEvent = new AutoResetEvent(false);

        /// <summary>
        /// Obiekt za pomocą którego mozną przerwac wykonanie wątku przetwarzania
        /// </summary>
        private CancellationTokenSource _cancellationWorkingThreadTokenSource;

        /// <summary>
        /// Flaga mówiąca czy wątek ma działać w pętli
        /// </summary>
        private volatile bool _run;

        /// <summary>
        /// Flaga mówiąca czy wątek ma zakończyć działanie jak najszybciej
        /// </summary>
        private volatile bool _stopAsSoonAssPossible;

        #endregion
    }
}
