/*
 * Maps field names to the integer tag numbers of FIX tag=value messages, so parsing and building
 * code can switch and compare on named constants instead of raw numbers. Codes below 10000 lie in
 * the FIX standard's own tag range, and codes from 10000 up lie in the range the standard leaves
 * for tags agreed between counterparties. Each value is a const, so it is compiled into every
 * switch or comparison that uses it, as in BrokerAccount.ParseSpecificField, and is matched
 * exactly against the tag number read from the wire.
 */
namespace EvroMex
{
    /// <summary>
    /// Holds only constants. C# rejects duplicate case labels, so two codes with the same value
    /// cannot both be cases in one switch, and a new code must not reuse a number that a handler
    /// already switches on.
    /// </summary>
    internal class FixFieldCode
    {
        /// <summary>
        /// In standard FIX messages tag 1 carries the account identifier.
        /// </summary>
        public const int AccountNumber = 1;
        /// <summary>
        /// Every FIX message starts with tag 8, which holds the protocol version string. Tag 9
        /// follows at once and gives the byte length of the rest of the message up to the checksum
        /// field.
        /// </summary>
        public const int FixVersion = 8;
        public const int BodyLength = 9;
        /// <summary>
        /// Tag 10 ends each message. Its value is the sum of all preceding bytes modulo 256,
        /// written as three digits: a byte sum of 1000 gives 1000 mod 256 = 232, sent as "232", and
        /// a sum of 5 is sent as "005".
        /// </summary>
        public const int CheckSum = 10;
        public const int ClientOrderId = 11;
        public const int Commision = 12;
        public const int CumQty = 14;
        public const int QuoteCurrency = 15;
        public const int ExecutionId = 17;
        public const int SecurityIdSource = 22;
        public const int MarketId = 30;
        public const int LastPx = 31;
        public const int LastQty = 32;
        /// <summary>
        /// Tags whose names begin with No, such as this one, NoPartyIds and
        /// NorsavanNoAccountCurrency, give the number of entries in a repeating group; the group's
        /// fields follow and repeat that many times.
        /// </summary>
        public const int NoLinesOfText = 33;
        /// <summary>
        /// Each side numbers its messages from 1 upward, so a gap in received numbers reveals lost
        /// messages. Tag 43 marks a message resent as a possible duplicate, and tag 45 in a reject
        /// gives the sequence number the reject refers to.
        /// </summary>
        public const int MessageSeqNum = 34;
        public const int MessageType = 35;
        public const int NormetorOrderId = 37;
        public const int OrderQty = 38;
        public const int OrderStatus = 39;
        public const int OrderType = 40;
        public const int OrgTime = 42;
        public const int PossDupFlag = 43;
        public const int OrderPrice = 44;
        public const int RefuseSequenceNumber = 45;
        public const int SecurityId = 48;
        public const int SenderCompId = 49;
        public const int SenderSubID = 50;
        public const int SendingTime = 52;
        public const int OrderSide = 54;
        public const int Symbol = 55;
        public const int TargetCompId = 56;
        public const int Text = 58;
        public const int ValidityOrderType = 59;
        public const int OrderTime = 60;
        public const int Urgency = 61;
        public const int SettlDate = 64;
        public const int TradeDate = 75;
        /// <summary>
        /// Sent on logon; the FIX standard uses 0 here to mean no encryption.
        /// </summary>
        public const int EncryptMethod = 98;
        public const int ActivationLimit = 99;
        public const int CxlRejReason = 102;
        /// <summary>
        /// Sets the heartbeat interval in seconds, agreed at logon. A TestRequest carries tag 112,
        /// and the Heartbeat sent in reply repeats the same value.
        /// </summary>
        public const int HeartBtInt = 108;
        public const int MinQty = 110;
        public const int MaxFloor = 111;
        public const int TestRequestId = 112;
        public const int NetMoney = 118;
        public const int SettlCurrAmt = 119;
        public const int SettlCurrency = 120;
        public const int ExpireTime = 126;
        /// <summary>
        /// On a logon, "Y" asks both sides to restart sequence numbering at 1.
        /// </summary>
        public const int ResetSeqNumFlag = 141;
        public const int Headline = 148;
        public const int ExecutionType = 150;
        public const int LeavesQty = 151;
        public const int SecurityType = 167;
        public const int EffectiveTime = 168;
        public const int SecondaryOrderId = 198;
        public const int PosistionRequestKind = 263;
        public const int MDEntryType = 269;
        public const int MDEntrySize = 271;
        /// <summary>
        /// Tag 347 names the character encoding of the Encoded fields below; each of those data
        /// fields is preceded by its own length tag.
        /// </summary>
        public const int MessageEncoding = 347;
        public const int EncodedTextLength = 354;
        public const int EncodedText = 355;
        public const int EncodedHeadlineLen = 358;
        public const int EncodedHeadline = 359;
        /// <summary>
        /// In a FIX reject, tags 371 and 372 identify the refused tag and message type, so the
        /// sender can match the reject to the message it sent.
        /// </summary>
        public const int ErrorFieldCode = 371;
        public const int RefuseMessageType = 372;
        public const int RefuseClientOrderId = 379;
        public const int RejectReason = 380;
        public const int GrossTradeAmt = 381;
        public const int ExpireDate = 432;
        public const int CxlRejResponseTo = 434;
        /// <summary>
        /// A count tag for a repeating group of party entries, in the same way as NoLinesOfText.
        /// </summary>
        public const int NoPartyIds = 453;
        public const int SymbolShort = 455;
        public const int TestMessageIndicator = 464;
        /// <summary>
        /// Username and password travel as plain tags on logon; tags 1401 to 1404 carry encrypted
        /// forms as length-plus-data pairs instead.
        /// </summary>
        public const int Username = 553;
        public const int Password = 554;
        /// <summary>
        /// Gives the number of legs in a multileg order; the Leg tags repeat once for each leg.
        /// </summary>
        public const int LegsNumber = 555;
        public const int MassStatusRequestId = 584;
        public const int LegSymbol = 600;
        public const int LegSecurityId = 602;
        public const int LegSecurityIdSource = 603;
        public const int LegSide = 624;
        public const int PosType = 703;
        public const int LongQty = 704;
        public const int PositionAmountType = 707;
        public const int PositionAmountValue = 708;
        public const int PosistionRequestId = 710;
        public const int ClearingBusinessDate = 715;
        public const int PositionMaintRapotId = 721;
        public const int PosistionRequestType = 724;
        public const int TotalNumberPosReports = 727;
        public const int SettlPrice = 730;
        public const int TotalNumberReports = 911;
        public const int LastRptRequested = 912;
        public const int UserRequestId = 923;
        public const int SecurityStatus = 965;
        /// <summary>
        /// On a FIXT logon this sets the default application version for the messages of the
        /// session.
        /// </summary>
        public const int DefaultApplVerId = 1137;
        /// <summary>
        /// A length tag comes directly before its data tag. The reader takes the length and then
        /// reads exactly that many bytes as the data value, so the data may contain the field
        /// delimiter. For example, a length of 12 means the next field's value is the following 12
        /// bytes.
        /// </summary>
        public const int EncryptedPasswordLen = 1401;
        public const int EncryptedPassword = 1402;
        public const int EncryptedNewPasswordLen = 1403;
        public const int EncryptedNewPassword = 1404;
        public const int DefaultCstmApplVerId = 1408;
        public const int SessionStatus = 1409;
        /// <summary>
        /// The custom range starts at 10000. BrokerAccount.ParseSpecificField consumes 10002 to
        /// 10007, 10009, 10017 and 10036; it returns false for other account tags such as 10000,
        /// 10001 and 10008.
        /// </summary>
        public const int NorsavanAccounts = 10000;
        public const int NorsavanAccountNo = 10001;
        public const int NorsavanAccountType = 10002;
        public const int NorsavanAccountOwnType = 10003;
        public const int NorsavanAccountDeferredPayment = 10004;
        public const int NorsavanAccountIKE = 10005;
        public const int NorsavanAccountFund = 10006;
        public const int NorsavanAccountCredit = 10007;
        /// <summary>
        /// NorsavanRights may occur several times after this count, and BrokerAccount OR-s each
        /// occurrence into one flag set.
        /// </summary>
        public const int NorsavanRightsCount = 10008;
        public const int NorsavanRights = 10009;
        /// <summary>
        /// Custom length tags follow the same length-then-data pattern, with the length tag one
        /// number below its data tag, as with 10015 and 10016.
        /// </summary>
        public const int NorsavanDeviceLen = 10015;
        public const int NorsavanDevice = 10016;
        /// <summary>
        /// Declared at 10017, between the device tags and the registration tags; BrokerAccount
        /// reads it with FixValueParser.ParseBool, so "Y" or "1" mean true.
        /// </summary>
        public const int NorsavanAccountIntraday = 10017;
        public const int NorsavanRgsFirstNameLen = 10018;
        public const int NorsavanRgsFirstName = 10019;
        public const int NorsavanRgsLastNameLen = 10020;
        public const int NorsavanRgsLastName = 10021;
        public const int NorsavanRgsEmailLen = 10022;
        public const int NorsavanRgsEmail = 10023;
        public const int NorsavanRgsPhoneLen = 10024;
        public const int NorsavanRgsPhone = 10025;
        public const int NorsavanRgsMobilePhoneLen = 10026;
        public const int NorsavanRgsMobilePhone = 10027;
        public const int NorsavanRgsConsents = 10028;
        public const int NorsavanRgsConsentTextLen = 10029;
        public const int NorsavanRgsConsentText = 10030;
        public const int NorsavanRgsConsent = 10031;
        public const int NorsavanAuthType = 10032;
        public const int NorsavanTokenForeignLen = 10033;
        public const int NorsavanTokenForeign = 10034;
        /// <summary>
        /// Counts the currency entries. Each following NorsavanAccountCurrency adds one item to
        /// BrokerAccount.Currencies, and two or more items make the account multicurrency.
        /// </summary>
        public const int NorsavanNoAccountCurrency = 10035;
        public const int NorsavanAccountCurrency = 10036;
        /// <summary>
        /// A second custom block begins at 10500. Its numbers are not contiguous (they skip 10528,
        /// 10549 and 10551, for example), so no code should derive one tag from another by
        /// arithmetic.
        /// </summary>
        public const int NorsavanDeferredPaymentType = 10500;
        public const int NorsavanNewsType = 10501;
        public const int NorsavanNewsId = 10502;
        public const int NorsavanNewsState = 10503;
        public const int NorsavanDefaultTimeInForce = 10504;
        public const int NorsavanCreditDateFrom = 10505;
        public const int NorsavanCreditDateTo = 10506;
        public const int NorsavanCreditLimit = 10507;
        public const int NorsavanCreditLever = 10508;
        public const int NorsavanCreditBlockade = 10509;
        public const int NorsavanCreditDepth = 10510;
        public const int NorsavanCreditAdmission = 10511;
        public const int NorsavanAllCreditLimit = 10512;
        public const int NorsavanAllCreditDepth = 10513;
        public const int NorsavanMaxDraw = 10514;
        public const int NorsavanMaxPayback = 10515;        
        public const int NorsavanSecurityLevel = 10516;
        public const int NorsavanInter = 10517;
        public const int NorsavanFreeDraw = 10518;
        public const int NorsavanInterests = 10519;
        public const int NorsavanTrnansferFreeFunds = 10520;
        public const int NorsavanLegSubType = 10521;
        public const int NorsavanTransferAccountCount = 10522;
        public const int NorsavanTransferBankAccount = 10523;
        public const int NorsavanLegPrice = 10524;
        public const int NorsavanTransferAccountType = 10525;
        public const int NorsavanLegQty = 10526;
        public const int NorsavanTransferAccountCurrency = 10527;
        public const int NorsavanTransferDate = 10529;
        public const int NorsavanTransferOverdueCount = 10530;
        public const int NorsavanTransferOverdueAmount = 10531;
        public const int NorsavanTransferOverdueDate = 10532;
        public const int NorsavanPageRowNumber = 10533;
        public const int NorsavanTransferAmount = 10534;
        public const int NorsavanCreditsGroup = 10535;
        public const int NorsavanCreditsDatesGroup = 10536;
        public const int NorsavanDrawAmount = 10537;
        public const int NorsavanDrawDate = 10538;
        public const int NorsavanSortOrder = 10539;
        public const int NorsavanDateType = 10540;
        public const int NorsavanPageNumber = 10541;
        public const int NorsavanOperationType = 10542;
        public const int NorsavanOperationDate = 10543;
        public const int NorsavanOperationDescriptionLen = 10544;
        public const int NorsavanOperationDescription = 10545;
        public const int NorsavanOperationValue = 10546;
        public const int NorsavanDocId = 10547;
        public const int NorsavanActPriceLeg = 10548;
        public const int NorsavanGrossValue = 10550;
        public const int NorsavanNetValue = 10552;
        public const int NorsavanShiSecNameLen = 10558;
        public const int NorsavanShiSecName = 10559;
        public const int NorsavanTransferOverdueTotalAmount = 10561;
        public const int NorsavanSecInterests = 10564;
        public const int NorsavanTickGrp = 10566;
        public const int NorsavanStartTickPriceRange = 10567;
        public const int NorsavanEndTickPriceRange = 10568;
        public const int NorsavanTickIncrement = 10569;
        public const int NorsavanOrdTypeGrp = 10570;
        public const int NorsavanOrderHistoryProcessState = 10572;
        public const int NorsavanLegOrderType = 10573;
        public const int NorsavanActPrice = 10574;

