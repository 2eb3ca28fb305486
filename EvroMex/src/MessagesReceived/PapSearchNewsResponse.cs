using System.Collections.Generic;
using ElteVex;

namespace EvroMex.MessagesReceived
{
    /// <summary>
    /// This record is the answer for SearchPapRequest.
    /// </summary>
    public class PapSearchNewsResponse : Answer
    {
        /// <summary>
        /// Original request Id token.
        /// </summary>
        public RequestId UserRequestId { get; private set; }
        /// <summary>
        /// Total reports match given PAP subject.
        /// </summary>
        public int? TotalNumberReports { get; private set; }
        /// <summary>
        /// Last Report Requested flag.
        /// </summary>
        public bool? LastRptRequested { get; private set; }
        /// <summary>
        /// Receive all reports flag.
        /// </summary>
        public bool ReceiveAllPages { get; private set; }
        /// <summary>
        /// List of reports received by SearchPapRequest.
        /// </summary>
        public List<PapNews> ListPapNews { get; private set; }
        /// <summary>
        /// Contains PAP reports with symplyfied aditional data set.
        /// </summary>
        public PapSearchNewsResponse()
        : base("U21")
        {
        }

		/// <summary>
		/// Parses a message.
		/// </summary>
		/// <param name="code">Tag.</param>
		/// <param name="value">Value.</param>
		/// <returns>True if the message is parsed.</returns>
		protected override bool ParseSpecificField(int code, string value)
		{
			switch (code)
			{
				// A total of zero or less leaves the list null, so any 10667 that follows fails on
				// Add.
				case FixDefines.TagTotNumReports:
					int totNumReports = int.Parse(value);
					TotalNumberReports = totNumReports;
					if (totNumReports > 0)
						ListPapNews = new List<PapNews>(totNumReports);
					return true;

				case FixDefines.TagLastRptRequested:
					LastRptRequested = FixValueParser.ParseBool(value);
					return true;

				case 923:
					UserRequestId = new RequestId(value);
					return true;

				case 10572:
					ReceiveAllPages = FixValueParser.ParseBool(value);
					return true;

				// Each 10667 starts a news item carrying the request id; 923 must come first or
				// UserRequestId is null here.
				case 10667:
					_currentPapNews = new PapNews();
					_currentPapNews.UpdateSpecificField(923, UserRequestId.Value);
                    _currentPapNews.UpdateSpecificField(10667, value);
					ListPapNews.Add(_currentPapNews);
					return true;

				// All other tags go to the current news item; before the first item they are
				// rejected.
				default:
					return _currentPapNews != null && _currentPapNews.UpdateSpecificField(code, value);
			}
		}

		/// <summary>
		/// Clears the cursor before handing the message on.
		/// </summary>
		internal override void Process()
		{
			_currentPapNews = null;
			MessageProcessor.OnPapSearchResponse(this);
		}

		PapNews _currentPapNews;
    }
}
