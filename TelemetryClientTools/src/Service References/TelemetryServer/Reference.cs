// Client of the telemetry web service (the service reference "TelemetryServer"):
// the service contract and the data contracts that the client code exchanges with it.
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace TelemetryClientTools.TelemetryServer
{
    [DataContract(Name = "TelemetryData", Namespace = "http://schemas.datacontract.org/2004/07/TelemetryServer")]
    public partial class TelemetryData
    {
        /// <summary>
        /// Each SaveTelemetryData call sends one header together with a batch of events. The
        /// DataContract names and namespace on these classes must match the service's own, or the
        /// serializer will not map the members.
        /// </summary>
        [DataMember] public TeleHeader Header { get; set; }
        [DataMember] public TeleEvent[] Events { get; set; }
    }

    [DataContract(Name = "TeleHeader", Namespace = "http://schemas.datacontract.org/2004/07/TelemetryServer")]
    public partial class TeleHeader
    {
        [DataMember] public string ClientOS { get; set; }
        [DataMember] public int VersionId { get; set; }
        [DataMember] public string UserName { get; set; }
        [DataMember] public string UserIPAddress { get; set; }
        [DataMember] public string MachineName { get; set; }
        /// <summary>
        /// DateTimeOffset keeps the UTC offset with the time, so dates from clients in different
        /// time zones can still be compared.
        /// </summary>
        [DataMember] public DateTimeOffset RecordDate { get; set; }
        /// <summary>
        /// The data contract serializer sends a Dictionary as a list of key/value entries.
        /// </summary>
        [DataMember] public Dictionary<string, string> ExtraData { get; set; }
    }

    [DataContract(Name = "TeleEvent", Namespace = "http://schemas.datacontract.org/2004/07/TelemetryServer")]
    public partial class TeleEvent
    {
        [DataMember] public string EventData { get; set; }
        [DataMember] public DateTimeOffset EventDate { get; set; }
        [DataMember] public string EventType { get; set; }
        [DataMember] public int ThreadId { get; set; }
    }

    [DataContract(Name = "ReturnData", Namespace = "http://schemas.datacontract.org/2004/07/TelemetryServer")]
    public partial class ReturnData
    {
        [DataMember] public bool SavedFlag { get; set; }
        /// <summary>
        /// Both operations return this same type, so what SavedFlag and DetailData mean depends on
        /// which operation was called.
        /// </summary>
        [DataMember] public Dictionary<string, string> DetailData { get; set; }
    }

    /// <summary>
    /// ConfigurationName is the contract name that endpoint entries in the client configuration
    /// refer to.
    /// </summary>
    [ServiceContract(ConfigurationName = "TelemetryServer.ITelemetryListener")]
    public interface ITelemetryListener
    {
        [OperationContract]
        ReturnData SaveTelemetryData(TelemetryData data);

        [OperationContract]
        ReturnData GetLatestVersion(int versionId);
    }

    /// <summary>
    /// Combining the contract with IClientChannel lets one channel object make the service calls
    /// and also be opened, closed or aborted.
    /// </summary>
    public interface ITelemetryListenerChannel : ITelemetryListener, IClientChannel
    {
    }
}