        public const int NorsavanActCondition = 10575;

        public const int NorsavanActConditionType = 10576;

        public const int NorsavanLegStopPx = 10577;

        public const int NorsavanLegTradeDate = 10578;

        public const int NorsavanLegExpireDate = 10579;

        public const int NorsavanLegTimeInForce = 10580;

        public const int NorsavanTimeInForceGrp = 10581;

        public const int NorsavanTimeGrp = 10582;

        public const int NorsavanTimeType = 10583;

        public const int NorsavanTime = 10584;

        public const int NorsavanTimeInForceType = 10585;
        /// <summary>
        /// In this stretch each data tag is odd and its length tag sits one below it, as with 10586
        /// and 10587, up to 10599.
        /// </summary>
        public const int NorsavanCreditNameLen = 10586;

        public const int NorsavanCreditName = 10587;

        public const int NorsavanTransferAccountOwnerLen = 10588;
           
        public const int NorsavanTransferAccountOwner = 10589;

        public const int NorsavanTransferBankNameLen = 10590;
      
        public const int NorsavanTransferBankName = 10591;
  
        public const int NorsavanTrnBacOwnerLen = 10592;
       
        public const int NorsavanTrnBacOwner = 10593;
  
        public const int NorsavanTransferOverdueDescLen = 10594;
  
