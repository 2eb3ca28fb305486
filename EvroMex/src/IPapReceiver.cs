/*
 * Callback contract for news items: a batch on subscribe, then single items.
 */
using EvroMex.MessagesReceived;
using System.Collections.Generic;

namespace EvroMex
{
    public interface IPapReceiver
    {
        void OnSubscribe(List<PapNews> papNews);

        void OnPapNews(PapNews papNews);
    }
}
