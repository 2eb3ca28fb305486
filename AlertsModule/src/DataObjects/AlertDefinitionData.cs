/*
 * Holds one alert definition as it is exchanged with the cloud service in JSON. Only members
 * marked with JsonProperty are serialized, and the server fields are written only when they are
 * not null; the timestamps and status codes also have private setters. Constructors can give a new
 * definition a fresh UniqueId. CopyFrom moves the alert settings between instances without
 * touching identity, timestamps or status, and Compare checks those same settings for equality.
 */
using AlertsModule.Helpers;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace AlertsModule.DataObjects
{
    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public class AlertDefinitionData
    {
        #region Server
        [JsonProperty(PropertyName = "id", NullValueHandling = NullValueHandling.Ignore)]
        public int? Id { get; set; }

        /// <summary>
        /// Read through JsonUnixDateTimeConverter, so the JSON value is whole seconds since 1970
        /// UTC and the property holds local time. The private setter means only deserialization
        /// fills it.
        /// </summary>
        [JsonProperty(PropertyName = "dt_server_send", NullValueHandling = NullValueHandling.Ignore), JsonConverter(typeof(JsonUnixDateTimeConverter))]
        public DateTime? ServerSend { get; private set; }
        [JsonProperty(PropertyName = "dt_crt", NullValueHandling = NullValueHandling.Ignore), JsonConverter(typeof(JsonUnixDateTimeConverter))]
        public DateTime? ServerRecv { get; private set; }
        [JsonProperty(PropertyName = "dt_server_conf", NullValueHandling = NullValueHandling.Ignore), JsonConverter(typeof(JsonUnixDateTimeConverter))]
        public DateTime? ServerConf { get; private set; }

        #region Status
        /// <summary>
        /// Two status codes filled from the server; nothing here gives their values a meaning.
        /// </summary>
        [JsonProperty(PropertyName = "status", NullValueHandling = NullValueHandling.Ignore)]
        public int? Status { get; private set; }
        [JsonProperty(PropertyName = "status2", NullValueHandling = NullValueHandling.Ignore)]
        public int? Status2 { get; private set; }
        #endregion

        /// <summary>
        /// Ignored when null, like the other server fields. CopyFrom copies it, but Compare leaves
        /// it out and AlertDefinitionDataFactory clears it to null.
        /// </summary>
        [JsonProperty(PropertyName = "instrument", NullValueHandling = NullValueHandling.Ignore)]
        public string SymbolName { get; set; }
        #endregion
        [JsonProperty("uniqueid")]
        public string UniqueId { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("isin")]
        public string Isin { get; set; }

        [JsonProperty("once")]
        public int Once { get; set; }

        [JsonProperty("start_from_side")]
        public virtual StartfromSide Side { get; set; }

        [JsonProperty("buy_item_type")]
        public BuySellItemType BuyItemType { get; set; }
        [JsonProperty("buy_operator")]
        public int BuyOperator { get; set; }
        [JsonProperty("buy_value")]
        public double BuyValue { get; set; }

        [JsonProperty("sell_item_type")]
        public BuySellItemType SellItemType { get; set; }
        [JsonProperty("sell_operator")]
        public int SellOperator { get; set; }
        [JsonProperty("sell_value")]
        public double SellValue { get; set; }

        [JsonProperty("notifications")]
        public NotificationFlag Notifications { get; set; }
        /// <summary>
        /// Leaves UniqueId unset, unlike the public constructor with its default of true.
        /// </summary>
        private AlertDefinitionData() { }

        /// <summary>
        /// With NewGuid true (the default), UniqueId becomes a GUID with its dashes removed and
        /// lowercased, which is 32 hex characters. With false it stays null.
        /// </summary>
        public AlertDefinitionData(bool NewGuid = true)
        {
            if (NewGuid)
            {
                UniqueId = Guid.NewGuid().ToString().Replace("-", "").ToLower();
            }
        }

        /// <summary>
        /// The chained constructor runs first, so NewGuid decides UniqueId. CopyFrom never writes
        /// UniqueId, so it cannot overwrite it.
        /// </summary>
        public AlertDefinitionData(AlertDefinitionData DataFrom, bool NewGuid) : this(NewGuid)
        {
            CopyFrom(DataFrom);
        }

        /// <summary>
        /// Copies Id, SymbolName and every alert setting. UniqueId, the three timestamps and both
        /// status codes keep this instance's values. DataFrom must not be null.
        /// </summary>
        public void CopyFrom(AlertDefinitionData DataFrom)
        {
            Id = DataFrom.Id;
            #region copy
            Name = DataFrom.Name;
            Isin = DataFrom.Isin;
            SymbolName = DataFrom.SymbolName;
            Once = DataFrom.Once;
            Side = DataFrom.Side;
            BuyItemType = DataFrom.BuyItemType;
            BuyOperator = DataFrom.BuyOperator;
            BuyValue = DataFrom.BuyValue;
            SellItemType = DataFrom.SellItemType;
            SellOperator = DataFrom.SellOperator;
            SellValue = DataFrom.SellValue;
            Notifications = DataFrom.Notifications;
            #endregion
        }

        /// <summary>
        /// Shallow copy of every field, including UniqueId, the timestamps and status. Unlike the
        /// copy constructor, the result keeps the same identity.
        /// </summary>
        public AlertDefinitionData Clone()
        {
            return this.MemberwiseClone() as AlertDefinitionData;
        }

        /// <summary>
        /// Returns true only when Id and every alert setting match. UniqueId, SymbolName,
        /// timestamps and status are ignored, so a copy with a new GUID still compares equal.
        /// BuyValue and SellValue are compared exactly as doubles, and null input gives false.
        /// </summary>
        public bool Compare(AlertDefinitionData data)
        {
            if (data == null) { return false; }
            if (!EqualityComparer<int?>.Default.Equals(Id, data.Id)) { return false; }
            if (Name != data.Name) { return false; }
            if (Isin != data.Isin) { return false; }
            if (Once != data.Once) { return false; }
            if (Side != data.Side) { return false; }
            if (BuyItemType != data.BuyItemType) { return false; }
            if (BuyOperator != data.BuyOperator) { return false; }
            if (BuyValue != data.BuyValue) { return false; }
            if (SellItemType != data.SellItemType) { return false; }
            if (SellOperator != data.SellOperator) { return false; }
            if (SellValue != data.SellValue) { return false; }
            if (Notifications != data.Notifications) { return false; }
            return true;
        }
    }
}
