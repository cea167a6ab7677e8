/*
 * Declares shared constants, enums and a configuration type. No code here runs any logic.
 */
using System.Collections.Generic;
using Google.Protobuf;
using McsProto;

namespace VelveNex
{
    public class MCSConsts
    {
        public const int kMCSVersion = 41;
        public const int kVersionPacketLen = 1;
        public const int kTagPacketLen = 1;
        public const int kSizePacketLenMin = 1;
        public const int kSizePacketLenMax = 5;
        /// <summary>
        /// 4 * 1024 gives 4096.
        /// </summary>
        public const int kDefaultDataPacketLimit = 4 * 1024;
    }

    public enum MCSState
    {
        /// <summary>
        /// Members take implicit values from 0 through 3 in this order.
        /// </summary>
        MCS_VERSION_TAG_AND_SIZE,
        MCS_TAG_AND_SIZE,
        MCS_SIZE,
        MCS_PROTO_BYTES,
    }

    public enum MCSProtoTag
    {
        /// <summary>
        /// Tags rely on implicit numbering from 0, so their order must not change:
        /// kHeartbeatPingTag is 0 and kTalkMetadataTag is 15.
        /// </summary>
        kHeartbeatPingTag,
        kHeartbeatAckTag,
        kLoginRequestTag,
        kLoginResponseTag,
        kCloseTag,
        kMessageStanzaTag,
        kPresenceStanzaTag,
        kIqStanzaTag,
        kDataMessageStanzaTag,
        kBatchPresenceStanzaTag,
        kStreamErrorStanzaTag,
        kHttpRequestTag,
        kHttpResponseTag,
        kBindAccountRequestTag,
        kBindAccountResponseTag,
        kTalkMetadataTag,
        /// <summary>
        /// Equals 16, the number of tags declared before it.
        /// </summary>
        kNumProtoTypes
    }

    public enum PowerStatus
    {
        /// <summary>
        /// Values are explicit, so members can be reordered without changing them.
        /// </summary>
        QuerySuspend = 0x00000000,
        QuerySuspendFailed = 0x00000002,
        Suspend = 0x00000004,
        ResumeCritical = 0x00000006,
        ResumeSuspend = 0x00000007,
        BatteryLow = 0x00000009,
        PowerStatusChange = 0x0000000A,
        OemEvent = 0x0000000B,
        ResumeAutomatic = 0x00000012,
        PowerSettingChange = 0x00008013
    }

    public class MCSConfig
    {
        /// <summary>
        /// Starts as an empty list, so a new config never has a null persistentIds unless one is
        /// assigned.
        /// </summary>
        public List<string> persistentIds { get; set; } = new List<string>();
        public ExportKeys keys { get; set; }
        public FCMRegisterResults fcm { get; set; }
        public GCMCredentials gcm { get; set; }
        public string fisAuth { get; set; }
    }

}
