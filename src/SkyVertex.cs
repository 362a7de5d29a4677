/*
 * Sky vertex layout: a position plus one texture coordinate pair, with its matching flexible
 * vertex format.
 */
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;


namespace World
{
	public struct SkyVertex
	{
		public Vector3 v;
		/// <summary>
		/// The static Format takes no space in each vertex, so the layout is v, then tu, tv, as
		/// Position | Texture1 expects.
		/// </summary>
		public static readonly VertexFormats Format =
			VertexFormats.Position | VertexFormats.Texture1;
		public float tu, tv;

		public SkyVertex(Vector3 _v, float _tu,float _tv)
		{
			v = _v;
			tu = _tu;
			tv = _tv;


		}
	}

}
