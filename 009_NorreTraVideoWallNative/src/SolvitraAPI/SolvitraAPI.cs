using System.Runtime.InteropServices;
using Types = NorreTra.VideoWall.Native.SolvitraAPI.Types;

namespace NorreTra.VideoWall.Native.SolvitraAPI
{
    /// <summary>
    /// Entry points into SolvitraApi64, all using the stdcall convention. Each call returns an
    /// MTXAPI_RESULT instead of throwing.
    /// </summary>
    public static class SolvitraAPI
    {
        [DllImport("SolvitraApi64", CallingConvention = CallingConvention.StdCall)]
        public static extern Types.MTXAPI_RESULT SolvitraApiInitialize();

        /// <summary>
        /// Receives a pointer to a natively allocated SolvitraConfig through a double pointer, which is
        /// why the declaration is unsafe. That pointer is what SolvitraReleaseConfig takes back.
        /// </summary>
        [DllImport("SolvitraApi64", CallingConvention = CallingConvention.StdCall)]
        public unsafe static extern Types.MTXAPI_RESULT SolvitraGetCurrentConfig(Types.SolvitraConfig** ppoSolvitraConfig, uint uiVersion);

        /// <summary>
        /// uiIndex walks the outputs one by one. MTXAPI_RESULT_NO_MORE_DATA is the result that
        /// signals the end of the list.
        /// </summary>
        [DllImport("SolvitraApi64", CallingConvention = CallingConvention.StdCall)]
        public static extern Types.MTXAPI_RESULT SolvitraEnumOutputInfo(uint uiIndex, ref Types.SolvitraOutputInfo poOutputInfo);

        /// <summary>
        /// Follows the same index pattern as SolvitraEnumOutputInfo, but for sub-outputs.
        /// </summary>
        [DllImport("SolvitraApi64", CallingConvention = CallingConvention.StdCall)]
        public static extern Types.MTXAPI_RESULT SolvitraEnumSubOutputInfo(uint uiIndex, ref Types.SolvitraSubOutputInfo poSubOutputInfo);

        [DllImport("SolvitraApi64", CallingConvention = CallingConvention.StdCall)]
        public static extern Types.MTXAPI_RESULT SolvitraReleaseConfig(nint poConfig);

        [DllImport("SolvitraApi64", CallingConvention = CallingConvention.StdCall)]
        public static extern Types.MTXAPI_RESULT SolvitraApiShutdown();
    }
}
