using System.Collections.Generic;
using Sitana.Framework;
using Sitana.Framework.Ui.Core;

namespace ElteVex.Enums
{
    /// <summary>
    /// Maps the exchange's trading-phase codes to SymbolStatus values.
    /// </summary>
    public static class SymbolStatusHelper
    {
        private static readonly Dictionary<string, SymbolStatus> _statusTranslator;

        /// <summary>
        /// Lookup is exact and case-sensitive. Unmapped codes give Unknow, and a null status makes
        /// TryGetValue throw ArgumentNullException.
        /// </summary>
        public static SymbolStatus TranslateStatus(string status)
        {
            SymbolStatus translatedStatus;
            if (_statusTranslator.TryGetValue(status, out translatedStatus))
            {
                return translatedStatus;
            }
            return SymbolStatus.Unknow;
        }


        /// <summary>
        /// The status that marks the end of a session is kept here, so callers do not hard-code
        /// AfterSession.
        /// </summary>
        public static SymbolStatus GetEndSessionStatus()
        {
            return SymbolStatus.AfterSession;
        }

        /// <summary>
        /// The static constructor fills the table before the first TranslateStatus call, so the
        /// table is never null while in use.
        /// </summary>
        static SymbolStatusHelper()
        {
            // Several codes share a status: "2" and "2P" both give Balancing, "3" and "3D" give
            // Suspended, and "I" and "4" give TradingResumption. Keys must be unique, or the
            // initializer throws at type load.
            _statusTranslator = new Dictionary<string, SymbolStatus>()
            {
                // @"C": pre-sesja.jest takie coś w systemu była to faza, w której instrument nie był jeszcze 
                //       dostępny na giełdzie w  celu zestawiania transakcji, pozawala natomiast zestawić 
                //       planowane sesje oczami klienta [alternatywnie od 03.10.2016 r. giełda nie stosuje tego typu faz, 
                //       phz Sesja nie jest wysyłna]
                {@"C", SymbolStatus.MorningMonitoring},
                // @"P": Zwykła przed-sesyja do której wysyłany jest też bid i ask
                {@"P", SymbolStatus.BeforeOpen},
                // @"O": Sesja ciągła, dostępna dla wszystkich instrumentów
                {@"O", SymbolStatus.Open},
                // @"T": tzw. Faza przejściowa.
                {@"T", SymbolStatus.IntermediateStatus},
                // @"E": Faza na wprowadzenie zleceń
                {@"E", SymbolStatus.InterventionMaker},
                {@"S", SymbolStatus.Session},
                // @"R": Faza wyznaczenia rozstrzygnięcia.
                {@"R", SymbolStatus.PlayOff},
                // @"N": Faza normalna sesja kiedyś po zakończeniu dnia handlowego w końcowej fazie sesji 
                {@"N", SymbolStatus.BasicMonitoring},
                // @"F": wieczorne dogrywki polegające na ponownym w otwarciu i zamknięciu fazy C i R

                {@"F", SymbolStatus.EveningMonitoring},
                // @"I": Faza służąca odnowieniu notowania papieru po zawieszeniu od momentu wystąpienia zdarzenia 
                //       skutkującego zawieszeniem do jej faktycznego wznowienia - Klient nie ma dostępu.
                {@"I", SymbolStatus.TradingResumption},
                // @"Z": Fa zamknięta system zamknięty po zakończeniu dnia handlowego ustaje sz
                //       rozsyłanie danych wejściowych, transakcji i historycznych
                {@"Z", SymbolStatus.SystemClosed},
                // @"1": po sesji ciągłej nowe tabele kursów, poniżej najlepszych dostępnych obowiązujących
                {@"1", SymbolStatus.AfterSession},
                // @"2": ustalona fixingiem rodzina rozliczeń ale bez transakcji
                //       starsze sesje rozliczeniowe nie dysponowały tym statusem
                {@"2", SymbolStatus.Balancing},
                {@"2P", SymbolStatus.Balancing},
                {@"2H", SymbolStatus.GBalansing}, // ustalona fixingiem rodzina rozliczeń gieldowych
                {@"2B", SymbolStatus.DBalansing}, // ustalona fixingiem rodzina rozliczeń drugiego rynku
                // @"3": rodzina zawieszeń / wstrzymań w funkcjonowaniu rodziny rozliczeń 
                //       starsze sesji fixingowych nie wysyłały takiego statysu
                {@"3", SymbolStatus.Suspended},
                //3D – zawieszenie rozliczeń, które może w nowym rozliczeniu wejć 
                {@"3D", SymbolStatus.Suspended},
                //3Z – zawieszenie rozliczeń, i  nie wejdzie w nowym rozliczeniu (wycofywany z booku) 
                {@"3Z", SymbolStatus.OSuspended},
                // @"4": ustalona fixingiem rodzina wznowiona 
                //       starsze sesji fixingowe wznownianie rozliczeń były oznaczone jako Af
                {@"4", SymbolStatus.TradingResumption},

                
                // @"A": Przed-zamknięcie. Następuje kilka minut przed końcem sesji. Instrument nie jest dostępny, 
                //      ale dostępna jest tablica ofért po  przedziałach czasowych powyżej wyjściowego ceny
                {@"A", SymbolStatus.BeforeClosing},
                // @"B": Zamknięcie. Informuje o ostatecznym stanie 
                {@"B", SymbolStatus.Close},
            };
        }
    }
}
