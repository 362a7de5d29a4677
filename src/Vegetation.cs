/*
 * Entity that draws its full mesh when near or tilted, and otherwise an imposter from
 * screenRef.IM.
 */
using System;
using Microsoft.DirectX;
using ScreenLib;


namespace World
{
    public class Vegetation : Entity
    {
        Imposter imp = null;

        public Vegetation()
        {
           
        }

        /// <summary>
        /// The imposter is fetched here, once the mesh is available, because Draw dereferences it
        /// on the far path.
        /// </summary>
        protected override bool PostInit()
        {
            imp = screenRef.IM.GetImposter(mesh);
            return true;
        }

        public override void Draw(Camera3D cam)
        {            
            Vector3 m = location;
            m.Y += mesh.Box.max.Y;

            Vector3 v = location - cam.Position;
            float distance = v.Length();
            // The cut-over distance is ten times the mesh height. A mesh 2 units tall switches to
            // its imposter beyond 20 units.
            float yDist = 10.0f * (mesh.Box.max.Y - mesh.Box.min.Y);

            // Any X or Z rotation beyond 0.001 forces the full mesh, since the imposter is given
            // only the Y rotation.
            if ((distance < yDist) || (Math.Abs(Rotation.X) > 0.001) || Math.Abs(Rotation.Z) > 0.001)
            { 
                Quaternion rot = Quaternion.RotationYawPitchRoll(rotation.Y, rotation.X, rotation.Z);
                Matrix ori = Matrix.Identity;
                ori.RotateQuaternion(rot);

                screenRef.Push();
                screenRef.LoadMatrix(Matrix.Multiply(ori, Matrix.Translation(location)));

                if(mesh != null)
                    if(!Selected)
                        mesh.Draw(false);
                    else
                        mesh.Draw(true);

                screenRef.Pop();
            }
            else
            {
                Vector3 l = location;
                // The imposter is placed half its height above location.
                l.Y += imp.Height / 2.0f;

                imp.WriteVertices(cam, l, rotation.Y);
            }
        }
    }
}
