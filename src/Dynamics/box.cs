/*
 * Wraps an ODE rigid body and its box collision geom, with an optional Direct3D box mesh for
 * drawing. Both constructors create the body in the solver's world and the geom in its space, then
 * attach the geom to the body. Only the screen-taking constructor also enables the body, places it
 * at (1,1,1), gives it box mass and builds the mesh. Draw reads the geom's current pose each
 * frame, so solver steps move the drawn box with no further calls.
 */
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Ode;
using ScreenLib;

namespace World.Dynamics
{
	/// <summary>
	/// Summary description for Box.
	/// </summary>
	public class Box
	{
		Body body;
		Geom geom;
		Mass mass;
		Mesh baseMesh = null;
		
		Solver solverRef;

		/// <summary>
		/// Without a screen, no mass is set and no mesh is built, so Draw pushes and pops a
		/// transform but draws nothing.
		/// </summary>
		public Box(Solver s, float width, float height, float depth)
		{
			body = new Body (s.WorldObject);
			geom = new BoxGeom (s.WorldSpace, width, height, depth);
			body.Geoms.Add(geom);
			
			solverRef = s;
		}
		
		public Box(Solver s, float width, float height, float depth, ScreenManager screen)
		{
			body = new Body (s.WorldObject);
			geom = new BoxGeom (s.WorldSpace, width, height, depth);
			body.Geoms.Add(geom);
			
			body.Enabled = true;
			body.Position = new Ode.Vector3(1,1,1);
			
			mass = new Mass();
			mass.SetBox(1,width,height,depth);
			// SetBox uses density 1 over the box dimensions, and Adjust then rescales the total
			// mass to 1.
			mass.Adjust (1);
			body.SetMass(mass);
			
			GraphicsStream vertList;
			baseMesh = Mesh.Box(screen.device, width, height, depth, out vertList);
			
			solverRef = s;
		}
		
		public void SetLocation(float x, float y, float z)
		{
			body.Position = new Ode.Vector3(x,y,z);
		}
		
		public void AddForce(float x, float y, float z)
		{
			body.AddForce(new Ode.Vector3(x,y,z));
		}
		
		public void Draw(ScreenManager screen)
		{
			//bind the appropriate texture
			screen.SetDefaultTextureState();
			screen.device.SetTexture(0,null);
				
			//save the current transform and inscribe a new one
			screen.Push();
			
			// The world matrix comes from the geom's pose rather than from the body's.
			screen.LoadMatrix(DxHelpers.GetTransform(geom));
			
			if(baseMesh != null)
				baseMesh.DrawSubset(0);
			
			screen.Pop();
		}
		
	}
}
