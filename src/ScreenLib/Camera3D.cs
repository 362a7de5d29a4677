using Microsoft.DirectX;

namespace ScreenLib
{
	public class Camera3D
	{
		public Vector3 Position;
		public Vector3 Target;

		/// <summary>
		/// Points the device's view from Position at Target, with Y up.
		/// </summary>
		public void SetView(ScreenManager screen)
		{
			screen.device.Transform.View = Matrix.LookAtLH(Position, Target, new Vector3(0, 1, 0));
		}
	}
}
