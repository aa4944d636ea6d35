/*
 * Wraps the native USI library behind integer keys. Each native pointer the class keeps is stored
 * in a locked dictionary, and callers only see the int key, which GetInstance_ turns back into a
 * pointer. One environment is created lazily and cached. Open uses it to find data plugins for the
 * file extension, connect the file and return the key of its TDM root. From that root, callers
 * walk relations, list property names, read property values and read channel data, with native
 * containers converted into boxed scalars or managed arrays. Dispose releases every registered
 * pointer before the base class cleans up the library.
 */
namespace NationalInstruments.Skyline.TDMReader.USI
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Tdm provides access to TDM models and usi elements through USI.
    /// </summary>
    [SuppressMessage("StyleCop.CSharp.MaintainabilityRules", "SA1411:Attribute constructor should not use unnecessary parenthesis", Justification = "Suppressed to enable code analysis ruleset.  Evaluate and potentially fix.")]
    internal class Tdm : AutoInit
    {
        /// <summary>
        /// Last key handed out. It is incremented before each use, so the first key is 1 and 0
        /// never names a pointer, which lets 0 serve as the "nothing" result in
        /// EnvironmentConnectFileNT_ and the second Open overload.
        /// </summary>
        private int _nextKey;
        /// <summary>
        /// Set only after an Open call fully succeeds. A second Open on the same instance then
        /// throws, while a failed Open leaves it false so the call can be repeated.
        /// </summary>
        private bool _alreadyOpen;
        /// <summary>
        /// Client identifier passed to usiGetEnvironment when the environment is first created.
        /// </summary>
        private readonly uint _clientId;
        /// <summary>
        /// Key of the cached environment pointer. 0 means it has not been created yet, since real
        /// keys start at 1.
        /// </summary>
        private int _environment;
        /// <summary>
        /// Guards this class's release pass. The base class keeps its own flag for the library
        /// cleanup.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// Owns every native pointer handed out through a key. Entries are never removed one by
        /// one; they are only released together in Dispose. All access happens under a lock on this
        /// dictionary.
        /// </summary>
        private readonly Dictionary<int, IntPtr> _keys = new();

        /// <summary>
        /// Initializes a new instance of the <see cref="Tdm"/> class.
        /// </summary>
        /// <param name="clientId">Identifier for USI environment.</param>
        public Tdm(uint clientId)
        {
            // The base constructor has already run by here and initialized the USI library,
            // throwing if that failed, so a constructed instance always has the library
            // initialized.
            this._clientId = clientId;
        }

        /// <summary>
        /// Finalizes an instance of the <see cref="Tdm"/> class.
        /// </summary>
        ~Tdm()
        {
            // Runs the same release pass when the object is collected without Dispose. The base
            // finalizer later calls the same virtual override, and the _disposed flag makes that
            // second call return at once.
            this.Dispose(false);
        }

        /// <summary>
        /// Releases all resources used by the <see cref="Tdm"/> class.
        /// </summary>
        /// <param name="disposing">Called by derived types to provide a complete Dispose pattern.</param>
        protected override void Dispose(bool disposing)
        {
            // Repeat calls return here, so pointers are released once and the base cleanup is not
            // reached a second time through this override.
            if (this._disposed)
            {
                return;
            }

            // Each stored pointer is released under the lock, so no key can be issued or resolved
            // during the pass. Clearing afterwards makes old keys fail in GetInstance_ with a
            // UsiException.
            lock (this._keys)
            {
                foreach (KeyValuePair<int, IntPtr> kv in this._keys)
                {
                    Api.usiRelease(kv.Value);
                }

                this._keys.Clear();
            }

            this._disposed = true;

            // Comes last because the base call shuts down the library, so the releases above
            // happen while the library is still initialized.
            base.Dispose(disposing);
        }

        /// <summary>
        /// Registers a native pointer and returns its new key, and the dictionary then holds it
        /// until Dispose. Example: on a fresh instance the first call returns 1 and the next
        /// returns 2.
        /// </summary>
        private int GetKey_(IntPtr element)
        {
            lock (this._keys)
            {
                this._nextKey++;
                this._keys.Add(this._nextKey, element);

                return this._nextKey;
            }
        }

        /// <summary>
        /// Resolves a key back to its pointer. Keys never issued, keys cleared by Dispose, and 0
        /// all throw UsiException.
        /// </summary>
        private IntPtr GetInstance_(int key)
        {
            lock (this._keys)
            {
                IntPtr ip = IntPtr.Zero;
                if (!this._keys.TryGetValue(key, out ip))
                {
                    throw new UsiException("Key is no longer valid!");
                }

                return ip;
            }
        }

        /// <summary>
        /// Converts a pointer with an element array into a managed object.
        /// </summary>
        /// <typeparam name="T">The element type within the array.</typeparam>
        /// <param name="array">The pointer for the first array element.</param>
        /// <param name="size">The number of elements within the array.</param>
        /// <param name="target">The target object where the pointer was assigned.</param>
        private static void ArrayToObject_<T>(IntPtr array, uint size, ref object target)
        {
            // Allocates a managed result of exactly size elements. With size 0 the array is empty
            // and nothing is read from the pointer.
            T[] values = new T[size];
            Int64 ip = array.ToInt64();

            // float and double take a bulk Marshal.Copy. The cast through object is needed because
            // T is generic and cannot be cast to float[] directly.
            if (typeof(T) == typeof(float))
            {
                target = values;
                Marshal.Copy(array, (float[])(object)values, 0, (int)size);
                return;
            }

            if (typeof(T) == typeof(double))
            {
                target = values;
                Marshal.Copy(array, (double[])(object)values, 0, (int)size);
                return;
            }

            // Other element types, including the tUsiTime struct, are read one at a time at
            // multiples of their marshalled size. For Int32 with size 3, the offsets are 0, 4 and
            // 8 bytes from the start pointer.
            int stepsize = Marshal.SizeOf(typeof(T));
            for (uint i = 0; i < size; ++i)
            {
                values[i] = (T)Marshal.PtrToStructure(new IntPtr(ip + (i * stepsize)), typeof(T));
            }

            target = values;
        }

        /// <summary>
        /// Extracts the state from a pointer to an USI string.
        /// </summary>
        /// <param name="usString">The pointer to an USI string that has to be casted in string.</param>
        /// <param name="stat">The resulting status of that action.</param>
        /// <returns>The state of the given USI string.</returns>
        private string StringCStrW_(IntPtr usString, ref tUsiStatus stat)
        {
            // A zero pointer throws rather than returning null, so callers must check pointers
            // they treat as optional before calling.
            if (IntPtr.Zero == usString)
            {
                throw new UsiException("USI: 0 pointer instead of string object!");
            }

            // The C-string pointer is only checked for being non-zero. The text returned comes
            // from marshalling the tUsiString structure below.
            IntPtr cStr = Api.usiStringCStrW(usString, ref stat);
            if (IntPtr.Zero == cStr)
            {
                throw new UsiException("USI: String has no string pointer!");
            }

            // The begin field of the marshalled structure supplies the managed string.
            tUsiString UsiStringStruct = (tUsiString)Marshal.PtrToStructure(usString, typeof(tUsiString));
            return UsiStringStruct.begin;
        }

        /// <summary>
        /// Assigns a pointer of usi container objects to a managed object.
        /// </summary>
        /// <param name="src">The target USI pointer to a container.</param>
        /// <param name="target">The given managed target object which will refer to the USI pointer.</param>
        private void CopyContainerToObject_(IntPtr src, ref object target)
        {
            // Status is passed through every call here but never checked, so native failures show
            // only through the size and type the container reports.
            tUsiStatus usiUsingGetStatus = tUsiStatus.eUSI_SUCCESS;
            // The size selects the shape of the result: 1 gives a boxed scalar, more than 1 gives
            // a managed array, and 0 leaves target as it was.
            uint containerSize = Api.usiContainerSize(src, ref usiUsingGetStatus);
            tUsiType containerType = Api.usiContainerGetType(src, ref usiUsingGetStatus);

            // handle scalar value
            if (1 == containerSize)
            {
                switch (containerType)
                {
                    case tUsiType.eInt8Usi:
                        {
                            target = Api.usiContainerGetScalarInt8(src, ref usiUsingGetStatus);
                            break;
                        }

                    case tUsiType.eInt16Usi:
                        {
                            target = Api.usiContainerGetScalarInt16(src, ref usiUsingGetStatus);
                            break;
                        }

                    case tUsiType.eInt32Usi:
                        {
                            target = Api.usiContainerGetScalarInt32(src, ref usiUsingGetStatus);
                            break;
                        }

                    case tUsiType.eInt64Usi:
                        {
                            target = Api.usiContainerGetScalarInt64(src, ref usiUsingGetStatus);
                            break;
                        }

                    case tUsiType.eUInt8Usi:
                        {
                            target = Api.usiContainerGetScalarUInt8(src, ref usiUsingGetStatus);
                            break;
                        }

                    case tUsiType.eUInt16Usi:
                        {
                            target = Api.usiContainerGetScalarUInt16(src, ref usiUsingGetStatus);
                            break;
                        }

                    case tUsiType.eUInt32Usi:
                        {
                            target = Api.usiContainerGetScalarUInt32(src, ref usiUsingGetStatus);
                            break;
                        }

                    case tUsiType.eUInt64Usi:
                        {
                            target = Api.usiContainerGetScalarUInt64(src, ref usiUsingGetStatus);
                            break;
                        }

                    case tUsiType.eFloat32Usi:
                        {
                            target = Api.usiContainerGetScalarFloat32(src, ref usiUsingGetStatus);
                            break;
                        }

                    case tUsiType.eFloat64Usi:
                        {
                            target = Api.usiContainerGetScalarFloat64(src, ref usiUsingGetStatus);
                            break;
                        }

                    case tUsiType.eTimeUsi:
                        {
                            target = Api.usiContainerGetScalarTime(src, ref usiUsingGetStatus);
                            break;
                        }

                    // A string scalar is copied into a managed string, and the native string is
                    // freed right after the copy.
                    case tUsiType.eStringUsi:
                        {
                            IntPtr stringPtr = Api.usiContainerGetScalarString(src, ref usiUsingGetStatus);
                            target = this.StringCStrW_(stringPtr, ref usiUsingGetStatus);
                            Api.usiStringFree(stringPtr, ref usiUsingGetStatus);
                            break;
                        }

                    // Unhandled types leave target unchanged, which callers see as the bare object
                    // they passed in.
                    default:
                        {
                            break;
                        }
                }
            }
            else if (containerSize > 1)
            {
                // Each numeric type maps to the matching managed element type, for example
                // eUInt8Usi to byte[] and eTimeUsi to tUsiTime[], with containerSize elements.
                switch (containerType)
                {
                    case tUsiType.eInt8Usi:
                        {
                            Tdm.ArrayToObject_<SByte>(Api.usiContainerGetArrayInt8(src, ref usiUsingGetStatus), containerSize, ref target);
                            break;
                        }

                    case tUsiType.eInt16Usi:
                        {
                            Tdm.ArrayToObject_<Int16>(Api.usiContainerGetArrayInt16(src, ref usiUsingGetStatus), containerSize, ref target);
                            break;
                        }

                    case tUsiType.eInt32Usi:
                        {
                            Tdm.ArrayToObject_<Int32>(Api.usiContainerGetArrayInt32(src, ref usiUsingGetStatus), containerSize, ref target);
                            break;
                        }

                    case tUsiType.eInt64Usi:
                        {
                            Tdm.ArrayToObject_<Int64>(Api.usiContainerGetArrayInt64(src, ref usiUsingGetStatus), containerSize, ref target);
                            break;
                        }

                    case tUsiType.eUInt8Usi:
                        {
                            Tdm.ArrayToObject_<Byte>(Api.usiContainerGetArrayUInt8(src, ref usiUsingGetStatus), containerSize, ref target);
                            break;
                        }

                    case tUsiType.eUInt16Usi:
                        {
                            Tdm.ArrayToObject_<UInt16>(Api.usiContainerGetArrayUInt16(src, ref usiUsingGetStatus), containerSize, ref target);
                            break;
                        }

                    case tUsiType.eUInt32Usi:
                        {
                            Tdm.ArrayToObject_<UInt32>(Api.usiContainerGetArrayUInt32(src, ref usiUsingGetStatus), containerSize, ref target);
                            break;
                        }

                    case tUsiType.eUInt64Usi:
                        {
                            Tdm.ArrayToObject_<UInt64>(Api.usiContainerGetArrayUInt64(src, ref usiUsingGetStatus), containerSize, ref target);
                            break;
                        }

                    case tUsiType.eFloat32Usi:
                        {
                            Tdm.ArrayToObject_<float>(Api.usiContainerGetArrayFloat32(src, ref usiUsingGetStatus), containerSize, ref target);
                            break;
                        }

                    case tUsiType.eFloat64Usi:
                        {
                            Tdm.ArrayToObject_<double>(Api.usiContainerGetArrayFloat64(src, ref usiUsingGetStatus), containerSize, ref target);
                            break;
                        }

                    case tUsiType.eTimeUsi:
                        {
                            Tdm.ArrayToObject_<tUsiTime>(Api.usiContainerGetArrayTime(src, ref usiUsingGetStatus), containerSize, ref target);
                            break;
                        }

                    case tUsiType.eStringUsi:
                        {
                            // Strings are fetched by index and copied one at a time into a string
                            // array of containerSize entries.
                            string[] str = new string[containerSize];
                            for (UInt32 i = 0; i < containerSize; ++i)
                            {
                                IntPtr strPtr = Api.usiContainerGetStringByIndex(src, i, ref usiUsingGetStatus);
                                str[i] = this.StringCStrW_(strPtr, ref usiUsingGetStatus);
                            }

                            target = str;
                            break;
                        }

                    default:
                        {
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Opens a USI environment.
        /// </summary>
        /// <returns>Returns the created envirmonment as an element.</returns>
        private int GetEnvironment_()
        {
            // Returns the cached key on later calls, so only one environment is created per
            // instance.
            if (this._environment != 0)
            {
                return this._environment;
            }

            int key = 0;

            tUsiStatus status = tUsiStatus.eUSI_SUCCESS;
            // The client name string is freed right after the environment call, since only that
            // call uses it.
            IntPtr clientNamePtr = Api.usiStringCreateW(".net Interface", ref status);
            IntPtr environmentPtr = Api.usiGetEnvironment(this._clientId, clientNamePtr, Api.NIUsiVersion, ref status);
            Api.usiStringFree(clientNamePtr, ref status);

            if (environmentPtr != IntPtr.Zero)
            {
                // The environment pointer is registered before setup, so Dispose releases it even
                // if the status check below throws.
                key = this.GetKey_(environmentPtr);

                // Sets the environment parameter usiFormatStringTime to the pattern
                // YYYYMMDDhhmmssfff through a temporary container. The container is released once
                // the parameter is set.
                IntPtr timeFormatPtr = Api.usiStringCreateW("YYYYMMDDhhmmssfff", ref status);
                IntPtr timeFormatContainerPtr = Api.usiCreateContainer(ref status);
                Api.usiContainerSetScalarString(timeFormatContainerPtr, timeFormatPtr, ref status);
                Api.usiStringFree(timeFormatPtr, ref status);

                IntPtr formatStringTimePtr = Api.usiStringCreateW("usiFormatStringTime", ref status);
                Api.usiEnvironmentSetParameter(environmentPtr, formatStringTimePtr, timeFormatContainerPtr, ref status);
                Api.usiStringFree(formatStringTimePtr, ref status);

                Api.usiRelease(timeFormatContainerPtr);
            }

            // status carries the result of all the calls above, so a failure in the time-format
            // setup also throws here. In that case the environment key is already registered and
            // _environment stays 0.
            if (status != tUsiStatus.eUSI_SUCCESS || environmentPtr == IntPtr.Zero)
            {
                throw new UsiException("USI: Unable to get environment!");
            }

            this._environment = key;

            return this._environment;
        }

        /// <summary>
        /// Opens a file through a storetype and creates an environment.
        /// </summary>
        /// <param name="environment">The environment element.</param>
        /// <param name="filename">The filename or URL to open.</param>
        /// <param name="storeType">The storetype as specified by USI.</param>
        /// <param name="openmode">The usimode used to open the file/url.</param>
        /// <param name="taggedmodel">Empty string (or set to USI_TAGGEDMODEL_STRING to get tagged model).</param>
        /// <returns>The root key of the store or 0 if the element was already open. Throws an exception otherwise.</returns>
        [SuppressMessage("Naming", "NI1704:Identifiers should be spelled correctly", Justification = "Suppressed to enable code analysis ruleset.  Evaluate and potentially fix.")]
        private int EnvironmentConnectFileNT_(int environment, string filename, string storeType, tUsiOpenMode openmode, string taggedmodel)
        {
            // 0 is returned when the connect gives no pointer. Open relies on this to move on to
            // the next plugin type.
            int key = 0;

            tUsiStatus status = tUsiStatus.eUSI_SUCCESS;
            IntPtr env = this.GetInstance_(environment);
            IntPtr fileNamePtr = Api.usiStringCreateW(filename, ref status);
            IntPtr storeTypePtr = Api.usiStringCreateW(storeType, ref status);
            IntPtr taggedModelPtr = Api.usiStringCreateW(taggedmodel, ref status);

            IntPtr rootPtr = Api.usiEnvironmentConnectFile(env, fileNamePtr, storeTypePtr, (UInt32)openmode, taggedModelPtr, IntPtr.Zero, ref status);

            // The three temporary strings are freed whatever the outcome. status is not checked
            // here; only the returned root pointer decides success.
            Api.usiStringFree(fileNamePtr, ref status);
            Api.usiStringFree(storeTypePtr, ref status);
            Api.usiStringFree(taggedModelPtr, ref status);

            if (rootPtr != IntPtr.Zero)
            {
                key = this.GetKey_(rootPtr);
            }

            return key;
        }

        /// <summary>
        /// Gets information about registered data plugins.
        /// </summary>
        /// <returns>Plugin information as a <see cref="DataPlugin"/> class.</returns>
        public DataPlugin[] GetDataPlugins()
        {
            // Starts as an empty array, which is returned unchanged when the store query gives no
            // instance list.
            DataPlugin[] plugins = Array.Empty<DataPlugin>();

            int envKey = this.GetEnvironment_();

            IntPtr environment = this.GetInstance_(envKey);

            tUsiStatus status = tUsiStatus.eUSI_SUCCESS;

            // Connects the environment's configuration store. Its root is released at the end,
            // after all queries on it.
            IntPtr configDataStorePtr = Api.usiStringCreateW("config.datastore", ref status);
            IntPtr confRootPtr = Api.usiEnvironmentConnectStoreName(environment, configDataStorePtr, IntPtr.Zero, ref status);
            Api.usiStringFree(configDataStorePtr, ref status);

            if (status != tUsiStatus.eUSI_SUCCESS || confRootPtr == IntPtr.Zero)
            {
                throw new UsiException("Usi: Unable to open config!");
            }

            // Selects the storetypes of the data store manager with system=0, model TDM_1_0 and
            // importsupported=1, allowing any file extension.
            IntPtr dataStoreManagerPtr = Api.usiStringCreateW("/##data_store_manager.storetypes(system=0 model='TDM_1_0' importsupported=1 filefilters.extension='*')", ref status);
            IntPtr instList = Api.usiNodeGetInstList(confRootPtr, dataStoreManagerPtr, ref status);
            Api.usiStringFree(dataStoreManagerPtr, ref status);

            if (instList != IntPtr.Zero)
            {
                uint count = Api.usiInstListSize(instList, ref status);
                // Holds one entry per listed instance. Entries whose instance pointer is zero keep
                // their default field values.
                plugins = new DataPlugin[count];
                for (uint i = 0; i < count; ++i)
                {
                    IntPtr instance = Api.usiInstListGetAt(instList, i, ref status);
                    if (instance != IntPtr.Zero)
                    {
                        // Name and description are read as scalar strings, and each native string
                        // is freed after copying. A missing value leaves its field unset.
                        IntPtr namePtr = Api.usiStringCreateW("name", ref status);
                        IntPtr nameValuePtr = Api.usiNodeGetScalarString(instance, namePtr, ref status);
                        Api.usiStringFree(namePtr, ref status);
                        if (nameValuePtr != IntPtr.Zero)
                        {
                            plugins[i].name = this.StringCStrW_(nameValuePtr, ref status);
                            Api.usiStringFree(nameValuePtr, ref status);
                        }

                        IntPtr descriptionPtr = Api.usiStringCreateW("description", ref status);
                        IntPtr descriptionValuePtr = Api.usiNodeGetScalarString(instance, descriptionPtr, ref status);
                        Api.usiStringFree(descriptionPtr, ref status);
                        if (descriptionValuePtr != IntPtr.Zero)
                        {
                            plugins[i].description = this.StringCStrW_(descriptionValuePtr, ref status);
                            Api.usiStringFree(descriptionValuePtr, ref status);
                        }

                        // extensions is filled from the filefilters.name values, so it holds
                        // filter names rather than the extension patterns.
                        plugins[i].extensions = new List<string>();

                        IntPtr fileFilterNamePtr = Api.usiStringCreateW("filefilters.name", ref status);
                        IntPtr fileFilterNamesPtr = Api.usiNodeGetValue(instance, fileFilterNamePtr, ref status);
                        Api.usiStringFree(fileFilterNamePtr, ref status);
                        if (fileFilterNamesPtr != IntPtr.Zero)
                        {
                            uint filterCount = Api.usiContainerSize(fileFilterNamesPtr, ref status);
                            for (uint f = 0; f < filterCount; ++f)
                            {
                                IntPtr filterNameItem = Api.usiContainerGetStringByIndex(fileFilterNamesPtr, f, ref status);
                                plugins[i].extensions.Add(this.StringCStrW_(filterNameItem, ref status));
                            }

                            // The value container and then each instance are released inside the
                            // loop. The instance list and the config root are released after the
                            // loop.
                            Api.usiRelease(fileFilterNamesPtr);
                        }

                        Api.usiRelease(instance);
                    }
                }

                Api.usiRelease(instList);
            }

            Api.usiRelease(confRootPtr);

            return plugins;
        }

        /// <summary>
        /// Returns the data plugins supporting a specific file format.
        /// </summary>
        /// <param name="filename">The incoming filename.</param>
        /// <returns>An dynamic array with the registered data plugins for that extension.</returns>
        private string[] GetPluginTypes_(string filename)
        {
            string[] pluginTypes = Array.Empty<string>();

            // Path.GetExtension keeps the leading dot, which is stripped here: data.tdms gives
            // tdms.
            string ext = Path.GetExtension(filename);
            if (ext.Length > 0 && ext[0] == '.')
            {
                ext = ext.Substring(1);
            }

            // A file with no extension returns an empty array before the environment is touched,
            // and Open turns that into an exception.
            if (ext.Length == 0)
            {
                return pluginTypes;
            }

            int envKey = this.GetEnvironment_();

            IntPtr environment = this.GetInstance_(envKey);

            tUsiStatus status = tUsiStatus.eUSI_SUCCESS;

            IntPtr configDataStorePtr = Api.usiStringCreateW("config.datastore", ref status);
            IntPtr confRootPtr = Api.usiEnvironmentConnectStoreName(environment, configDataStorePtr, IntPtr.Zero, ref status);
            Api.usiStringFree(configDataStorePtr, ref status);

            if (status != tUsiStatus.eUSI_SUCCESS || confRootPtr == IntPtr.Zero)
            {
                throw new UsiException("Usi: Unable to open config!");
            }

            // The extension is put into the query so that only store types with a matching
            // filefilters.extension are selected, and .name returns just their names.
            IntPtr dataStoreManagerPtr = Api.usiStringCreateW("/##data_store_manager.storetypes(system=0 model='TDM_1_0' importsupported=1 filefilters.extension@='" + ext + "').name", ref status);
            IntPtr valueList = Api.usiNodeGetValue(confRootPtr, dataStoreManagerPtr, ref status);
            Api.usiStringFree(dataStoreManagerPtr, ref status);

            if (valueList != IntPtr.Zero)
            {
                // An empty container, like a missing one, leaves the result empty; the container
                // is still released.
                uint count = Api.usiContainerSize(valueList, ref status);
                if (count > 0)
                {
                    pluginTypes = new string[count];
                    for (uint i = 0; i < count; ++i)
                    {
                        IntPtr namePtr = Api.usiContainerGetStringByIndex(valueList, i, ref status);
                        pluginTypes[i] = this.StringCStrW_(namePtr, ref status);
                    }
                }

                Api.usiRelease(valueList);
            }

            Api.usiRelease(confRootPtr);

            return pluginTypes;
        }

        /// <summary>
        /// Opens a file for either writing or reading.
        /// </summary>
        /// <param name="filename">The file which should be opened.</param>
        /// <param name="openmode">The open mode.</param>
        /// <returns>The element representing the file contents.</returns>
        [SuppressMessage("Naming", "NI1704:Identifiers should be spelled correctly", Justification = "Suppressed to enable code analysis ruleset.  Evaluate and potentially fix.")]
        public int Open(string filename, tUsiOpenMode openmode)
        {
            // Allows one file per instance. The flag is set only at the end, so an exception on
            // the way leaves the instance free for another attempt.
            if (this._alreadyOpen)
            {
                throw new UsiException("Usi: Already opened!");
            }

            int envKey = this.GetEnvironment_();

            // Candidate store types come from the file extension alone; the file contents are not
            // examined here.
            string[] pluginTypes = this.GetPluginTypes_(filename);
            if (pluginTypes.Length == 0)
            {
                throw new UsiException("Usi: No plugin registered for file extension!");
            }

            int fileKey = 0;

            // Types are tried in the order returned, and the first one that connects wins; later
            // types are not tried.
            foreach (string type in pluginTypes)
            {
                fileKey = this.EnvironmentConnectFileNT_(envKey, filename, type, openmode, string.Empty);
                if (fileKey != 0)
                {
                    break;
                }
            }

            if (fileKey == 0)
            {
                throw new UsiException("Usi: Unable to open store!");
            }

            // The file key stays registered, and the caller gets the key of the TDM root instead.
            // Resolving the root throws if it cannot be found.
            int rootKey = this.ElementGetRelation_(fileKey, "/##tdm_root");

            this._alreadyOpen = true;

            return rootKey;
        }

        /// <summary>
        /// Opens a file for either writing or reading.
        /// </summary>
        /// <param name="filename">The file which should be opened.</param>
        /// <param name="storeType">The store type what the file should be.</param>
        /// <param name="openmode">The open mode.</param>
        /// <returns>The element representing the file contents.</returns>
        [SuppressMessage("Naming", "NI1704:Identifiers should be spelled correctly", Justification = "Suppressed to enable code analysis ruleset.  Evaluate and potentially fix.")]
        public int Open(string filename, string storeType, tUsiOpenMode openmode)
        {
            if (this._alreadyOpen)
            {
                throw new UsiException("Already opened!");
            }

            int envKey = this.GetEnvironment_();

            // Unlike the overload above, a failed connect returns 0 without throwing and leaves
            // the instance unopened.
            int fileKey = this.EnvironmentConnectFileNT_(envKey, filename, storeType, openmode, string.Empty);
            if (fileKey == 0)
            {
                return 0;
            }

            int rootKey = this.ElementGetRelation_(fileKey, "/##tdm_root");

            this._alreadyOpen = true;

            return rootKey;
        }

        /// <summary>
        /// Get the element related to element with node.
        /// </summary>
        /// <param name="node">The element with an element to relate.</param>
        /// <param name="path">The path describing the relation between node and the element.</param>
        /// <returns>The key to an element related to the node. Throws an exception when not found.</returns>
        private int ElementGetRelation_(int node, string path)
        {
            int key = 0;

            tUsiStatus status = tUsiStatus.eUSI_SUCCESS;

            IntPtr nodePtr = this.GetInstance_(node);
            IntPtr relation = Api.usiStringCreateW(path, ref status);
            // Resolves a single instance at the path relative to the node, such as /##tdm_root
            // from a connected file.
            IntPtr instance = Api.usiNodeGetInstance(nodePtr, relation, ref status);
            Api.usiStringFree(relation, ref status);

            // The key is registered before the status check. A non-zero instance with a failed
            // status is still held until Dispose even though the call throws.
            if (instance != IntPtr.Zero)
            {
                key = this.GetKey_(instance);
            }

            if (status != tUsiStatus.eUSI_SUCCESS || instance == IntPtr.Zero)
            {
                throw new UsiException("Usi: Unable to get related element!");
            }

            return key;
        }

        /// <summary>
        /// Get the elements related to element with path.
        /// </summary>
        /// <param name="element">The element with an element to relate.</param>
        /// <param name="path">The path describing the relation between node and the element.</param>
        /// <returns>An array of keys to elements related to the node. Throws an exception when not found.</returns>
        public int[] ElementGetRelations(int element, string path)
        {
            int[] keys = Array.Empty<int>();

            tUsiStatus status = tUsiStatus.eUSI_SUCCESS;

            IntPtr elementPtr = this.GetInstance_(element);
            IntPtr relation = Api.usiStringCreateW(path, ref status);
            IntPtr instanceList = Api.usiNodeGetInstList(elementPtr, relation, ref status);
            Api.usiStringFree(relation, ref status);

            // A failed lookup throws. A list that exists but is empty returns the empty array.
            if (status != tUsiStatus.eUSI_SUCCESS || instanceList == IntPtr.Zero)
            {
                throw new UsiException("Usi: Unable to get related elements!");
            }

            uint count = Api.usiInstListSize(instanceList, ref status);

            if (count > 0)
            {
                keys = new int[count];
            }

            // Status is reset so that only failures while reading list entries stop the loop. On
            // such a failure the list is still released before the exception.
            status = tUsiStatus.eUSI_SUCCESS;
            for (uint i = 0; i < count; ++i)
            {
                IntPtr instance = Api.usiInstListGetAt(instanceList, i, ref status);

                if (status != tUsiStatus.eUSI_SUCCESS)
                {
                    break;
                }

                // Each entry gets a fresh key, so repeating the same query registers further keys
                // each time.
                keys[i] = this.GetKey_(instance);
            }

            Api.usiRelease(instanceList);

            if (status != tUsiStatus.eUSI_SUCCESS)
            {
                throw new UsiException("Usi: unable to get instances from list!");
            }

            return keys;
        }

        /// <summary>
        /// Provides all property names for an element.
        /// </summary>
        /// <param name="element">The element to get a list of property names.</param>
        /// <returns>A list with property names.</returns>
        public string[] ElementGetPropertyNames(int element)
        {
            List<string> names = new List<string>();

            tUsiStatus status = tUsiStatus.eUSI_SUCCESS;

            IntPtr elementPtr = this.GetInstance_(element);
            // Model attributes come from the entity of the instance, found through its store and
            // model. The store and model are released as soon as they have been used.
            IntPtr store = Api.usiInstanceGetStore(elementPtr, ref status);
            IntPtr model = Api.usiStoreGetModel(store, ref status);
            Api.usiRelease(store);
            IntPtr entity = Api.usiModelGetEntityOfInstance(model, elementPtr, ref status);
            Api.usiRelease(model);

            IntPtr attributeLst = Api.usiEntityListAttributes(entity, ref status);
            uint count = Api.usiContainerSize(attributeLst, ref status);
            for (uint i = 0; i < count; ++i)
            {
                IntPtr name = Api.usiContainerGetStringByIndex(attributeLst, i, ref status);
                // Attributes of instance type are skipped, so relation names are not reported as
                // properties.
                if (tUsiType.eInstanceUsi != Api.usiEntityGetAttributeType(entity, name, ref status))
                {
                    names.Add(this.StringCStrW_(name, ref status));
                }
            }

            Api.usiRelease(entity);

            Api.usiRelease(attributeLst);

            // search for arbitrary name/values
            IntPtr instAttrLst = Api.usiInstanceGetInstanceAttributes(elementPtr, ref status);
            // Instance-level attributes are appended after the model attributes, with no check for
            // duplicate names.
            uint instCount = Api.usiContainerSize(instAttrLst, ref status);
            for (uint i = 0; i < instCount; ++i)
            {
                IntPtr instName = Api.usiContainerGetStringByIndex(instAttrLst, i, ref status);
                names.Add(this.StringCStrW_(instName, ref status));
            }

            Api.usiRelease(instAttrLst);

            // Copies the collected names into an array in the same order.
            string[] tNames = new string[names.Count];
            int n = 0;
            foreach (var att in names)
            {
                tNames[n++] = att;
            }

            return tNames;
        }

        /// <summary>
        /// Reads a specific property of a USI element.
        /// </summary>
        /// <param name="element">The key of the element the property is read from.</param>
        /// <param name="propertyName">The name of the property which should be read.</param>
        /// <param name="propertyType">Returns the element type if reading was successful.</param>
        /// <returns>The value of the property. Throws an exception in eventual error cases.</returns>
        public object ElementGetPropertyValue(int element, string propertyName, out tUsiType propertyType)
        {
            // A bare object marks "no value". It is returned unchanged when there is no bulk, the
            // bulk is empty, or the container type is not handled.
            object result = new object();

            tUsiStatus status = tUsiStatus.eUSI_SUCCESS;

            IntPtr elementPtr = this.GetInstance_(element);

            IntPtr propertyNamePtr = Api.usiStringCreateW(propertyName, ref status);

            tUsiStatus typeStatus = tUsiStatus.eUSI_SUCCESS;
            // The attribute type is read with its own status so that a failure can be detected and
            // replaced by the bulk type below.
            propertyType = Api.usiInstanceGetInstAttrType(elementPtr, propertyNamePtr, ref typeStatus);

            tUsiStatus bulkStatus = tUsiStatus.eUSI_SUCCESS;
            IntPtr bulkPtr = Api.usiInstanceGetBulk(elementPtr, propertyNamePtr, ref bulkStatus);

            Api.usiStringFree(propertyNamePtr, ref status);

            if (bulkPtr != IntPtr.Zero)
            {
                tUsiType bulkTyp = Api.usiBulkGetType(bulkPtr, ref status);

                if (typeStatus != tUsiStatus.eUSI_SUCCESS)
                {
                    propertyType = bulkTyp;
                }

                // Values are copied only from a non-empty bulk. A bulk of size 1 yields a boxed
                // scalar, and a larger one yields an array.
                if (Api.usiBulkSize(bulkPtr, ref status) > 0)
                {
                    IntPtr valuePtr = Api.usiBulkGetValues(bulkPtr, ref status);

                    if (valuePtr != IntPtr.Zero)
                    {
                        this.CopyContainerToObject_(valuePtr, ref result);
                        Api.usiRelease(valuePtr);
                    }
                }

                Api.usiRelease(bulkPtr);
            }

            return result;
        }

        /// <summary>
        /// Gets the type and size of the channel returned.
        /// </summary>
        /// <param name="channel">The reference to the group element.</param>
        /// <param name="type">The type of the channel.</param>
        /// <param name="size">The size of the channel.</param>
        public void ChannelGetTypeAndSize(int channel, out tUsiType type, out ulong size)
        {
            // These defaults are returned when no typed matrix or bulk is found; only a missing
            // group throws.
            type = tUsiType.eNoTypeUsi;
            size = 0;

            tUsiStatus status = tUsiStatus.eUSI_SUCCESS;

            IntPtr channelPtr = this.GetInstance_(channel);

            IntPtr groupNamePtr = Api.usiStringCreateW("group", ref status);
            IntPtr groupPtr = Api.usiNodeGetInstance(channelPtr, groupNamePtr, ref status);
            Api.usiStringFree(groupNamePtr, ref status);

            if (groupPtr == IntPtr.Zero)
            {
                throw new UsiException("USI: unable to get group!");
            }

            // Channel data is reached through the group's typed matrix with dimension 2, then
            // through this channel's bulk within that matrix.
            IntPtr matrixPtr = Api.usiInstanceGetTypedMatrix(groupPtr, 2, ref status);

            if (matrixPtr != IntPtr.Zero)
            {
                IntPtr bulkPtr = Api.usiMatrixGetBulk(matrixPtr, channelPtr, ref status);

                if (bulkPtr != IntPtr.Zero)
                {
                    type = Api.usiBulkGetType(bulkPtr, ref status);
                    // The 64-bit size call matches the ulong out parameter.
                    size = Api.usiBulkSize64(bulkPtr, ref status);

                    Api.usiRelease(bulkPtr);
                }

                Api.usiRelease(matrixPtr);
            }

            Api.usiRelease(groupPtr);
        }

        /// <summary>
        /// Gets a subset of a channel element.
        /// </summary>
        /// <param name="channel">The element of the channel.</param>
        /// <param name="skip">Amount of numbers to be skipped.</param>
        /// <param name="count">Amount of numbers to be retrieved.</param>
        /// <returns>The resulting subset subset.</returns>
        public object ChannelGetValues(int channel, ulong skip, ulong count)
        {
            // Uses the same "no value" marker as ElementGetPropertyValue, returned when no matrix,
            // bulk or subset is found.
            object result = new object();

            tUsiStatus status = tUsiStatus.eUSI_SUCCESS;
            tUsiStatus valuesStatus = tUsiStatus.eUSI_SUCCESS;

            IntPtr channelPtr = this.GetInstance_(channel);

            IntPtr groupNamePtr = Api.usiStringCreateW("group", ref status);
            IntPtr groupPtr = Api.usiNodeGetInstance(channelPtr, groupNamePtr, ref status);
            Api.usiStringFree(groupNamePtr, ref status);

            if (groupPtr == IntPtr.Zero)
            {
                throw new UsiException("unable to get group!");
            }

            IntPtr matrixPtr = Api.usiInstanceGetTypedMatrix(groupPtr, 2, ref status);

            if (matrixPtr != IntPtr.Zero)
            {
                IntPtr bulkPtr = Api.usiMatrixGetBulk(matrixPtr, channelPtr, ref status);

                if (bulkPtr != IntPtr.Zero)
                {
                    // Asks for count values after skipping skip values. For example, skip 100 and
                    // count 50 request the 50 values that follow the first 100. Only this call's
                    // status decides the error thrown below.
                    IntPtr valuePtr = Api.usiBulkGetValuesSubset(bulkPtr, skip, count, ref valuesStatus);

                    if (valuePtr != IntPtr.Zero)
                    {
                        this.CopyContainerToObject_(valuePtr, ref result);
                        Api.usiRelease(valuePtr);
                    }

                    Api.usiRelease(bulkPtr);
                }

                Api.usiRelease(matrixPtr);
            }

            Api.usiRelease(groupPtr);

            // Native objects are all released before this check, so an error does not leave them
            // held.
            if (valuesStatus != tUsiStatus.eUSI_SUCCESS)
            {
                throw new UsiException("Usi: Error occured on retrieving values!");
            }

            return result;
        }

        /// <summary>
        /// Helper function to return a default value if the specific property was not set.
        /// </summary>
        /// <typeparam name="T">Type of the desired property.</typeparam>
        /// <param name="element">Element ID to read the property from.</param>
        /// <param name="propertyName">The name of the property that should be read.</param>
        /// <param name="defaultValue">The value if the property is not set.</param>
        /// <returns>Returns the value from the model or the specified default value.</returns>
        private object ElementGetPropertyValueIfExists_<T>(int element, string propertyName, T defaultValue)
        {
            tUsiType type;

            object val = this.ElementGetPropertyValue(element, propertyName, out type);
            // Both null and the bare object marker from ElementGetPropertyValue count as not set,
            // and either one yields defaultValue.
            if (val == null || val.GetType() == typeof(object))
            {
                val = defaultValue;
            }

            return val;
        }
    }
}