        public const int NorsavanTransferOverdueDesc = 10595;
 
        public const int NorsavanOperationDetailsLen = 10596;
       
        public const int NorsavanOperationDetails = 10597;
 
        public const int NorsavanShiOperDescLen = 10598;
      
        public const int NorsavanShiOperDesc = 10599;

        public const int NorsavanAckType = 10600;

        public const int NorsavanAckState = 10601;

        public const int NorsavanDDMType = 10602;

        public const int NorsavanOrderId = 10603;

        public const int NorsavanStartDate = 10604;

        public const int NorsavanEndDate = 10605;
      
        public const int NorsavanActPriceStart = 10606;

        public const int NorsavanTrailQuotation = 10607;
  
        public const int NorsavanDdmOrderType = 10608;

        public const int NorsavanActConditionMin = 10609;

        public const int NorsavanActConditionStep = 10610;

        public const int NorsavanSubOrder = 10611;
   
        public const int NorsavanNotifCategory = 10612;
    
        public const int NorsavanNotificationsGrp = 10613;

        public const int NorsavanNotifNameLen = 10614;

        public const int NorsavanNotifName = 10615;

        public const int NorsavanNotifAccessV = 10616;

        public const int NorsavanNotifAccessB = 10617;

        public const int NorsavanNotifAccessS = 10618;
        /// <summary>
        /// Numbering jumps here from 10618 to 10622.
        /// </summary>
        public const int NorsavanNewsFldName = 10622;

