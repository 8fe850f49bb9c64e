/*
 * Builds a zero-filled AMBIENT_PARAM in unmanaged memory, frees such a block, and copies a native
 * AMBIENT_PARAM back into a managed struct.
 */
using System;
using System.Runtime.InteropServices;

namespace MISADEX.SM.Marshallers
{
   static class AmbientParametersMarshallers
   {
      public static IntPtr Alloc_AMBIENT_PARAM()
      {
         AMBIENT_PARAM amb = new AMBIENT_PARAM();

         amb.T_ratio = 0;
         amb.T = 0;
         amb.p_ratio = 0;
         amb.f_rO = 0;
         amb.f_rN = 0;
         amb.c = 0;

         // The caller owns this block and must hand it to AMBIENT_PARAM_release, which frees it
         // with FreeHGlobal.
         IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(amb));
         Marshal.StructureToPtr(amb, ptr, false);
         return ptr;
      }

      public static void AMBIENT_PARAM_release(IntPtr ptr)
      {
         Marshal.FreeHGlobal(ptr);
      }

      public static AMBIENT_PARAM ptrTo_AMBIENT_PARAM(IntPtr par)
      {
         return (AMBIENT_PARAM)Marshal.PtrToStructure(par, typeof(AMBIENT_PARAM));
      }
   }
}
