#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;

namespace Ods {

  #region Enums
  /// <summary>
  ///Aggregates (for IDataChannel.GetAggregrate and SELECT Statements)
  /// </summary>
  public enum AggregateEnum {
    /// <summary>
    /// In a protobuf message, zero is the default, so an unset aggregate field reads as AgNone. The
    /// OriginalName strings are the proto names used when values are formatted as JSON or parsed
    /// from it.
    /// </summary>
    [pbr::OriginalName("AG_NONE")] AgNone = 0,
    [pbr::OriginalName("AG_COUNT")] AgCount = 1,
    [pbr::OriginalName("AG_DCOUNT")] AgDcount = 2,
    [pbr::OriginalName("AG_MIN")] AgMin = 3,
    [pbr::OriginalName("AG_MAX")] AgMax = 4,
    [pbr::OriginalName("AG_AVG")] AgAvg = 5,
    [pbr::OriginalName("AG_STDDEV")] AgStddev = 6,
    [pbr::OriginalName("AG_SUM")] AgSum = 7,
    [pbr::OriginalName("AG_DISTINCT")] AgDistinct = 8,
    /// <summary>
    ///helpers for SELECT statements
    /// </summary>
    [pbr::OriginalName("AG_VALUES_POINT")] AgValuesPoint = 9,
    /// <summary>
    /// The numbers are wire values. Renumbering a member changes how already serialized messages
    /// are read.
    /// </summary>
    [pbr::OriginalName("AG_INSTANCE_ATTRIBUTE")] AgInstanceAttribute = 10,
  }

  /// <summary>
  ///Valid data types (for IDataChannel.GetTypeOfValue, OMOBJ_Types entities and SELECT Statements)
  /// </summary>
  public enum DataTypeEnum {
    /// <summary>
    ///Data types (scalar)
    /// </summary>
    [pbr::OriginalName("DT_UNKNOWN")] DtUnknown = 0,
    /// <summary>
    /// Zero (DtUnknown) is also the value of an unset data type field. A missing type therefore
    /// cannot be told apart from an explicit DT_UNKNOWN.
    /// </summary>
    [pbr::OriginalName("DT_STRING")] DtString = 1,
    [pbr::OriginalName("DT_SHORT")] DtShort = 2,
    [pbr::OriginalName("DT_FLOAT")] DtFloat = 3,
    [pbr::OriginalName("DT_BOOLEAN")] DtBoolean = 4,
    [pbr::OriginalName("DT_BYTE")] DtByte = 5,
    [pbr::OriginalName("DT_LONG")] DtLong = 6,
    [pbr::OriginalName("DT_DOUBLE")] DtDouble = 7,
    [pbr::OriginalName("DT_LONGLONG")] DtLonglong = 8,
    /// <summary>
    /// No member uses 9, so DtDate is 10. A received 9 is kept as an unnamed numeric value and does
    /// not cause an error.
    /// </summary>
    [pbr::OriginalName("DT_DATE")] DtDate = 10,
    [pbr::OriginalName("DT_BYTESTR")] DtBytestr = 11,
    /// <summary>
    ///Blob
    /// </summary>
    [pbr::OriginalName("DT_BLOB")] DtBlob = 12,
    /// <summary>
    ///Complex
    /// </summary>
    [pbr::OriginalName("DT_COMPLEX")] DtComplex = 13,
    /// <summary>
    ///dComplex available not not described as "internal data type"
    /// </summary>
    [pbr::OriginalName("DT_DCOMPLEX")] DtDcomplex = 14,
    /// <summary>
    ///Data types (vectors)
    /// </summary>
    [pbr::OriginalName("DS_STRING")] DsString = 15,
    [pbr::OriginalName("DS_SHORT")] DsShort = 16,
    [pbr::OriginalName("DS_FLOAT")] DsFloat = 17,
    [pbr::OriginalName("DS_BOOLEAN")] DsBoolean = 18,
    [pbr::OriginalName("DS_BYTE")] DsByte = 19,
    [pbr::OriginalName("DS_LONG")] DsLong = 20,
    [pbr::OriginalName("DS_DOUBLE")] DsDouble = 21,
    [pbr::OriginalName("DS_LONGLONG")] DsLonglong = 22,
    [pbr::OriginalName("DS_COMPLEX")] DsComplex = 23,
    [pbr::OriginalName("DS_DCOMPLEX")] DsDcomplex = 24,
    /// <summary>
    /// No member uses 25, so DsDate is 26. The vector (Ds) codes start at 15 and do not follow the
    /// scalar (Dt) codes in a fixed offset. For example, DtDate is 10 but DsDate is 26.
    /// </summary>
    [pbr::OriginalName("DS_DATE")] DsDate = 26,
    [pbr::OriginalName("DS_BYTESTR")] DsBytestr = 27,
    /// <summary>
    ///external references
    /// </summary>
    [pbr::OriginalName("DT_EXTERNALREFERENCE")] DtExternalreference = 28,
    /// <summary>
    ///external references, vector
    /// </summary>
    [pbr::OriginalName("DS_EXTERNALREFERENCE")] DsExternalreference = 29,
    /// <summary>
    ///enumerations
    /// </summary>
    [pbr::OriginalName("DT_ENUM")] DtEnum = 30,
    /// <summary>
    /// DtEnum (30) and DsEnum (31) are the only scalar and vector pair that sit next to each other.
    /// </summary>
    [pbr::OriginalName("DS_ENUM")] DsEnum = 31,
  }

  #endregion

}

#endregion Designer generated code