        public const int NorsavanNewsFldValueLen = 10623;
      
        public const int NorsavanNewsFldValue = 10624;

        public const int NorsavanPapTextLen = 10625;
  
        public const int NorsavanPapText = 10626;

        public const int NorsavanNewsAttachContent = 10628;

        public const int NorsavanPapSubjectLen = 10629;

        public const int NorsavanPapSubject = 10630;

        public const int NorsavanPapType = 10632;

        public const int NorsavanParentId = 10633;

        public const int NorsavanInfoStatus = 10634;

        public const int NorsavanInfoPublishDate = 10635;

        /// <summary>
        /// The Info block repeats the length-then-data layout, with each data tag one above its
        /// length tag, from 10636 up to 10665.
        /// </summary>
        public const int NorsavanInfoAuthorLen = 10636;
     
        public const int NorsavanInfoAuthor = 10637;
      
        public const int NorsavanInfoSubjectLen = 10638;
     
        public const int NorsavanInfoSubject = 10639;
       
        public const int NorsavanInfoIntroLen = 10640;
      
        public const int NorsavanInfoIntro = 10641;

        public const int NorsavanInfoTextLen = 10642;

        public const int NorsavanInfoText = 10643;
     
        public const int NorsavanInfoAttachGrp = 10644;

        public const int NorsavanInfoAttachName = 10645;
    
