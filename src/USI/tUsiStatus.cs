// ReSharper disable InconsistentNaming

using System.Diagnostics.CodeAnalysis;

namespace NationalInstruments.Skyline.TDMReader.USI
{
    /// <summary>
    /// The tUsiStatus enumeration is used in the interface to indicate the result of certain operations.
    /// </summary>
    [SuppressMessage("StyleCop.CSharp.NamingRules", "SA1300:Element should begin with upper-case letter", Justification = "Suppressed to enable code analysis ruleset.  Evaluate and potentially fix.")]
    internal enum tUsiStatus
    {
        /// <summary>
        /// All failure codes in this enum are negative and success is zero, so a result can be
        /// tested with "&lt; 0" as well as against eUSI_SUCCESS. Keep new codes negative so that
        /// test stays valid.
        /// </summary>
        eUSI_SUCCESS = 0,                                // The operation was successful.
        eUSI_NOVALUE_ACCESSED = -500,                    // A value was read, which was later identified as 'no value'.
        eUSI_NO_DATA_AVAILABLE = -501,                   // A function was called which needed data from a file, but this file was empty/or there were no channels in the file.
        eUSI_DATATYPE_DOES_NOT_SUPPORT_FLAGS = -502,     // A function which works with flag values was called for an non flag value
        /// <summary>
        /// This shares -503 with eUSI_ILLEGAL_USE_OF_ENUM. Both names parse to the same value, but
        /// ToString() and Enum.GetName return only one of them. A switch cannot list both names as
        /// separate case labels.
        /// </summary>
        eUSI_ILLEGAL_DATATYPE = -503,                    // A function was called with an unknown enum, string or datatype.  A possible cause may be an mismatch between your client and the installed UniversalStore Interface. 
        eUSI_ILLEGAL_USE_OF_ENUM = -503,                 // A function was called with an unknown enum, string or datatype.  A possible cause may be an mismatch between your client and the installed UniversalStore Interface.
        eUSI_ILLEGAL_USE_OF_FLAG = -504,                 // A value is used as a FlagValue, which is not one.
        /// <summary>
        /// The codes are grouped in numeric bands (-500, -800, -1000, -1100, -1200 and so on) by
        /// area. Add a new code inside the band of its area and leave existing values unchanged,
        /// since callers and stored results compare the raw numbers.
        /// </summary>
        eUSI_OUT_OF_MEMORY = -800,                       // Either the client of the USI or the USI itself have run out of memory.
        eUSI_INCOMPATIBEL_CLIENT_VERSION = -1000,        // The client and the USI (or one of its components) is incompatible.
        eUSI_IS_IN_MALIGN_STATE = -1001,                 // The UniversalStore Interface or the client is in a malign state.
        eUSI_ILLEGAL_TYPE_CONVERSION = -1002,            // An access type was is incompatible with a value type for a specified entity.  For example accessing a attribute of type string, as GetFlagValue which is described as a float32.
        eUSI_NOTIMPLEMENTED = -1003,                     // The function called is not implemented.
        eUSI_CANNOT_CREATE_ABS = -1004,                  // A necessary component for executing a function has thrown an unknown exception. 
        eUSI_CANNOT_EVALUATE_ABS = -1005,                // A necessary component for executing a function has thrown an unknown exception. 
        eUSI_CANNOT_LOAD_USI_COMPONENT = -1006,          // A necessary component of the UniversalStore Interface could not be loaded.
        eUSI_ILLEGAL_PARAMETER_VALUE = -1007,            // An illegal value was passed to a function.
        eUSI_TIMEOUT = -1008,                            // An internal timeout occurred, which was not baked into the system, but occurred anyway.
        eUSI_INVALID_OBJECT = -1010,                     // An objecthandle passed to a function does not refer to a valid object.
        eUSI_INVALID_STORE = -1011,                      // A function or objecthandle was passed a StoreHandle, which is not a valid store.
        eUSI_INVALID_INSTANCE = -1012,                   // A function or objecthandle was passed a InstanceHandle, which is not a valid store.
        eUSI_INVALID_CONTAINER = -1013,                  // A function or objecthandle was passed a ContainerHandle, which is not a valid store.
        eUSI_INVALID_ENTITY = -1014,                     // A function or objecthandle was passed a EntityHandle, which is not a valid store.
        /// <summary>
        /// The "&lt;/p&gt;" and "&lt;i&gt;" fragments in this and the next comment are plain text,
        /// not markup, because these are ordinary line comments.
        /// </summary>
        eUSI_CONTAINER_NOT_CORRECT_DATATYPE = -1100,     // A function tried to retrieve a value from a container with an incorrect (internal) datatype.  This occurs in .NET when you call <i>GetScalar()</i> on a String.</p>
        eUSI_CONTAINER_CONVERSION_FAILED = -1101,        // An internal conversion between two (internal) datatypes failed.  This occurs in .NET when you call <i>SetScaler()</i> with an unsupported or malformed value.</p>
        eUSI_CONTAINER_ILLEGAL_INDEX = -1102,            // The container index is less than 0 or greater than the number of values in the container.
        eUSI_INSTLIST_ILLEGAL_INDEX = -1200,             // The InstanceListHandle index is less than 0 or greater than the number of InstanceHandles in the InstanceListHandle.
        eUSI_STORE_ILLEGAL_INDEX = -1300,                // An illegal argument was passed to a function.
        eUSI_STORE_HAS_NO_SHORT_DESCRIPTION = -1301,     // Afunction tried to get the shortdescription of a child or root element, which has no shortdescription.
        eUSI_STORE_IS_READONLY = -1302,                  // A function attempted to write to a readonly store.
        eUSI_STORE_INSTANCE_DOES_NOT_EXIST = -1303,      // A function which needed to locate an instanceElement could not find it in a store.
        eUSI_STORE_ENTITY_DOES_NOT_EXIST = -1304,        // A function which needed to locate an entityElement could not find it in a store.
        eUSI_STORE_CANNOT_CHANGE_PARAMETER = -1305,      // A function attempted to change an element in a store, which is not either an instance or an attribute element.
        eUSI_CACHED_STORE = -1306,                       // A function attempted to open a store file using internal caching but unable to open the file for reasons other than an invalid path.
        eUSI_STORE_INVALID_PROPERTY = -1307,             // A function attempted to execute write on a invalid property.
        eUSI_STORE_INVALID_PROPERTY_OPERATION = -1308,   // A function attempted to execute an invalid operation on a property.
        eUSI_STORE_NOT_MY_FILE = -1309,                  // The client and the USI (or one of its components) is incompatible.
        // The following depends on Excel error codes from DLLBSESUT.h:
        eUSI_STORE_DEFAULT_ERROR = -1333,                // A function attempted to get a LValue containing an error value that is not known.
        /// <summary>
        /// eUSI_TRANSACTION_CANNOT_COMMIT and eUSI_TRANSACTION_ILLEGAL_NR are both -1402. When this
        /// value is converted back to a name, either one may appear.
        /// </summary>
        eUSI_TRANSACTION_CANNOT_BEGIN = -1400,           // A function attempted to start a second transaction, before the first was finished.
        eUSI_TRANSACTION_CANNOT_ROLLBACK = -1401,        // A function attempted a rollback before a transaction was begun.
        eUSI_TRANSACTION_CANNOT_COMMIT = -1402,          // A function attempted a Commit before a transaction was begun.
        eUSI_TRANSACTION_ILLEGAL_NR = -1402,             // A function attempted to call undo/rollback[to]/commit[to] with an illegal transaction number.
        eUSI_INITIALIZE_UNDO_ERROR = -1403,              // A store initialization process failed.
        eUSI_UNDO_STATE_ERROR = -1404,                   // A undo function was called in a wrong application state.
        eUSI_PATH_INVALID = -1500,                       // The path object passed in is not a valid path object.
        eUSI_PATH_NOT_AN_LVALUE = -1501,                 // The LValue operation is not supported on this object.
        eUSI_PATH_WRITE_FAILED = -1502,                  // Write failed on the object.
        eUSI_PATH_NOT_A_VALID_STORE = -1503,             // The given InstanceHandle does not point to a valid store.
        eUSI_PATH_MALIGN_INSTANCES = -1504,              // The given list of instances does not match the path.
        eUSI_PATH_ILLEGAL_FILTER = -1505,
        eUSI_PATH_FILTERING_FAILED = -1506,
        // Instances
        eUSI_INSTANCE_DOES_NOT_EXIST_ANYMORE = -1600,    // An instance was passed to a function, but it doesn't exist.
        eUSI_INSTANCE_ATTRIBUTE_DOES_NOT_EXIST = -1601,  // A non-existent attribute was requested from an instance.
        eUSI_INSTANCE_CANNOT_CREATE_MATRIX = -1602,      // The ContainerHandle for an attribute could not be created within a function.
        eUSI_INSTANCE_IS_NOT_A_MEASUREMENT = -1603,      // The instance is not a measurement, but should have been. For instsnce &quot;columns&quot; cannot be created for instances, not derived from AoMeasurement.
        // Entity Lists
        eUSI_ENTITY_LIST_ILLEGAL_INDEX = -1700,          // An illegal (out of bounds) index was passed to an entity function.>
        // Entity Elements
        eUSI_ENTITY_NO_BASETYPE = -1800,                 // A function attempted to get the BaseType of an entity, which does not have one.
        eUSI_ENTITY_NO_SUPERTYPE = -1801,                // A function attempted to get the SuperType of an entity, which does not have one.
        eUSI_ENTITY_NO_BASEATTRIBUTE = -1802,            // A function attempted to get the BaseAttribute of an attribute, which does not have one.
        /// <summary>
        /// eUSI_ENTITY_ATTRIBUTE_DOES_NOT_EXIST and eUSI_ATTRIBUTE_DOES_NOT_EXIST are both -1803.
        /// They cannot be told apart at run time.
        /// </summary>
        eUSI_ENTITY_ATTRIBUTE_DOES_NOT_EXIST = -1803,    // A function attempted to locate an attribute with a specific key, but which could not be found in a entity definition. 
        eUSI_ATTRIBUTE_DOES_NOT_EXIST = -1803,           // An entityhandle required a name of an enumeration level, but there was not a level with this name.
        eUSI_ATTRIBUTE_IS_NOT_AN_ENUMERATION = -1804,    // An entityhandle was not enumeration type.
        eUSI_ATTRIBUTE_ILLEGAL_TYPE = -1805,             // The type of an attribute was set to one of the illegal constants. (USDT_UNKNOWN, USDT_SIZE, USDT_ILLEGAL)
        // Environment
        eUSI_ENVIRONMENT_CANNOT_OPEN_STORE = -1900,      // A function attempted to open a store, but is did not succeed in doing so. Either the file didn't exist, or it was a breach of security to open it.
        eUSI_ENVIRONMENT_HAVE_OPEN_STORES = -1901,       // A function attempted to close all stores, while some were still open. This can happen when library is being unexpectedly released.
        eUSI_ENVIRONMENT_NO_NOVALUE_FOR_TYPE = -1902,    // A function attempted to get a NOVALUE for an unsupported AccessType (or DataType).
        eUSI_ENVIRONMENT_UNKNOWN_STORENAME = -1903,      // A function failed to load a store, because it could deduce the StoreName from the filename.
        eUSI_ENVIRONMENT_HAS_NO_PERSISTENT_KEY = -1904,  // A function attempted to write an unsupported datatype to a PersistentKey.
        eUSI_ENVIRONMENT_INVALID_IMPORT = -1905,         // The USI was asked to import a component, which was not available.
        eUSI_ENVIRONMENT_UNKNOWN_STORETYPE = -1906,      // A function attempted to open a store of an unknown storeType.
        eUSI_ENVIRONMENT_INVALID_STOREPARAM = -1907,     // A function attempted to open a store but used an unsupported parameter.
        eUSI_PERMISSION_DENIED = -1908,                  // An operation was performed, for which the application did not have the required permissions. Either this can mean that you have exceeded the number of allowed opens of a LabVIEW TDM(s), PAC TDM, or ODS file, or the file do not exist, or the file has been opened with another tool like Excel, and is not shareable.
        // Measurement
        eUSI_MATRIX_IS_NOT_A_MEASUREMENT = -2000,        // The instancehandle in a matrix was not a measurement.
        eUSI_MATRIX_CHANNELNAME_IS_AMBIGUOUS = -2001,    // An attempted read of a matrix with the given ChannelName was ambiguous, since TDM does not guarantee non-unique channelnames for a measurement.
        // Bulk
        eUSI_BULK_SIZE_OVERFLOW = -2100,                 // A bulk size was requested to big (ie. Read all rows).
        eUSI_BULK_CANNOT_GET_LENGTH = -2101,             // A function tried to get the length of a bulk object which did not have one. This indicates an implementation error or a bug in the USI.
        eUSI_BULK_CANNOT_DEDUCE_DATATYPE = -2102,        // A function was called with a Bulk with an unknown datatype.This indicates an implementation error or a bug in the USI.
        eUSI_BULK_DOES_NOT_HAVE_A_UNIT = -2103,          // A function attempted to query or set the bulk-unit from a non-bulk object.
        eUSI_BULK_CANNOT_SET_UNIT = -2104,               // A function attempted to set an unknown or invalid bulk-unit.
        eUSI_BULK_READ_FAILED = -2105,                   // A bulk read operation failed.
        eUSI_BULK_WRITE_FAILED = -2106,                  // A bulk write operation failed.
        eUSI_BULK_NO_DATA_AVAILABLE = -2107,             // No data is available in this bulk element.
        // Dialog
        eUSI_DIALOG_CANCELED = -3001,                    // The user pressed cancel in a dialog, and thereby no longer demands the operation.
        eUSI_DIALOG_ERROR = -3002,                       // A file import dialog falied(returned an error).
        // Plugin
        eUSI_PLUGIN_OCX_IS_MALIGN = -3100,               // A plugin probe tried to use the Excel OCX-import system, but was unable to do so.You can get this error on clients that suffers from Microsoft's unreliabilities when dealing with Excel Querytables (from External Data in Excel).  The error
        //  The following is for low-level UniversalStore Error
        //  They will be converted in the interface into the somewhat higher
        //  level errors defined above.  They exactly correspond to the codes
        //  returned by UniversalStore, except for the eUSI_UNIVERSALSTORE_SUCCESS code.
        eUSI_UDS_ERROR_BASE = -4000,
        /// <summary>
        /// Each code in this block is eUSI_UDS_ERROR_BASE minus an offset. Here -4000 - 100 =
        /// -4100, and the last offset, 133, gives -4133. Changing the base moves every code that
        /// follows.
        /// </summary>
        eUSI_UDS_GLOBAL_ERROR = (eUSI_UDS_ERROR_BASE - 100),  // global error code
        eUSI_UDS_ILLEGAL_HANDLE = (eUSI_UDS_ERROR_BASE - 101),  // handle is invalid
        eUSI_UDS_ILLEGAL_INDEX = (eUSI_UDS_ERROR_BASE - 102),  // index is illegal
        eUSI_UDS_MODEL_MISMATCH = (eUSI_UDS_ERROR_BASE - 103),  // model mismatch
        eUSI_UDS_SERVER_ERROR = (eUSI_UDS_ERROR_BASE - 104),  // server error or not present
        eUSI_UDS_UNKNOWN_USER = (eUSI_UDS_ERROR_BASE - 105),  // unknown user
        eUSI_UDS_ROLLBACK_ERROR = (eUSI_UDS_ERROR_BASE - 106),  // rollback error
        eUSI_UDS_ILLEGAL_KEY = (eUSI_UDS_ERROR_BASE - 107),  // illegal key
        eUSI_UDS_ATTRIB_NOT_FOUND = (eUSI_UDS_ERROR_BASE - 108),  // attribute not found
        eUSI_UDS_NOT_NUMERIC = (eUSI_UDS_ERROR_BASE - 109),  // operation expects a numeric value
        eUSI_UDS_ILLEGAL_TYPE = (eUSI_UDS_ERROR_BASE - 110),  // operation on illegal type
        eUSI_UDS_VAR_NOT_FOUND = (eUSI_UDS_ERROR_BASE - 111),  // variable not found	
        eUSI_UDS_ENTITY_NOT_FOUND = (eUSI_UDS_ERROR_BASE - 112),  // named entity not found
        eUSI_UDS_ILLEGAL_CONFIG = (eUSI_UDS_ERROR_BASE - 113),  // loaded DLL does not match
        eUSI_UDS_ILLEGAL_TRANSNR = (eUSI_UDS_ERROR_BASE - 114),  // illegal transaction number
        eUSI_UDS_ILLEGAL_UNIT = (eUSI_UDS_ERROR_BASE - 115),  // illegal physical unit	
        eUSI_UDS_ILLEGAL_ERROR_NR = (eUSI_UDS_ERROR_BASE - 116),  // illegal error number
        eUSI_UDS_CANCELED_BY_USER = (eUSI_UDS_ERROR_BASE - 117),  // action canceled by user
        eUSI_UDS_NO_MEASUREMENT = (eUSI_UDS_ERROR_BASE - 118),  // <measurement> element required
        eUSI_UDS_NO_MEAQUANTITY = (eUSI_UDS_ERROR_BASE - 119),  // <MeaQuantity> element required
        eUSI_UDS_NO_DIADEM_CHANNEL = (eUSI_UDS_ERROR_BASE - 120),  // <DIADEM_CHANNEL> element required
        eUSI_UDS_NO_INSTANCE = (eUSI_UDS_ERROR_BASE - 121),  // instance or instance list required
        eUSI_UDS_NOT_IMPLEMENTED = (eUSI_UDS_ERROR_BASE - 122),  // not yet implemented
        eUSI_UDS_NAME_TOO_LONG = (eUSI_UDS_ERROR_BASE - 123),  // channel name is too long
        eUSI_UDS_STORE_ERROR = (eUSI_UDS_ERROR_BASE - 124),  // error in instance or instance list
        eUSI_UDS_INTERFACE_ERROR = (eUSI_UDS_ERROR_BASE - 125),  // error in a user-defined interface	
        eUSI_UDS_PMAT_ERROR = (eUSI_UDS_ERROR_BASE - 126),  // compiling a PMAT file failed
        eUSI_UDS_ILLEGAL_QUANTITY = (eUSI_UDS_ERROR_BASE - 127),  // illegal quantity name
        eUSI_UDS_MISSING_OPTION = (eUSI_UDS_ERROR_BASE - 128),  // required option is missing
        eUSI_UDS_READONLY = (eUSI_UDS_ERROR_BASE - 129),  // store is read only
        eUSI_UDS_ILLEGAL_FILTER = (eUSI_UDS_ERROR_BASE - 130),  // illegal filter specification
        /// <summary>
        /// The offset 131 gives -4131.
        /// </summary>
        eUSI_UDS_NO_INDEPENDENT_QUANTITY = (eUSI_UDS_ERROR_BASE - 131),  // <IndepQuantity> element required
        /// <summary>
        /// No member uses offset 132, so -4132 has no name here. A value of -4132 cast to this enum
        /// would still hold -4132 without any error.
        /// </summary>
        eUSI_UDS_ILLEGAL_ATTRIB_NAME = (eUSI_UDS_ERROR_BASE - 133),  // Illegal attribute name
        /// <summary>
        /// The offset jumps to 200 here, so this code is -4200. It sits apart from the -4100..-4133
        /// run.
        /// </summary>
        eUSI_UDS_FILE_ERROR = (eUSI_UDS_ERROR_BASE - 200),  // error in the export file itself
        /// <summary>
        /// This also uses offset 131 and so equals eUSI_UDS_NO_INDEPENDENT_QUANTITY (-4131). The
        /// two names cannot be told apart after conversion.
        /// </summary>
        eUSI_UDS_ILLEGAL_PARAM = (eUSI_UDS_ERROR_BASE - 131),
        /// <summary>
        /// -2147483647 is int.MinValue + 1, the most negative value here. It lies below every real
        /// code, so no real code ever matches it.
        /// </summary>
        eUSI_UNKNOWN = -2147483647                            // not to be used
    }
}
