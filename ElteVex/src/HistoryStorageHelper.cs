/*
 * Stores per-instrument history data in the user's isolated storage under
 * provider/History/isin_market/date_interval.dat, either as plain text or as an object serialized
 * into a binary XFile, and prunes old files. The path helpers build a directory and a file name,
 * and WriteFile and ReadFile join the two through GetDataFilename, which adds the .dat extension.
 * Each storage operation opens its own store from UserStore and disposes it, and failures come
 * back as a false result or are ignored instead of being thrown. A read that fails after its file
 * was found also deletes that file, and GarbageCollectHistoryFiles removes files whose dated name
 * sorts before a cutoff set for each interval.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using Sitana.Framework.Xml;
using Sitana.Framework.Serialization;
using ElteVex.Provider;

namespace ElteVex
{
    /// <summary>
    /// Klasa pomocnicza niezbędna przy operowaniu danych historycznych. 
    /// Obsługuje sposób kodowania dat dla różnych interwałów.
    /// </summary>
    public static class HistoryStorageHelper
    {
        /// <summary>
        /// Interval codes are written as the last part of each file name and select the retention
        /// period in GetMaxDayCountForInterval.
        /// </summary>
        public const int IntervalTick = 0;
        public const int IntervalMinute = 1;
        /// <summary>
        /// Używane jest przez World/Finance.norsavan?AGT=INFO&INTERVAL=MINUTE10
        /// </summary>
        public const int IntervalMinute10 = 10;
        public const int IntervalHour = 60;
        public const int IntervalEOD = 1440;
        /// <summary>
        /// Patern definiujący format daty zapisywanej i odczytywanej z pliku
        /// </summary>
        public const string DateTimeFilenameFormat = "yyyyMMdd";

        /// <summary>
        /// Rozszerzenie do wszystkich plików
        /// </summary>
        public const string FilenameExtension = ".dat";

        /// <summary>
        /// Separator znaków w nazwie pliku
        /// </summary>
        public const char FilenameSeparator = '_';

        /// <summary>
        /// Nazwa katalogu głównego dla platformy WAS
        /// </summary>
        private const string WASDirectory = "WAS";

        /// <summary>
        /// Nazwa katalogu głównego dla platformy RSQL
        /// </summary>
        private const string RSQLDirectory = "RSQL";

        /// <summary>
        /// EODFilename replaces the date part of a file name when the date is EODDateTime;
        /// HistoryDirectory sits between the provider directory and the instrument directories.
        /// </summary>
        private const string EODFilename = "EOD";
        private const string HistoryDirectory = "History";

        /// <summary>
        /// Each get opens the application's user store anew; every caller wraps it in using, so
        /// each operation releases its own handle.
        /// </summary>
        static IsolatedStorageFile UserStore
        {
            get
            {
                return IsolatedStorageFile.GetUserStoreForApplication();
            }
        }

        /// <summary>
        /// DateTime.MinValue marks end-of-day data: ParseDateFormat writes EOD in place of a date
        /// for it, so an instrument's EOD data share one file per interval.
        /// </summary>
        public static DateTime EODDateTime
        {
            get { return DateTime.MinValue; }
        }

        #region Metody pomocnicze dla katalogów i nazw plików

        /// <summary>
        /// Okresla globalny katalog do zapisu danych historycznych dla instrumentu i rynku
        /// </summary>
        public static string GetDirectoryForHistory (AvailableProviders.ProviderCode code, string isin, Market market)
        {
            // Delegates to the string overload with the market's ShortName, so both overloads give
            // the same path for the same market.
            return HistoryStorageHelper.GetDirectoryForHistory(code, isin, market.ShortName);
        }

        /// <summary>
        /// Okresla globalny katalog do zapisu danych historycznych dla instrumentu i rynku
        /// </summary>
        public static string GetDirectoryForHistory (AvailableProviders.ProviderCode code, string isin, string marketCode)
        {
            // Example: provider Rsql, isin ABC and market code XYZ give RSQL/History/ABC_XYZ,
            // joined with the platform's path separator. Providers other than Rsql and World make
            // GetProviderDirectory throw ArgumentException, and nothing here catches it.
            return Path.Combine(GetProviderDirectory(code), HistoryDirectory, string.Format("{0}{1}{2}", isin, HistoryStorageHelper.FilenameSeparator, marketCode));
        }

        /// <summary>
        /// Okresla nazwę pliku w ramach katalogu dla instrumentu i rynku (bez rozszerzenia).
        /// Nazwa ta nie obejmuje rynku i isin.
        /// </summary>
        public static string GetFilenameForHistory(DateTime date, int interval)
        {
            // Example: EODDateTime with IntervalEOD gives EOD_1440; any other date gives its
            // eight-digit yyyyMMdd form, an underscore and the interval number.
            // GarbageCollectHistoryFiles depends on this layout when it compares names.
            return string.Format("{0}{1}{2}", ParseDateFormat(date), HistoryStorageHelper.FilenameSeparator, interval);
        }

        /// <summary>
        /// Format wyboru daty dla pliku
        /// </summary>
        static  string ParseDateFormat (DateTime date)
        {
            // Only the exact MinValue marker maps to EOD; the format drops the time of day, so
            // every call made for the same day addresses the same file.
            if(date != HistoryStorageHelper.EODDateTime)
            {
                return date.ToString(DateTimeFilenameFormat);
            }
            else
            {
                return HistoryStorageHelper.EODFilename;
            }
        }

        /// <summary>
        /// Zwraca nazwę pliku z odpowiednim rozszerzeniem
        /// </summary>
        static string GetDataFilename(string targetDirectory, string targetFile)
        {
            // targetFile comes without an extension; .dat is appended here, so every reader,
            // writer and deleter computes the same path.
            return Path.Combine(targetDirectory, targetFile + FilenameExtension);
        }

        #endregion

        #region Metody dotyczace plikow danych

        /// <summary>
        /// Zapis danych tekstowych
        /// </summary>
        /// <param name="targetDirectory"></param>
        /// <param name="targetFile"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public static bool WriteFile(string targetDirectory, string targetFile, string data)
        {
            try
            {
                using (IsolatedStorageFile isolatedStorage = HistoryStorageHelper.UserStore)
                {
                    // The instrument directory is created on the first write; FileMode.Create then
                    // truncates any existing file, so each write replaces the whole file instead
                    // of appending to it.
                    if (!isolatedStorage.DirectoryExists(targetDirectory))
                    {
                        isolatedStorage.CreateDirectory(targetDirectory);
                    }

                    using (IsolatedStorageFileStream dataFile = new IsolatedStorageFileStream(GetDataFilename(targetDirectory, targetFile), FileMode.Create, FileAccess.Write, isolatedStorage))
                    {
                        using (StreamWriter writer = new StreamWriter(dataFile))
                        {
                            writer.Write(data);
                        }
                    }
                }
                return true;
            }
            catch (Exception x)
            {
                // Any failure, such as a store that cannot be opened or an I/O error, becomes a
                // false result and the exception goes no further.
                return false;
            }            
        }

        /// <summary>
        /// Zapis danych typu generycznego
        /// </summary>
        public static bool WriteFile(string targetDirectory, string targetFile, object data)
        {
            try
            {
                using (IsolatedStorageFile isolatedStorage = HistoryStorageHelper.UserStore)
                {
                    if (!isolatedStorage.DirectoryExists(targetDirectory))
                    {
                        isolatedStorage.CreateDirectory(targetDirectory);
                    }

                    using (IsolatedStorageFileStream dataFile = new IsolatedStorageFileStream(GetDataFilename(targetDirectory, targetFile), FileMode.Create, FileAccess.Write, isolatedStorage))
                    {
                        // The object is stored under the key Data inside a node named Serializator
                        // of an XFile named after the file, then written in binary form;
                        // ReadFile<T> reads it back by the same key.
                        XFile file = XFile.Create(targetFile);
                        XNode serializatorNode = new XNode(file, "Serializator");
                        file.Nodes.Add(serializatorNode);
                        XSerializer serialize = new XSerializer(serializatorNode);
                        serialize.Serialize("Data", data);
                        file.WriteBinary(dataFile);
                    }
                }
                return true;
            }
            catch (Exception x)
            {
                return false;
            }            
        }

        /// <summary>
        /// Odczyt danych tekstowych
        /// </summary>
        public static bool ReadFile(string targetDirectory, string targetFile, out string data)
        {
            // Declared outside the try so the catch can delete the file that failed to read.
            string filePath=string.Empty;
            try
            {
                using (IsolatedStorageFile isolatedStorage = HistoryStorageHelper.UserStore)
                {
                    filePath = GetDataFilename(targetDirectory, targetFile);
                    // A missing file is an ordinary miss: the result is false with null data, and
                    // nothing is deleted.
                    if (!isolatedStorage.FileExists(filePath))
                    {
                        data = null;
                        return false;
                    }

                    using (IsolatedStorageFileStream dataFile = new IsolatedStorageFileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read, isolatedStorage))
                    {
                        using (StreamReader reader = new StreamReader(dataFile))
                        {
                            data = reader.ReadToEnd();
                            return true;
                        }
                    }
                }
            }
            catch (Exception x)
            {
                data = null;
                // A file that exists but cannot be opened or read is removed, so the next read
                // reports it as missing instead of failing again.
                DeleteFailedFile(filePath);
                return false;
            }            
        }

        /// <summary>
        /// Odczyt danych generycznych
        /// </summary>
        public static bool ReadFile<T>(string targetDirectory, string targetFile, out T data)
            where T : class
        {
            string filePath=string.Empty;
            try
            {
                using (IsolatedStorageFile isolatedStorage = HistoryStorageHelper.UserStore)
                {
                    filePath = GetDataFilename(targetDirectory, targetFile);
                    if (!isolatedStorage.FileExists(filePath))
                    {
                        data = default(T);
                        return false;
                    }

                    using (IsolatedStorageFileStream dataFile = new IsolatedStorageFileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read, isolatedStorage))
                    {
                        // Only files written by the object overload of WriteFile load here; a file
                        // that fails to load or to deserialize into T ends in the catch and is
                        // deleted.
                        XFile file = XFile.LoadBinary(dataFile, targetFile);
                        XSerializer serialize = new XSerializer(file);
                        data = serialize.Deserialize<T>("Data", null);
                        return true;
                    }
                }
            }
            catch (Exception x)
            {
                data = default(T);
                DeleteFailedFile(filePath);
                return false;
            }            
        }
        
        #endregion

        /// <summary>
        /// Prunes both providers in turn; each call has its own try, so a failure while pruning
        /// Rsql does not stop the pass over World.
        /// </summary>
        public static void GarbageCollectHistoryFiles()
        {
            GarbageCollectHistoryFiles(ElteVex.Provider.AvailableProviders.ProviderCode.Rsql);
            GarbageCollectHistoryFiles(ElteVex.Provider.AvailableProviders.ProviderCode.World);
        }

        public static void GarbageCollectHistoryFiles(ElteVex.Provider.AvailableProviders.ProviderCode a_providerCode)
        {
            try
            {
                using (IsolatedStorageFile isolatedStorage = HistoryStorageHelper.UserStore)
                {
                    string historyDir = Path.Combine(GetProviderDirectory(a_providerCode), HistoryDirectory);
                    if (!isolatedStorage.DirectoryExists(historyDir))
                    {
                        return;
                    }

                    // Each subdirectory of History is one isin_market instrument directory;
                    // GetDirectoryNames returns bare names, which are joined back onto historyDir
                    // below.
                    string[] historyFiles = isolatedStorage.GetDirectoryNames(Path.Combine(historyDir, "*"));
                    // IntervalEOD is left out, so end-of-day files are never pruned here.
                    int[] intervalsToSearch = { IntervalTick, IntervalMinute,IntervalMinute10, IntervalHour };


                    for (int i = 0; i < historyFiles.Length; i++)
                    {
                        for (int j = 0; j < intervalsToSearch.Length; j++)
                        {
                            int interval = intervalsToSearch[j];
                            DateTime fromDate;
                            // The cutoff date comes from GetDateFrom with the interval's day count
                            // and today; when it returns false, no file of this interval is
                            // deleted.
                            if (!SubscribeDataTypeAndInterval.GetDateFrom(GetMaxDayCountForInterval(interval), DateTime.Today, out fromDate))
                            {
                                continue;
                            }

                            string histDir = historyFiles[i];
                            // Only names ending in _interval.dat are listed, for example *_10.dat,
                            // so files of other intervals never enter the comparison below.
                            string[] files = isolatedStorage.GetFileNames(Path.Combine(historyDir, histDir, string.Format("*{0}{1}{2}",FilenameSeparator,interval,FilenameExtension)));                            
                            string filePattern = GetFilenameForHistory(fromDate, interval) + FilenameExtension;
                            string[] filesForDelete =
                                Array.FindAll(files, (file) =>
                                                        {
                                                            // Ordinal comparison acts as a date comparison
                                                            // because the date part is a fixed eight-digit
                                                            // yyyyMMdd and the suffix is shared. Example with
                                                            // interval 60: a file from an earlier day has a
                                                            // smaller prefix, sorts below the cutoff name and is
                                                            // deleted, while the cutoff day's own file compares
                                                            // equal and is kept, as are later ones.
                                                            return string.Compare(file, filePattern, StringComparison.Ordinal) < 0;
                                                        });

                            for (int k = 0; k < filesForDelete.Length; k++)
                            {
                                string filePath = Path.Combine(historyDir, histDir, filesForDelete[k]);
                                isolatedStorage.DeleteFile(filePath);
                            }
                        }
                    }
                }
            }
            catch (Exception x)
            {}
        }

        /// <summary>
        /// Best-effort removal used by both ReadFile overloads: a missing file or any error is
        /// ignored.
        /// </summary>
        static void DeleteFailedFile(string filePath)
        {
            try
            {
                using (IsolatedStorageFile isolatedStorage = HistoryStorageHelper.UserStore)
                {
                    if (!isolatedStorage.FileExists(filePath))
                    {
                        return;
                    }

                    isolatedStorage.DeleteFile(filePath);
                }
            }
            catch (Exception x)
            {}
        }

        /// <summary>
        /// Days of history kept per interval: 30 for tick and minute data, 90 for ten-minute data
        /// and 180 for hourly data. For EOD it is the whole number of days from a fixed start date
        /// to today, and any other interval gives 0.
        /// </summary>
        static int GetMaxDayCountForInterval(int interval)
        {
            switch (interval)
            {
                case IntervalTick:
                case IntervalMinute:
                    return 30;
                case IntervalMinute10:
                    return 90;
                case IntervalHour:
                    return 180;
                case IntervalEOD:
                    DateTime longAgo = new DateTime(1990, 1, 1);
                    double totalDays = (DateTime.Today - longAgo).TotalDays;
                    return (int)totalDays;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Maps the provider to its top-level storage directory; any provider other than Rsql and
        /// World throws ArgumentException.
        /// </summary>
        static string GetProviderDirectory(ElteVex.Provider.AvailableProviders.ProviderCode code)
        {
            switch (code)
            {
                case ElteVex.Provider.AvailableProviders.ProviderCode.Rsql:
                  return  RSQLDirectory;

                case ElteVex.Provider.AvailableProviders.ProviderCode.World:
                    return WASDirectory;

                default:
                    throw new ArgumentException("code");
            }
        }
    }
}
