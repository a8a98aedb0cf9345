/*
 * Builds a tree of named frames, each holding its offset from its parent and a set of named
 * vertices, and turns slash-separated paths into positions by summing the offsets met along the
 * way. CartesianChildReference links or relinks a frame under this one, CartesianVertex records a
 * point in this frame, and the indexer walks the tree. Only translations are stored, so every
 * result is a plain vector sum.
 */
using System;
using System.Collections.Generic;

namespace Geometry
{
    public class FrameReference
    {

        /// <summary>
        /// A new frame has no parent and a zero offset, so it acts as a root until it is attached.
        /// </summary>
        public FrameReference(string name)
        {
            _Name = name;
            _ParentReference = null;
            _ReferenceLocation = GeneralVector.Cartesian(0, 0, 0);
        }

        private readonly string _Name;
        private GeneralVector _ReferenceLocation;
        private FrameReference _ParentReference = null;

        private Dictionary<string, GeneralVector> _Vertices = new Dictionary<string, GeneralVector>();
        private Dictionary<string, FrameReference> _ChildReferences = new Dictionary<string, FrameReference>();

        /// <summary>
        /// The child is added to this frame first, so a duplicate name throws from Dictionary.Add
        /// before anything changes. Only then is the offset set, the parent switched and the old
        /// parent's entry removed.
        /// </summary>
        public void CartesianChildReference(FrameReference reference, double x, double y, double z)
        {
            var oldParent= reference._ParentReference;
            this._ChildReferences.Add(reference._Name, reference);
            reference._ReferenceLocation = GeneralVector.Cartesian(x, y, z);
            reference._ParentReference = this;
            if (oldParent != null)
            {
                oldParent._ChildReferences.Remove(reference._Name);
            }
        }

        /// <summary>
        /// Vertex names must be unique within a frame; a repeated name throws from Dictionary.Add.
        /// </summary>
        public void CartesianVertex(string name, double x, double y, double z)
        {
            var v = GeneralVector.Cartesian(x, y, z);
            this._Vertices.Add(name, v);
        }


        //
        //Samples
        //
        //..
        //Root/Pillar37/MapOne/TopLeft
        //Root/Pillar37/MapOne/TopRight        
        //Root/Pillar37/MapOne/BottomLeft        
        //Root/Pillar37/MapOne/BottomRight        
        //Root/Pillar37/MapTwo/..
        //MapOne/..
        //.

        public GeneralVector this[string vertexUrl]
        {
            // The sum starts from this frame's own offset, so the result is in its parent's
            // coordinates. Example: this frame at (1,0,0), child A at (0,2,0) and vertex v in A at
            // (0,0,3) give "A/v" = (1,2,3). An unknown child or vertex throws
            // KeyNotFoundException.
            get
            {
                //
                //Go to url and find a vertex then add up all the variables
                //
                var all = vertexUrl.Split('/');
                var i = 0;
                var current = this;
                var vertex = _ReferenceLocation;
                while (i < all.Length - 1)
                {
                    if (all[i] == "..")
                    {
                        // Going up subtracts the offset of the frame being left.
                        vertex = vertex - current._ReferenceLocation;
                        current = current._ParentReference;
                    }
                    else if (all[i] == ".")
                    {
                        //Nothing
                    }
                    else
                    {
                        current = current._ChildReferences[all[i]];                       
                        vertex = vertex + current._ReferenceLocation;
                    }
                    i++;
                }
                vertex = vertex + current._Vertices[all[i]];
                return vertex;
            }
        }


    }
}
