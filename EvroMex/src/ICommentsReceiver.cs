/*
 * Callback contract for a comments feed: a snapshot on subscribe, then single comments, date-list
 * changes and batches of archived comments.
 */
using System;
using System.Collections.Generic;

namespace EvroMex
{
    public interface ICommentsReceiver<Comment>
    {
        void OnSubscribe(List<Comment> comments, List<DateTime> availableDates);

        void OnComment(Comment comment);

        void OnAvaliableDatesChange(List<DateTime> availableDates);

        void OnArchiveComment(List<Comment> comments);
    }
}
