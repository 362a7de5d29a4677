/*
 * Wraps an ODE world and a simple collision space and advances them one frame at a time. Step
 * first empties the contact joint group left from the previous frame. It then runs the space's
 * collision pass, which hands candidate geometry pairs to CollideCallback, and finally takes a
 * QuickStep. CollideCallback adds its contact joints to the shared contactGroup, so each contact
 * lasts a single step. xVector3 is a float vector with implicit conversions to and from the Ode
 * Vector3 and to the DirectX Vector3.
 */
using System.Collections;
using Ode;

namespace World.Dynamics
{
    public struct xVector3
    {
        public float X;
        public float Y;
        public float Z;

        public xVector3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        /// <summary>
        /// Casts each component of the Ode vector to float.
        /// </summary>
        public xVector3(Vector3 v)
        {
            X = (float)v.X;
            Y = (float)v.Y;
            Z = (float)v.Z;
        }

        public static implicit operator xVector3(Vector3 v)
        { return new xVector3((float)v.X, (float)v.Y, (float)v.Z); }

        public static implicit operator Vector3(xVector3 v)
        { return new Vector3(v.X, v.Y, v.Z); }

        public static implicit operator Microsoft.DirectX.Vector3(xVector3 v)
        { return new Microsoft.DirectX.Vector3(v.X, v.Y, v.Z); }
    }

    /**
     * \class Solver
     * The dynamics Solver class wraps the basic dynamic solver mechanism and provides helper objects and methods.
     */
    public class Solver
    {
        /// <summary>
        /// Built once in the constructor and kept here, so every Step passes the same delegate to
        /// Collide.
        /// </summary>
        protected Ode.CollideHandler collideCallback;

        public Ode.World WorldObject
        {
            get { return world; }
        }

        public Ode.Space WorldSpace
        {
            get { return worldSpace; }
        }

        protected Ode.World world = new Ode.World();
        protected Ode.Space worldSpace = new Ode.SimpleSpace();

        protected System.Collections.ArrayList al = new System.Collections.ArrayList();

        protected Ode.JointGroup contactGroup = new JointGroup();
        
        public Solver()
        {
            // Y is up: bodies accelerate at 30 units per second squared along negative Y.
            world.SetGravity(0.0f, -30.0f, 0.0f);

            world.CFM = 0.001f;
            // Global constraint settings: a small CFM keeps joints stiff, and ERP 0.8 corrects 80%
            // of joint error in each step.
            world.ERP = 0.8f;

            // QuickStep iterations trade accuracy for speed.
            world.QuickStepNumIterations = 20;

            collideCallback = new Ode.CollideHandler(CollideCallback);
        }

        public xVector3 Gravity
        {
            get { return world.GetGravity(); }

            set { world.SetGravity(value.X, value.Y, value.Z); }
        }

        protected virtual void CollideCallback(Ode.Geom o1, Ode.Geom o2)
        {
            Ode.Body b1 = o1.Body;
            Ode.Body b2 = o2.Body;

            // Pairs whose bodies are already joined are skipped, as are pairs where neither geom
            // has a body. A pair with one body still gets contacts.
            if ((b1 != null) && (b2 != null) && b1.IsConnectedTo(b2)) return;
            if ((b1 == null) && (b2 == null)) return;

            // At most 10 contact points are generated per pair.
            ContactGeom[] contactGeoms = o1.Collide(o2, 10);
            if (contactGeoms.Length > 0)
            {
                Contact[] contacts = Contact.FromContactGeomArray(contactGeoms);
                for (int i = 0; i < contacts.Length; i++)
                {
                    // Every contact gets the same surface: friction 5.7, soft ERP and CFM, and a
                    // bounce of 0.1 once impact speed passes 0.1.
                    contacts[i].Surface.mode = SurfaceMode.Bounce | SurfaceMode.SoftCFM | SurfaceMode.SoftERP;
                    contacts[i].Surface.mu = 5.7f;
                    contacts[i].Surface.soft_erp = 0.9f;
                    contacts[i].Surface.bounce = 0.1f;
                    contacts[i].Surface.bounce_vel = 0.1f;
                    contacts[i].Surface.soft_cfm = 0.01f;

                    // Placing the joint in contactGroup lets the next Step remove it with Empty.
                    Ode.ContactJoint cj = new Ode.ContactJoint(world, contactGroup, contacts[i]);
                    cj.Attach(b1, b2);
                }
            }
        }

        /**
         * update the dynamic solver
         * \param frametime the amount of time the frame will advance in seconds
         */
        public void Step(float frametime)
        {
            // The order matters: old contacts must be cleared before new ones are made, and
            // collision must run before the step so this frame's contacts are solved.
            contactGroup.Empty();
            worldSpace.Collide(collideCallback);
            world.QuickStep(frametime);
        }
    }
}
