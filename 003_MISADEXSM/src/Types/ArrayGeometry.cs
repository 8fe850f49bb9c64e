/*
 * Holds two public matrices, whos and Y_Z_ang, with no logic and no checks on their shapes.
 */
using System;
using Newtonsoft.Json;

namespace MISADEX.SM.Types
{
    public class ArrayGeometry
    {
        public UInt16[,] whos;
        public Double[,] Y_Z_ang;
    }
}
