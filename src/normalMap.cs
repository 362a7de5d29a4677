namespace World
{
	/// <summary>
	/// Summary description for NormalMap.
	/// </summary>
	public class NormalMap
	{
		/// <summary>
		/// The height map argument is not used and nothing is built from it.
		/// </summary>
		public NormalMap(HeightMap h)
		{
		}
	}
}
