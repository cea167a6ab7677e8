/*
 * Defines two protocol buffer messages for heartbeats. HeartbeatStat carries a target ip, whether
 * that host timed out, and an interval; HeartbeatConfig carries whether to upload heartbeat
 * status, the target ip and an interval. Every field has explicit presence: ip is unset while its
 * backing string is null, and the bool and int fields are tracked by bits 1 and 2 of _hasBits0.
 * Has and Clear members, hashing, merging and serialization therefore act only on fields that were
 * set. Bytes come in through MergeFrom(CodedInputStream), which dispatches on wire tags into the
 * property setters and keeps unrecognized fields. Bytes go out through WriteTo, which emits set
 * fields in field-number order and then the kept unknown fields.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace McsProto {

#region Messages
/// <summary>
/// One heartbeat outcome for a target. A field that was never set reads as its default but is left
/// out of the wire form.
/// </summary>
public sealed class HeartbeatStat : pb::IMessage<HeartbeatStat>
    , pb::IBufferMessage
{
  /// <summary>
  /// The factory yields an empty instance that Parser fills through InternalMergeFrom, so parsing
  /// always starts with every has-bit clear.
  /// </summary>
  private static readonly pb::MessageParser<HeartbeatStat> _parser = new pb::MessageParser<HeartbeatStat>(() => new HeartbeatStat());
  private pb::UnknownFieldSet _unknownFields;
  /// <summary>
  /// Bit 1 marks Timeout as set and bit 2 marks IntervalMs. Ip needs no bit because a null ip_
  /// already means unset.
  /// </summary>
  private int _hasBits0;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public static pb::MessageParser<HeartbeatStat> Parser { get { return _parser; } }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public static pbr::MessageDescriptor Descriptor {
    // Looks the message up by position 4 in the McsReflection descriptor's message list, so
    // reordering messages there would bind this class to the wrong descriptor.
    get { return global::McsProto.McsReflection.Descriptor.MessageTypes[4]; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  pbr::MessageDescriptor pb::IMessage.Descriptor {
    get { return Descriptor; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public HeartbeatStat() {
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public HeartbeatStat(HeartbeatStat other) : this() {
    // Copying the has-bits keeps presence identical in the clone. Sharing the ip_ reference is
    // harmless because C# strings are immutable, and the unknown fields are cloned rather than
    // shared.
    _hasBits0 = other._hasBits0;
    ip_ = other.ip_;
    timeout_ = other.timeout_;
    intervalMs_ = other.intervalMs_;
    _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public HeartbeatStat Clone() {
    return new HeartbeatStat(this);
  }

  /// <summary>Field number for the "ip" field.</summary>
  public const int IpFieldNumber = 1;
  private static readonly string IpDefaultValue = "";

  private string ip_;
  public string Ip {
    // Callers never get null: an unset ip reads as an empty string. HasIp is the only way to tell
    // unset apart from an explicitly empty value.
    get { return ip_ ?? IpDefaultValue; }
    set {
      // Null is rejected here, so the only way back to the unset state is ClearIp. Assigning an
      // empty string marks the field as present, and it is then written as tag 10 followed by a
      // zero length.
      ip_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
    }
  }
  /// <summary>Gets whether the "ip" field is set</summary>
  public bool HasIp {
    get { return ip_ != null; }
  }
  /// <summary>Clears the value of the "ip" field</summary>
  public void ClearIp() {
    ip_ = null;
  }

  /// <summary>Field number for the "timeout" field.</summary>
  public const int TimeoutFieldNumber = 2;
  private static readonly bool TimeoutDefaultValue = false;

  private bool timeout_;
  /// <summary>
  /// 目标主机是否超时
  /// </summary>
  public bool Timeout {
    // Whether the target host timed out. An unset flag and an explicit false both read as false.
    get { if ((_hasBits0 & 1) != 0) { return timeout_; } else { return TimeoutDefaultValue; } }
    set {
      _hasBits0 |= 1;
      timeout_ = value;
    }
  }
  /// <summary>Gets whether the "timeout" field is set</summary>
  public bool HasTimeout {
    get { return (_hasBits0 & 1) != 0; }
  }
  /// <summary>Clears the value of the "timeout" field</summary>
  public void ClearTimeout() {
    // Clearing only bit 1 leaves IntervalMs's presence intact. The old timeout_ value stays in
    // memory but is hidden by the getter until the field is set again.
    _hasBits0 &= ~1;
  }

  /// <summary>Field number for the "intervalMs" field.</summary>
  public const int IntervalMsFieldNumber = 3;
  private static readonly int IntervalMsDefaultValue = 0;

  private int intervalMs_;
  public int IntervalMs {
    get { if ((_hasBits0 & 2) != 0) { return intervalMs_; } else { return IntervalMsDefaultValue; } }
    set {
      _hasBits0 |= 2;
      intervalMs_ = value;
    }
  }
  /// <summary>Gets whether the "intervalMs" field is set</summary>
  public bool HasIntervalMs {
    get { return (_hasBits0 & 2) != 0; }
  }
  /// <summary>Clears the value of the "intervalMs" field</summary>
  public void ClearIntervalMs() {
    _hasBits0 &= ~2;
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public override bool Equals(object other) {
    return Equals(other as HeartbeatStat);
  }
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public bool Equals(HeartbeatStat other) {
    if (ReferenceEquals(other, null)) {
      return false;
    }
    if (ReferenceEquals(other, this)) {
      return true;
    }
    // The comparison goes through the getters, so an unset field and one set to its default
    // compare equal here.
    if (Ip != other.Ip) return false;
    if (Timeout != other.Timeout) return false;
    if (IntervalMs != other.IntervalMs) return false;
    return Equals(_unknownFields, other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public override int GetHashCode() {
    // The hash starts at 1 and XORs in only the fields whose presence is set, along with any
    // unknown fields.
    int hash = 1;
    if (HasIp) hash ^= Ip.GetHashCode();
    if (HasTimeout) hash ^= Timeout.GetHashCode();
    if (HasIntervalMs) hash ^= IntervalMs.GetHashCode();
    if (_unknownFields != null) {
      hash ^= _unknownFields.GetHashCode();
    }
    return hash;
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public override string ToString() {
    // Renders the message as JSON text meant for logging and debugging.
    return pb::JsonFormatter.ToDiagnosticString(this);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public void WriteTo(pb::CodedOutputStream output) {
    // The stream calls back into InternalWriteTo below to write the fields.
    output.WriteRawMessage(this);
  }
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
    if (HasIp) {
      // Tag 10 is (field 1 << 3) | wire type 2, the length-delimited type that strings use.
      output.WriteRawTag(10);
      output.WriteString(Ip);
    }
    if (HasTimeout) {
      // Tag 16 is (field 2 << 3) | wire type 0, a varint.
      output.WriteRawTag(16);
      output.WriteBool(Timeout);
    }
    if (HasIntervalMs) {
      output.WriteRawTag(24);
      output.WriteInt32(IntervalMs);
    }
    if (_unknownFields != null) {
      _unknownFields.WriteTo(ref output);
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public int CalculateSize() {
    int size = 0;
    if (HasIp) {
      // One tag byte plus the length prefix plus the UTF-8 bytes. For example, a 12-character
      // ASCII ip gives 1 + (1 + 12) = 14.
      size += 1 + pb::CodedOutputStream.ComputeStringSize(Ip);
    }
    if (HasTimeout) {
      // One tag byte plus a single varint byte, since a bool is always encoded as 0 or 1.
      size += 1 + 1;
    }
    if (HasIntervalMs) {
      // For example, 300 encodes as the two varint bytes AC 02, giving 1 + 2 = 3. A negative
      // interval takes 10 varint bytes, giving 11.
      size += 1 + pb::CodedOutputStream.ComputeInt32Size(IntervalMs);
    }
    if (_unknownFields != null) {
      size += _unknownFields.CalculateSize();
    }
    return size;
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public void MergeFrom(HeartbeatStat other) {
    // Merging from null changes nothing.
    if (other == null) {
      return;
    }
    // Only fields present in other overwrite this one. Absent fields keep their current values, so
    // merging works as an overlay rather than a copy.
    if (other.HasIp) {
      Ip = other.Ip;
    }
    if (other.HasTimeout) {
      Timeout = other.Timeout;
    }
    if (other.HasIntervalMs) {
      IntervalMs = other.IntervalMs;
    }
    // Unknown fields from both messages are combined rather than replaced.
    _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public void MergeFrom(pb::CodedInputStream input) {
    input.ReadRawMessage(this);
  }
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
    uint tag;
    // ReadTag returns 0 at the end of the input, which ends the loop.
    while ((tag = input.ReadTag()) != 0) {
    switch(tag) {
        default:
          // Tags this message does not know are kept and written back out by InternalWriteTo, so
          // round-tripping preserves fields from a newer schema.
          _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
          break;
        case 10: {
          // If the same field appears twice in the input, the later value overwrites the earlier
          // one through the setter.
          Ip = input.ReadString();
          break;
        }
        case 16: {
          Timeout = input.ReadBool();
          break;
        }
        case 24: {
          IntervalMs = input.ReadInt32();
          break;
        }
      }
    }
  }

}

/// <summary>
/// Heartbeat settings for a target. Field numbers differ from HeartbeatStat: here ip is field 2 and
/// the bool is field 1.
/// </summary>
public sealed class HeartbeatConfig : pb::IMessage<HeartbeatConfig>
    , pb::IBufferMessage
{
  private static readonly pb::MessageParser<HeartbeatConfig> _parser = new pb::MessageParser<HeartbeatConfig>(() => new HeartbeatConfig());
  private pb::UnknownFieldSet _unknownFields;
  private int _hasBits0;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public static pb::MessageParser<HeartbeatConfig> Parser { get { return _parser; } }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public static pbr::MessageDescriptor Descriptor {
    // Bound by position 5 in the McsReflection descriptor's message list, one slot after
    // HeartbeatStat.
    get { return global::McsProto.McsReflection.Descriptor.MessageTypes[5]; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  pbr::MessageDescriptor pb::IMessage.Descriptor {
    get { return Descriptor; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public HeartbeatConfig() {
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public HeartbeatConfig(HeartbeatConfig other) : this() {
    // Same copy scheme as HeartbeatStat: has-bits, the shared immutable ip string, and cloned
    // unknown fields.
    _hasBits0 = other._hasBits0;
    uploadStat_ = other.uploadStat_;
    ip_ = other.ip_;
    intervalMs_ = other.intervalMs_;
    _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public HeartbeatConfig Clone() {
    return new HeartbeatConfig(this);
  }

  /// <summary>Field number for the "uploadStat" field.</summary>
  public const int UploadStatFieldNumber = 1;
  private static readonly bool UploadStatDefaultValue = false;

  private bool uploadStat_;
  /// <summary>
  /// 是否向服务器上传心跳状态
  /// </summary>
  public bool UploadStat {
    // Whether heartbeat status should be uploaded to the server. It reads as false until set.
    get { if ((_hasBits0 & 1) != 0) { return uploadStat_; } else { return UploadStatDefaultValue; } }
    set {
      _hasBits0 |= 1;
      uploadStat_ = value;
    }
  }
  /// <summary>Gets whether the "uploadStat" field is set</summary>
  public bool HasUploadStat {
    get { return (_hasBits0 & 1) != 0; }
  }
  /// <summary>Clears the value of the "uploadStat" field</summary>
  public void ClearUploadStat() {
    _hasBits0 &= ~1;
  }

  /// <summary>Field number for the "ip" field.</summary>
  public const int IpFieldNumber = 2;
  private static readonly string IpDefaultValue = "";

  private string ip_;
  /// <summary>
  /// 心跳目标ip
  /// </summary>
  public string Ip {
    get { return ip_ ?? IpDefaultValue; }
    set {
      // As in HeartbeatStat, null throws. Use ClearIp to mark the target ip as absent.
      ip_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
    }
  }
  /// <summary>Gets whether the "ip" field is set</summary>
  public bool HasIp {
    get { return ip_ != null; }
  }
  /// <summary>Clears the value of the "ip" field</summary>
  public void ClearIp() {
    ip_ = null;
  }

  /// <summary>Field number for the "intervalMs" field.</summary>
  public const int IntervalMsFieldNumber = 3;
  private static readonly int IntervalMsDefaultValue = 0;

  private int intervalMs_;
  /// <summary>
  /// 心跳间隙
  /// </summary>
  public int IntervalMs {
    // The heartbeat interval, tracked by bit 2, so a value of 0 that was never set is
    // distinguishable only through HasIntervalMs.
    get { if ((_hasBits0 & 2) != 0) { return intervalMs_; } else { return IntervalMsDefaultValue; } }
    set {
      _hasBits0 |= 2;
      intervalMs_ = value;
    }
  }
  /// <summary>Gets whether the "intervalMs" field is set</summary>
  public bool HasIntervalMs {
    get { return (_hasBits0 & 2) != 0; }
  }
  /// <summary>Clears the value of the "intervalMs" field</summary>
  public void ClearIntervalMs() {
    _hasBits0 &= ~2;
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public override bool Equals(object other) {
    return Equals(other as HeartbeatConfig);
  }
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public bool Equals(HeartbeatConfig other) {
    if (ReferenceEquals(other, null)) {
      return false;
    }
    if (ReferenceEquals(other, this)) {
      return true;
    }
    if (UploadStat != other.UploadStat) return false;
    if (Ip != other.Ip) return false;
    if (IntervalMs != other.IntervalMs) return false;
    return Equals(_unknownFields, other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public override int GetHashCode() {
    int hash = 1;
    if (HasUploadStat) hash ^= UploadStat.GetHashCode();
    if (HasIp) hash ^= Ip.GetHashCode();
    if (HasIntervalMs) hash ^= IntervalMs.GetHashCode();
    if (_unknownFields != null) {
      hash ^= _unknownFields.GetHashCode();
    }
    return hash;
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public override string ToString() {
    return pb::JsonFormatter.ToDiagnosticString(this);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public void WriteTo(pb::CodedOutputStream output) {
    output.WriteRawMessage(this);
  }
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
    if (HasUploadStat) {
      // Tag 8 is (field 1 << 3) | varint, for UploadStat.
      output.WriteRawTag(8);
      output.WriteBool(UploadStat);
    }
    if (HasIp) {
      // Tag 18 is (field 2 << 3) | length-delimited. HeartbeatStat's ip uses tag 10, so the same
      // bytes decode to different fields under the two types.
      output.WriteRawTag(18);
      output.WriteString(Ip);
    }
    if (HasIntervalMs) {
      output.WriteRawTag(24);
      output.WriteInt32(IntervalMs);
    }
    if (_unknownFields != null) {
      _unknownFields.WriteTo(ref output);
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public int CalculateSize() {
    int size = 0;
    if (HasUploadStat) {
      // A bool costs a tag byte plus one varint byte, the same as in HeartbeatStat.
      size += 1 + 1;
    }
    if (HasIp) {
      size += 1 + pb::CodedOutputStream.ComputeStringSize(Ip);
    }
    if (HasIntervalMs) {
      size += 1 + pb::CodedOutputStream.ComputeInt32Size(IntervalMs);
    }
    if (_unknownFields != null) {
      size += _unknownFields.CalculateSize();
    }
    return size;
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public void MergeFrom(HeartbeatConfig other) {
    // Fields absent from other leave this config's values and presence untouched.
    if (other == null) {
      return;
    }
    if (other.HasUploadStat) {
      UploadStat = other.UploadStat;
    }
    if (other.HasIp) {
      Ip = other.Ip;
    }
    if (other.HasIntervalMs) {
      IntervalMs = other.IntervalMs;
    }
    _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public void MergeFrom(pb::CodedInputStream input) {
    input.ReadRawMessage(this);
  }
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
    uint tag;
    while ((tag = input.ReadTag()) != 0) {
    // These case labels must match the tags written in InternalWriteTo. A mismatch would send the
    // field into unknown fields instead of its property.
    switch(tag) {
        default:
          _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
          break;
        case 8: {
          UploadStat = input.ReadBool();
          break;
        }
        case 18: {
          Ip = input.ReadString();
          break;
        }
        case 24: {
          IntervalMs = input.ReadInt32();
          break;
        }
      }
    }
  }

}

#endregion

}

#endregion Designer generated code
