/*
 * Describes a fixed record of a type byte, x and y floats, 16-bit altitude and yaw, and four
 * single name bytes.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using FileLib;
using MathLib;
using ScreenLib;
using MOBLoader;
using World;

namespace MOBLoader
{
    /// <summary>
    /// Pack = 1 leaves no padding between fields, so the struct spans exactly 17 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct FileEntObject
    {
        public byte Type;
        public float x;
        public float y;
        public Int16 altitude;
        public Int16 yaw;
        public Byte name0;
        public Byte name1;
        public Byte name2;
        public Byte name3;
    }
}
