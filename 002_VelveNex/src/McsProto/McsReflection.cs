#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace McsProto {

  /// <summary>Holder for reflection information generated from mcs.proto</summary>
  public static partial class McsReflection {

    #region Descriptor
    /// <summary>File descriptor for mcs.proto</summary>
    public static pbr::FileDescriptor Descriptor {
      // The CLR runs the static constructor before this getter's first call, so the field is
      // already assigned here. If building the descriptor threw, every access raises
      // TypeInitializationException instead of returning null.
      get { return descriptor; }
    }
    /// <summary>
    /// Assigned exactly once, by the static constructor, and never written again. All callers
    /// therefore share the same descriptor instance.
    /// </summary>
    private static pbr::FileDescriptor descriptor;

    /// <summary>
    /// The CLR runs a static constructor at most once and makes other threads wait until it
    /// finishes. That is why the descriptor is built here rather than with lazy checks in the
    /// getter. Keeping this in a static constructor also means a malformed descriptor fails at
    /// first use of the class, not later when a message is parsed.
    /// </summary>
    static McsReflection() {
      // The pieces passed to string.Concat are arbitrary cuts of one base64 text, and only the
      // joined whole has to be valid. Convert.FromBase64String throws FormatException if the
      // joined text is malformed or has the wrong padding. Any edit must therefore regenerate the
      // whole string instead of changing a piece by hand.
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat(
            "CgltY3MucHJvdG8SCW1jc19wcm90byJTCg1IZWFydGJlYXRQaW5nEhEKCXN0",
            "cmVhbV9pZBgBIAEoBRIfChdsYXN0X3N0cmVhbV9pZF9yZWNlaXZlZBgCIAEo",
            "BRIOCgZzdGF0dXMYAyABKAMiUgoMSGVhcnRiZWF0QWNrEhEKCXN0cmVhbV9p",
            "ZBgBIAEoBRIfChdsYXN0X3N0cmVhbV9pZF9yZWNlaXZlZBgCIAEoBRIOCgZz",
            "dGF0dXMYAyABKAMiYQoJRXJyb3JJbmZvEgwKBGNvZGUYASACKAUSDwoHbWVz",
            "c2FnZRgCIAEoCRIMCgR0eXBlGAMgASgJEicKCWV4dGVuc2lvbhgEIAEoCzIU",
            "Lm1jc19wcm90by5FeHRlbnNpb24iJgoHU2V0dGluZxIMCgRuYW1lGAEgAigJ",
            "Eg0KBXZhbHVlGAIgAigJIkEKDUhlYXJ0YmVhdFN0YXQSCgoCaXAYASACKAkS",
            "DwoHdGltZW91dBgCIAIoCBITCgtpbnRlcnZhbF9tcxgDIAIoBSJHCg9IZWFy",
            "dGJlYXRDb25maWcSEwoLdXBsb2FkX3N0YXQYASABKAgSCgoCaXAYAiABKAkS",
            "EwoLaW50ZXJ2YWxfbXMYAyABKAUi2wIKC0NsaWVudEV2ZW50EikKBHR5cGUY",
            "ASABKA4yGy5tY3NfcHJvdG8uQ2xpZW50RXZlbnQuVHlwZRIfChdudW1iZXJf",
            "ZGlzY2FyZGVkX2V2ZW50cxhkIAEoDRIVCgxuZXR3b3JrX3R5cGUYyAEgASgF",
            "EiMKGnRpbWVfY29ubmVjdGlvbl9zdGFydGVkX21zGMoBIAEoBBIhChh0aW1l",
            "X2Nvbm5lY3Rpb25fZW5kZWRfbXMYywEgASgEEhMKCmVycm9yX2NvZGUYzAEg",
            "ASgFEicKHnRpbWVfY29ubmVjdGlvbl9lc3RhYmxpc2hlZF9tcxisAiABKAQi",
            "WwoEVHlwZRILCgdVTktOT1dOEAASFAoQRElTQ0FSREVEX0VWRU5UUxABEhUK",
            "EUZBSUxFRF9DT05ORUNUSU9OEAISGQoVU1VDQ0VTU0ZVTF9DT05ORUNUSU9O",
            "EANKBgjJARDKASL/AwoMTG9naW5SZXF1ZXN0EgoKAmlkGAEgAigJEg4KBmRv",
            "bWFpbhgCIAIoCRIMCgR1c2VyGAMgAigJEhAKCHJlc291cmNlGAQgAigJEhIK",
            "CmF1dGhfdG9rZW4YBSACKAkSEQoJZGV2aWNlX2lkGAYgASgJEhMKC2xhc3Rf",
            "cm1xX2lkGAcgASgDEiMKB3NldHRpbmcYCCADKAsyEi5tY3NfcHJvdG8uU2V0",
            "dGluZxIeChZyZWNlaXZlZF9wZXJzaXN0ZW50X2lkGAogAygJEhoKEmFkYXB0",
            "aXZlX2hlYXJ0YmVhdBgMIAEoCBIwCg5oZWFydGJlYXRfc3RhdBgNIAEoCzIY",
            "Lm1jc19wcm90by5IZWFydGJlYXRTdGF0EhAKCHVzZV9ybXEyGA4gASgIEhIK",
            "CmFjY291bnRfaWQYDyABKAMSOQoMYXV0aF9zZXJ2aWNlGBAgASgOMiMubWNz",
            "X3Byb3RvLkxvZ2luUmVxdWVzdC5BdXRoU2VydmljZRIUCgxuZXR3b3JrX3R5",
            "cGUYESABKAUSDgoGc3RhdHVzGBIgASgDEiwKDGNsaWVudF9ldmVudBgWIAMo",
            "CzIWLm1jc19wcm90by5DbGllbnRFdmVudCIdCgtBdXRoU2VydmljZRIOCgpB",
            "TkRST0lEX0lEEAJKBAgTEBRKBAgUEBVKBAgVEBYi9gEKDUxvZ2luUmVzcG9u",
            "c2USCgoCaWQYASACKAkSCwoDamlkGAIgASgJEiMKBWVycm9yGAMgASgLMhQu",
            "bWNzX3Byb3RvLkVycm9ySW5mbxIjCgdzZXR0aW5nGAQgAygLMhIubWNzX3By",
            "b3RvLlNldHRpbmcSEQoJc3RyZWFtX2lkGAUgASgFEh8KF2xhc3Rfc3RyZWFt",
            "X2lkX3JlY2VpdmVkGAYgASgFEjQKEGhlYXJ0YmVhdF9jb25maWcYByABKAsy",
            "Gi5tY3NfcHJvdG8uSGVhcnRiZWF0Q29uZmlnEhgKEHNlcnZlcl90aW1lc3Rh",
            "bXAYCCABKAMiLwoRU3RyZWFtRXJyb3JTdGFuemESDAoEdHlwZRgBIAIoCRIM",
            "CgR0ZXh0GAIgASgJIgcKBUNsb3NlIiUKCUV4dGVuc2lvbhIKCgJpZBgBIAIo",
            "BRIMCgRkYXRhGAIgAigMIt0CCghJcVN0YW56YRIOCgZybXFfaWQYASABKAMS",
            "KAoEdHlwZRgCIAIoDjIaLm1jc19wcm90by5JcVN0YW56YS5JcVR5cGUSCgoC",
            "aWQYAyACKAkSDAoEZnJvbRgEIAEoCRIKCgJ0bxgFIAEoCRIjCgVlcnJvchgG",
            "IAEoCzIULm1jc19wcm90by5FcnJvckluZm8SJwoJZXh0ZW5zaW9uGAcgASgL",
            "MhQubWNzX3Byb3RvLkV4dGVuc2lvbhIVCg1wZXJzaXN0ZW50X2lkGAggASgJ",
            "EhEKCXN0cmVhbV9pZBgJIAEoBRIfChdsYXN0X3N0cmVhbV9pZF9yZWNlaXZl",
            "ZBgKIAEoBRISCgphY2NvdW50X2lkGAsgASgDEg4KBnN0YXR1cxgMIAEoAyI0",
            "CgZJcVR5cGUSBwoDR0VUEAASBwoDU0VUEAESCgoGUkVTVUxUEAISDAoISVFf",
            "RVJST1IQAyIlCgdBcHBEYXRhEgsKA2tleRgBIAIoCRINCgV2YWx1ZRgCIAIo",
            "CSL0AgoRRGF0YU1lc3NhZ2VTdGFuemESCgoCaWQYAiABKAkSDAoEZnJvbRgD",
            "IAIoCRIKCgJ0bxgEIAEoCRIQCghjYXRlZ29yeRgFIAIoCRINCgV0b2tlbhgG",
            "IAEoCRIkCghhcHBfZGF0YRgHIAMoCzISLm1jc19wcm90by5BcHBEYXRhEhsK",
            "E2Zyb21fdHJ1c3RlZF9zZXJ2ZXIYCCABKAgSFQoNcGVyc2lzdGVudF9pZBgJ",
            "IAEoCRIRCglzdHJlYW1faWQYCiABKAUSHwoXbGFzdF9zdHJlYW1faWRfcmVj",
            "ZWl2ZWQYCyABKAUSDgoGcmVnX2lkGA0gASgJEhYKDmRldmljZV91c2VyX2lk",
            "GBAgASgDEgsKA3R0bBgRIAEoBRIMCgRzZW50GBIgASgDEg4KBnF1ZXVlZBgT",
            "IAEoBRIOCgZzdGF0dXMYFCABKAMSEAoIcmF3X2RhdGEYFSABKAwSFQoNaW1t",
            "ZWRpYXRlX2FjaxgYIAEoCCILCglTdHJlYW1BY2siGgoMU2VsZWN0aXZlQWNr",
            "EgoKAmlkGAEgAygJQgJIAw=="));
      descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
          new pbr::FileDescriptor[] { },
          new pbr::GeneratedClrTypeInfo(null, null, new pbr::GeneratedClrTypeInfo[] {
            new pbr::GeneratedClrTypeInfo(typeof(global::McsProto.HeartbeatPing), global::McsProto.HeartbeatPing.Parser, new[]{ "StreamId", "LastStreamIdReceived", "Status" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::McsProto.HeartbeatAck), global::McsProto.HeartbeatAck.Parser, new[]{ "StreamId", "LastStreamIdReceived", "Status" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::McsProto.ErrorInfo), global::McsProto.ErrorInfo.Parser, new[]{ "Code", "Message", "Type", "Extension" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::McsProto.Setting), global::McsProto.Setting.Parser, new[]{ "Name", "Value" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::McsProto.HeartbeatStat), global::McsProto.HeartbeatStat.Parser, new[]{ "Ip", "Timeout", "IntervalMs" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::McsProto.HeartbeatConfig), global::McsProto.HeartbeatConfig.Parser, new[]{ "UploadStat", "Ip", "IntervalMs" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::McsProto.ClientEvent), global::McsProto.ClientEvent.Parser, new[]{ "Type", "NumberDiscardedEvents", "NetworkType", "TimeConnectionStartedMs", "TimeConnectionEndedMs", "ErrorCode", "TimeConnectionEstablishedMs" }, null, new[]{ typeof(global::McsProto.ClientEvent.Types.Type) }, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::McsProto.LoginRequest), global::McsProto.LoginRequest.Parser, new[]{ "Id", "Domain", "User", "Resource", "AuthToken", "DeviceId", "LastRmqId", "Setting", "ReceivedPersistentId", "AdaptiveHeartbeat", "HeartbeatStat", "UseRmq2", "AccountId", "AuthService", "NetworkType", "Status", "ClientEvent" }, null, new[]{ typeof(global::McsProto.LoginRequest.Types.AuthService) }, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::McsProto.LoginResponse), global::McsProto.LoginResponse.Parser, new[]{ "Id", "Jid", "Error", "Setting", "StreamId", "LastStreamIdReceived", "HeartbeatConfig", "ServerTimestamp" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::McsProto.StreamErrorStanza), global::McsProto.StreamErrorStanza.Parser, new[]{ "Type", "Text" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::McsProto.Close), global::McsProto.Close.Parser, null, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::McsProto.Extension), global::McsProto.Extension.Parser, new[]{ "Id", "Data" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::McsProto.IqStanza), global::McsProto.IqStanza.Parser, new[]{ "RmqId", "Type", "Id", "From", "To", "Error", "Extension", "PersistentId", "StreamId", "LastStreamIdReceived", "AccountId", "Status" }, null, new[]{ typeof(global::McsProto.IqStanza.Types.IqType) }, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::McsProto.AppData), global::McsProto.AppData.Parser, new[]{ "Key", "Value" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::McsProto.DataMessageStanza), global::McsProto.DataMessageStanza.Parser, new[]{ "Id", "From", "To", "Category", "Token", "AppData", "FromTrustedServer", "PersistentId", "StreamId", "LastStreamIdReceived", "RegId", "DeviceUserId", "Ttl", "Sent", "Queued", "Status", "RawData", "ImmediateAck" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::McsProto.StreamAck), global::McsProto.StreamAck.Parser, null, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::McsProto.SelectiveAck), global::McsProto.SelectiveAck.Parser, new[]{ "Id" }, null, null, null, null)
          }));
    }
    #endregion

  }
}

#endregion Designer generated code
