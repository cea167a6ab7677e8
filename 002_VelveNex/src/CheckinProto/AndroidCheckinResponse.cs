/*
 * Holds the fields of a checkin response and converts them to and from the protobuf wire format.
 * Scalar fields record presence in the bit mask _hasBits0, string fields record it by being
 * non-null, and the two repeated fields are lists that are never null. Parsing goes through
 * MergeFrom(CodedInputStream) into InternalMergeFrom, a loop that switches on each wire tag.
 * Writing goes through WriteTo into InternalWriteTo, and CalculateSize must count exactly the
 * bytes that InternalWriteTo emits. Tags the switch does not recognise are kept in _unknownFields
 * and written back out after the known fields.
 */
using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
#pragma warning disable 1591, 0612, 3021, 8981
namespace CheckinProto {
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public sealed class AndroidCheckinResponse : pb::IMessage<AndroidCheckinResponse>
        , pb::IBufferMessage
    {
        /// <summary>
        /// A single parser serves every parse; its factory lambda gives each parse a fresh, empty
        /// instance to fill.
        /// </summary>
        private static readonly pb::MessageParser<AndroidCheckinResponse> _parser = new pb::MessageParser<AndroidCheckinResponse>(() => new AndroidCheckinResponse());
        /// <summary>
        /// Stays null until an unrecognised tag is read or unknown fields are merged in, which is
        /// why every use first checks for null.
        /// </summary>
        private pb::UnknownFieldSet _unknownFields;
        /// <summary>
        /// Presence bits for the six scalar fields: 1 stats_ok, 2 time_msec, 4 market_ok, 8
        /// android_id, 16 security_token, 32 settings_diff. A new scalar field needs its own unused
        /// bit here and in its getter, setter, Has and Clear members.
        /// </summary>
        private int _hasBits0;

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public static pb::MessageParser<AndroidCheckinResponse> Parser { get { return _parser; } }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public static pbr::MessageDescriptor Descriptor {
            // Index 2 selects the third message type in the file descriptor held by
            // CheckinReflection, so it must match this message's position there.
            get { return global::CheckinProto.CheckinReflection.Descriptor.MessageTypes[2]; }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        pbr::MessageDescriptor pb::IMessage.Descriptor {
            get { return Descriptor; }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public AndroidCheckinResponse() {
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public AndroidCheckinResponse(AndroidCheckinResponse other) : this() {
            // Copying the mask along with the backing fields makes every Has... property on the
            // copy answer the same as on the source.
            _hasBits0 = other._hasBits0;
            statsOk_ = other.statsOk_;
            timeMsec_ = other.timeMsec_;
            // Strings are immutable, so sharing the reference is enough, and a null reference
            // keeps the field absent in the copy as well.
            digest_ = other.digest_;
            settingsDiff_ = other.settingsDiff_;
            // The repeated fields get new list objects, so adding to or removing from the copy's
            // lists leaves the source's lists as they were.
            deleteSetting_ = other.deleteSetting_.Clone();
            setting_ = other.setting_.Clone();
            marketOk_ = other.marketOk_;
            androidId_ = other.androidId_;
            securityToken_ = other.securityToken_;
            versionInfo_ = other.versionInfo_;
            // The unknown fields are cloned too, so the copy serializes the same extra fields as
            // the source.
            _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public AndroidCheckinResponse Clone() {
            // Goes through the copy constructor, so list changes made on the clone do not show up
            // in this instance.
            return new AndroidCheckinResponse(this);
        }

        /// <summary>Field number for the "stats_ok" field.</summary>
        public const int StatsOkFieldNumber = 1;
        private readonly static bool StatsOkDefaultValue = false;

        private bool statsOk_;
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public bool StatsOk {
            // Returns false while bit 1 is clear, even if statsOk_ still holds true from before a
            // ClearStatsOk call, because clearing only drops the bit.
            get { if ((_hasBits0 & 1) != 0) { return statsOk_; } else { return StatsOkDefaultValue; } }
            set {
                // Assigning false still sets the bit, so HasStatsOk becomes true and the field is
                // written out even though it equals the default.
                _hasBits0 |= 1;
                statsOk_ = value;
            }
        }
        /// <summary>Gets whether the "stats_ok" field is set</summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public bool HasStatsOk {
            get { return (_hasBits0 & 1) != 0; }
        }
        /// <summary>Clears the value of the "stats_ok" field</summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public void ClearStatsOk() {
            // Only the bit is cleared. The old backing value stays, but the getter hides it, and
            // writing and hashing skip the field.
            _hasBits0 &= ~1;
        }

        /// <summary>Field number for the "time_msec" field.</summary>
        public const int TimeMsecFieldNumber = 3;
        private readonly static long TimeMsecDefaultValue = 0L;

        private long timeMsec_;
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public long TimeMsec {
            get { if ((_hasBits0 & 2) != 0) { return timeMsec_; } else { return TimeMsecDefaultValue; } }
            set {
                // Bit 2 marks time_msec as present. An explicit 0 is still written and costs two
                // bytes: tag 24 and a one-byte varint.
                _hasBits0 |= 2;
                timeMsec_ = value;
            }
        }
        /// <summary>Gets whether the "time_msec" field is set</summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public bool HasTimeMsec {
            get { return (_hasBits0 & 2) != 0; }
        }
        /// <summary>Clears the value of the "time_msec" field</summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public void ClearTimeMsec() {
            _hasBits0 &= ~2;
        }

        /// <summary>Field number for the "digest" field.</summary>
        public const int DigestFieldNumber = 4;
        private readonly static string DigestDefaultValue = "";

        private string digest_;
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public string Digest {
            // Absence is a null backing field, and reading it then yields the empty string, so
            // only HasDigest tells an unset digest from an empty one.
            get { return digest_ ?? DigestDefaultValue; }
            set {
                // Passing null throws instead of clearing, so ClearDigest is the only way to
                // remove the field. Assigning the empty string marks it present.
                digest_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
            }
        }
        /// <summary>Gets whether the "digest" field is set</summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public bool HasDigest {
            get { return digest_ != null; }
        }
        /// <summary>Clears the value of the "digest" field</summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public void ClearDigest() {
            digest_ = null;
        }

        /// <summary>Field number for the "settings_diff" field.</summary>
        public const int SettingsDiffFieldNumber = 9;
        private readonly static bool SettingsDiffDefaultValue = false;

        private bool settingsDiff_;
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public bool SettingsDiff {
            // Bit 32 is settings_diff's presence bit. Bits do not follow field-number order, so
            // check every mask in use before picking one for a new field.
            get { if ((_hasBits0 & 32) != 0) { return settingsDiff_; } else { return SettingsDiffDefaultValue; } }
            set {
                _hasBits0 |= 32;
                settingsDiff_ = value;
            }
        }
        /// <summary>Gets whether the "settings_diff" field is set</summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public bool HasSettingsDiff {
            get { return (_hasBits0 & 32) != 0; }
        }
        /// <summary>Clears the value of the "settings_diff" field</summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public void ClearSettingsDiff() {
            _hasBits0 &= ~32;
        }

        /// <summary>Field number for the "delete_setting" field.</summary>
        public const int DeleteSettingFieldNumber = 10;
        /// <summary>
        /// Codec tag 82 is field 10 with wire type 2 (10 &lt;&lt; 3 | 2), so each string goes out
        /// as its own tagged, length-prefixed entry.
        /// </summary>
        private static readonly pb::FieldCodec<string> _repeated_deleteSetting_codec
            = pb::FieldCodec.ForString(82);
        /// <summary>
        /// The list starts empty and the reference never changes; callers edit its contents, and
        /// MergeFrom appends to it rather than replacing it.
        /// </summary>
        private readonly pbc::RepeatedField<string> deleteSetting_ = new pbc::RepeatedField<string>();
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public pbc::RepeatedField<string> DeleteSetting {
            get { return deleteSetting_; }
        }

        /// <summary>Field number for the "setting" field.</summary>
        public const int SettingFieldNumber = 5;
        /// <summary>
        /// Tag 42 is field 5 with wire type 2 (5 &lt;&lt; 3 | 2). Each GservicesSetting is written
        /// as a length-prefixed nested message and read back through that type's parser.
        /// </summary>
        private static readonly pb::FieldCodec<global::CheckinProto.GservicesSetting> _repeated_setting_codec
            = pb::FieldCodec.ForMessage(42, global::CheckinProto.GservicesSetting.Parser);
        private readonly pbc::RepeatedField<global::CheckinProto.GservicesSetting> setting_ = new pbc::RepeatedField<global::CheckinProto.GservicesSetting>();
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public pbc::RepeatedField<global::CheckinProto.GservicesSetting> Setting {
            get { return setting_; }
        }

        /// <summary>Field number for the "market_ok" field.</summary>
        public const int MarketOkFieldNumber = 6;
        private readonly static bool MarketOkDefaultValue = false;

        private bool marketOk_;
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public bool MarketOk {
            get { if ((_hasBits0 & 4) != 0) { return marketOk_; } else { return MarketOkDefaultValue; } }
            set {
                _hasBits0 |= 4;
                marketOk_ = value;
            }
        }
        /// <summary>Gets whether the "market_ok" field is set</summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public bool HasMarketOk {
            get { return (_hasBits0 & 4) != 0; }
        }
        /// <summary>Clears the value of the "market_ok" field</summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public void ClearMarketOk() {
            _hasBits0 &= ~4;
        }

        /// <summary>Field number for the "android_id" field.</summary>
        public const int AndroidIdFieldNumber = 7;
        private readonly static ulong AndroidIdDefaultValue = 0UL;

        private ulong androidId_;
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public ulong AndroidId {
            // android_id is unsigned and travels as fixed64, so its wire size does not depend on
            // its value.
            get { if ((_hasBits0 & 8) != 0) { return androidId_; } else { return AndroidIdDefaultValue; } }
            set {
                _hasBits0 |= 8;
                androidId_ = value;
            }
        }
        /// <summary>Gets whether the "android_id" field is set</summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public bool HasAndroidId {
            get { return (_hasBits0 & 8) != 0; }
        }
        /// <summary>Clears the value of the "android_id" field</summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public void ClearAndroidId() {
            _hasBits0 &= ~8;
        }

        /// <summary>Field number for the "security_token" field.</summary>
        public const int SecurityTokenFieldNumber = 8;
        private readonly static ulong SecurityTokenDefaultValue = 0UL;

        private ulong securityToken_;
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public ulong SecurityToken {
            // security_token uses bit 16 and, like android_id, is read and written as a fixed
            // 8-byte value.
            get { if ((_hasBits0 & 16) != 0) { return securityToken_; } else { return SecurityTokenDefaultValue; } }
            set {
                _hasBits0 |= 16;
                securityToken_ = value;
            }
        }
        /// <summary>Gets whether the "security_token" field is set</summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public bool HasSecurityToken {
            get { return (_hasBits0 & 16) != 0; }
        }
        /// <summary>Clears the value of the "security_token" field</summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public void ClearSecurityToken() {
            _hasBits0 &= ~16;
        }

        /// <summary>Field number for the "version_info" field.</summary>
        public const int VersionInfoFieldNumber = 11;
        private readonly static string VersionInfoDefaultValue = "";

        private string versionInfo_;
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public string VersionInfo {
            // Uses the same null-means-absent scheme as Digest, so HasVersionInfo is the only way
            // to tell an unset value from an explicit empty string.
            get { return versionInfo_ ?? VersionInfoDefaultValue; }
            set {
                versionInfo_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
            }
        }
        /// <summary>Gets whether the "version_info" field is set</summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public bool HasVersionInfo {
            get { return versionInfo_ != null; }
        }
        /// <summary>Clears the value of the "version_info" field</summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public void ClearVersionInfo() {
            versionInfo_ = null;
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public override bool Equals(object other) {
            // A null argument, or one of another type, reaches the typed overload as null and
            // yields false.
            return Equals(other as AndroidCheckinResponse);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public bool Equals(AndroidCheckinResponse other) {
            if (ReferenceEquals(other, null)) {
                return false;
            }
            if (ReferenceEquals(other, this)) {
                return true;
            }
            // Comparison goes through the getters, so an absent scalar matches one set explicitly
            // to its default. For example, unset StatsOk and StatsOk = false compare equal.
            if (StatsOk != other.StatsOk) return false;
            if (TimeMsec != other.TimeMsec) return false;
            if (Digest != other.Digest) return false;
            if (SettingsDiff != other.SettingsDiff) return false;
            // Repeated fields are compared element by element in order, so the same settings in a
            // different order make the messages unequal.
            if(!deleteSetting_.Equals(other.deleteSetting_)) return false;
            if(!setting_.Equals(other.setting_)) return false;
            if (MarketOk != other.MarketOk) return false;
            if (AndroidId != other.AndroidId) return false;
            if (SecurityToken != other.SecurityToken) return false;
            if (VersionInfo != other.VersionInfo) return false;
            // The static object.Equals treats two null unknown-field sets as equal, and a null set
            // against a non-null one as unequal.
            return Equals(_unknownFields, other._unknownFields);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public override int GetHashCode() {
            // Only present scalars and strings feed the hash. Combining by XOR makes the order of
            // the steps irrelevant.
            int hash = 1;
            if (HasStatsOk) hash ^= StatsOk.GetHashCode();
            if (HasTimeMsec) hash ^= TimeMsec.GetHashCode();
            if (HasDigest) hash ^= Digest.GetHashCode();
            if (HasSettingsDiff) hash ^= SettingsDiff.GetHashCode();
            // Repeated fields add to the hash whether or not they hold any elements.
            hash ^= deleteSetting_.GetHashCode();
            hash ^= setting_.GetHashCode();
            if (HasMarketOk) hash ^= MarketOk.GetHashCode();
            if (HasAndroidId) hash ^= AndroidId.GetHashCode();
            if (HasSecurityToken) hash ^= SecurityToken.GetHashCode();
            if (HasVersionInfo) hash ^= VersionInfo.GetHashCode();
            if (_unknownFields != null) {
                hash ^= _unknownFields.GetHashCode();
            }
            return hash;
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public override string ToString() {
            // Renders the message as JSON text through the library's diagnostic formatter.
            return pb::JsonFormatter.ToDiagnosticString(this);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public void WriteTo(pb::CodedOutputStream output) {
            // WriteRawMessage leads back into InternalWriteTo below through the IBufferMessage
            // interface.
            output.WriteRawMessage(this);
        }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
          // Fields are written in ascending field-number order (1, 3, 4, 5, 6, 7, 8, 9, 10, 11).
          // Each tag is the field number shifted left by three plus the wire type, for example 8 =
          // 1 << 3 | 0 for the varint stats_ok. Absent fields write nothing.
          if (HasStatsOk) {
            output.WriteRawTag(8);
            output.WriteBool(StatsOk);
          }
          if (HasTimeMsec) {
            output.WriteRawTag(24);
            output.WriteInt64(TimeMsec);
          }
          if (HasDigest) {
            output.WriteRawTag(34);
            output.WriteString(Digest);
          }
          // Each GservicesSetting goes out as tag 42, then its length, then its bytes; an empty
          // list writes nothing.
          setting_.WriteTo(ref output, _repeated_setting_codec);
          if (HasMarketOk) {
            output.WriteRawTag(48);
            output.WriteBool(MarketOk);
          }
          if (HasAndroidId) {
            // Tag 57 is field 7 with wire type 1 (7 << 3 | 1), which marks a fixed 64-bit value.
            output.WriteRawTag(57);
            output.WriteFixed64(AndroidId);
          }
          if (HasSecurityToken) {
            // Tag 65 is field 8 with wire type 1 (8 << 3 | 1).
            output.WriteRawTag(65);
            output.WriteFixed64(SecurityToken);
          }
          if (HasSettingsDiff) {
            output.WriteRawTag(72);
            output.WriteBool(SettingsDiff);
          }
          deleteSetting_.WriteTo(ref output, _repeated_deleteSetting_codec);
          if (HasVersionInfo) {
            output.WriteRawTag(90);
            output.WriteString(VersionInfo);
          }
          // Unknown fields kept from parsing are appended after all known fields.
          if (_unknownFields != null) {
            _unknownFields.WriteTo(ref output);
          }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public int CalculateSize() {
            // Sizes are summed in a different order than InternalWriteTo writes them, which is
            // harmless because only the total matters. Every field written there must be counted
            // here, or any buffer sized from this total will be wrong.
            int size = 0;
            if (HasStatsOk) {
                // One tag byte plus one byte for the bool varint.
                size += 1 + 1;
            }
            if (HasTimeMsec) {
                // Varint size depends on the value: 0 through 127 take one byte, and any negative
                // long takes ten because it is sign-extended to 64 bits.
                size += 1 + pb::CodedOutputStream.ComputeInt64Size(TimeMsec);
            }
            if (HasDigest) {
                // ComputeStringSize includes the length prefix. For example, a 3-byte UTF-8 string
                // gives 1 + 1 + 3 = 5 bytes.
                size += 1 + pb::CodedOutputStream.ComputeStringSize(Digest);
            }
            if (HasSettingsDiff) {
                size += 1 + 1;
            }
            size += deleteSetting_.CalculateSize(_repeated_deleteSetting_codec);
            size += setting_.CalculateSize(_repeated_setting_codec);
            if (HasMarketOk) {
                size += 1 + 1;
            }
            if (HasAndroidId) {
                // A fixed64 always takes eight bytes, so android_id costs 9 bytes whether it is 0
                // or the maximum value.
                size += 1 + 8;
            }
            if (HasSecurityToken) {
                size += 1 + 8;
            }
            if (HasVersionInfo) {
                size += 1 + pb::CodedOutputStream.ComputeStringSize(VersionInfo);
            }
            if (_unknownFields != null) {
                size += _unknownFields.CalculateSize();
            }
            return size;
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public void MergeFrom(AndroidCheckinResponse other) {
            // Merging null leaves this instance unchanged.
            if (other == null) {
                return;
            }
            // Only present scalars and strings in other overwrite this instance. Absent ones leave
            // the current values and their presence as they are.
            if (other.HasStatsOk) {
                StatsOk = other.StatsOk;
            }
            if (other.HasTimeMsec) {
                TimeMsec = other.TimeMsec;
            }
            if (other.HasDigest) {
                Digest = other.Digest;
            }
            if (other.HasSettingsDiff) {
                SettingsDiff = other.SettingsDiff;
            }
            // Repeated fields are appended, not replaced. For example, delete_setting ["a"] merged
            // with ["b"] becomes ["a", "b"].
            deleteSetting_.Add(other.deleteSetting_);
            setting_.Add(other.setting_);
            if (other.HasMarketOk) {
                MarketOk = other.MarketOk;
            }
            if (other.HasAndroidId) {
                AndroidId = other.AndroidId;
            }
            if (other.HasSecurityToken) {
                SecurityToken = other.SecurityToken;
            }
            if (other.HasVersionInfo) {
                VersionInfo = other.VersionInfo;
            }
            // The result is stored back because _unknownFields may still be null before the merge.
            _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public void MergeFrom(pb::CodedInputStream input) {
            // ReadRawMessage leads back into InternalMergeFrom. Reading into an instance that
            // already has data merges into it, so scalars are overwritten and lists grow.
            input.ReadRawMessage(this);
        }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
          uint tag;
          // ReadTag yields 0 once the input for this message is used up, which ends the loop.
          while ((tag = input.ReadTag()) != 0) {
          switch(tag) {
              default:
                // Any tag not listed here, including a known field number with an unexpected wire
                // type, is kept as an unknown field rather than rejected.
                _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                break;
              case 8: {
                // If a scalar field appears more than once in the input, the last value read wins,
                // and every read sets the presence bit.
                StatsOk = input.ReadBool();
                break;
              }
              case 24: {
                TimeMsec = input.ReadInt64();
                break;
              }
              case 34: {
                Digest = input.ReadString();
                break;
              }
              case 42: {
                // Each occurrence of tag 42 adds one element, so settings spread across the input
                // pile up in the order they arrive.
                setting_.AddEntriesFrom(ref input, _repeated_setting_codec);
                break;
              }
              case 48: {
                MarketOk = input.ReadBool();
                break;
              }
              case 57: {
                // Reads exactly eight little-endian bytes, matching WriteFixed64 in
                // InternalWriteTo.
                AndroidId = input.ReadFixed64();
                break;
              }
              case 65: {
                SecurityToken = input.ReadFixed64();
                break;
              }
              case 72: {
                SettingsDiff = input.ReadBool();
                break;
              }
              case 82: {
                // Each tag-82 entry appends one string, and empty strings are kept as elements.
                deleteSetting_.AddEntriesFrom(ref input, _repeated_deleteSetting_codec);
                break;
              }
              case 90: {
                VersionInfo = input.ReadString();
                break;
              }
            }
          }
        }

    }

}