        public const int NorsavanInfoSessionDate = 10646;
   
        public const int NorsavanInfoNextPublishDate = 10647;
    
        public const int NorsavanInfoCountryLen = 10648;
    
        public const int NorsavanInfoCountry = 10649;
   
        public const int NorsavanInfoPeriodLen = 10650;
   
        public const int NorsavanInfoPeriod = 10651;
  
        public const int NorsavanInfoIndexActualLen = 10652;
 
        public const int NorsavanInfoIndexActual = 10653;
   
        public const int NorsavanInfoIndexForecastLen = 10654;

        public const int NorsavanInfoIndexForecast = 10655;
   
        public const int NorsavanInfoIndexPreviousLen = 10656;
    
        public const int NorsavanInfoIndexPrevious = 10657;
  
        public const int NorsavanInfoIndexPreviousRevisionLen = 10658;
      
        public const int NorsavanInfoIndexPreviousRevision = 10659;
    
        public const int NorsavanInfoCompanyLen = 10660;
    
        public const int NorsavanInfoCompany = 10661;
  
        public const int NorsavanInfoTickerLen = 10662;
     
        public const int NorsavanInfoTicker = 10663;
      
        public const int NorsavanInfoMarketLen = 10664;
    
        public const int NorsavanInfoMarket = 10665;
      
        public const int NorsavanInfoTime = 10666;
     
        public const int NorsavanId = 10667;
     
