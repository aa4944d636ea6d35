namespace NationalInstruments.Skyline.TDMReader.USI
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Api contains the usage of the unmanaged Usi library.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Design", "CA1707:Identifiers should not contain underscores", Justification = "Suppressed to enable code analysis ruleset.  Evaluate and potentially fix.")]
    internal sealed partial class Api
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

        /// <inheritdoc cref="usiRelease"/>
        [DllImport(USI_Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool usiRelease(UInt64 id);

        /// <inheritdoc cref="usiInstanceGetTypedMatrix"/>
        [DllImport(USI_Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr usiInstanceGetTypedMatrix(IntPtr inst, uint matrixdim, ref tUsiStatus statusPtr);

        /// <inheritdoc cref="usiSubsetGet"/>
        [DllImport(USI_Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr usiSubsetGet(IntPtr bulk, ulong skip, ulong count, ref tUsiStatus statusPtr);
    }
}
