/*
 * Callback contract for a calendar feed: a snapshot on subscribe, then single calendar items and
 * date-list changes.
 */
using System;
using System.Collections.Generic;

namespace EvroMex
{
    public interface ICalendarReceiver<Calendar>
    {
        void OnSubscribe(List<DateTime> availableDates, List<Calendar> calendars);

        void OnCalendar(Calendar calendar);

        void OnAvaliableDatesChange(List<DateTime> availableDates);
    }
}