        public const int NorsavanInfoPapAttach = 10668;
       
        public const int NorsavanSearchColumn = 10669;
     
        public const int NorsavanPapDateTime = 10670;
 
        public const int NorsavanNewsAttachType = 10671;
    
        public const int NorsavanNoInfoAttach = 10672;
  
        public const int NorsavanPapNewsDetailsMenuGrp = 10673;

        public const int NorsavanPapNewsDetailsMenuLabelLen = 10674;

        public const int NorsavanPapNewsDetailsMenuLabel = 10675;

        public const int NorsavanPapNewsDetailsMenuContentLen = 10676;

        public const int NorsavanPapNewsDetailsMenuContent = 10677;

        /// <summary>
        /// Counts the data-list entries; each entry is declared as a length tag followed by its
        /// item tag.
        /// </summary>
        public const int NorsavanNoDataList = 10678;

        public const int NorsavanDataListItemLen = 10679;

        public const int NorsavanDataListItem = 10680;

        public const int NorsavanInfoDataImportance = 10681;

        /// <summary>
        /// Numbering skips 10682 and 10683 and resumes here at 10684.
        /// </summary>
        public const int NorsavanInfoSearchTextLen = 10684;
        public const int NorsavanInfoSearchText = 10685;
        public const int NorsavanInfoSearchType = 10686;
        public const int NorsavanInfoMsgType = 10687;
        public const int NorsavanNoInfoIndex = 10688;
        public const int NorsavanInfoIndexPublishDate = 10689;

        public const int NorsavanPapCompanyLen = 10690;

        public const int NorsavanPapCompany = 10691;

        public const int NorsavanPapAccess = 10692;

        public const int NorsavanDataListFlag = 10693;

        public const int NorsavanInfoChartPointUnitLen = 10694;

        public const int NorsavanInfoChartPointUnit = 10695;

        public const int NorsavanInfoChartType = 10696;

        /// <summary>
        /// Counts chart points, each declared with a date tag and a value tag.
        /// </summary>
        public const int NorsavanNoInfoChartPoint = 10697;

        public const int NorsavanInfoChartPointDate = 10698;

        public const int NorsavanInfoChartPointVal = 10699;

        public const int NorsavanInfoIndexActualReference = 10700;

        public const int NorsavanInfoMacroCalendarType = 10701;

        public const int NorsavanOutlookType = 10702;


        public const int NorsavanLegExpireTime = 10703;

        public const int NorsavanCollarLow = 10704;

        public const int NorsavanCollarHigh = 10705;
        public const int NorsavanAppType = 10706;

        public const int NorsavanAppNameLen = 10707;

        public const int NorsavanAppName = 10708;

        public const int NorsavanAppContentLen = 10709;

        public const int NorsavanAppContent = 10710;
        /// <summary>
        /// Counts key/value entries. Each entry is declared as a key tag followed by a
        /// length-prefixed value, so a value can hold any bytes.
        /// </summary>
        public const int NorsavanNoKeyValue = 10711;

        public const int NorsavanKey = 10712;

        public const int NorsavanValueLen = 10713;

        public const int NorsavanValue = 10714;
        /// <summary>
        /// The next code skips 10716.
        /// </summary>
        public const int NorsavanOrdStatus = 10715;                
        public const int NorsavanExchangeShorName = 10717;
        public const int NorsavanCurrencyExchFrom = 10718;
        public const int NorsavanCurrencyExchTo = 10719;
        public const int NorsavanCurrencyExchRate = 10720;

        /// <summary>
        /// The last block skips 10722; NorsavanNoQtn counts the name and value pairs declared after
        /// it.
        /// </summary>
        public const int NorsavanRefPrice =                          10721;
        public const int NorsavanPayment =                           10723;
        public const int NorsavanNoQtn =                             10724;
        public const int NorsavanQtnName =                           10725;
        public const int NorsavanQtnValue =                          10726;
    }    
}
