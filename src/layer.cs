using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using ScreenLib;

namespace World
{
	/// <summary>
	/// Summary description for Layer.
	/// </summary>
	public class Layer
	{
		/// <summary>
		/// The constructor does nothing and the class has no members.
		/// </summary>
		public Layer()
		{
		}
	}
}
