namespace NationalInstruments.Skyline.TDMReader.USI
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Api contains the usage of the unmanaged Usi library.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Design", "CA1707:Identifiers should not contain underscores", Justification = "Suppressed to enable code analysis ruleset.  Evaluate and potentially fix.")]
    internal sealed class Api
    {
#if BUILD_X86
        private const string USI_Library = "USI_x86";
#else
        private const string USI_Library = "USI_x64";
#endif

        /// <summary>
        /// usiFilter dynamic dataset method to get all objects of a particular type from the model.
        /// Usage: '?related=usiFilter(""/specificType"") , returns all object of type specificType.'
        /// </summary>
        public const string USI_FILTER = "usiFilter";

        private Api()
        {
        }

        /// <inheritdoc cref="usiInit"/>
        [DllImport(USI_Library, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool usiInit();

        /// <inheritdoc cref="usiCleanup"/>
        [DllImport(USI_Library, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool usiCleanup();

        /// <inheritdoc cref="usiGetEnvironment"/>
        [DllImport(USI_Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr usiGetEnvironment(uint clientId, IntPtr namePtr, uint version, ref tUsiStatus statusPtr);

        /// <inheritdoc cref="usiEnvironmentConnectStoreName"/>
        [DllImport(USI_Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr usiEnvironmentConnectStoreName(IntPtr env, IntPtr connectionString, IntPtr componentname, ref tUsiStatus statusPtr);

        /// <inheritdoc cref="usiEnvironmentConnectFile"/>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Naming", "NI1704:Identifiers should be spelled correctly", Justification = "Suppressed to enable code analysis ruleset.  Evaluate and potentially fix.")]
        [DllImport(USI_Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr usiEnvironmentConnectFile(IntPtr env, IntPtr fileName, IntPtr storeName, uint usiModeMask, IntPtr taggedModel, IntPtr attributes, ref tUsiStatus statusPtr);

        /// <inheritdoc cref="usiNodeGetInstList"/>
        [DllImport(USI_Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr usiNodeGetInstList(IntPtr root, IntPtr relation_spec, ref tUsiStatus statusPtr);

        /// <inheritdoc cref="usiInstListSize"/>
        [DllImport(USI_Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint usiInstListSize(IntPtr list, ref tUsiStatus statusPtr);

        /// <inheritdoc cref="usiInstListGetAt"/>
        [DllImport(USI_Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr usiInstListGetAt(IntPtr list, uint inst_pos, ref tUsiStatus statusPtr);

        /// <inheritdoc cref="usiNodeGetInstance"/>
        [DllImport(USI_Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr usiNodeGetInstance(IntPtr root, IntPtr relation_spec, ref tUsiStatus statusPtr);

        /// <inheritdoc cref="usiRelease"/>
        [DllImport(USI_Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool usiRelease(IntPtr member);

        /// <inheritdoc cref="usiStringCreateW"/>
        [DllImport(USI_Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr usiStringCreateW(string chars, ref tUsiStatus statusPtr);

        /// <inheritdoc cref="usiStringCStrW"/>
        [DllImport(USI_Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr usiStringCStrW(IntPtr usString, ref tUsiStatus statusPtr);

        /// <inheritdoc cref="usiStringFree"/>
        [DllImport(USI_Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern void usiStringFree(IntPtr usiString, ref tUsiStatus statusPtr);

        /// <inheritdoc cref="usiNodeGetScalarString"/>
        [DllImport(USI_Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr usiNodeGetScalarString(IntPtr nodeHandle, IntPtr relation_spec, ref tUsiStatus statusPtr);

        /// <inheritdoc cref="usiNodeGetValue"/>
        [DllImport(USI_Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr usiNodeGetValue(IntPtr root, IntPtr relation_spec, ref tUsiStatus statusPtr);

        /// <inheritdoc cref="usiContainerSize"/>
        [DllImport(USI_Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint usiContainerSize(IntPtr container, ref tUsiStatus statusPtr);

        /// <inheritdoc cref="usiContainerGetStringByIndex"/>
        [DllImport(USI_Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr usiContainerGetStringByIndex(IntPtr container, uint index, ref tUsiStatus statusPtr);

        /// <inheritdoc cref="usiInstanceGetStore"/>
        [DllImport(USI_Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr usiInstanceGetStore(IntPtr inst, ref tUsiStatus statusPtr);

        /// <inheritdoc cref="usiStoreGetModel"/>
        [DllImport(USI_Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr usiStoreGetModel(IntPtr store, ref tUsiStatus statusPtr);

        /// <inheritdoc cref="usiModelGetEntityOfInstance"/>
        [DllImport(USI_Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr usiModelGetEntityOfInstance(IntPtr model, IntPtr inst, ref tUsiStatus statusPtr);

        /// <inheritdoc cref="usiEntityListAttributes"/>
        [DllImport(USI_Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr usiEntityListAttributes(IntPtr entity, ref tUsiStatus statusPtr);

        /// <inheritdoc cref="usiEntityGetAttributeType"/>
        [DllImport(USI_Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern tUsiType usiEntityGetAttributeType(IntPtr entity, IntPtr attrname, ref tUsiStatus statusPtr);

        /// <inheritdoc cref="usiInstanceGetInstanceAttributes"/>
        [DllImport(USI_Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr usiInstanceGetInstanceAttributes(IntPtr inst, ref tUsiStatus statusPtr);

        /// <inheritdoc cref="usiInstanceGetInstAttrType"/>
        [DllImport(USI_Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern tUsiType usiInstanceGetInstAttrType(IntPtr inst, IntPtr att, ref tUsiStatus statusPtr);

        /// <inheritdoc cref="usiInstanceGetBulk"/>
        [DllImport(USI_Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr usiInstanceGetBulk(IntPtr inst, IntPtr specification, ref tUsiStatus statusPtr);

        /// <inheritdoc cref="usiBulkGetType"/>
        [DllImport(USI_Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern tUsiType usiBulkGetType(IntPtr bulk, ref tUsiStatus statusPtr);

        /// <inheritdoc cref="usiBulkSize" />
        [DllImport(USI_Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint usiBulkSize(IntPtr bulk, ref tUsiStatus statusPtr);

        /// <inheritdoc cref="usiBulkGetValues"/>
        [DllImport(USI_Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr usiBulkGetValues(IntPtr bulk, ref tUsiStatus statusPtr);

        /// <inheritdoc cref="usiRelease"/>
        [DllImport(USI_Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool usiRelease(UInt64 id);

        /// <inheritdoc cref="usiContainerGetType"/>
        [DllImport(USI_Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern tUsiType usiContainerGetType(IntPtr container, ref tUsiStatus statusPtr);

        /// <inheritdoc cref="usiContainerGetScalarInt8"/>
        [DllImport(USI_Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern char usiContainerGetScalarInt8(IntPtr container, ref tUsiStatus statusPtr);

        /// <inheritdoc cref="usiContainerGetScalarInt16"/>
        [DllImport(USI_Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern short usiContainerGetScalarInt16(IntPtr container, ref tUsiStatus statusPtr);

        /// <inheritdoc cref="usiContainerGetScalarInt32"/>
        [DllImport(USI_Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern int usiContainerGetScalarInt32(IntPtr container, ref tUsiStatus statusPtr);

        /// <inheritdoc cref="usiContainerGetScalarInt64"/>
        [DllImport(USI_Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern long usiContainerGetScalarInt64(IntPtr container, ref tUsiStatus statusPtr);

        /// <inheritdoc cref="usiContainerGetScalarUInt8"/>
        [DllImport(USI_Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern byte usiContainerGetScalarUInt8(IntPtr container, ref tUsiStatus statusPtr);

        /// <inheritdoc cref="usiContainerGetScalarUInt16"/>
        [DllImport(USI_Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern ushort usiContainerGetScalarUInt16(IntPtr container, ref tUsiStatus statusPtr);

        /// <inheritdoc cref="usiContainerGetScalarUInt32"/>
        [DllImport(USI_Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint usiContainerGetScalarUInt32(IntPtr container, ref tUsiStatus statusPtr);

        /// <inheritdoc cref="usiContainerGetScalarUInt64"/>
        [DllImport(USI_Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern ulong usiContainerGetScalarUInt64(IntPtr container, ref tUsiStatus statusPtr);

        /// <inheritdoc cref="usiContainerGetScalarFloat32"/>
        [DllImport(USI_Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern float usiContainerGetScalarFloat32(IntPtr container, ref tUsiStatus statusPtr);

        /// <inheritdoc cref="usiContainerGetScalarFloat64"/>
        [DllImport(USI_Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern double usiContainerGetScalarFloat64(IntPtr container, ref tUsiStatus statusPtr);

        /// <inheritdoc cref="usiContainerGetScalarString"/>
        [DllImport(USI_Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr usiContainerGetScalarString(IntPtr container, ref tUsiStatus statusPtr);

        /// <inheritdoc cref="usiContainerGetScalarTime"/>
        [DllImport(USI_Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern DateTime usiContainerGetScalarTime(IntPtr container, ref tUsiStatus statusPtr);

        /// <inheritdoc cref="usiContainerGetArrayInt8"/>
        [DllImport(USI_Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr usiContainerGetArrayInt8(IntPtr container, ref tUsiStatus statusPtr);

        /// <inheritdoc cref="usiContainerGetArrayInt16"/>
        [DllImport(USI_Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr usiContainerGetArrayInt16(IntPtr container, ref tUsiStatus statusPtr);

        /// <inheritdoc cref="usiContainerGetArrayInt32"/>
        [DllImport(USI_Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr usiContainerGetArrayInt32(IntPtr container, ref tUsiStatus statusPtr);

        /// <inheritdoc cref="usiContainerGetArrayInt64"/>
        [DllImport(USI_Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr usiContainerGetArrayInt64(IntPtr container, ref tUsiStatus statusPtr);

        /// <inheritdoc cref="usiContainerGetArrayUInt8"/>
        [DllImport(USI_Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr usiContainerGetArrayUInt8(IntPtr container, ref tUsiStatus statusPtr);

        /// <inheritdoc cref="usiContainerGetArrayUInt16"/>
        [DllImport(USI_Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr usiContainerGetArrayUInt16(IntPtr container, ref tUsiStatus statusPtr);

        /// <inheritdoc cref="usiContainerGetArrayUInt32"/>
        [DllImport(USI_Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr usiContainerGetArrayUInt32(IntPtr container, ref tUsiStatus statusPtr);

        /// <inheritdoc cref="usiContainerGetArrayUInt64"/>
        [DllImport(USI_Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr usiContainerGetArrayUInt64(IntPtr container, ref tUsiStatus statusPtr);

        /// <inheritdoc cref="usiContainerGetArrayFloat32"/>
        [DllImport(USI_Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr usiContainerGetArrayFloat32(IntPtr container, ref tUsiStatus statusPtr);

        /// <inheritdoc cref="usiContainerGetArrayFloat64"/>
        [DllImport(USI_Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr usiContainerGetArrayFloat64(IntPtr container, ref tUsiStatus statusPtr);

        /// <inheritdoc cref="usiContainerGetArrayTime"/>
        [DllImport(USI_Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr usiContainerGetArrayTime(IntPtr container, ref tUsiStatus statusPtr);

        /// <inheritdoc cref="usiCreateContainer"/>
        [DllImport(USI_Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr usiCreateContainer(ref tUsiStatus statusPtr);

        /// <inheritdoc cref="usiContainerSetScalarString"/>
        [DllImport(USI_Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern void usiContainerSetScalarString(IntPtr container, IntPtr value, ref tUsiStatus statusPtr);

        /// <inheritdoc cref="usiEnvironmentSetParameter"/>
        [DllImport(USI_Library, CallingConvention = CallingConvention.Cdecl)]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Naming", "CA1720:Identifier contains type name", Justification = "Suppressed to enable code analysis ruleset.  Evaluate and potentially fix.")]
        public static extern void usiEnvironmentSetParameter(IntPtr env, IntPtr parameter, IntPtr value, ref tUsiStatus statusPtr);

        /// <inheritdoc cref="usiInstanceGetTypedMatrix"/>
        [DllImport(USI_Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr usiInstanceGetTypedMatrix(IntPtr inst, uint matrixdim, ref tUsiStatus statusPtr);

        /// <inheritdoc cref="usiMatrixGetBulk"/>
        [DllImport(USI_Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr usiMatrixGetBulk(IntPtr inst, IntPtr channel, ref tUsiStatus statusPtr);

        /// <inheritdoc cref="usiBulkSize64"/>
        [DllImport(USI_Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern ulong usiBulkSize64(IntPtr bulk, ref tUsiStatus statusPtr);

        /// <inheritdoc cref="usiBulkGetValuesSubset"/>
        [DllImport(USI_Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr usiBulkGetValuesSubset(IntPtr bulk, ulong skip, ulong count, ref tUsiStatus statusPtr);

        /// <inheritdoc cref="usiSubsetGet"/>
        [DllImport(USI_Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr usiSubsetGet(IntPtr bulk, ulong skip, ulong count, ref tUsiStatus statusPtr);
    }
}
