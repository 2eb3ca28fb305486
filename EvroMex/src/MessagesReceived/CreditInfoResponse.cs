/*
 * Reads a credit-information reply one tag at a time and then hands the finished message to
 * MessageProcessor.OnCreditInfo. Account-wide totals are stored directly on the message.
 * Per-credit values and draw dates are collected in lists. Each list must be created by its group
 * tag before entries arrive. Each per-credit tag then fills the most recently added CreditInfo, so
 * tag order in the stream decides which credit a value belongs to.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EvroMex.MessagesReceived
{
    /// <summary>
    /// Reply on CreditInformationRequest. Contains Customer credit informations.
    /// </summary>
    public class CreditInfoResponse : Answer
    {
        /// <summary>
        /// Original request Id token.
        /// </summary>
        public RequestId UserRequestId { get; private set; }
        /// <summary>
        /// Account number.
        /// </summary>
        public string AccountNumber { get; private set; }
        /// <summary>
        /// Credit limit on all credits.
        /// </summary>
        public double? NorsavanAllCreditLimit { get; private set;}
        /// <summary>
        /// Credit loss on all credits.
        /// </summary>
        public double? NorsavanAllCreditDepth { get; private set; }
        /// <summary>
        /// Maximum on draw.
        /// </summary>
        public double? NorsavanMaxDraw { get; private set; }
        /// <summary>
        /// Maximum on paypack.
        /// </summary>
        public double? NorsavanMaxPayback { get; private set; }
        /// <summary>
        /// Level of security.
        /// </summary>
        public double? NorsavanSecurityLevel { get; private set; }
        /// <summary>
        /// Interest on overdraft.
        /// </summary>
        public double? NorsavanInter { get; private set; }
        /// <summary>
        /// Free amount.
        /// </summary>
        public double? NorsavanFreeDraw { get; private set; }
        /// <summary>
        /// Interest on credit.
        /// </summary>
        public double? NorsavanInterests { get; private set; }
        /// <summary>
        /// List of credit informations.
        /// </summary>
        public List<CreditInfo> CreditsInfo { get; private set; }
        /// <summary>
        /// List of draw dates.
        /// </summary>
        public List<DateTime> DrawDates { get; private set; }

		/// <summary>
		/// Creates a new message.
		/// </summary>
		public CreditInfoResponse()
			: base("U5") 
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
			// Each call handles exactly one tag/value pair, and the message keeps no other cursor
			// than the end of its lists. Returning false leaves the tag unclaimed by this class.
			switch (code)
			{
				case FixDefines.TagAccount:
					AccountNumber = value;
					return true;

				case 923:
                    UserRequestId = new RequestId(value);
					return true;

                // Tags 10505 to 10511 always write to the last CreditInfo added by tag 10587. They
                // must therefore follow it: if CreditsInfo is still null, or empty, Last() throws
                // instead of storing the value.
                case 10505:
                    CreditsInfo.Last().NorsavanCreditDateFrom = FixValueParser.ParseDate(value);
                    return true;

                case 10506:
                    CreditsInfo.Last().NorsavanCreditDateTo = FixValueParser.ParseDate(value);
                    return true;

                case 10507:
                    CreditsInfo.Last().NorsavanCreditLimit = FixValueParser.ParseDouble(value);
                    return true;

                case 10508:
                    CreditsInfo.Last().NorsavanCreditLever = FixValueParser.ParseDouble(value);
                    return true;

                case 10509:
                    CreditsInfo.Last().NorsavanCreditBlockade = FixValueParser.ParseDouble(value);
                    return true;

                case 10510:
                    CreditsInfo.Last().NorsavanCreditDepth = FixValueParser.ParseDouble(value);
                    return true;

                case 10511:
                    CreditsInfo.Last().NorsavanCreditAdmission = FixValueParser.ParseDouble(value);
                    return true;

                // Tags 10512 to 10519 are totals for the whole account. They are assigned directly
                // and do not depend on any list having been opened, so their position in the
                // stream does not matter.
                case 10512:
                    NorsavanAllCreditLimit = FixValueParser.ParseDouble(value);
                    return true;
                
                case 10513:
                    NorsavanAllCreditDepth = FixValueParser.ParseDouble(value);
                    return true;

                case 10514:
                    NorsavanMaxDraw = FixValueParser.ParseDouble(value);
                    return true;

                case 10515:
                    NorsavanMaxPayback = FixValueParser.ParseDouble(value);
                    return true;

                case 10516:
                    NorsavanSecurityLevel = FixValueParser.ParseDouble(value);
                    return true;

                case 10517:
                    NorsavanInter = FixValueParser.ParseDouble(value);
                    return true;

                case 10518:
                    NorsavanFreeDraw = FixValueParser.ParseDouble(value);
                    return true;

                case 10519:
                    NorsavanInterests = FixValueParser.ParseDouble(value);
                    return true;

                // This group tag replaces the list, so it must come before any 10587. If it
                // appears a second time, the credits collected so far are dropped.
                case 10535:
                    CreditsInfo = new List<CreditInfo>();
                    return true;

                // Opens the draw-date group and must precede every 10538. A repeated 10536
                // restarts the list.
                case 10536:
                    DrawDates = new List<DateTime>();
                    return true;

                // Dates are appended in arrival order, so duplicates are kept as separate entries.
                case 10538:
                    DrawDates.Add(FixValueParser.ParseDate(value));
                    return true;

                // Starts a new credit entry that the following per-credit tags fill. For example,
                // the sequence 10535, 10587=A, 10507=100, 10587=B, 10507=50 gives credit A a limit
                // of 100 and credit B a limit of 50.
                case 10587:
                    CreditsInfo.Add(new CreditInfo { CreditNumber = value});
                    return true;

                default:
					return false;
			}
		}

		/// <summary>
		/// Called after all tags are parsed; the whole message object, lists included, is passed on
		/// as is.
		/// </summary>
		internal override void Process()
		{
			MessageProcessor.OnCreditInfo(this);
		}        
    }
}
