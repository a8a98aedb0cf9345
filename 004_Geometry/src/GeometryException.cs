/*
 * Exception type the geometry code throws, for example when Parse meets an unknown system name.
 */
using System;

namespace Geometry
{
    public class GeometryException : Exception
    {
        public GeometryException():base()
        {

        }

        public GeometryException(string msg) : base(msg)
        {

        }
    }
}
