/*
 * Exception that carries only a message, passed straight to Exception.
 */
using System;

namespace FantasticMesh {
    public class ModelingException : Exception {
        public ModelingException(string p) : base(p) { }
    }
}
