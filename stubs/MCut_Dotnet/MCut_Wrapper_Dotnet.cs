// Stand-in for MCut_Dotnet.MCut_Wrapper_Dotnet (the P/Invoke boundary of the MCut native mesh-boolean library): the native library is not available here, so every call fails as a missing native library does, with DllNotFoundException.
using System;

namespace MCut_Dotnet
{
    public static class MCut_Wrapper_Dotnet
    {
        const string LibraryName = "MCut_Wrapper_Dotnet";

        /// <summary>The native progress callback (0..100).</summary>
        public delegate void CSCALLBACK(ref int progress);

        static Exception Missing()
        {
            return new DllNotFoundException("Unable to load shared library '" + LibraryName + "' or one of its dependencies.");
        }

        public static void SetCallback(CSCALLBACK callback) { throw Missing(); }
        public static void CancelOperation() { throw Missing(); }
        public static void IsSingleConnectedComponent(IntPtr objStr, out IntPtr resultStr) { throw Missing(); }
        public static void InOutQuery(IntPtr srcObjStr, IntPtr cutObjStr, bool useImprovedVersion, out IntPtr resultStr) { throw Missing(); }
        public static void BooleanOperation(IntPtr srcObjStr, IntPtr cutObjStr, IntPtr opsId, bool useImprovedVersion, out IntPtr resultStrArray, out int resultCount) { throw Missing(); }
    }
}
