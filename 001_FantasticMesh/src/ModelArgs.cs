/*
 * EventArgs subclass that carries one settable Model to event handlers.
 */
using FantasticMesh.Modeling;
using System;

namespace FantasticMesh
{
    public class ModelArgs : EventArgs
    {
        public Model Model { get; set; }
    }
}
