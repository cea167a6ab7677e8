/*
 * Builds and exposes the protobuf file descriptor for checkin.proto, which covers the settings,
 * check-in request and check-in response messages. The static constructor decodes an embedded
 * serialized descriptor and links it to the descriptor it imports from AndroidCheckinReflection.
 * It also binds each message to its C# type, parser and property names. The first use of the class
 * runs that build, and Descriptor then returns the single resulting instance.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace CheckinProto {

  /// <summary>Holder for reflection information generated from checkin.proto</summary>
  public static class CheckinReflection {
    #region Descriptor
    /// <summary>File descriptor for checkin.proto</summary>
    public static pbr::FileDescriptor Descriptor {
      // The field is assigned once, in the static constructor, so this getter never returns a
      // half-built descriptor.
      get { return descriptor; }
    }

    /// <summary>Parsed form of descriptor for the file checkin.proto</summary>
    static pbr::FileDescriptor descriptor;

    /// <summary>
    /// Reading AndroidCheckinReflection.Descriptor as a dependency runs that class's static
    /// initialization first, so the imported message types already exist when this file is linked.
    /// </summary>
    static CheckinReflection() {
      // The joined chunks form one Base64 string. If it were malformed, FormatException would
      // surface as a TypeInitializationException on any access to this class.
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat(
            "Cg1jaGVja2luLnByb3RvEg1jaGVja2luX3Byb3RvGhVhbmRyb2lkX2NoZWNr",
            "aW4ucHJvdG8iLwoQR3NlcnZpY2VzU2V0dGluZxIMCgRuYW1lGAEgAigMEg0K",
            "BXZhbHVlGAIgAigMIssDChVBbmRyb2lkQ2hlY2tpblJlcXVlc3QSDAoEaW1l",
            "aRgBIAEoCRIMCgRtZWlkGAogASgJEhAKCG1hY19hZGRyGAkgAygJEhUKDW1h",
            "Y19hZGRyX3R5cGUYEyADKAkSFQoNc2VyaWFsX251bWJlchgQIAEoCRILCgNl",
            "c24YESABKAkSCgoCaWQYAiABKAMSEgoKbG9nZ2luZ19pZBgHIAEoAxIOCgZk",
            "aWdlc3QYAyABKAkSDgoGbG9jYWxlGAYgASgJEjMKB2NoZWNraW4YBCACKAsy",
            "Ii5jaGVja2luX3Byb3RvLkFuZHJvaWRDaGVja2luUHJvdG8SFQoNZGVzaXJl",
            "ZF9idWlsZBgFIAEoCRIWCg5tYXJrZXRfY2hlY2tpbhgIIAEoCRIWCg5hY2Nv",
            "dW50X2Nvb2tpZRgLIAMoCRIRCgl0aW1lX3pvbmUYDCABKAkSFgoOc2VjdXJp",
            "dHlfdG9rZW4YDSABKAYSDwoHdmVyc2lvbhgOIAEoBRIQCghvdGFfY2VydBgP",
            "IAMoCRIQCghmcmFnbWVudBgUIAEoBRIRCgl1c2VyX25hbWUYFSABKAkSGgoS",
            "dXNlcl9zZXJpYWxfbnVtYmVyGBYgASgFIoMCChZBbmRyb2lkQ2hlY2tpblJl",
            "c3BvbnNlEhAKCHN0YXRzX29rGAEgAigIEhEKCXRpbWVfbXNlYxgDIAEoAxIO",
            "CgZkaWdlc3QYBCABKAkSFQoNc2V0dGluZ3NfZGlmZhgJIAEoCBIWCg5kZWxl",
            "dGVfc2V0dGluZxgKIAMoCRIwCgdzZXR0aW5nGAUgAygLMh8uY2hlY2tpbl9w",
            "cm90by5Hc2VydmljZXNTZXR0aW5nEhEKCW1hcmtldF9vaxgGIAEoCBISCgph",
            "bmRyb2lkX2lkGAcgASgGEhYKDnNlY3VyaXR5X3Rva2VuGAggASgGEhQKDHZl",
            "cnNpb25faW5mbxgLIAEoCUICSAM="));
      // Name arrays must list each message's fields in declared order: 2 for GservicesSetting, 21
      // for AndroidCheckinRequest and 10 for AndroidCheckinResponse. The nulls mean no oneofs,
      // enums, extensions or nested types.
      descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
          new pbr::FileDescriptor[] { global::CheckinProto.AndroidCheckinReflection.Descriptor, },
          new pbr::GeneratedClrTypeInfo(null, null, new pbr::GeneratedClrTypeInfo[] {
            new pbr::GeneratedClrTypeInfo(typeof(global::CheckinProto.GservicesSetting), global::CheckinProto.GservicesSetting.Parser, new[]{ "Name", "Value" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CheckinProto.AndroidCheckinRequest), global::CheckinProto.AndroidCheckinRequest.Parser, new[]{ "Imei", "Meid", "MacAddr", "MacAddrType", "SerialNumber", "Esn", "Id", "LoggingId", "Digest", "Locale", "Checkin", "DesiredBuild", "MarketCheckin", "AccountCookie", "TimeZone", "SecurityToken", "Version", "OtaCert", "Fragment", "UserName", "UserSerialNumber" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CheckinProto.AndroidCheckinResponse), global::CheckinProto.AndroidCheckinResponse.Parser, new[]{ "StatsOk", "TimeMsec", "Digest", "SettingsDiff", "DeleteSetting", "Setting", "MarketOk", "AndroidId", "SecurityToken", "VersionInfo" }, null, null, null, null)
          }));
    }
    #endregion

  }
}

#endregion Designer generated code
