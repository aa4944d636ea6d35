/*
 * Holds a query description as protocol buffer data: lists of output columns, where-entries,
 * joins, order-by and group-by entries, plus four long paging values, and reads and writes itself
 * in the protobuf wire format. Every message type here has the same parts: a static parser, a
 * descriptor found by position in its parent, a copy constructor behind Clone, value-based Equals
 * and GetHashCode, a WriteTo paired with a CalculateSize that must agree with it byte for byte,
 * and two MergeFrom overloads, one taking another instance and one taking a coded stream.
 * ConditionItem holds either a conjunction enum or a Condition, and a Condition holds at most one
 * value array or a nested SelectStatement, so statements nest inside each other. Plain scalar and
 * string fields equal to their default are skipped on write, while a set oneof member is written
 * even when its value is zero. Tags the reader does not handle are kept in an unknown-field set
 * and written back out after the known fields.
 */
#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace Ods {

  #region Messages
  /// <summary>
  /// The top-level query message. Its five lists are readonly fields created once per instance, so
  /// callers fill them through the properties instead of replacing them. Clone, Equals, WriteTo and
  /// both MergeFrom overloads visit them in field-number order: columns, where, joins, order-by,
  /// group-by, then the four longs.
  /// </summary>
  public sealed class SelectStatement : pb::IMessage<SelectStatement>
  {
    /// <summary>
    /// Shared by all decoding; its factory makes an empty SelectStatement that the parse methods
    /// then fill through MergeFrom(CodedInputStream), so every parsed instance starts from the
    /// all-default state.
    /// </summary>
    private static readonly pb::MessageParser<SelectStatement> _parser = new pb::MessageParser<SelectStatement>(() => new SelectStatement());
    /// <summary>
    /// Collects fields from the input whose tags this class has no case for. It starts as null and
    /// is only created when such a field arrives, which is why WriteTo, CalculateSize and
    /// GetHashCode check for null before using it.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;

    /// <summary>
    /// Entry point for decoding bytes into a fresh instance; ParseFrom on this parser returns a new
    /// message rather than merging into an existing one.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public static pb::MessageParser<SelectStatement> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public static pbr::MessageDescriptor Descriptor {
      // Looks the descriptor up by position in the collection exposed by OdsReflection. The index
      // has to match the order of the message types in that descriptor, because ToString goes
      // through JsonFormatter, which reads field names from the descriptor.
      get { return global::Ods.OdsReflection.Descriptor.MessageTypes[11]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      // Lets code that holds the message only as IMessage reach the same static descriptor.
      get { return Descriptor; }
    }

    /// <summary>
    /// Fields 1 to 5 are the repeated lists. Each codec tag is the field number shifted left three
    /// bits with wire type 2 (length-delimited) in the low bits, so field 1 gives 1 * 8 + 2 = 10.
    /// </summary>
    public const int ColumnsFieldNumber = 1;
    /// <summary>
    /// The codec ties the tag to the element parser. The same codec object is used by WriteTo,
    /// CalculateSize and AddEntriesFrom, so writing, sizing and reading agree on the tag.
    /// </summary>
    private static readonly pb::FieldCodec<global::Ods.SelectStatement.Types.AttributeItem> _repeated_columns_codec
        = pb::FieldCodec.ForMessage(10, global::Ods.SelectStatement.Types.AttributeItem.Parser);
    /// <summary>
    /// Readonly so the list object stays the same for the life of the message; only the copy
    /// constructor assigns it again, and it does so with a cloned list.
    /// </summary>
    private readonly pbc::RepeatedField<global::Ods.SelectStatement.Types.AttributeItem> columns_ = new pbc::RepeatedField<global::Ods.SelectStatement.Types.AttributeItem>();

    public const int WhereFieldNumber = 2;
    /// <summary>
    /// Field 2 gives 2 * 8 + 2 = 18. This value has to match the case label in
    /// MergeFrom(CodedInputStream), or incoming where-entries would end up among the unknown
    /// fields.
    /// </summary>
    private static readonly pb::FieldCodec<global::Ods.SelectStatement.Types.ConditionItem> _repeated_where_codec
        = pb::FieldCodec.ForMessage(18, global::Ods.SelectStatement.Types.ConditionItem.Parser);
    private readonly pbc::RepeatedField<global::Ods.SelectStatement.Types.ConditionItem> where_ = new pbc::RepeatedField<global::Ods.SelectStatement.Types.ConditionItem>();

    public const int JoinsFieldNumber = 3;
    /// <summary>
    /// Field 3 gives 3 * 8 + 2 = 26, the case label that MergeFrom(CodedInputStream) uses for
    /// joins.
    /// </summary>
    private static readonly pb::FieldCodec<global::Ods.SelectStatement.Types.JoinItem> _repeated_joins_codec
        = pb::FieldCodec.ForMessage(26, global::Ods.SelectStatement.Types.JoinItem.Parser);
    private readonly pbc::RepeatedField<global::Ods.SelectStatement.Types.JoinItem> joins_ = new pbc::RepeatedField<global::Ods.SelectStatement.Types.JoinItem>();

    public const int OrderByFieldNumber = 4;
    /// <summary>
    /// Field 4 gives 4 * 8 + 2 = 34, the case label that MergeFrom(CodedInputStream) uses for
    /// order-by entries.
    /// </summary>
    private static readonly pb::FieldCodec<global::Ods.SelectStatement.Types.OrderByItem> _repeated_orderBy_codec
        = pb::FieldCodec.ForMessage(34, global::Ods.SelectStatement.Types.OrderByItem.Parser);
    private readonly pbc::RepeatedField<global::Ods.SelectStatement.Types.OrderByItem> orderBy_ = new pbc::RepeatedField<global::Ods.SelectStatement.Types.OrderByItem>();

    public const int GroupByFieldNumber = 5;
    /// <summary>
    /// Field 5 gives 5 * 8 + 2 = 42, the case label that MergeFrom(CodedInputStream) uses for
    /// group-by entries.
    /// </summary>
    private static readonly pb::FieldCodec<global::Ods.SelectStatement.Types.GroupByItem> _repeated_groupBy_codec
        = pb::FieldCodec.ForMessage(42, global::Ods.SelectStatement.Types.GroupByItem.Parser);
    private readonly pbc::RepeatedField<global::Ods.SelectStatement.Types.GroupByItem> groupBy_ = new pbc::RepeatedField<global::Ods.SelectStatement.Types.GroupByItem>();

    /// <summary>
    /// Leaves every list empty and every long at zero, which is exactly the state an empty input
    /// decodes to.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public SelectStatement() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public SelectStatement(SelectStatement other) : this() {
      columns_ = other.columns_.Clone();
      where_ = other.where_.Clone();
      joins_ = other.joins_.Clone();
      orderBy_ = other.orderBy_.Clone();
      groupBy_ = other.groupBy_.Clone();
      rowLimit_ = other.rowLimit_;
      rowStart_ = other.rowStart_;
      valuesLimit_ = other.valuesLimit_;
      valuesStart_ = other.valuesStart_;
      // Copying the unknown fields means a message passed through Clone and then WriteTo still
      // carries the tags this class does not understand.
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public SelectStatement Clone() {
      // Callers wanting an independent copy use this rather than assigning the reference, since
      // all lists are mutable.
      return new SelectStatement(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public pbc::RepeatedField<global::Ods.SelectStatement.Types.AttributeItem> Columns {
      // Returns the live list, not a copy; adding to it changes this message directly. There is no
      // setter because the field is readonly.
      get { return columns_; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public pbc::RepeatedField<global::Ods.SelectStatement.Types.ConditionItem> Where {
      // Each entry is a ConditionItem holding either a conjunction or a condition. Entries keep
      // the order they are added in, and that order survives a write and read round trip.
      get { return where_; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public pbc::RepeatedField<global::Ods.SelectStatement.Types.JoinItem> Joins {
      // Join entries are kept and written in the order they were added.
      get { return joins_; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public pbc::RepeatedField<global::Ods.SelectStatement.Types.OrderByItem> OrderBy {
      // Entry order is kept on the wire, so the first order-by entry is still first after
      // decoding.
      get { return orderBy_; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public pbc::RepeatedField<global::Ods.SelectStatement.Types.GroupByItem> GroupBy {
      // Like the other lists, this one is shared with the caller and has no setter.
      get { return groupBy_; }
    }

    /// <summary>Field number for the "rowLimit" field.</summary>
    public const int RowLimitFieldNumber = 6;
    /// <summary>
    /// Zero is both the default and the value left off the wire, so a reader cannot tell an
    /// explicit zero from an unset value.
    /// </summary>
    private long rowLimit_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public long RowLimit {
      get { return rowLimit_; }
      // No range check: any long is stored, including negatives. A negative value still goes
      // through WriteInt64 as a ten-byte varint.
      set {
        rowLimit_ = value;
      }
    }

    /// <summary>Field number for the "rowStart" field.</summary>
    public const int RowStartFieldNumber = 7;
    /// <summary>
    /// Same zero-means-unset rule as rowLimit_: a RowStart of 0 is never written and decodes back
    /// as 0.
    /// </summary>
    private long rowStart_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public long RowStart {
      get { return rowStart_; }
      // Accepts any long without checks; what counts as a valid start is left to the code that
      // reads the statement.
      set {
        rowStart_ = value;
      }
    }

    /// <summary>Field number for the "valuesLimit" field.</summary>
    public const int ValuesLimitFieldNumber = 8;
    /// <summary>
    /// Written with tag 64 only when non-zero; zero reads back the same as never set.
    /// </summary>
    private long valuesLimit_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public long ValuesLimit {
      get { return valuesLimit_; }
      // Stores the value unchanged; MergeFrom(SelectStatement) can overwrite it only with a
      // non-zero value.
      set {
        valuesLimit_ = value;
      }
    }

    /// <summary>Field number for the "valuesStart" field.</summary>
    public const int ValuesStartFieldNumber = 9;
    /// <summary>
    /// Written with tag 72 only when non-zero; zero reads back the same as never set.
    /// </summary>
    private long valuesStart_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public long ValuesStart {
      get { return valuesStart_; }
      // Stores the value unchanged, with no check against the other three paging values.
      set {
        valuesStart_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override bool Equals(object other) {
      // The 'as' cast turns an object of any other type into null, and the typed overload returns
      // false for null.
      return Equals(other as SelectStatement);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public bool Equals(SelectStatement other) {
      // A null argument never equals an instance.
      if (ReferenceEquals(other, null)) {
        return false;
      }
      // Same reference is equal without comparing any fields.
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // RepeatedField.Equals compares element by element in order, so the same columns in a
      // different order make two statements unequal.
      if(!columns_.Equals(other.columns_)) return false;
      if(!where_.Equals(other.where_)) return false;
      if(!joins_.Equals(other.joins_)) return false;
      if(!orderBy_.Equals(other.orderBy_)) return false;
      if(!groupBy_.Equals(other.groupBy_)) return false;
      // The longs are compared directly. Since zero is the unset value, an unset field and an
      // explicit zero count as equal.
      if (RowLimit != other.RowLimit) return false;
      if (RowStart != other.RowStart) return false;
      if (ValuesLimit != other.ValuesLimit) return false;
      if (ValuesStart != other.ValuesStart) return false;
      // Two statements with identical known fields still differ if only one of them carries extra
      // unknown tags.
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override int GetHashCode() {
      // Starts at 1 and XORs the parts in. Lists always go in, while each long is mixed in only
      // when non-zero, following the same rule as WriteTo. Equal statements have equal parts, so
      // they always hash the same. XOR can cancel: RowLimit 5 with RowStart 5 hashes like both
      // zero, which only causes a hash collision; Equals still tells the two apart.
      int hash = 1;
      hash ^= columns_.GetHashCode();
      hash ^= where_.GetHashCode();
      hash ^= joins_.GetHashCode();
      hash ^= orderBy_.GetHashCode();
      hash ^= groupBy_.GetHashCode();
      if (RowLimit != 0L) hash ^= RowLimit.GetHashCode();
      if (RowStart != 0L) hash ^= RowStart.GetHashCode();
      if (ValuesLimit != 0L) hash ^= ValuesLimit.GetHashCode();
      if (ValuesStart != 0L) hash ^= ValuesStart.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override string ToString() {
      // Produces JSON text for logs and debugging; it is not the binary form that WriteTo
      // produces.
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void WriteTo(pb::CodedOutputStream output) {
      columns_.WriteTo(output, _repeated_columns_codec);
      where_.WriteTo(output, _repeated_where_codec);
      joins_.WriteTo(output, _repeated_joins_codec);
      orderBy_.WriteTo(output, _repeated_orderBy_codec);
      groupBy_.WriteTo(output, _repeated_groupBy_codec);
      if (RowLimit != 0L) {
        // Tag 48 is field 6 with wire type 0 (varint): 6 * 8 + 0 = 48. Tags 56, 64 and 72 follow
        // the same pattern for fields 7 to 9.
        output.WriteRawTag(48);
        // Example: RowLimit 100 writes the tag byte 48 and the single varint byte 100, two bytes
        // in all.
        output.WriteInt64(RowLimit);
      }
      if (RowStart != 0L) {
        output.WriteRawTag(56);
        output.WriteInt64(RowStart);
      }
      if (ValuesLimit != 0L) {
        output.WriteRawTag(64);
        output.WriteInt64(ValuesLimit);
      }
      if (ValuesStart != 0L) {
        output.WriteRawTag(72);
        output.WriteInt64(ValuesStart);
      }
      // Unknown fields always go after the known ones, so their place in the original input is not
      // kept, only their content.
      if (_unknownFields != null) {
        _unknownFields.WriteTo(output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public int CalculateSize() {
      int size = 0;
      // Each list's size includes one tag and one length prefix per element, as defined by its
      // codec.
      size += columns_.CalculateSize(_repeated_columns_codec);
      size += where_.CalculateSize(_repeated_where_codec);
      size += joins_.CalculateSize(_repeated_joins_codec);
      size += orderBy_.CalculateSize(_repeated_orderBy_codec);
      size += groupBy_.CalculateSize(_repeated_groupBy_codec);
      if (RowLimit != 0L) {
        // The 1 is the single tag byte; every tag here is below 128, so one byte is enough.
        // Example: RowLimit 300 needs 1 + 2 = 3 bytes, because 300 takes two varint bytes.
        size += 1 + pb::CodedOutputStream.ComputeInt64Size(RowLimit);
      }
      if (RowStart != 0L) {
        size += 1 + pb::CodedOutputStream.ComputeInt64Size(RowStart);
      }
      if (ValuesLimit != 0L) {
        size += 1 + pb::CodedOutputStream.ComputeInt64Size(ValuesLimit);
      }
      if (ValuesStart != 0L) {
        size += 1 + pb::CodedOutputStream.ComputeInt64Size(ValuesStart);
      }
      if (_unknownFields != null) {
        // Unknown fields are counted so the total still matches what WriteTo writes for them.
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void MergeFrom(SelectStatement other) {
      if (other == null) {
        return;
      }
      columns_.Add(other.columns_);
      where_.Add(other.where_);
      joins_.Add(other.joins_);
      orderBy_.Add(other.orderBy_);
      groupBy_.Add(other.groupBy_);
      // Zero stands for "not set" here, in line with WriteTo skipping zeros, so only values the
      // other side actually set take effect.
      if (other.RowLimit != 0L) {
        RowLimit = other.RowLimit;
      }
      if (other.RowStart != 0L) {
        RowStart = other.RowStart;
      }
      if (other.ValuesLimit != 0L) {
        ValuesLimit = other.ValuesLimit;
      }
      if (other.ValuesStart != 0L) {
        ValuesStart = other.ValuesStart;
      }
      // The unknown fields of both sides are combined, so neither side's extra tags are lost.
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void MergeFrom(pb::CodedInputStream input) {
      uint tag;
      while ((tag = input.ReadTag()) != 0) {
      switch(tag) {
          default:
            // MergeFieldFrom uses the wire type held in the tag to read the whole field, so the
            // stream stays in step even for fields this class has no case for.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, input);
            break;
          case 10: {
            // Decodes each AttributeItem record under tag 10 with the codec's parser and adds it
            // to the end of the list.
            columns_.AddEntriesFrom(input, _repeated_columns_codec);
            break;
          }
          case 18: {
            // Tag 18 records become ConditionItem entries appended after any entries already
            // present.
            where_.AddEntriesFrom(input, _repeated_where_codec);
            break;
          }
          case 26: {
            joins_.AddEntriesFrom(input, _repeated_joins_codec);
            break;
          }
          case 34: {
            orderBy_.AddEntriesFrom(input, _repeated_orderBy_codec);
            break;
          }
          case 42: {
            groupBy_.AddEntriesFrom(input, _repeated_groupBy_codec);
            break;
          }
          case 48: {
            // If tag 48 appears twice in one stream the later value wins. An explicit 0 on the
            // wire is stored as 0, the same as unset.
            RowLimit = input.ReadInt64();
            break;
          }
          case 56: {
            RowStart = input.ReadInt64();
            break;
          }
          case 64: {
            ValuesLimit = input.ReadInt64();
            break;
          }
          case 72: {
            ValuesStart = input.ReadInt64();
            break;
          }
        }
      }
    }

    #region Nested types
    /// <summary>Container for nested types declared in the SelectStatement message type.</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public static class Types {
      /// <summary>
      /// A where-list entry that holds one of two things at a time, as tracked by itemOneOfCase_: a
      /// ConjuctionEnum value or a Condition message. Both share itemOneOf_, so setting one
      /// discards the other.
      /// </summary>
      public sealed class ConditionItem : pb::IMessage<ConditionItem>
      {
        /// <summary>
        /// Parsing starts from an item whose case is None.
        /// </summary>
        private static readonly pb::MessageParser<ConditionItem> _parser = new pb::MessageParser<ConditionItem>(() => new ConditionItem());
        private pb::UnknownFieldSet _unknownFields;

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public static pb::MessageParser<ConditionItem> Parser { get { return _parser; } }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public static pbr::MessageDescriptor Descriptor {
          // Position among SelectStatement's nested types: ConditionItem is 0, and OrderByItem,
          // GroupByItem, AttributeItem and JoinItem follow at 1 to 4, in the same order they are
          // declared in this class.
          get { return global::Ods.SelectStatement.Descriptor.NestedTypes[0]; }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        pbr::MessageDescriptor pb::IMessage.Descriptor {
          get { return Descriptor; }
        }

        /// <summary>Constructor.</summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public ConditionItem() {
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public ConditionItem(ConditionItem other) : this() {
          switch (other.ItemOneOfCase) {
            case ItemOneOfOneofCase.Conjunction:
              // Going through the setter also sets the case, so the copy reports Conjunction just
              // like the source.
              Conjunction = other.Conjunction;
              break;
            case ItemOneOfOneofCase.Condition:
              Condition = other.Condition.Clone();
              break;
          }

          // Unknown fields are cloned, so the copy writes the same extra tags as the source.
          _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public ConditionItem Clone() {
          return new ConditionItem(this);
        }

        /// <summary>Field number for the "conjunction" field.</summary>
        public const int ConjunctionFieldNumber = 1;
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public global::Ods.SelectStatement.Types.ConditionItem.Types.ConjuctionEnum Conjunction {
          // When the case is not Conjunction this returns CoAnd, the zero value, so the getter
          // alone cannot tell "CoAnd set" from "nothing set"; ItemOneOfCase tells them apart.
          get { return itemOneOfCase_ == ItemOneOfOneofCase.Conjunction ? (global::Ods.SelectStatement.Types.ConditionItem.Types.ConjuctionEnum) itemOneOf_ : global::Ods.SelectStatement.Types.ConditionItem.Types.ConjuctionEnum.CoAnd; }
          // Setting a conjunction replaces any Condition stored before, since both share
          // itemOneOf_.
          set {
            itemOneOf_ = value;
            itemOneOfCase_ = ItemOneOfOneofCase.Conjunction;
          }
        }

        /// <summary>Field number for the "condition" field.</summary>
        public const int ConditionFieldNumber = 2;
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public global::Ods.SelectStatement.Types.ConditionItem.Types.Condition Condition {
          // Returns null unless the case is Condition, including when a conjunction is set.
          get { return itemOneOfCase_ == ItemOneOfOneofCase.Condition ? (global::Ods.SelectStatement.Types.ConditionItem.Types.Condition) itemOneOf_ : null; }
          set {
            itemOneOf_ = value;
            // Assigning null sets the case back to None, which also drops a conjunction that was
            // set before.
            itemOneOfCase_ = value == null ? ItemOneOfOneofCase.None : ItemOneOfOneofCase.Condition;
          }
        }

        /// <summary>
        /// Holds the active member as object: a boxed enum or int for the conjunction, or a
        /// Condition reference. The getters cast it back according to itemOneOfCase_.
        /// </summary>
        private object itemOneOf_;
        /// <summary>Enum of possible cases for the "itemOneOf" oneof.</summary>
        public enum ItemOneOfOneofCase {
          /// <summary>
          /// The state of a new item and of one after ClearItemOneOf. Conjunction (1) and Condition
          /// (2) use the same numbers as their field numbers.
          /// </summary>
          None = 0,
          Conjunction = 1,
          Condition = 2,
        }
        /// <summary>
        /// Always changed together with itemOneOf_, so the case and the stored object never
        /// disagree.
        /// </summary>
        private ItemOneOfOneofCase itemOneOfCase_ = ItemOneOfOneofCase.None;
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public ItemOneOfOneofCase ItemOneOfCase {
          get { return itemOneOfCase_; }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public void ClearItemOneOf() {
          itemOneOfCase_ = ItemOneOfOneofCase.None;
          itemOneOf_ = null;
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public override bool Equals(object other) {
          return Equals(other as ConditionItem);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public bool Equals(ConditionItem other) {
          if (ReferenceEquals(other, null)) {
            return false;
          }
          if (ReferenceEquals(other, this)) {
            return true;
          }
          // For items that are not in the Conjunction case both sides read CoAnd here, so this
          // check passes and the decision falls to the later checks.
          if (Conjunction != other.Conjunction) return false;
          if (!object.Equals(Condition, other.Condition)) return false;
          if (ItemOneOfCase != other.ItemOneOfCase) return false;
          return Equals(_unknownFields, other._unknownFields);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public override int GetHashCode() {
          int hash = 1;
          // Only the active member is hashed, then the case number is mixed in. Example: an unset
          // item gives 1 ^ 0 = 1, while one set to CoAnd gives 1 ^ 0 ^ 1 = 0, since CoAnd hashes
          // to its value 0.
          if (itemOneOfCase_ == ItemOneOfOneofCase.Conjunction) hash ^= Conjunction.GetHashCode();
          if (itemOneOfCase_ == ItemOneOfOneofCase.Condition) hash ^= Condition.GetHashCode();
          hash ^= (int) itemOneOfCase_;
          if (_unknownFields != null) {
            hash ^= _unknownFields.GetHashCode();
          }
          return hash;
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public override string ToString() {
          return pb::JsonFormatter.ToDiagnosticString(this);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public void WriteTo(pb::CodedOutputStream output) {
          if (itemOneOfCase_ == ItemOneOfOneofCase.Conjunction) {
            // Tag 8 is field 1 as a varint; tag 18 below is field 2 as a length-delimited message.
            output.WriteRawTag(8);
            output.WriteEnum((int) Conjunction);
          }
          if (itemOneOfCase_ == ItemOneOfOneofCase.Condition) {
            output.WriteRawTag(18);
            // WriteMessage writes the Condition's size first and then its bytes, which is why
            // Condition.CalculateSize must match its WriteTo.
            output.WriteMessage(Condition);
          }
          if (_unknownFields != null) {
            _unknownFields.WriteTo(output);
          }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public int CalculateSize() {
          int size = 0;
          if (itemOneOfCase_ == ItemOneOfOneofCase.Conjunction) {
            size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) Conjunction);
          }
          if (itemOneOfCase_ == ItemOneOfOneofCase.Condition) {
            size += 1 + pb::CodedOutputStream.ComputeMessageSize(Condition);
          }
          if (_unknownFields != null) {
            size += _unknownFields.CalculateSize();
          }
          return size;
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public void MergeFrom(ConditionItem other) {
          if (other == null) {
            return;
          }
          switch (other.ItemOneOfCase) {
            case ItemOneOfOneofCase.Conjunction:
              Conjunction = other.Conjunction;
              break;
            case ItemOneOfOneofCase.Condition:
              // The getter returns null when the active member is a conjunction, so a new
              // Condition takes its place and the conjunction is dropped.
              if (Condition == null) {
                Condition = new global::Ods.SelectStatement.Types.ConditionItem.Types.Condition();
              }
              Condition.MergeFrom(other.Condition);
              break;
          }

          _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public void MergeFrom(pb::CodedInputStream input) {
          uint tag;
          while ((tag = input.ReadTag()) != 0) {
          switch(tag) {
              default:
                _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, input);
                break;
              case 8: {
                // The int from ReadEnum is boxed as int. The getter's cast still works because the
                // runtime unboxes a boxed int as an enum whose underlying type is int. Any int is
                // kept, including values outside 0 to 4.
                itemOneOf_ = input.ReadEnum();
                itemOneOfCase_ = ItemOneOfOneofCase.Conjunction;
                break;
              }
              case 18: {
                // When a Condition is already set, its content is first copied into the new object
                // and the incoming bytes are merged on top, so a field that appears twice merges
                // rather than replaces. Otherwise reading starts from empty. Either way the result
                // replaces the old Condition object instead of changing it.
                global::Ods.SelectStatement.Types.ConditionItem.Types.Condition subBuilder = new global::Ods.SelectStatement.Types.ConditionItem.Types.Condition();
                if (itemOneOfCase_ == ItemOneOfOneofCase.Condition) {
                  subBuilder.MergeFrom(Condition);
                }
                input.ReadMessage(subBuilder);
                Condition = subBuilder;
                break;
              }
            }
          }
        }

        #region Nested types
        /// <summary>Container for nested types declared in the ConditionItem message type.</summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public static class Types {
          /// <summary>
          /// CoAnd is 0 and is therefore what the Conjunction getter reports when no conjunction is
          /// set. Values sent outside 0 to 4 are still stored, as plain ints.
          /// </summary>
          public enum ConjuctionEnum {
            [pbr::OriginalName("CO_AND")] CoAnd = 0,
            [pbr::OriginalName("CO_OR")] CoOr = 1,
            [pbr::OriginalName("CO_NOT")] CoNot = 2,
            [pbr::OriginalName("CO_OPEN")] CoOpen = 3,
            [pbr::OriginalName("CO_CLOSE")] CoClose = 4,
          }

          /// <summary>
          /// A single comparison entry: Aid, Attribute, UnitId and Operator, plus at most one value
          /// member chosen by valueOneOfCase_. One of the value members is a whole SelectStatement,
          /// so Clone, Equals, WriteTo, CalculateSize and both MergeFrom overloads recurse through
          /// nested statements.
          /// </summary>
          public sealed class Condition : pb::IMessage<Condition>
          {
            private static readonly pb::MessageParser<Condition> _parser = new pb::MessageParser<Condition>(() => new Condition());
            private pb::UnknownFieldSet _unknownFields;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            public static pb::MessageParser<Condition> Parser { get { return _parser; } }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            public static pbr::MessageDescriptor Descriptor {
              // First nested type of ConditionItem; Condition is the only message declared inside
              // it.
              get { return global::Ods.SelectStatement.Types.ConditionItem.Descriptor.NestedTypes[0]; }
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            pbr::MessageDescriptor pb::IMessage.Descriptor {
              get { return Descriptor; }
            }

            /// <summary>Constructor.</summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            public Condition() {
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            public Condition(Condition other) : this() {
              aid_ = other.aid_;
              attribute_ = other.attribute_;
              unitId_ = other.unitId_;
              operator_ = other.operator_;
              switch (other.ValueOneOfCase) {
                case ValueOneOfOneofCase.StringArray:
                  StringArray = other.StringArray.Clone();
                  break;
                case ValueOneOfOneofCase.LongArray:
                  LongArray = other.LongArray.Clone();
                  break;
                case ValueOneOfOneofCase.FloatArray:
                  FloatArray = other.FloatArray.Clone();
                  break;
                case ValueOneOfOneofCase.BooleanArray:
                  BooleanArray = other.BooleanArray.Clone();
                  break;
                case ValueOneOfOneofCase.ByteArray:
                  ByteArray = other.ByteArray.Clone();
                  break;
                case ValueOneOfOneofCase.DoubleArray:
                  DoubleArray = other.DoubleArray.Clone();
                  break;
                case ValueOneOfOneofCase.LonglongArray:
                  LonglongArray = other.LonglongArray.Clone();
                  break;
                case ValueOneOfOneofCase.NestedStatement:
                  // Clone recurses through the nested statement's lists and any conditions inside
                  // them.
                  NestedStatement = other.NestedStatement.Clone();
                  break;
              }

              _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            public Condition Clone() {
              return new Condition(this);
            }

            /// <summary>Field number for the "aid" field.</summary>
            public const int AidFieldNumber = 1;
            /// <summary>
            /// Zero is the default and is not written.
            /// </summary>
            private long aid_;
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            public long Aid {
              get { return aid_; }
              set {
                aid_ = value;
              }
            }

            /// <summary>Field number for the "attribute" field.</summary>
            public const int AttributeFieldNumber = 2;
            /// <summary>
            /// Starts as the empty string rather than null, so the Length checks in WriteTo,
            /// CalculateSize, GetHashCode and MergeFrom never meet null.
            /// </summary>
            private string attribute_ = "";
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            public string Attribute {
              get { return attribute_; }
              set {
                // CheckNotNull throws ArgumentNullException for null, which keeps the non-null
                // rule those Length checks depend on.
                attribute_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
              }
            }

            /// <summary>Field number for the "unitId" field.</summary>
            public const int UnitIdFieldNumber = 3;
            /// <summary>
            /// Zero is the default and is not written; a merge never copies a zero over a set
            /// value.
            /// </summary>
            private long unitId_;
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            public long UnitId {
              get { return unitId_; }
              set {
                unitId_ = value;
              }
            }

            /// <summary>Field number for the "operator" field.</summary>
            public const int OperatorFieldNumber = 4;
            /// <summary>
            /// Defaults to OpEq (0), which is skipped on write, so a condition using OpEq carries
            /// no operator field at all and decodes back to OpEq.
            /// </summary>
            private global::Ods.SelectStatement.Types.ConditionItem.Types.Condition.Types.OperatorEnum operator_ = global::Ods.SelectStatement.Types.ConditionItem.Types.Condition.Types.OperatorEnum.OpEq;
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            public global::Ods.SelectStatement.Types.ConditionItem.Types.Condition.Types.OperatorEnum Operator {
              get { return operator_; }
              set {
                // Any enum value is stored without checks, including ints outside the declared
                // range.
                operator_ = value;
              }
            }

            /// <summary>Field number for the "stringArray" field.</summary>
            public const int StringArrayFieldNumber = 5;
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            public global::Ods.StringArray StringArray {
              // Each of the eight value getters returns null unless its own case is active, so at
              // most one of them is non-null at a time.
              get { return valueOneOfCase_ == ValueOneOfOneofCase.StringArray ? (global::Ods.StringArray) valueOneOf_ : null; }
              set {
                // Setting any value member replaces the one that was active. Setting null clears
                // the case to None even when a different member was active: with LongArray set,
                // assigning StringArray = null leaves both getters returning null.
                valueOneOf_ = value;
                valueOneOfCase_ = value == null ? ValueOneOfOneofCase.None : ValueOneOfOneofCase.StringArray;
              }
            }

            /// <summary>Field number for the "longArray" field.</summary>
            public const int LongArrayFieldNumber = 6;
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            public global::Ods.LongArray LongArray {
              get { return valueOneOfCase_ == ValueOneOfOneofCase.LongArray ? (global::Ods.LongArray) valueOneOf_ : null; }
              set {
                valueOneOf_ = value;
                valueOneOfCase_ = value == null ? ValueOneOfOneofCase.None : ValueOneOfOneofCase.LongArray;
              }
            }

            /// <summary>Field number for the "floatArray" field.</summary>
            public const int FloatArrayFieldNumber = 7;
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            public global::Ods.FloatArray FloatArray {
              get { return valueOneOfCase_ == ValueOneOfOneofCase.FloatArray ? (global::Ods.FloatArray) valueOneOf_ : null; }
              set {
                valueOneOf_ = value;
                valueOneOfCase_ = value == null ? ValueOneOfOneofCase.None : ValueOneOfOneofCase.FloatArray;
              }
            }

            /// <summary>Field number for the "booleanArray" field.</summary>
            public const int BooleanArrayFieldNumber = 8;
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            public global::Ods.BooleanArray BooleanArray {
              get { return valueOneOfCase_ == ValueOneOfOneofCase.BooleanArray ? (global::Ods.BooleanArray) valueOneOf_ : null; }
              set {
                valueOneOf_ = value;
                valueOneOfCase_ = value == null ? ValueOneOfOneofCase.None : ValueOneOfOneofCase.BooleanArray;
              }
            }

            /// <summary>Field number for the "byteArray" field.</summary>
            public const int ByteArrayFieldNumber = 9;
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            public global::Ods.ByteArray ByteArray {
              get { return valueOneOfCase_ == ValueOneOfOneofCase.ByteArray ? (global::Ods.ByteArray) valueOneOf_ : null; }
              set {
                valueOneOf_ = value;
                valueOneOfCase_ = value == null ? ValueOneOfOneofCase.None : ValueOneOfOneofCase.ByteArray;
              }
            }

            /// <summary>Field number for the "doubleArray" field.</summary>
            public const int DoubleArrayFieldNumber = 10;
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            public global::Ods.DoubleArray DoubleArray {
              get { return valueOneOfCase_ == ValueOneOfOneofCase.DoubleArray ? (global::Ods.DoubleArray) valueOneOf_ : null; }
              set {
                valueOneOf_ = value;
                valueOneOfCase_ = value == null ? ValueOneOfOneofCase.None : ValueOneOfOneofCase.DoubleArray;
              }
            }

            /// <summary>Field number for the "longlongArray" field.</summary>
            public const int LonglongArrayFieldNumber = 11;
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            public global::Ods.LonglongArray LonglongArray {
              get { return valueOneOfCase_ == ValueOneOfOneofCase.LonglongArray ? (global::Ods.LonglongArray) valueOneOf_ : null; }
              set {
                valueOneOf_ = value;
                valueOneOfCase_ = value == null ? ValueOneOfOneofCase.None : ValueOneOfOneofCase.LonglongArray;
              }
            }

            /// <summary>Field number for the "nestedStatement" field.</summary>
            public const int NestedStatementFieldNumber = 12;
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            public global::Ods.SelectStatement NestedStatement {
              // Holds a whole SelectStatement inside the condition, so statements can nest to any
              // depth. The same null-clears-the-case rule applies as for the arrays.
              get { return valueOneOfCase_ == ValueOneOfOneofCase.NestedStatement ? (global::Ods.SelectStatement) valueOneOf_ : null; }
              set {
                valueOneOf_ = value;
                valueOneOfCase_ = value == null ? ValueOneOfOneofCase.None : ValueOneOfOneofCase.NestedStatement;
              }
            }

            /// <summary>
            /// Holds the one active value object. Its type always matches valueOneOfCase_, because
            /// each setter and ClearValueOneOf change both together.
            /// </summary>
            private object valueOneOf_;
            /// <summary>Enum of possible cases for the "valueOneOf" oneof.</summary>
            public enum ValueOneOfOneofCase {
              /// <summary>
              /// None (0) means no value member. The other case numbers equal the field numbers 5
              /// to 12 of their members.
              /// </summary>
              None = 0,
              StringArray = 5,
              LongArray = 6,
              FloatArray = 7,
              BooleanArray = 8,
              ByteArray = 9,
              DoubleArray = 10,
              LonglongArray = 11,
              NestedStatement = 12,
            }
            /// <summary>
            /// Starts as None, so a new Condition has no value member and writes none.
            /// </summary>
            private ValueOneOfOneofCase valueOneOfCase_ = ValueOneOfOneofCase.None;
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            public ValueOneOfOneofCase ValueOneOfCase {
              get { return valueOneOfCase_; }
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            public void ClearValueOneOf() {
              valueOneOfCase_ = ValueOneOfOneofCase.None;
              valueOneOf_ = null;
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            public override bool Equals(object other) {
              return Equals(other as Condition);
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            public bool Equals(Condition other) {
              if (ReferenceEquals(other, null)) {
                return false;
              }
              if (ReferenceEquals(other, this)) {
                return true;
              }
              if (Aid != other.Aid) return false;
              // String != compares content ordinally, so "abc" and "ABC" count as different.
              if (Attribute != other.Attribute) return false;
              if (UnitId != other.UnitId) return false;
              if (Operator != other.Operator) return false;
              if (!object.Equals(StringArray, other.StringArray)) return false;
              if (!object.Equals(LongArray, other.LongArray)) return false;
              if (!object.Equals(FloatArray, other.FloatArray)) return false;
              if (!object.Equals(BooleanArray, other.BooleanArray)) return false;
              if (!object.Equals(ByteArray, other.ByteArray)) return false;
              if (!object.Equals(DoubleArray, other.DoubleArray)) return false;
              if (!object.Equals(LonglongArray, other.LonglongArray)) return false;
              // For nested statements this calls SelectStatement.Equals, which compares the whole
              // nested tree.
              if (!object.Equals(NestedStatement, other.NestedStatement)) return false;
              // Also requires the same active case on both sides.
              if (ValueOneOfCase != other.ValueOneOfCase) return false;
              return Equals(_unknownFields, other._unknownFields);
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            public override int GetHashCode() {
              // Default values add nothing, following WriteTo's skip rules: OpEq, an empty
              // Attribute and zero longs are left out. The active value member's hash is mixed in,
              // then the case number (5 to 12, or 0).
              int hash = 1;
              if (Aid != 0L) hash ^= Aid.GetHashCode();
              if (Attribute.Length != 0) hash ^= Attribute.GetHashCode();
              if (UnitId != 0L) hash ^= UnitId.GetHashCode();
              if (Operator != global::Ods.SelectStatement.Types.ConditionItem.Types.Condition.Types.OperatorEnum.OpEq) hash ^= Operator.GetHashCode();
              if (valueOneOfCase_ == ValueOneOfOneofCase.StringArray) hash ^= StringArray.GetHashCode();
              if (valueOneOfCase_ == ValueOneOfOneofCase.LongArray) hash ^= LongArray.GetHashCode();
              if (valueOneOfCase_ == ValueOneOfOneofCase.FloatArray) hash ^= FloatArray.GetHashCode();
              if (valueOneOfCase_ == ValueOneOfOneofCase.BooleanArray) hash ^= BooleanArray.GetHashCode();
              if (valueOneOfCase_ == ValueOneOfOneofCase.ByteArray) hash ^= ByteArray.GetHashCode();
              if (valueOneOfCase_ == ValueOneOfOneofCase.DoubleArray) hash ^= DoubleArray.GetHashCode();
              if (valueOneOfCase_ == ValueOneOfOneofCase.LonglongArray) hash ^= LonglongArray.GetHashCode();
              if (valueOneOfCase_ == ValueOneOfOneofCase.NestedStatement) hash ^= NestedStatement.GetHashCode();
              hash ^= (int) valueOneOfCase_;
              if (_unknownFields != null) {
                hash ^= _unknownFields.GetHashCode();
              }
              return hash;
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            public override string ToString() {
              return pb::JsonFormatter.ToDiagnosticString(this);
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            public void WriteTo(pb::CodedOutputStream output) {
              if (Aid != 0L) {
                output.WriteRawTag(8);
                output.WriteInt64(Aid);
              }
              // An empty Attribute is not written and decodes back as the empty string.
              if (Attribute.Length != 0) {
                output.WriteRawTag(18);
                output.WriteString(Attribute);
              }
              if (UnitId != 0L) {
                output.WriteRawTag(24);
                output.WriteInt64(UnitId);
              }
              // OpEq is not written, because the reader's default already gives OpEq.
              if (Operator != global::Ods.SelectStatement.Types.ConditionItem.Types.Condition.Types.OperatorEnum.OpEq) {
                output.WriteRawTag(32);
                output.WriteEnum((int) Operator);
              }
              if (valueOneOfCase_ == ValueOneOfOneofCase.StringArray) {
                // Tag 42 is field 5, length-delimited: 5 * 8 + 2 = 42.
                output.WriteRawTag(42);
                output.WriteMessage(StringArray);
              }
              if (valueOneOfCase_ == ValueOneOfOneofCase.LongArray) {
                output.WriteRawTag(50);
                output.WriteMessage(LongArray);
              }
              if (valueOneOfCase_ == ValueOneOfOneofCase.FloatArray) {
                output.WriteRawTag(58);
                output.WriteMessage(FloatArray);
              }
              if (valueOneOfCase_ == ValueOneOfOneofCase.BooleanArray) {
                output.WriteRawTag(66);
                output.WriteMessage(BooleanArray);
              }
              if (valueOneOfCase_ == ValueOneOfOneofCase.ByteArray) {
                output.WriteRawTag(74);
                output.WriteMessage(ByteArray);
              }
              if (valueOneOfCase_ == ValueOneOfOneofCase.DoubleArray) {
                output.WriteRawTag(82);
                output.WriteMessage(DoubleArray);
              }
              if (valueOneOfCase_ == ValueOneOfOneofCase.LonglongArray) {
                output.WriteRawTag(90);
                output.WriteMessage(LonglongArray);
              }
              if (valueOneOfCase_ == ValueOneOfOneofCase.NestedStatement) {
                // Tag 98 is field 12: 12 * 8 + 2 = 98. Writing the nested statement first needs
                // its size for the length prefix, which walks the whole nested tree.
                output.WriteRawTag(98);
                output.WriteMessage(NestedStatement);
              }
              if (_unknownFields != null) {
                _unknownFields.WriteTo(output);
              }
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            public int CalculateSize() {
              int size = 0;
              if (Aid != 0L) {
                size += 1 + pb::CodedOutputStream.ComputeInt64Size(Aid);
              }
              if (Attribute.Length != 0) {
                // ComputeStringSize counts the UTF-8 bytes plus their length prefix, not the .NET
                // character count.
                size += 1 + pb::CodedOutputStream.ComputeStringSize(Attribute);
              }
              if (UnitId != 0L) {
                size += 1 + pb::CodedOutputStream.ComputeInt64Size(UnitId);
              }
              if (Operator != global::Ods.SelectStatement.Types.ConditionItem.Types.Condition.Types.OperatorEnum.OpEq) {
                size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) Operator);
              }
              if (valueOneOfCase_ == ValueOneOfOneofCase.StringArray) {
                size += 1 + pb::CodedOutputStream.ComputeMessageSize(StringArray);
              }
              if (valueOneOfCase_ == ValueOneOfOneofCase.LongArray) {
                size += 1 + pb::CodedOutputStream.ComputeMessageSize(LongArray);
              }
              if (valueOneOfCase_ == ValueOneOfOneofCase.FloatArray) {
                size += 1 + pb::CodedOutputStream.ComputeMessageSize(FloatArray);
              }
              if (valueOneOfCase_ == ValueOneOfOneofCase.BooleanArray) {
                size += 1 + pb::CodedOutputStream.ComputeMessageSize(BooleanArray);
              }
              if (valueOneOfCase_ == ValueOneOfOneofCase.ByteArray) {
                size += 1 + pb::CodedOutputStream.ComputeMessageSize(ByteArray);
              }
              if (valueOneOfCase_ == ValueOneOfOneofCase.DoubleArray) {
                size += 1 + pb::CodedOutputStream.ComputeMessageSize(DoubleArray);
              }
              if (valueOneOfCase_ == ValueOneOfOneofCase.LonglongArray) {
                size += 1 + pb::CodedOutputStream.ComputeMessageSize(LonglongArray);
              }
              if (valueOneOfCase_ == ValueOneOfOneofCase.NestedStatement) {
                // Includes the nested statement's full size plus its length prefix, by recursing
                // into SelectStatement.CalculateSize.
                size += 1 + pb::CodedOutputStream.ComputeMessageSize(NestedStatement);
              }
              if (_unknownFields != null) {
                size += _unknownFields.CalculateSize();
              }
              return size;
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            public void MergeFrom(Condition other) {
              if (other == null) {
                return;
              }
              if (other.Aid != 0L) {
                Aid = other.Aid;
              }
              if (other.Attribute.Length != 0) {
                Attribute = other.Attribute;
              }
              if (other.UnitId != 0L) {
                UnitId = other.UnitId;
              }
              if (other.Operator != global::Ods.SelectStatement.Types.ConditionItem.Types.Condition.Types.OperatorEnum.OpEq) {
                Operator = other.Operator;
              }
              switch (other.ValueOneOfCase) {
                case ValueOneOfOneofCase.StringArray:
                  // Example: this condition holds a LongArray and the other holds a StringArray.
                  // StringArray reads null, so a new StringArray is set, which drops the
                  // LongArray, and then the other's strings are merged in.
                  if (StringArray == null) {
                    StringArray = new global::Ods.StringArray();
                  }
                  StringArray.MergeFrom(other.StringArray);
                  break;
                case ValueOneOfOneofCase.LongArray:
                  if (LongArray == null) {
                    LongArray = new global::Ods.LongArray();
                  }
                  LongArray.MergeFrom(other.LongArray);
                  break;
                case ValueOneOfOneofCase.FloatArray:
                  if (FloatArray == null) {
                    FloatArray = new global::Ods.FloatArray();
                  }
                  FloatArray.MergeFrom(other.FloatArray);
                  break;
                case ValueOneOfOneofCase.BooleanArray:
                  if (BooleanArray == null) {
                    BooleanArray = new global::Ods.BooleanArray();
                  }
                  BooleanArray.MergeFrom(other.BooleanArray);
                  break;
                case ValueOneOfOneofCase.ByteArray:
                  if (ByteArray == null) {
                    ByteArray = new global::Ods.ByteArray();
                  }
                  ByteArray.MergeFrom(other.ByteArray);
                  break;
                case ValueOneOfOneofCase.DoubleArray:
                  if (DoubleArray == null) {
                    DoubleArray = new global::Ods.DoubleArray();
                  }
                  DoubleArray.MergeFrom(other.DoubleArray);
                  break;
                case ValueOneOfOneofCase.LonglongArray:
                  if (LonglongArray == null) {
                    LonglongArray = new global::Ods.LonglongArray();
                  }
                  LonglongArray.MergeFrom(other.LonglongArray);
                  break;
                case ValueOneOfOneofCase.NestedStatement:
                  if (NestedStatement == null) {
                    NestedStatement = new global::Ods.SelectStatement();
                  }
                  // Merges recursively: the nested statement's lists are appended and its non-zero
                  // longs copied, as SelectStatement.MergeFrom does.
                  NestedStatement.MergeFrom(other.NestedStatement);
                  break;
              }

              // Unknown fields from both conditions are combined.
              _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            public void MergeFrom(pb::CodedInputStream input) {
              uint tag;
              while ((tag = input.ReadTag()) != 0) {
              switch(tag) {
                  default:
                    _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, input);
                    break;
                  case 8: {
                    Aid = input.ReadInt64();
                    break;
                  }
                  case 18: {
                    Attribute = input.ReadString();
                    break;
                  }
                  case 24: {
                    UnitId = input.ReadInt64();
                    break;
                  }
                  case 32: {
                    // Assigns the field directly; any int that is read is kept, even outside the
                    // declared values 0 to 22.
                    operator_ = (global::Ods.SelectStatement.Types.ConditionItem.Types.Condition.Types.OperatorEnum) input.ReadEnum();
                    break;
                  }
                  case 42: {
                    // Same merge-then-replace pattern as ConditionItem's Condition case: an
                    // existing StringArray is copied into the new object first, so a repeated
                    // field 5 merges its contents. A value member of another kind is replaced once
                    // the setter runs.
                    global::Ods.StringArray subBuilder = new global::Ods.StringArray();
                    if (valueOneOfCase_ == ValueOneOfOneofCase.StringArray) {
                      subBuilder.MergeFrom(StringArray);
                    }
                    input.ReadMessage(subBuilder);
                    StringArray = subBuilder;
                    break;
                  }
                  case 50: {
                    global::Ods.LongArray subBuilder = new global::Ods.LongArray();
                    if (valueOneOfCase_ == ValueOneOfOneofCase.LongArray) {
                      subBuilder.MergeFrom(LongArray);
                    }
                    input.ReadMessage(subBuilder);
                    LongArray = subBuilder;
                    break;
                  }
                  case 58: {
                    global::Ods.FloatArray subBuilder = new global::Ods.FloatArray();
                    if (valueOneOfCase_ == ValueOneOfOneofCase.FloatArray) {
                      subBuilder.MergeFrom(FloatArray);
                    }
                    input.ReadMessage(subBuilder);
                    FloatArray = subBuilder;
                    break;
                  }
                  case 66: {
                    global::Ods.BooleanArray subBuilder = new global::Ods.BooleanArray();
                    if (valueOneOfCase_ == ValueOneOfOneofCase.BooleanArray) {
                      subBuilder.MergeFrom(BooleanArray);
                    }
                    input.ReadMessage(subBuilder);
                    BooleanArray = subBuilder;
                    break;
                  }
                  case 74: {
                    global::Ods.ByteArray subBuilder = new global::Ods.ByteArray();
                    if (valueOneOfCase_ == ValueOneOfOneofCase.ByteArray) {
                      subBuilder.MergeFrom(ByteArray);
                    }
                    input.ReadMessage(subBuilder);
                    ByteArray = subBuilder;
                    break;
                  }
                  case 82: {
                    global::Ods.DoubleArray subBuilder = new global::Ods.DoubleArray();
                    if (valueOneOfCase_ == ValueOneOfOneofCase.DoubleArray) {
                      subBuilder.MergeFrom(DoubleArray);
                    }
                    input.ReadMessage(subBuilder);
                    DoubleArray = subBuilder;
                    break;
                  }
                  case 90: {
                    global::Ods.LonglongArray subBuilder = new global::Ods.LonglongArray();
                    if (valueOneOfCase_ == ValueOneOfOneofCase.LonglongArray) {
                      subBuilder.MergeFrom(LonglongArray);
                    }
                    input.ReadMessage(subBuilder);
                    LonglongArray = subBuilder;
                    break;
                  }
                  case 98: {
                    // Each nested statement level is read through ReadMessage, which counts
                    // nesting depth against the stream's recursion limit, so very deep nesting
                    // stops with an exception rather than exhausting the call stack.
                    global::Ods.SelectStatement subBuilder = new global::Ods.SelectStatement();
                    if (valueOneOfCase_ == ValueOneOfOneofCase.NestedStatement) {
                      subBuilder.MergeFrom(NestedStatement);
                    }
                    input.ReadMessage(subBuilder);
                    NestedStatement = subBuilder;
                    break;
                  }
                }
              }
            }

            #region Nested types
            /// <summary>Container for nested types declared in the Condition message type.</summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            public static class Types {
              /// <summary>
              /// OpEq is 0, so it is both the default and the value left off the wire. Values 1 to
              /// 22 are written as varints, each taking one byte.
              /// </summary>
              public enum OperatorEnum {
                [pbr::OriginalName("OP_EQ")] OpEq = 0,
                [pbr::OriginalName("OP_NEQ")] OpNeq = 1,
                [pbr::OriginalName("OP_LT")] OpLt = 2,
                [pbr::OriginalName("OP_GT")] OpGt = 3,
                [pbr::OriginalName("OP_LTE")] OpLte = 4,
                [pbr::OriginalName("OP_GTE")] OpGte = 5,
                [pbr::OriginalName("OP_INSET")] OpInset = 6,
                [pbr::OriginalName("OP_NOTINSET")] OpNotinset = 7,
                [pbr::OriginalName("OP_LIKE")] OpLike = 8,
                [pbr::OriginalName("OP_CI_EQ")] OpCiEq = 9,
                [pbr::OriginalName("OP_CI_NEQ")] OpCiNeq = 10,
                [pbr::OriginalName("OP_CI_LT")] OpCiLt = 11,
                [pbr::OriginalName("OP_CI_GT")] OpCiGt = 12,
                [pbr::OriginalName("OP_CI_LTE")] OpCiLte = 13,
                [pbr::OriginalName("OP_CI_GTE")] OpCiGte = 14,
                [pbr::OriginalName("OP_CI_INSET")] OpCiInset = 15,
                [pbr::OriginalName("OP_CI_NOTINSET")] OpCiNotinset = 16,
                [pbr::OriginalName("OP_CI_LIKE")] OpCiLike = 17,
                [pbr::OriginalName("OP_IS_NULL")] OpIsNull = 18,
                [pbr::OriginalName("OP_IS_NOT_NULL")] OpIsNotNull = 19,
                [pbr::OriginalName("OP_NOTLIKE")] OpNotlike = 20,
                [pbr::OriginalName("OP_CI_NOTLIKE")] OpCiNotlike = 21,
                [pbr::OriginalName("OP_BETWEEN")] OpBetween = 22,
              }

            }
            #endregion

          }

        }
        #endregion

      }

      /// <summary>
      /// One ordering entry made of Aid, Attribute and an OrderEnum. It holds no nested messages,
      /// so its copy constructor just copies the three fields.
      /// </summary>
      public sealed class OrderByItem : pb::IMessage<OrderByItem>
      {
        private static readonly pb::MessageParser<OrderByItem> _parser = new pb::MessageParser<OrderByItem>(() => new OrderByItem());
        private pb::UnknownFieldSet _unknownFields;

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public static pb::MessageParser<OrderByItem> Parser { get { return _parser; } }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public static pbr::MessageDescriptor Descriptor {
          // Second nested type of SelectStatement, at position 1.
          get { return global::Ods.SelectStatement.Descriptor.NestedTypes[1]; }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        pbr::MessageDescriptor pb::IMessage.Descriptor {
          get { return Descriptor; }
        }

        /// <summary>Constructor.</summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public OrderByItem() {
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public OrderByItem(OrderByItem other) : this() {
          aid_ = other.aid_;
          attribute_ = other.attribute_;
          order_ = other.order_;
          _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public OrderByItem Clone() {
          return new OrderByItem(this);
        }

        /// <summary>Field number for the "aid" field.</summary>
        public const int AidFieldNumber = 1;
        private long aid_;
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public long Aid {
          get { return aid_; }
          set {
            aid_ = value;
          }
        }

        /// <summary>Field number for the "attribute" field.</summary>
        public const int AttributeFieldNumber = 2;
        private string attribute_ = "";
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public string Attribute {
          get { return attribute_; }
          set {
            attribute_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
          }
        }

        /// <summary>Field number for the "order" field.</summary>
        public const int OrderFieldNumber = 3;
        /// <summary>
        /// OdAscending (0) is the default and is not written, so an entry with OdAscending has no
        /// order field on the wire.
        /// </summary>
        private global::Ods.SelectStatement.Types.OrderByItem.Types.OrderEnum order_ = global::Ods.SelectStatement.Types.OrderByItem.Types.OrderEnum.OdAscending;
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public global::Ods.SelectStatement.Types.OrderByItem.Types.OrderEnum Order {
          get { return order_; }
          set {
            order_ = value;
          }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public override bool Equals(object other) {
          return Equals(other as OrderByItem);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public bool Equals(OrderByItem other) {
          if (ReferenceEquals(other, null)) {
            return false;
          }
          if (ReferenceEquals(other, this)) {
            return true;
          }
          if (Aid != other.Aid) return false;
          if (Attribute != other.Attribute) return false;
          if (Order != other.Order) return false;
          return Equals(_unknownFields, other._unknownFields);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public override int GetHashCode() {
          // Leaves out default values just as WriteTo does, so an empty entry hashes to 1 plus any
          // unknown-field hash.
          int hash = 1;
          if (Aid != 0L) hash ^= Aid.GetHashCode();
          if (Attribute.Length != 0) hash ^= Attribute.GetHashCode();
          if (Order != global::Ods.SelectStatement.Types.OrderByItem.Types.OrderEnum.OdAscending) hash ^= Order.GetHashCode();
          if (_unknownFields != null) {
            hash ^= _unknownFields.GetHashCode();
          }
          return hash;
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public override string ToString() {
          return pb::JsonFormatter.ToDiagnosticString(this);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public void WriteTo(pb::CodedOutputStream output) {
          if (Aid != 0L) {
            output.WriteRawTag(8);
            output.WriteInt64(Aid);
          }
          if (Attribute.Length != 0) {
            output.WriteRawTag(18);
            output.WriteString(Attribute);
          }
          if (Order != global::Ods.SelectStatement.Types.OrderByItem.Types.OrderEnum.OdAscending) {
            output.WriteRawTag(24);
            output.WriteEnum((int) Order);
          }
          if (_unknownFields != null) {
            _unknownFields.WriteTo(output);
          }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public int CalculateSize() {
          int size = 0;
          if (Aid != 0L) {
            size += 1 + pb::CodedOutputStream.ComputeInt64Size(Aid);
          }
          if (Attribute.Length != 0) {
            size += 1 + pb::CodedOutputStream.ComputeStringSize(Attribute);
          }
          if (Order != global::Ods.SelectStatement.Types.OrderByItem.Types.OrderEnum.OdAscending) {
            size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) Order);
          }
          if (_unknownFields != null) {
            size += _unknownFields.CalculateSize();
          }
          return size;
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public void MergeFrom(OrderByItem other) {
          if (other == null) {
            return;
          }
          if (other.Aid != 0L) {
            Aid = other.Aid;
          }
          if (other.Attribute.Length != 0) {
            Attribute = other.Attribute;
          }
          if (other.Order != global::Ods.SelectStatement.Types.OrderByItem.Types.OrderEnum.OdAscending) {
            Order = other.Order;
          }
          _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public void MergeFrom(pb::CodedInputStream input) {
          uint tag;
          while ((tag = input.ReadTag()) != 0) {
          switch(tag) {
              default:
                _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, input);
                break;
              case 8: {
                Aid = input.ReadInt64();
                break;
              }
              case 18: {
                Attribute = input.ReadString();
                break;
              }
              case 24: {
                // Any int is kept as an OrderEnum, even beyond 0 and 1.
                order_ = (global::Ods.SelectStatement.Types.OrderByItem.Types.OrderEnum) input.ReadEnum();
                break;
              }
            }
          }
        }

        #region Nested types
        /// <summary>Container for nested types declared in the OrderByItem message type.</summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public static class Types {
          /// <summary>
          /// OdAscending (0) is the default; only OdDescending (1) ever appears on the wire.
          /// </summary>
          public enum OrderEnum {
            [pbr::OriginalName("OD_ASCENDING")] OdAscending = 0,
            [pbr::OriginalName("OD_DESCENDING")] OdDescending = 1,
          }

        }
        #endregion

      }

      /// <summary>
      /// One grouping entry with only Aid and Attribute; an item with Aid 0 and an empty Attribute
      /// writes no bytes apart from unknown fields.
      /// </summary>
      public sealed class GroupByItem : pb::IMessage<GroupByItem>
      {
        private static readonly pb::MessageParser<GroupByItem> _parser = new pb::MessageParser<GroupByItem>(() => new GroupByItem());
        private pb::UnknownFieldSet _unknownFields;

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public static pb::MessageParser<GroupByItem> Parser { get { return _parser; } }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public static pbr::MessageDescriptor Descriptor {
          // Third nested type of SelectStatement, at position 2.
          get { return global::Ods.SelectStatement.Descriptor.NestedTypes[2]; }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        pbr::MessageDescriptor pb::IMessage.Descriptor {
          get { return Descriptor; }
        }

        /// <summary>Constructor.</summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public GroupByItem() {
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public GroupByItem(GroupByItem other) : this() {
          aid_ = other.aid_;
          attribute_ = other.attribute_;
          _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public GroupByItem Clone() {
          return new GroupByItem(this);
        }

        /// <summary>Field number for the "aid" field.</summary>
        public const int AidFieldNumber = 1;
        private long aid_;
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public long Aid {
          get { return aid_; }
          set {
            aid_ = value;
          }
        }

        /// <summary>Field number for the "attribute" field.</summary>
        public const int AttributeFieldNumber = 2;
        private string attribute_ = "";
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public string Attribute {
          get { return attribute_; }
          set {
            attribute_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
          }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public override bool Equals(object other) {
          return Equals(other as GroupByItem);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public bool Equals(GroupByItem other) {
          if (ReferenceEquals(other, null)) {
            return false;
          }
          if (ReferenceEquals(other, this)) {
            return true;
          }
          if (Aid != other.Aid) return false;
          if (Attribute != other.Attribute) return false;
          return Equals(_unknownFields, other._unknownFields);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public override int GetHashCode() {
          // Zero Aid and empty Attribute add nothing, matching the write rules.
          int hash = 1;
          if (Aid != 0L) hash ^= Aid.GetHashCode();
          if (Attribute.Length != 0) hash ^= Attribute.GetHashCode();
          if (_unknownFields != null) {
            hash ^= _unknownFields.GetHashCode();
          }
          return hash;
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public override string ToString() {
          return pb::JsonFormatter.ToDiagnosticString(this);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public void WriteTo(pb::CodedOutputStream output) {
          if (Aid != 0L) {
            output.WriteRawTag(8);
            output.WriteInt64(Aid);
          }
          if (Attribute.Length != 0) {
            output.WriteRawTag(18);
            output.WriteString(Attribute);
          }
          if (_unknownFields != null) {
            _unknownFields.WriteTo(output);
          }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public int CalculateSize() {
          int size = 0;
          if (Aid != 0L) {
            size += 1 + pb::CodedOutputStream.ComputeInt64Size(Aid);
          }
          if (Attribute.Length != 0) {
            size += 1 + pb::CodedOutputStream.ComputeStringSize(Attribute);
          }
          if (_unknownFields != null) {
            size += _unknownFields.CalculateSize();
          }
          return size;
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public void MergeFrom(GroupByItem other) {
          if (other == null) {
            return;
          }
          if (other.Aid != 0L) {
            Aid = other.Aid;
          }
          if (other.Attribute.Length != 0) {
            Attribute = other.Attribute;
          }
          _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public void MergeFrom(pb::CodedInputStream input) {
          uint tag;
          while ((tag = input.ReadTag()) != 0) {
          switch(tag) {
              default:
                _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, input);
                break;
              case 8: {
                Aid = input.ReadInt64();
                break;
              }
              case 18: {
                Attribute = input.ReadString();
                break;
              }
            }
          }
        }

      }

      /// <summary>
      /// One output column. It can carry an aggregate and a unit. AgNone (0) means a plain column
      /// and is not written.
      /// </summary>
      public sealed class AttributeItem : pb::IMessage<AttributeItem>
      {
        /// <summary>
        /// Parsing starts from an item with AgNone and zero values.
        /// </summary>
        private static readonly pb::MessageParser<AttributeItem> _parser = new pb::MessageParser<AttributeItem>(() => new AttributeItem());
        private pb::UnknownFieldSet _unknownFields;

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public static pb::MessageParser<AttributeItem> Parser { get { return _parser; } }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public static pbr::MessageDescriptor Descriptor {
          // Fourth nested type of SelectStatement, at position 3.
          get { return global::Ods.SelectStatement.Descriptor.NestedTypes[3]; }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        pbr::MessageDescriptor pb::IMessage.Descriptor {
          get { return Descriptor; }
        }

        /// <summary>Constructor.</summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public AttributeItem() {
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public AttributeItem(AttributeItem other) : this() {
          aid_ = other.aid_;
          attribute_ = other.attribute_;
          aggregate_ = other.aggregate_;
          unitId_ = other.unitId_;
          _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public AttributeItem Clone() {
          return new AttributeItem(this);
        }

        /// <summary>Field number for the "aid" field.</summary>
        public const int AidFieldNumber = 1;
        /// <summary>
        /// Zero is the default and is not written.
        /// </summary>
        private long aid_;
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public long Aid {
          get { return aid_; }
          set {
            aid_ = value;
          }
        }

        /// <summary>Field number for the "attribute" field.</summary>
        public const int AttributeFieldNumber = 2;
        private string attribute_ = "";
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public string Attribute {
          get { return attribute_; }
          set {
            // Rejects null so the Length checks elsewhere never meet null.
            attribute_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
          }
        }

        /// <summary>Field number for the "aggregate" field.</summary>
        public const int AggregateFieldNumber = 3;
        /// <summary>
        /// Defaults to AgNone, which is also what a reader sees when the sender sets no
        /// aggregate.
        /// </summary>
        private global::Ods.AggregateEnum aggregate_ = global::Ods.AggregateEnum.AgNone;
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public global::Ods.AggregateEnum Aggregate {
          get { return aggregate_; }
          set {
            aggregate_ = value;
          }
        }

        /// <summary>Field number for the "unitId" field.</summary>
        public const int UnitIdFieldNumber = 4;
        /// <summary>
        /// Zero is the default and is not written; written with tag 32 when set.
        /// </summary>
        private long unitId_;
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public long UnitId {
          get { return unitId_; }
          set {
            unitId_ = value;
          }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public override bool Equals(object other) {
          return Equals(other as AttributeItem);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public bool Equals(AttributeItem other) {
          if (ReferenceEquals(other, null)) {
            return false;
          }
          if (ReferenceEquals(other, this)) {
            return true;
          }
          if (Aid != other.Aid) return false;
          if (Attribute != other.Attribute) return false;
          if (Aggregate != other.Aggregate) return false;
          if (UnitId != other.UnitId) return false;
          return Equals(_unknownFields, other._unknownFields);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public override int GetHashCode() {
          // Each field joins the XOR only when it differs from its default, as in WriteTo.
          int hash = 1;
          if (Aid != 0L) hash ^= Aid.GetHashCode();
          if (Attribute.Length != 0) hash ^= Attribute.GetHashCode();
          if (Aggregate != global::Ods.AggregateEnum.AgNone) hash ^= Aggregate.GetHashCode();
          if (UnitId != 0L) hash ^= UnitId.GetHashCode();
          if (_unknownFields != null) {
            hash ^= _unknownFields.GetHashCode();
          }
          return hash;
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public override string ToString() {
          return pb::JsonFormatter.ToDiagnosticString(this);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public void WriteTo(pb::CodedOutputStream output) {
          if (Aid != 0L) {
            output.WriteRawTag(8);
            output.WriteInt64(Aid);
          }
          if (Attribute.Length != 0) {
            output.WriteRawTag(18);
            output.WriteString(Attribute);
          }
          if (Aggregate != global::Ods.AggregateEnum.AgNone) {
            output.WriteRawTag(24);
            output.WriteEnum((int) Aggregate);
          }
          if (UnitId != 0L) {
            output.WriteRawTag(32);
            output.WriteInt64(UnitId);
          }
          if (_unknownFields != null) {
            _unknownFields.WriteTo(output);
          }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public int CalculateSize() {
          int size = 0;
          if (Aid != 0L) {
            size += 1 + pb::CodedOutputStream.ComputeInt64Size(Aid);
          }
          if (Attribute.Length != 0) {
            size += 1 + pb::CodedOutputStream.ComputeStringSize(Attribute);
          }
          if (Aggregate != global::Ods.AggregateEnum.AgNone) {
            size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) Aggregate);
          }
          if (UnitId != 0L) {
            size += 1 + pb::CodedOutputStream.ComputeInt64Size(UnitId);
          }
          if (_unknownFields != null) {
            size += _unknownFields.CalculateSize();
          }
          return size;
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public void MergeFrom(AttributeItem other) {
          if (other == null) {
            return;
          }
          if (other.Aid != 0L) {
            Aid = other.Aid;
          }
          if (other.Attribute.Length != 0) {
            Attribute = other.Attribute;
          }
          if (other.Aggregate != global::Ods.AggregateEnum.AgNone) {
            Aggregate = other.Aggregate;
          }
          if (other.UnitId != 0L) {
            UnitId = other.UnitId;
          }
          _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public void MergeFrom(pb::CodedInputStream input) {
          uint tag;
          while ((tag = input.ReadTag()) != 0) {
          switch(tag) {
              default:
                _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, input);
                break;
              case 8: {
                Aid = input.ReadInt64();
                break;
              }
              case 18: {
                Attribute = input.ReadString();
                break;
              }
              case 24: {
                // Assigns the field directly; any int read is stored as an AggregateEnum without
                // checks.
                aggregate_ = (global::Ods.AggregateEnum) input.ReadEnum();
                break;
              }
              case 32: {
                UnitId = input.ReadInt64();
                break;
              }
            }
          }
        }

      }

      /// <summary>
      /// One join entry: two longs, a Relation string and a JoinTypeEnum. It holds no nested
      /// messages, so cloning is a plain field copy.
      /// </summary>
      public sealed class JoinItem : pb::IMessage<JoinItem>
      {
        private static readonly pb::MessageParser<JoinItem> _parser = new pb::MessageParser<JoinItem>(() => new JoinItem());
        private pb::UnknownFieldSet _unknownFields;

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public static pb::MessageParser<JoinItem> Parser { get { return _parser; } }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public static pbr::MessageDescriptor Descriptor {
          // Fifth nested type of SelectStatement, at position 4.
          get { return global::Ods.SelectStatement.Descriptor.NestedTypes[4]; }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        pbr::MessageDescriptor pb::IMessage.Descriptor {
          get { return Descriptor; }
        }

        /// <summary>Constructor.</summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public JoinItem() {
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public JoinItem(JoinItem other) : this() {
          aidFrom_ = other.aidFrom_;
          aidTo_ = other.aidTo_;
          relation_ = other.relation_;
          joinType_ = other.joinType_;
          _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public JoinItem Clone() {
          return new JoinItem(this);
        }

        /// <summary>Field number for the "aidFrom" field.</summary>
        public const int AidFromFieldNumber = 1;
        /// <summary>
        /// Zero is the default and is not written.
        /// </summary>
        private long aidFrom_;
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public long AidFrom {
          get { return aidFrom_; }
          set {
            aidFrom_ = value;
          }
        }

        /// <summary>Field number for the "aidTo" field.</summary>
        public const int AidToFieldNumber = 2;
        /// <summary>
        /// Zero is the default and is not written.
        /// </summary>
        private long aidTo_;
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public long AidTo {
          get { return aidTo_; }
          set {
            aidTo_ = value;
          }
        }

        /// <summary>Field number for the "relation" field.</summary>
        public const int RelationFieldNumber = 3;
        /// <summary>
        /// Starts as the empty string and its setter rejects null, so the Length checks in WriteTo
        /// and CalculateSize are safe to call.
        /// </summary>
        private string relation_ = "";
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public string Relation {
          get { return relation_; }
          set {
            relation_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
          }
        }

        /// <summary>Field number for the "joinType" field.</summary>
        public const int JoinTypeFieldNumber = 4;
        /// <summary>
        /// JtDefault (0) is the default and is not written.
        /// </summary>
        private global::Ods.SelectStatement.Types.JoinItem.Types.JoinTypeEnum joinType_ = global::Ods.SelectStatement.Types.JoinItem.Types.JoinTypeEnum.JtDefault;
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public global::Ods.SelectStatement.Types.JoinItem.Types.JoinTypeEnum JoinType {
          get { return joinType_; }
          set {
            joinType_ = value;
          }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public override bool Equals(object other) {
          return Equals(other as JoinItem);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public bool Equals(JoinItem other) {
          if (ReferenceEquals(other, null)) {
            return false;
          }
          if (ReferenceEquals(other, this)) {
            return true;
          }
          if (AidFrom != other.AidFrom) return false;
          if (AidTo != other.AidTo) return false;
          if (Relation != other.Relation) return false;
          if (JoinType != other.JoinType) return false;
          return Equals(_unknownFields, other._unknownFields);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public override int GetHashCode() {
          // The two longs are XORed, so AidFrom 3 with AidTo 7 hashes the same as AidFrom 7 with
          // AidTo 3; Equals still tells the two apart.
          int hash = 1;
          if (AidFrom != 0L) hash ^= AidFrom.GetHashCode();
          if (AidTo != 0L) hash ^= AidTo.GetHashCode();
          if (Relation.Length != 0) hash ^= Relation.GetHashCode();
          if (JoinType != global::Ods.SelectStatement.Types.JoinItem.Types.JoinTypeEnum.JtDefault) hash ^= JoinType.GetHashCode();
          if (_unknownFields != null) {
            hash ^= _unknownFields.GetHashCode();
          }
          return hash;
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public override string ToString() {
          return pb::JsonFormatter.ToDiagnosticString(this);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public void WriteTo(pb::CodedOutputStream output) {
          if (AidFrom != 0L) {
            output.WriteRawTag(8);
            output.WriteInt64(AidFrom);
          }
          if (AidTo != 0L) {
            output.WriteRawTag(16);
            output.WriteInt64(AidTo);
          }
          if (Relation.Length != 0) {
            output.WriteRawTag(26);
            output.WriteString(Relation);
          }
          if (JoinType != global::Ods.SelectStatement.Types.JoinItem.Types.JoinTypeEnum.JtDefault) {
            output.WriteRawTag(32);
            output.WriteEnum((int) JoinType);
          }
          if (_unknownFields != null) {
            _unknownFields.WriteTo(output);
          }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public int CalculateSize() {
          int size = 0;
          if (AidFrom != 0L) {
            size += 1 + pb::CodedOutputStream.ComputeInt64Size(AidFrom);
          }
          if (AidTo != 0L) {
            size += 1 + pb::CodedOutputStream.ComputeInt64Size(AidTo);
          }
          if (Relation.Length != 0) {
            size += 1 + pb::CodedOutputStream.ComputeStringSize(Relation);
          }
          if (JoinType != global::Ods.SelectStatement.Types.JoinItem.Types.JoinTypeEnum.JtDefault) {
            size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) JoinType);
          }
          if (_unknownFields != null) {
            size += _unknownFields.CalculateSize();
          }
          return size;
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public void MergeFrom(JoinItem other) {
          if (other == null) {
            return;
          }
          if (other.AidFrom != 0L) {
            AidFrom = other.AidFrom;
          }
          if (other.AidTo != 0L) {
            AidTo = other.AidTo;
          }
          if (other.Relation.Length != 0) {
            Relation = other.Relation;
          }
          if (other.JoinType != global::Ods.SelectStatement.Types.JoinItem.Types.JoinTypeEnum.JtDefault) {
            JoinType = other.JoinType;
          }
          _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public void MergeFrom(pb::CodedInputStream input) {
          uint tag;
          while ((tag = input.ReadTag()) != 0) {
          switch(tag) {
              default:
                _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, input);
                break;
              case 8: {
                AidFrom = input.ReadInt64();
                break;
              }
              case 16: {
                AidTo = input.ReadInt64();
                break;
              }
              case 26: {
                Relation = input.ReadString();
                break;
              }
              case 32: {
                // Any int read is kept as a JoinTypeEnum, even outside 0 and 1.
                joinType_ = (global::Ods.SelectStatement.Types.JoinItem.Types.JoinTypeEnum) input.ReadEnum();
                break;
              }
            }
          }
        }

        #region Nested types
        /// <summary>Container for nested types declared in the JoinItem message type.</summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public static class Types {
          /// <summary>
          /// JtDefault (0) is the value a reader sees when no join type was written.
          /// </summary>
          public enum JoinTypeEnum {
            [pbr::OriginalName("JT_DEFAULT")] JtDefault = 0,
            [pbr::OriginalName("JT_OUTER")] JtOuter = 1,
          }

        }
        #endregion

      }

    }
    #endregion

  }

  #endregion
}

#endregion Designer generated code
