using Microsoft.DirectX.Direct3D;

namespace ScreenLib
{
	/// <summary>
	/// A device texture and the name it was loaded under (null for one made in memory).
	/// </summary>
	public class ScreenTexture
	{
		public string Name;
		public Texture DXT;

		/// <summary>
		/// An empty texture; a render target has one level, any other texture a full mip chain.
		/// </summary>
		public ScreenTexture(ScreenManager screen, int width, int height, Format format, bool renderTarget)
		{
			if(renderTarget)
				DXT = new Texture(screen.device, width, height, 1, Usage.RenderTarget, format, Pool.Default);
			else
				DXT = new Texture(screen.device, width, height, 0, Usage.AutoGenerateMipMap, format, Pool.Managed);
		}

		public ScreenTexture(string name, Texture texture)
		{
			Name = name;
			DXT = texture;
		}
	}
}
