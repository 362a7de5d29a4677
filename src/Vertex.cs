/*
 * Vertex layouts for the Direct3D fixed-function pipeline, plus a holder for vertex and index
 * buffers and point lists. Each vertex struct carries a VertexFormats value, and its fields must
 * stay in the order that format describes.
 */
using ScreenLib;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace World
{
    public struct PointVertex
    {
        public Vector3 v;
        /// <summary>
        /// Diffuse colour packed as an ARGB integer.
        /// </summary>
        public int        color;

        public static readonly VertexFormats Format = 
            VertexFormats.Position | VertexFormats.Diffuse;
    }

    public struct WaterVertex
    {
        public Vector3 v;
        public int color;
        public float tu;
        public float tv;

        public static readonly VertexFormats Format =
            VertexFormats.Position | VertexFormats.Diffuse | VertexFormats.Texture1;
    }

    /// <summary>
    /// Position, normal and three texture-coordinate pairs, matching Texture3 in Format.
    /// </summary>
    public struct TerrainVertex
    {
        //position
        public float X;
        public float Y;
        public float Z;

        //normal
        public float NX;
        public float NY;
        public float NZ;

        //texture coords
        public float Tu;
        public float Tv;

        public float Tu2;
        public float Tv2;

        public float Tu3;
        public float Tv3;
        
        //the fvf
        public static readonly VertexFormats Format =
            VertexFormats.Position | VertexFormats.Normal | VertexFormats.Texture3;
    }

    /// <summary>
    /// Holds a vertex buffer, an index buffer and two PointVertex lists. The lists start as null.
    /// </summary>
    public class WTF
    {
        public ScreenLib.ScreenVertexBuffer VB;
        public ScreenLib.ScreenIndexBuffer IB;

        public PointVertex[] pointList     = null;
        public PointVertex[] normalLineList = null;

        public WTF()
        {
        }
    } 
}
