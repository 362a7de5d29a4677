// Stand-in for Managed DirectX 1.1 (Direct3D enumerations): the members this project names, with Direct3D 9's values.
using System;

namespace Microsoft.DirectX.Direct3D
{
	[Flags]
	public enum VertexFormats
	{
		Position = 0x002,
		Normal = 0x010,
		Diffuse = 0x040,
		Texture1 = 0x100,
		Texture3 = 0x300,
	}

	public enum Format
	{
		A8R8G8B8 = 21,
		V8U8 = 60,
	}

	public enum Pool
	{
		Default = 0,
		Managed = 1,
	}

	[Flags]
	public enum Usage
	{
		RenderTarget = 0x1,
		AutoGenerateMipMap = 0x400,
	}

	[Flags]
	public enum LockFlags
	{
		None = 0,
	}

	public enum PrimitiveType
	{
		TriangleList = 4,
		TriangleStrip = 5,
	}

	public enum TextureFilter
	{
		Point = 1,
		Linear = 2,
	}

	public enum LightType
	{
		Directional = 3,
	}

	public enum Blend
	{
		SourceAlpha = 5,
		InvSourceAlpha = 6,
	}

	public enum BlendOperation
	{
		Add = 1,
	}

	public enum TextureOperation
	{
		Disable = 1,
		SelectArg1 = 2,
		SelectArg2 = 3,
		Modulate = 4,
		Modulate2X = 5,
		BumpEnvironmentMapLuminance = 23,
	}

	public enum TextureArgument
	{
		Diffuse = 0,
		Current = 1,
		TextureColor = 2,
	}

	/// <summary>
	/// Direct3D's Cull also has None (1) and CounterClockwise (3); this stub offers only Clockwise.
	/// </summary>
	public enum Cull
	{
		Clockwise = 2,
	}

	[Flags]
	public enum TextureTransform
	{
		Disable = 0,
		Count3 = 3,
		Projected = 256,
	}

	public enum TextureCoordinateIndex
	{
		CameraSpacePosition = 0x20000,
	}

	public enum TextureAddress
	{
		Wrap = 1,
		Clamp = 3,
	}
}
