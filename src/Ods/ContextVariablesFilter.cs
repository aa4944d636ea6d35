/*
 * Holds a single text pattern as a protocol buffer message and converts it between object form and
 * the Google.Protobuf wire format. Reading goes through Parser or MergeFrom(CodedInputStream),
 * which keeps the pattern field and stores every other field in _unknownFields. Writing goes
 * through CalculateSize and WriteTo, which must agree byte for byte. An empty pattern is treated
 * as absent, so it is neither written, hashed nor merged, and a message with an empty pattern and
 * no unknown fields serializes to zero bytes.
 */
#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace Ods {

  /// <summary>
  /// AO filter
  /// </summary>
  public sealed class ContextVariablesFilter : pb::IMessage<ContextVariablesFilter> {
    /// <summary>
    /// One shared parser for the type; its factory builds a fresh empty instance for each parse,
    /// and the input is merged into it.
    /// </summary>
    private static readonly pb::MessageParser<ContextVariablesFilter> _parser = new pb::MessageParser<ContextVariablesFilter>(() => new ContextVariablesFilter());
    /// <summary>
    /// Fields read from input that this type does not know; stays null until one is seen, and is
    /// written back out so those fields survive a read-write round trip.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public static pb::MessageParser<ContextVariablesFilter> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public static pbr::MessageDescriptor Descriptor {
      // Selects this type's descriptor by its position in the file-level list of message types, so
      // the index has to match that list's order.
      get { return global::Ods.OdsReflection.Descriptor.MessageTypes[17]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public ContextVariablesFilter() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public ContextVariablesFilter(ContextVariablesFilter other) : this() {
      // Strings are immutable, so sharing the reference already gives an independent copy; only
      // the unknown-field set is cloned.
      pattern_ = other.pattern_;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public ContextVariablesFilter Clone() {
      return new ContextVariablesFilter(this);
    }

    /// <summary>Field number for the "pattern" field.</summary>
    public const int PatternFieldNumber = 1;
    private string pattern_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public string Pattern {
      get { return pattern_; }
      set {
        // Null is rejected with an exception, so pattern_ is never null and the Length checks
        // elsewhere need no null test; assign an empty string to clear the field.
        pattern_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public override bool Equals(object other) {
      return Equals(other as ContextVariablesFilter);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public bool Equals(ContextVariablesFilter other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // The string != operator compares ordinally; after the pattern matches, the unknown fields
      // must match too.
      if (Pattern != other.Pattern) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public override int GetHashCode() {
      int hash = 1;
      // An empty pattern leaves the hash at 1, in line with Equals treating empty as the default
      // value.
      if (Pattern.Length != 0) hash ^= Pattern.GetHashCode();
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
      if (Pattern.Length != 0) {
        // Tag 10 is field 1 with wire type 2 (length-delimited): (1 << 3) | 2 = 10.
        output.WriteRawTag(10);
        output.WriteString(Pattern);
      }
      if (_unknownFields != null) {
        _unknownFields.WriteTo(output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public int CalculateSize() {
      int size = 0;
      if (Pattern.Length != 0) {
        // One tag byte plus the length prefix and the UTF-8 bytes; for "ab" this is 1 + 1 + 2 = 4.
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Pattern);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public void MergeFrom(ContextVariablesFilter other) {
      if (other == null) {
        return;
      }
      // A non-empty pattern in other overwrites this one, while an empty one leaves it unchanged;
      // unknown fields from both messages are combined.
      if (other.Pattern.Length != 0) {
        Pattern = other.Pattern;
      }
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public void MergeFrom(pb::CodedInputStream input) {
      uint tag;
      // ReadTag returns 0 at the end of the input, which ends the loop.
      while ((tag = input.ReadTag()) != 0) {
        switch(tag) {
          default:
            // Any tag other than 10, including field 1 sent with another wire type such as tag 8,
            // is kept as an unknown field rather than rejected.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, input);
            break;
          case 10: {
            // If the input repeats field 1, each read replaces the previous one, so the last value
            // wins.
            Pattern = input.ReadString();
            break;
          }
        }
      }
    }

  }

}

#endregion Designer generated code
