namespace WebcamMonikers {
    using System.Runtime.InteropServices.ComTypes;

    /// <summary>
    /// ole32's moniker calls, the same ones Interop2.NativeMethods declares, which answers them.
    /// </summary>
    internal static class OleInterop {
        public static int CreateBindCtx(int reserved, out IBindCtx ppbc) {
            return Interop2.NativeMethods.CreateBindCtx(reserved, out ppbc);
        }

        public static int MkParseDisplayName(IBindCtx pbc, string szUserName, ref int pchEaten, out IMoniker ppmk) {
            return Interop2.NativeMethods.MkParseDisplayName(pbc, szUserName, ref pchEaten, out ppmk);
        }
    }
}
