#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace Ods {

  #region Messages
  /// <summary>
  /// AO Error Message
  /// </summary>
  public sealed class ErrorInfo : pb::IMessage<ErrorInfo> {
    private static readonly pb::MessageParser<ErrorInfo> _parser = new pb::MessageParser<ErrorInfo>(() => new ErrorInfo());
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public static pb::MessageParser<ErrorInfo> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public static pbr::MessageDescriptor Descriptor {
      // This is index 16 in the file descriptor's message list and must follow the schema order.
      get { return global::Ods.OdsReflection.Descriptor.MessageTypes[16]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public ErrorInfo() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public ErrorInfo(ErrorInfo other) : this() {
      errCode_ = other.errCode_;
      minorCode_ = other.minorCode_;
      reason_ = other.reason_;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public ErrorInfo Clone() {
      return new ErrorInfo(this);
    }

    /// <summary>Field number for the "err_code" field.</summary>
    public const int ErrCodeFieldNumber = 1;
    /// <summary>
    /// The default, AoUnknownError, is value 0, which is the proto3 default. An unset code
    /// therefore reads as unknown error.
    /// </summary>
    private global::Ods.ErrorInfo.Types.ErrorCodeEnum errCode_ = global::Ods.ErrorInfo.Types.ErrorCodeEnum.AoUnknownError;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public global::Ods.ErrorInfo.Types.ErrorCodeEnum ErrCode {
      get { return errCode_; }
      set {
        errCode_ = value;
      }
    }

    /// <summary>Field number for the "minor_code" field.</summary>
    public const int MinorCodeFieldNumber = 2;
    private int minorCode_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public int MinorCode {
      get { return minorCode_; }
      set {
        minorCode_ = value;
      }
    }

    /// <summary>Field number for the "reason" field.</summary>
    public const int ReasonFieldNumber = 3;
    private string reason_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public string Reason {
      get { return reason_; }
      set {
        // Null is rejected here, so Reason is never null and the Length checks below are always
        // safe.
        reason_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public override bool Equals(object other) {
      return Equals(other as ErrorInfo);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public bool Equals(ErrorInfo other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      if (ErrCode != other.ErrCode) return false;
      if (MinorCode != other.MinorCode) return false;
      if (Reason != other.Reason) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public override int GetHashCode() {
      int hash = 1;
      // A code equal to the default is left out of the hash, to match WriteTo, which leaves it off
      // the wire.
      if (ErrCode != global::Ods.ErrorInfo.Types.ErrorCodeEnum.AoUnknownError) hash ^= ErrCode.GetHashCode();
      if (MinorCode != 0) hash ^= MinorCode.GetHashCode();
      if (Reason.Length != 0) hash ^= Reason.GetHashCode();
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
      // AoUnknownError is never written. A reader cannot tell it from a message that has no code.
      if (ErrCode != global::Ods.ErrorInfo.Types.ErrorCodeEnum.AoUnknownError) {
        output.WriteRawTag(8);
        // The enum is written as its numeric value. For example, AoNotFound goes out as varint 42.
        output.WriteEnum((int) ErrCode);
      }
      if (MinorCode != 0) {
        output.WriteRawTag(16);
        output.WriteInt32(MinorCode);
      }
      if (Reason.Length != 0) {
        // Tag 26 is field 3 with wire type 2, length-delimited (3 << 3 | 2).
        output.WriteRawTag(26);
        output.WriteString(Reason);
      }
      if (_unknownFields != null) {
        _unknownFields.WriteTo(output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public int CalculateSize() {
      int size = 0;
      if (ErrCode != global::Ods.ErrorInfo.Types.ErrorCodeEnum.AoUnknownError) {
        size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) ErrCode);
      }
      if (MinorCode != 0) {
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(MinorCode);
      }
      if (Reason.Length != 0) {
        // ComputeStringSize counts the UTF-8 bytes plus their length prefix. For example, "abc"
        // takes 1 + 3 = 4, so 5 with the tag.
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Reason);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public void MergeFrom(ErrorInfo other) {
      if (other == null) {
        return;
      }
      // Only non-default values overwrite, so merging cannot set the code back to AoUnknownError
      // or the minor code back to 0.
      if (other.ErrCode != global::Ods.ErrorInfo.Types.ErrorCodeEnum.AoUnknownError) {
        ErrCode = other.ErrCode;
      }
      if (other.MinorCode != 0) {
        MinorCode = other.MinorCode;
      }
      // An empty reason in the source keeps the current reason instead of clearing it.
      if (other.Reason.Length != 0) {
        Reason = other.Reason;
      }
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public void MergeFrom(pb::CodedInputStream input) {
      uint tag;
      while ((tag = input.ReadTag()) != 0) {
        switch(tag) {
          default:
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, input);
            break;
          case 8: {
            // The cast writes the field without range checks. A number that is not a defined
            // member, such as one the server added, is kept as a raw int and written back
            // unchanged.
            errCode_ = (global::Ods.ErrorInfo.Types.ErrorCodeEnum) input.ReadEnum();
            break;
          }
          case 16: {
            MinorCode = input.ReadInt32();
            break;
          }
          case 26: {
            // Reason is assigned through the setter. ReadString never returns null, so the null
            // check passes.
            Reason = input.ReadString();
            break;
          }
        }
      }
    }

    #region Nested types
    /// <summary>Container for nested types declared in the ErrorInfo message type.</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public static class Types {
      /// <summary>
      /// AO Error Code Values
      /// </summary>
      public enum ErrorCodeEnum {
        /// <summary>
        /// The cause could not be identified
        /// </summary>
        [pbr::OriginalName("AO_UNKNOWN_ERROR")] AoUnknownError = 0,
        /// <summary>
        /// The access to a file was not granted
        /// </summary>
        [pbr::OriginalName("AO_ACCESS_DENIED")] AoAccessDenied = 1,
        /// <summary>
        /// The operation is not allowed
        /// </summary>
        [pbr::OriginalName("AO_BAD_OPERATION")] AoBadOperation = 2,
        /// <summary>
        /// One given parameter is not valid
        /// </summary>
        [pbr::OriginalName("AO_BAD_PARAMETER")] AoBadParameter = 3,
        /// <summary>
        /// No application is waiting on the specified port
        /// </summary>
        [pbr::OriginalName("AO_CONNECT_FAILED")] AoConnectFailed = 4,
        /// <summary>
        /// The respective port is already used for another communication
        /// </summary>
        [pbr::OriginalName("AO_CONNECT_REFUSED")] AoConnectRefused = 5,
        /// <summary>
        /// The communication has been interrupted by the client or the server application.
        /// </summary>
        [pbr::OriginalName("AO_CONNECTION_LOST")] AoConnectionLost = 6,
        /// <summary>
        /// The base part of the attribute is already specified in the same application element
        /// </summary>
        [pbr::OriginalName("AO_DUPLICATE_BASE_ATTRIBUTE")] AoDuplicateBaseAttribute = 7,
        /// <summary>
        /// Another element with the given name already exists in the current context
        /// </summary>
        [pbr::OriginalName("AO_DUPLICATE_NAME")] AoDuplicateName = 8,
        /// <summary>
        /// Another element with the given value already exists in the current context
        /// </summary>
        [pbr::OriginalName("AO_DUPLICATE_VALUE")] AoDuplicateValue = 9,
        /// <summary>
        /// There are instances of the given base element
        /// </summary>
        [pbr::OriginalName("AO_HAS_INSTANCES")] AoHasInstances = 10,
        /// <summary>
        /// There are objects referring to the given base element
        /// </summary>
        [pbr::OriginalName("AO_HAS_REFERENCES")] AoHasReferences = 11,
        /// <summary>
        /// A problem occurred within the ODS or the underlying database. Contact Support if possible!
        /// </summary>
        [pbr::OriginalName("AO_IMPLEMENTATION_PROBLEM")] AoImplementationProblem = 12,
        /// <summary>
        /// The physical units for input and output of a user defined value transformation do not fit the physical units specified at the matrix and the respective instance measuring quantity
        /// </summary>
        [pbr::OriginalName("AO_INCOMPATIBLE_UNITS")] AoIncompatibleUnits = 13,
        /// <summary>
        /// One part of the given ASAM path is not valid and therefore it was not possible to resolve the path
        /// </summary>
        [pbr::OriginalName("AO_INVALID_ASAM_PATH")] AoInvalidAsamPath = 14,
        /// <summary>
        /// The specified data type of an attribute can not be set in the current context or used with the current method
        /// </summary>
        [pbr::OriginalName("AO_INVALID_ATTRIBUTE_TYPE")] AoInvalidAttributeType = 15,
        /// <summary>
        /// The item is not valid within the current context
        /// </summary>
        [pbr::OriginalName("AO_INVALID_BASE_ELEMENT")] AoInvalidBaseElement = 16,
        /// <summary>
        /// A base component must be specified for the related base element
        /// </summary>
        [pbr::OriginalName("AO_INVALID_BASETYPE")] AoInvalidBasetype = 17,
        /// <summary>
        /// The given build-up function does not fit the defined number of input parameters or the available functions
        /// </summary>
        [pbr::OriginalName("AO_INVALID_BUILDUP_FUNCTION")] AoInvalidBuildupFunction = 18,
        /// <summary>
        /// The specified column is not valid within the measurement values table
        /// </summary>
        [pbr::OriginalName("AO_INVALID_COLUMN")] AoInvalidColumn = 19,
        /// <summary>
        /// The given count is not valid within the current context
        /// </summary>
        [pbr::OriginalName("AO_INVALID_COUNT")] AoInvalidCount = 20,
        /// <summary>
        /// The data type is not valid within the current context
        /// </summary>
        [pbr::OriginalName("AO_INVALID_DATATYPE")] AoInvalidDatatype = 21,
        /// <summary>
        /// The item is not valid within the current context
        /// </summary>
        [pbr::OriginalName("AO_INVALID_ELEMENT")] AoInvalidElement = 22,
        /// <summary>
        /// The given length defines a wrong part of the measured values
        /// </summary>
        [pbr::OriginalName("AO_INVALID_LENGTH")] AoInvalidLength = 23,
        /// <summary>
        /// The given ordinal number defines a wrong part of the measured values
        /// </summary>
        [pbr::OriginalName("AO_INVALID_ORDINALNUMBER")] AoInvalidOrdinalnumber = 24,
        /// <summary>
        /// The item is not valid within the current context
        /// </summary>
        [pbr::OriginalName("AO_INVALID_RELATION")] AoInvalidRelation = 25,
        /// <summary>
        /// A minimum and a maximum have to be specified in specified order for this attribute
        /// </summary>
        [pbr::OriginalName("AO_INVALID_RELATION_RANGE")] AoInvalidRelationRange = 26,
        /// <summary>
        /// The specified keyword is not defined for "relation type" in ASAM ODS
        /// </summary>
        [pbr::OriginalName("AO_INVALID_RELATION_TYPE")] AoInvalidRelationType = 27,
        /// <summary>
        /// The relation does not exist between the elements of its base element
        /// </summary>
        [pbr::OriginalName("AO_INVALID_RELATIONSHIP")] AoInvalidRelationship = 28,
        /// <summary>
        /// The specified keyword is not defined for "set type" in ASAM ODS
        /// </summary>
        [pbr::OriginalName("AO_INVALID_SET_TYPE")] AoInvalidSetType = 29,
        /// <summary>
        /// Given link string does not fit the ASAM ODS definitions
        /// </summary>
        [pbr::OriginalName("AO_INVALID_SMATLINK")] AoInvalidSmatlink = 30,
        /// <summary>
        /// The item is not valid within the current context
        /// </summary>
        [pbr::OriginalName("AO_INVALID_SUBMATRIX")] AoInvalidSubmatrix = 31,
        /// <summary>
        /// The attribute defines the base element of its application element
        /// </summary>
        [pbr::OriginalName("AO_IS_BASE_ATTRIBUTE")] AoIsBaseAttribute = 32,
        /// <summary>
        /// The attribute is part of the relation defining the base element of the given application element
        /// </summary>
        [pbr::OriginalName("AO_IS_BASE_RELATION")] AoIsBaseRelation = 33,
        /// <summary>
        /// The element is part of the main matrix in this case
        /// </summary>
        [pbr::OriginalName("AO_IS_MEASUREMENT_MATRIX")] AoIsMeasurementMatrix = 34,
        /// <summary>
        /// A problem occurred calculating a user defined value transformation
        /// </summary>
        [pbr::OriginalName("AO_MATH_ERROR")] AoMathError = 35,
        /// <summary>
        /// The related application element does not exist in the ODS model
        /// </summary>
        [pbr::OriginalName("AO_MISSING_APPLICATION_ELEMENT")] AoMissingApplicationElement = 36,
        /// <summary>
        /// A value is missing for the related attribute
        /// </summary>
        [pbr::OriginalName("AO_MISSING_ATTRIBUTE")] AoMissingAttribute = 37,
        /// <summary>
        /// A part of the relation is missing
        /// </summary>
        [pbr::OriginalName("AO_MISSING_RELATION")] AoMissingRelation = 38,
        /// <summary>
        /// One function parameter is missing to use the user defined value transformation
        /// </summary>
        [pbr::OriginalName("AO_MISSING_VALUE")] AoMissingValue = 39,
        /// <summary>
        /// Server is unable to manage with its memory
        /// </summary>
        [pbr::OriginalName("AO_NO_MEMORY")] AoNoMemory = 40,
        /// <summary>
        /// There is no relation path to the related object
        /// </summary>
        [pbr::OriginalName("AO_NO_PATH_TO_ELEMENT")] AoNoPathToElement = 41,
        /// <summary>
        /// The element does not exist in the current context
        /// </summary>
        [pbr::OriginalName("AO_NOT_FOUND")] AoNotFound = 42,
        /// <summary>
        /// This feature is not (yet) available in this implementation of ASAM ODS
        /// </summary>
        [pbr::OriginalName("AO_NOT_IMPLEMENTED")] AoNotImplemented = 43,
        /// <summary>
        /// The item could not be identified correctly
        /// </summary>
        [pbr::OriginalName("AO_NOT_UNIQUE")] AoNotUnique = 44,
        /// <summary>
        /// The open mode is not allowed in this context
        /// </summary>
        [pbr::OriginalName("AO_OPEN_MODE_NOT_SUPPORTED")] AoOpenModeNotSupported = 45,
        /// <summary>
        /// There is no further session available
        /// </summary>
        [pbr::OriginalName("AO_SESSION_LIMIT_REACHED")] AoSessionLimitReached = 46,
        /// <summary>
        /// The current session is not initialized
        /// </summary>
        [pbr::OriginalName("AO_SESSION_NOT_ACTIVE")] AoSessionNotActive = 47,
        /// <summary>
        /// It is not possible to start a further transaction within a transaction
        /// </summary>
        [pbr::OriginalName("AO_TRANSACTION_ALREADY_ACTIVE")] AoTransactionAlreadyActive = 48,
        /// <summary>
        /// The given identifier is not valid for the current transaction
        /// </summary>
        [pbr::OriginalName("AO_TRANSACTION_NOT_ACTIVE")] AoTransactionNotActive = 49,
        /// <summary>
        /// The specified base relation is still active
        /// </summary>
        [pbr::OriginalName("AO_HAS_BASE_RELATION")] AoHasBaseRelation = 50,
        /// <summary>
        /// The specified base attribute is still active
        /// </summary>
        [pbr::OriginalName("AO_HAS_BASE_ATTRIBUTE")] AoHasBaseAttribute = 51,
        /// <summary>
        /// The specified unit can not be found in the ODS model
        /// </summary>
        [pbr::OriginalName("AO_UNKNOWN_UNIT")] AoUnknownUnit = 52,
        /// <summary>
        /// It is not possible to calculate the values without the related internal scaling column
        /// </summary>
        [pbr::OriginalName("AO_NO_SCALING_COLUMN")] AoNoScalingColumn = 53,
        /// <summary>
        /// The query type is not available in ODS
        /// </summary>
        [pbr::OriginalName("AO_QUERY_TYPE_INVALID")] AoQueryTypeInvalid = 54,
        /// <summary>
        /// The related instance query is not valid within the ODS context
        /// </summary>
        [pbr::OriginalName("AO_QUERY_INVALID")] AoQueryInvalid = 55,
        /// <summary>
        /// A problem occurred during the query evaluation.
        /// </summary>
        [pbr::OriginalName("AO_QUERY_PROCESSING_ERROR")] AoQueryProcessingError = 56,
        /// <summary>
        /// The defined timeout is exceeded and could not result the query
        /// </summary>
        [pbr::OriginalName("AO_QUERY_TIMEOUT_EXCEEDED")] AoQueryTimeoutExceeded = 57,
        /// <summary>
        /// The query result is not received yet
        /// </summary>
        [pbr::OriginalName("AO_QUERY_INCOMPLETE")] AoQueryIncomplete = 58,
        /// <summary>
        /// The query result can not be cast to the specified result
        /// </summary>
        [pbr::OriginalName("AO_QUERY_INVALID_RESULTTYPE")] AoQueryInvalidResulttype = 59,
        /// <summary>
        /// It was not possible to identify the corresponding measurement table
        /// </summary>
        [pbr::OriginalName("AO_INVALID_VALUEMATRIX_STRUCTURE")] AoInvalidValuematrixStructure = 60,
        /// <summary>
        /// No write access (another instance opened the file in update mode)
        /// </summary>
        [pbr::OriginalName("AO_FILE_LOCKED")] AoFileLocked = 61,
        /// <summary>
        /// The problem is caused by the operating system
        /// </summary>
        [pbr::OriginalName("AO_SYSTEM_PROBLEM")] AoSystemProblem = 62,
      }

    }
    #endregion

  }

  #endregion

}

#endregion Designer generated code
