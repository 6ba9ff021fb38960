/*
 * Defines an event record that Realm stores and Json.NET reads and writes. A plain class beside it
 * has the same members but is not tied to Realm.
 */
using System;
using Newtonsoft.Json;
using Realms;

namespace beldato.Objects
{
    /// <summary>
    /// With OptIn, only members marked JsonProperty are serialized; each member here carries one,
    /// under its own name.
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public class MobileEventsDTO : RealmObject
    {
        /// <summary>
        /// Id is the Realm primary key, so it must be unique among stored events.
        /// </summary>
        [PrimaryKey]
        [JsonProperty("Id")]
        public long Id { get; set; }
        /// <summary>
        /// The indexed members (DateTime, Description and Place) make Realm queries that filter on
        /// them faster.
        /// </summary>
        [Indexed]
        [JsonProperty("DateTime")]
        public DateTimeOffset DateTime { get; set; }
        [JsonProperty("DateTimeEventInserted")]
        public DateTimeOffset? DateTimeEventInserted { get; set; }
        [JsonProperty("Description")]
        [Indexed]
        public string Description { get; set; }
        [Indexed]
        [JsonProperty("Place")]
        public string Place { get; set; }
        [JsonProperty("Price")]
        public string Price { get; set; }
        [JsonProperty("EventStatus")]
        public string EventStatus { get; set; }
        [JsonProperty("BuyTicketUrl")]
        public string BuyTicketUrl { get; set; }
        [JsonProperty("FacebookUrl")]
        public string FacebookUrl { get; set; }
        [JsonProperty("LinkUrl")]
        public string LinkUrl { get; set; }
        [JsonProperty("SearchColumn")]
        public string SearchColumn { get; set; }
    }

    /// <summary>
    /// Same members without Realm attributes, so instances are ordinary objects with no Realm
    /// behind them.
    /// </summary>
    public class MobileEvents
    {
        public long Id { get; set; }
        public DateTimeOffset DateTime { get; set; }
        public DateTimeOffset? DateTimeEventInserted { get; set; }
        public string Description { get; set; }
        public string Place { get; set; }
        public string Price { get; set; }
        public string EventStatus { get; set; }
        public string BuyTicketUrl { get; set; }
        public string FacebookUrl { get; set; }
        public string LinkUrl { get; set; }
        public string SearchColumn { get; set; }
    }
}
