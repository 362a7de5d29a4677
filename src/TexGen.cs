/*
 * Lists five named modes with fixed integer values 0 to 4; Base is zero, so it is the enum's
 * default value.
 */
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using System.Windows.Forms;
using MathLib;
using ScreenLib;
using MOBLoader;
using DebugLib;
using FileLib;

namespace World
{
    public enum TexGen
    {
        Base = 0,
        User = 1,
        Slope = 2,
        WaterHeight = 3,
        AntiSlope = 4,
    }
}
