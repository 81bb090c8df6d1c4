/*
 * Models the body of a GA4 Measurement Protocol post. The DataMember names, not the property
 * names, are the keys on the wire. A filled body looks like
 * {"client_id":"…","events":[{"name":"Install","params":{"event_action":"cancel"}}]}. Every member
 * of GAEventParmeter has EmitDefaultValue false, so params carries only the members that were set.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace TraceModule.Model
{
    /// <summary>
    /// Body of a GA4 Measurement Protocol post: who sent it and the events it carries.
    /// </summary>
    [DataContract]
    public class GA
    {
        [DataMember(Name = "client_id")]
        public string WebClientID { get; set; }

        /// <summary>
        /// With EmitDefaultValue false, a null UserID drops user_id from the body instead of
        /// sending null.
        /// </summary>
        [DataMember(Name = "user_id", EmitDefaultValue = false)]
        public string UserID { get; set; }

        /// <summary>
        /// Created empty so callers can add events straight away, as TracingUserAction.CreateGA
        /// does with its single event.
        /// </summary>
        [DataMember(Name = "events")]
        public List<GAEvent> Events { get; set; } = new List<GAEvent>();
    }

    [DataContract]
    public class GAEvent
    {
        /// <summary>
        /// The GA4 event name.
        /// </summary>
        [DataMember(Name = "name")]
        public string EventCategory { get; set; }

        /// <summary>
        /// Serialized as the params object inside the event; a null member here leaves its key out.
        /// </summary>
        [DataMember(Name = "params")]
        public GAEventParmeter Parmeter { get; set; }
    }

    /// <summary>
    /// The event's params; members left null are not sent.
    /// </summary>
    [DataContract]
    public class GAEventParmeter
    {
        /// <summary>
        /// Holds the name of an EventAction member, as TracingUserAction passes action.ToString().
        /// </summary>
        [DataMember(Name = "event_action", EmitDefaultValue = false)]
        public string eventAction { get; set; }

        /// <summary>
        /// Sent as event_label; the property's spelling does not change the key.
        /// </summary>
        [DataMember(Name = "event_label", EmitDefaultValue = false)]
        public string eventLable { get; set; }

        [DataMember(Name = "event_value", EmitDefaultValue = false)]
        public string eventValue { get; set; }

        /// <summary>
        /// Like every parameter below, this stays off the wire while null.
        /// </summary>
        [DataMember(Name = "p_source", EmitDefaultValue = false)]
        public string pSource { get; set; }

        [DataMember(Name = "trace_version", EmitDefaultValue = false)]
        public string traceVersion { get; set; }

        [DataMember(Name = "version", EmitDefaultValue = false)]
        public string version { get; set; }

        [DataMember(Name = "language", EmitDefaultValue = false)]
        public string language { get; set; }

        [DataMember(Name = "app_source", EmitDefaultValue = false)]
        public string appSource { get; set; }

        [DataMember(Name = "system", EmitDefaultValue = false)]
        public string system { get; set; }
    }
}
