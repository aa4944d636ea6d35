/*
 * Holds a pair of 64-bit integers, Aid and Iid, as a protocol buffer message and moves it between
 * object form and the Google.Protobuf wire format. Parsing runs through Parser or
 * MergeFrom(CodedInputStream), which fills the two fields and keeps any other field in
 * _unknownFields. Serializing runs through CalculateSize and WriteTo, whose checks must stay in
 * step. Zero means absent for both fields: a zero value is not written, hashed or merged, so an
 * instance with both at zero writes only its unknown fields.
 */
#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace Ods {

  /// <summary>
  /// AO Instance
  /// </summary>
  public sealed class Instance : pb::IMessage<Instance> {
    /// <summary>
    /// One shared parser; its factory creates an empty instance for each parse, and the input is
    /// merged into it.
    /// </summary>
    private static readonly pb::MessageParser<Instance> _parser = new pb::MessageParser<Instance>(() => new Instance());
    /// <summary>
    /// Fields this type does not recognise; null until one is read, and written back out by WriteTo
    /// so they are not lost.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public static pb::MessageParser<Instance> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public static pbr::MessageDescriptor Descriptor {
      // Picks this type's descriptor by its position in the file-level list of message types, so
      // the index has to follow that list's order.
      get { return global::Ods.OdsReflection.Descriptor.MessageTypes[15]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public Instance() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public Instance(Instance other) : this() {
      // Both values are plain longs, so copying them is enough; only the unknown-field set needs a
      // real clone.
      aid_ = other.aid_;
      iid_ = other.iid_;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public Instance Clone() {
      // Goes through the copy constructor, so later changes to either object's fields do not reach
      // the other.
      return new Instance(this);
    }

    /// <summary>Field number for the "aid" field.</summary>
    public const int AidFieldNumber = 1;
    private long aid_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public long Aid {
      get { return aid_; }
      set {
        // Any value is accepted, negatives included; a negative long costs ten varint bytes on the
        // wire.
        aid_ = value;
      }
    }

    /// <summary>Field number for the "iid" field.</summary>
    public const int IidFieldNumber = 2;
    private long iid_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public long Iid {
      get { return iid_; }
      set {
        iid_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public override bool Equals(object other) {
      return Equals(other as Instance);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public bool Equals(Instance other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // Both numbers must match before the unknown fields are compared.
      if (Aid != other.Aid) return false;
      if (Iid != other.Iid) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public override int GetHashCode() {
      int hash = 1;
      // A zero field leaves the hash unchanged, so a default instance hashes to 1 apart from any
      // unknown-field contribution.
      if (Aid != 0L) hash ^= Aid.GetHashCode();
      if (Iid != 0L) hash ^= Iid.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public override string ToString() {
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public void WriteTo(pb::CodedOutputStream output) {
      if (Aid != 0L) {
        // Tag 8 is field 1 with wire type 0 (varint): (1 << 3) | 0 = 8; Iid below uses (2 << 3) |
        // 0 = 16.
        output.WriteRawTag(8);
        output.WriteInt64(Aid);
      }
      if (Iid != 0L) {
        output.WriteRawTag(16);
        output.WriteInt64(Iid);
      }
      if (_unknownFields != null) {
        _unknownFields.WriteTo(output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public int CalculateSize() {
      int size = 0;
      if (Aid != 0L) {
        // One tag byte plus the varint length: Aid = 300 needs 2 bytes, giving 3, while Aid = -1
        // needs 10, giving 11.
        size += 1 + pb::CodedOutputStream.ComputeInt64Size(Aid);
      }
      if (Iid != 0L) {
        size += 1 + pb::CodedOutputStream.ComputeInt64Size(Iid);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public void MergeFrom(Instance other) {
      if (other == null) {
        return;
      }
      // Only non-zero values from other overwrite this instance, so a merge can never reset a
      // field back to zero.
      if (other.Aid != 0L) {
        Aid = other.Aid;
      }
      if (other.Iid != 0L) {
        Iid = other.Iid;
      }
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public void MergeFrom(pb::CodedInputStream input) {
      uint tag;
      // ReadTag returns 0 once the input is exhausted, ending the loop.
      while ((tag = input.ReadTag()) != 0) {
        switch(tag) {
          default:
            // Tags other than 8 and 16 go to _unknownFields, so a field sent with an unexpected
            // wire type is kept instead of being read as Aid or Iid.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, input);
            break;
          case 8: {
            // If the input repeats a field, each read overwrites the previous one, so the final
            // value wins.
            Aid = input.ReadInt64();
            break;
          }
          case 16: {
            Iid = input.ReadInt64();
            break;
          }
        }
      }
    }

  }
}

#endregion Designer generated code
