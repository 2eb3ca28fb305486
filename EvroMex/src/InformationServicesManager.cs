/*
 * Caches market comments, session comments, macro and stock calendars and news items from the
 * feed, and forwards them to whichever receiver is subscribed. Each Subscribe method stores its
 * receiver, replays cached data to it, and returns a request to send, or null when the matching
 * request is already running. Comments and both calendar types share one request, while news has
 * its own. Incoming messages pass through the On... methods, which update the caches by status
 * through OnMessage and notify the receiver. The shared request stops and its caches empty only
 * after all four comment and calendar receivers are removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvroMex.MessagesReceived;
using EvroMex.MessagesSend;

namespace EvroMex
{
	internal class InformationServicesManager
	{
		/// <summary>
		/// Holds comments of every publish date: SubscribeComments replays only today's, and
		/// GetArchiveComments serves other days from here.
		/// </summary>
		List<MarketComment> _marketComments = new List<MarketComment>();
		/// <summary>
		/// Dates that have market comments, merged from U23 lists without re-adding held dates, and
		/// kept sorted.
		/// </summary>
		List<DateTime> _availableMarketDates = new List<DateTime>();

		List<SessionComment> _sessionComments = new List<SessionComment>();
		List<DateTime> _availableSessionDates = new List<DateTime>();

		/// <summary>
		/// Per-day calendar cache: the date list last received for that day, and the entries
		/// maintained by OnMessage through NorsavanId.
		/// </summary>
		class CalendarsDayData<Calendar>
		{
			public List<DateTime> AvailableDates = new List<DateTime>(); 
			public List<Calendar> Calendars = new List<Calendar>();
		}
		/// <summary>
		/// Keyed by day with no time part; an entry appears when a day is requested or a date list
		/// for it arrives.
		/// </summary>
		Dictionary<DateTime, CalendarsDayData<MacroCalendar>> _macroCalendars = new Dictionary<DateTime, CalendarsDayData<MacroCalendar>>();
		Dictionary<DateTime, CalendarsDayData<StockCalendar>> _stockCalendars = new Dictionary<DateTime, CalendarsDayData<StockCalendar>>();

		List<PapNews> _papNews = new List<PapNews>();
		/// <summary>
		/// A subscription counts as active only while its receiver is set and the shared request
		/// exists without StopProcess; the comments check looks only at the market receiver.
		/// </summary>
		internal bool IsSubscribeStockCalendar => _stockCalendarReceiver != null && _commentsCalendarsRequest != null && !_commentsCalendarsRequest.StopProcess;
		internal bool IsSubscribeMacroCalendar => _macroCalendarReceiver != null && _commentsCalendarsRequest != null && !_commentsCalendarsRequest.StopProcess;
		internal bool IsSubscribeComments => _marketCommentReceiver != null && _commentsCalendarsRequest != null && !_commentsCalendarsRequest.StopProcess;
		internal bool IsSubscribePap => _papReceiver != null && _papRequest != null && !_papRequest.StopProcess;

		/// <summary>
		/// Leaves the date lists, news, receivers and requests untouched.
		/// </summary>
		internal void Clear()
		{
			_macroCalendars.Clear();
			_stockCalendars.Clear();
			_sessionComments.Clear();
			_marketComments.Clear();
		}
		void ClearCalendarsComments()
		{
			// Tears down only when all four receivers are null, so one remaining subscriber keeps
			// the shared request and caches alive.
			if (!AreSubscribedCommentsOrCalendars())
			{
				if (_commentsCalendarsRequest != null)
				{
					// Dropping the reference lets the next subscribe build a new request instead
					// of getting null.
					_commentsCalendarsRequest.StopProcess = true;
					_commentsCalendarsRequest = null;
				}
				_marketComments.Clear();
				_sessionComments.Clear();
				_availableMarketDates.Clear();
				_availableSessionDates.Clear();
				_macroCalendars.Clear();
				_stockCalendars.Clear();
			}
		}
		CalendarsCommentsRequest _commentsCalendarsRequest = null;

		/// <summary>
		/// Only the first caller gets the request, so it is sent once however many comment and
		/// calendar subscriptions start.
		/// </summary>
		Request StartSubscribeInformationsServices()
		{
			if (_commentsCalendarsRequest != null)
				return null;
			_commentsCalendarsRequest = CalendarsCommentsRequest.GenerateInformationServicesRequest(this);
			return _commentsCalendarsRequest;
		}
		ICommentsReceiver<MarketComment> _marketCommentReceiver = null;
		ICommentsReceiver<SessionComment> _sessionCommentReceiver = null;

		/// <summary>
		/// With cached comments, the receiver gets today's comments and a copy of the dates; with
		/// no comments but known dates, it gets only the dates.
		/// </summary>
		internal Request SubscribeComments(ICommentsReceiver<MarketComment> marketCommentReceiver, ICommentsReceiver<SessionComment> sessionCommentReceiver)
		{
			_sessionCommentReceiver = sessionCommentReceiver;
			_marketCommentReceiver = marketCommentReceiver;
			if (_marketComments.Count > 0)
				_marketCommentReceiver.OnSubscribe(_marketComments.Where(c => c.PublishDate.Date == DateTime.Today).ToList(), new List<DateTime>(_availableMarketDates));
			else if (_availableMarketDates.Count > 0)
				_marketCommentReceiver.OnAvaliableDatesChange(new List<DateTime>(_availableMarketDates));
			if (_sessionComments.Count > 0)
				_sessionCommentReceiver.OnSubscribe(_sessionComments.Where(c => c.PublishDate.Date == DateTime.Today).ToList(), new List<DateTime>(_availableSessionDates));
			else if (_availableSessionDates.Count > 0)
				_sessionCommentReceiver.OnAvaliableDatesChange(new List<DateTime>(_availableSessionDates));
			return StartSubscribeInformationsServices();
		}

		/// <summary>
		/// Serves each requested kind for that day from cache when any exist and clears its flag; a
		/// kind with no receiver keeps its flag. The tuple holds the search still needed for each
		/// kind, session first, or null. Example: market cached, session not, gives (session
		/// search, null).
		/// </summary>
		internal Tuple<Request, Request> GetArchiveComments(bool marketComments, bool sessionComments, bool commentAfterSesssion, DateTime commentDate)
		{
			var commentArhcive = commentDate.Date;
			if (marketComments && _marketCommentReceiver != null)
			{
				var comments = _marketComments.Where(sc => sc.PublishDate.Date == commentArhcive);
				if (comments.Count() > 0)
				{
					_marketCommentReceiver.OnArchiveComment(comments.ToList());
					marketComments = false;
				}
			}
			if (sessionComments && _sessionCommentReceiver != null)
			{
				var comments = _sessionComments.Where(sc => sc.PublishDate.Date == commentArhcive);
				if (comments.Count() > 0)
				{
					_sessionCommentReceiver.OnArchiveComment(comments.ToList());
					sessionComments = false;
				}
			}
			return new Tuple<Request, Request>(
				sessionComments ? SearchInformationServices.MarketSessionCommentSearchRequest(commentAfterSesssion, commentArhcive, this) : null ,
				marketComments ? SearchInformationServices.MarketCommentSearchRequest(commentArhcive, this) : null);
		}
		/// <summary>
		/// Replays a cached day to the receiver, returning the shared request for today and null
		/// for other days. An uncached day first gets an empty entry, so calendars arriving for it
		/// are kept, then returns the shared request for today or the search request otherwise.
		/// </summary>
		Request ProcessCalendarRequest<T>(ICalendarReceiver<T> receiver, DateTime calendarDate, Dictionary<DateTime, CalendarsDayData<T>> allCalendars, Func<Request> searchRequestCreator)
		{
			CalendarsDayData<T> calendarDay;
			if (allCalendars.TryGetValue(calendarDate, out calendarDay))
			{
				receiver.OnSubscribe(new List<DateTime>(calendarDay.AvailableDates), new List<T>(calendarDay.Calendars));
				if (calendarDate != DateTime.Today)
					return null;
			}
			else
				allCalendars.Add(calendarDate, new CalendarsDayData<T> { });
			return calendarDate == DateTime.Today ? StartSubscribeInformationsServices() : searchRequestCreator();
		}
		ICalendarReceiver<MacroCalendar> _macroCalendarReceiver = null;

		internal Request SubscribeMacroCalendat(ICalendarReceiver<MacroCalendar> receiver, DateTime date)
		{
			_macroCalendarReceiver = receiver;
			// Only the date part is used, so any time of day maps to the same cache entry.
			var macroDate = date.Date;
			return ProcessCalendarRequest(_macroCalendarReceiver, macroDate, _macroCalendars, 
				() => SearchInformationServices.MacroCalendarSearchRequest(macroDate, this));
		}

		ICalendarReceiver<StockCalendar> _stockCalendarReceiver = null;

		internal Request SubscribeStockCalendar(ICalendarReceiver<StockCalendar> receiver, DateTime date)
		{
			_stockCalendarReceiver = receiver;
			var stockDate = date.Date;
			return ProcessCalendarRequest(_stockCalendarReceiver, stockDate, _stockCalendars,
				() => SearchInformationServices.StockCalendarSearchRequest(stockDate, this));
		}

		internal void StopSubscribeComments()
		{
			// Receivers are cleared before ClearCalendarsComments, which checks all of them to
			// decide on teardown.
			_marketCommentReceiver = null;
			_sessionCommentReceiver = null;
			ClearCalendarsComments();
		}

		internal void StopSubscribeMacroCalendar()
		{
			_macroCalendarReceiver = null;
			ClearCalendarsComments();
		}

		internal void StopSubscribeStockCalendar()
		{
			_stockCalendarReceiver = null;
			ClearCalendarsComments();
		}

		/// <summary>
		/// Returns the item the receiver should see, or null when nothing changed: a Delete or
		/// Update for an unknown id. New and DbExist both act as upserts keyed by NorsavanId. A
		/// Delete returns the incoming message, because the stored one is already removed.
		/// </summary>
		T OnMessage<T>(List<T> messages, T message) where T : InformationServicesMessage
		{
			var status = message.InfoStatus.Value;
			switch (status)
			{
				case InfoStatus.InfoStatusValue.Delete:
					if (messages.RemoveAll(c => c.NorsavanId == message.NorsavanId) > 0)
						return message;
					return default(T);
				case InfoStatus.InfoStatusValue.New:
				case InfoStatus.InfoStatusValue.DbExist:
					var oldComment = messages.Find(c => c.NorsavanId == message.NorsavanId);
					if (oldComment != null)
					{
						// The cached instance receives the incoming data through Update and is
						// what the receiver gets.
						oldComment.Update(message);
						return oldComment;
					}
					else
					{
						messages.Add(message);
						return message;
					}
				case InfoStatus.InfoStatusValue.Update:
					var comment = messages.Find(c => c.NorsavanId == message.NorsavanId);
					if (comment != null)
						comment.Update(message);
					// Null for an unknown id, because Update, unlike New, never adds an item.
					return comment;
				// Any other status throws out of the On... handler that received the message.
				default: throw new InvalidOperationException("Nieobsługiwany typ: " + message.InfoStatus.ValueToString());
			}
		}

		void OnComment<C>(C comment, List<C> comments, ICommentsReceiver<C> receiver)
			where C : NorsavanComment
		{
			// With no shared request active, comments are neither cached nor forwarded.
			if (_commentsCalendarsRequest == null)
				return;
			var resultComment = OnMessage(comments, comment);
			// Null means a Delete or Update for an unknown id, so nothing is forwarded.
			if (receiver != null && resultComment != null)
				receiver.OnComment(resultComment);
		}

		internal void OnMarketComment(MarketComment comment)
		{
			OnComment(comment, _marketComments, _marketCommentReceiver);
		}

		internal void OnSessionComment(SessionComment comment)
		{
			OnComment(comment, _sessionComments, _sessionCommentReceiver);
		}

		void OnCalendar<Calendar>(Calendar calendar, Dictionary<DateTime, CalendarsDayData<Calendar>> allCalendars, ICalendarReceiver<Calendar> calendarReceiver)
			where Calendar : NorsavanCalendar
		{
			CalendarsDayData<Calendar> calendarDay;
			// Calendars are filed under their publish day; a day without an entry is skipped
			// unless the calendar carries a UserRequestId.
			if (!allCalendars.TryGetValue(calendar.PublishDate.Date, out calendarDay))
			{
				if (calendar.UserRequestId == null)
					return;
				calendarDay = new CalendarsDayData<Calendar>();
				allCalendars.Add(calendar.PublishDate.Date, calendarDay);
			}
			var resultCalendar = OnMessage(calendarDay.Calendars, calendar);
			if (calendarReceiver != null && resultCalendar != null)
				calendarReceiver.OnCalendar(resultCalendar);
		}

		internal void OnMacroCalendar(MacroCalendar macroCalendar)
		{
			OnCalendar(macroCalendar, _macroCalendars, _macroCalendarReceiver);
		}

		internal void OnStockCalendar(StockCalendar stockCalendar)
		{
			OnCalendar(stockCalendar, _stockCalendars, _stockCalendarReceiver);
		}

		/// <summary>
		/// Skips dates already held, re-sorts, and sends the receiver a copy. Example: held {d1,
		/// d3} and incoming {d3, d2} give {d1, d2, d3}.
		/// </summary>
		static void OnInformationServicesAvaliableList<Comment>(NorsavanDataList informationServicesDateList, ICommentsReceiver<Comment> receiver, ref List<DateTime> availableDates)
		{
			// A ref parameter cannot be used inside a lambda, hence the local copy.
			var currentDates = availableDates;
			var newDates = from newDate in informationServicesDateList.DateList
						   where !currentDates.Any(currentDate => currentDate == newDate)
						   select newDate;
			availableDates.AddRange(newDates);
			availableDates.Sort();
			if (receiver != null)
				receiver.OnAvaliableDatesChange(new List<DateTime>(availableDates));
		}

		static void OnInformationServicesAvaliableList<Calendar>(DateTime day, NorsavanDataList informationServicesDateList, Dictionary<DateTime, CalendarsDayData<Calendar>> stockCalendars, ICalendarReceiver<Calendar> receiver)
		{
			CalendarsDayData<Calendar> calendarDay;
			if (!stockCalendars.TryGetValue(day, out calendarDay))
			{
				calendarDay = new CalendarsDayData<Calendar>();
				stockCalendars.Add(day, calendarDay);
			}
			// Replaces the day's dates outright, storing the incoming list itself, while the
			// receiver gets a copy.
			calendarDay.AvailableDates = informationServicesDateList.DateList;
			if (receiver != null)
				receiver.OnAvaliableDatesChange(new List<DateTime>(informationServicesDateList.DateList));
		}

		internal void OnInformationServicesAvaliableList(DateTime day, NorsavanDataList informationServicesDateList)
		{
			// U23 and U24 merge into the flat comment date lists; U25 and U26 are stored under the
			// given day; other types are ignored.
			switch (informationServicesDateList.MsgType)
			{
				case NorsavanDataList.MessagesType.U23:
					OnInformationServicesAvaliableList(informationServicesDateList, _marketCommentReceiver, ref _availableMarketDates);
					break;
				case NorsavanDataList.MessagesType.U24:
					OnInformationServicesAvaliableList(informationServicesDateList, _sessionCommentReceiver, ref _availableSessionDates);
					break;
				case NorsavanDataList.MessagesType.U25:
					OnInformationServicesAvaliableList(day, informationServicesDateList, _macroCalendars, _macroCalendarReceiver);
					break;
				case NorsavanDataList.MessagesType.U26:
					OnInformationServicesAvaliableList(day, informationServicesDateList, _stockCalendars, _stockCalendarReceiver);
					break;
			}
		}
		PapRequest _papRequest = null;

		Request StartSubscribePap()
		{
			if (_papRequest != null)
				return null;
			_papRequest = PapRequest.GeneratePapRequest(this);
			return _papRequest;
		}
		IPapReceiver _papReceiver = null;

		/// <summary>
		/// Replays a copy of cached news, then returns the request, or null when it is already
		/// running.
		/// </summary>
		internal Request SubscribePap(IPapReceiver papReceiver)
		{
			_papReceiver = papReceiver;
			if(_papNews.Count > 0)
				_papReceiver.OnSubscribe(new List<PapNews>(_papNews));
			return StartSubscribePap();
		}

		internal void StopSubscribePap()
		{
			// With one news receiver, stopping always ends the request and empties the cache.
			_papReceiver = null;
			if (_papRequest != null)
			{
				_papRequest.StopProcess = true;
				_papRequest = null;
			}
			_papNews.Clear();
		}

		internal void OnPapNews(PapNews papNews)
		{
			// A known id replaces the stored item, and an unknown one is cached only if dated
			// today; the receiver sees every item either way.
			int index = _papNews.FindIndex(ps => ps.NorsavanId == papNews.NorsavanId);
			if (index >= 0)
				_papNews[index] = papNews;
			else if (papNews.PapDateTime.Date == DateTime.Today)
				_papNews.Add(papNews);
			if (_papReceiver != null)
				_papReceiver.OnPapNews(papNews);
		}
		bool AreSubscribedCommentsOrCalendars()
		{
			return _marketCommentReceiver != null ||
				_sessionCommentReceiver != null ||
				_macroCalendarReceiver != null ||
				_stockCalendarReceiver != null;
		}
	}
}
