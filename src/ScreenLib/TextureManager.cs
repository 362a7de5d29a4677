using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.DirectX.Direct3D;

namespace ScreenLib
{
	/// <summary>
	/// Holds one texture per image file name.
	/// </summary>
	public class TextureManager
	{
		private ScreenManager screen;
		private Dictionary<string, ScreenTexture> textures = new Dictionary<string, ScreenTexture>();

		public TextureManager(ScreenManager screen)
		{
			this.screen = screen;
		}

		/// <summary>
		/// The texture already held under name, else the image file of that name loaded; null when
		/// the file can't be read as an image.
		/// </summary>
		public ScreenTexture ReserveSpace(string name)
		{
			ScreenTexture t;
			if(textures.TryGetValue(name, out t))
				return t;
			try
			{
				// The stream is opened here, not by the image loader, so that MONO_IOMAP can map
				// backslash paths.
				using(FileStream file = new FileStream(name, FileMode.Open, FileAccess.Read))
					t = new ScreenTexture(name, TextureLoader.FromStream(screen.device, file));
			}
			catch(Exception e) when(e is IOException || e is UnauthorizedAccessException || e is ArgumentException || e is NotSupportedException)
			{
				return null;
			}
			textures.Add(name, t);
			return t;
		}
	}
}
