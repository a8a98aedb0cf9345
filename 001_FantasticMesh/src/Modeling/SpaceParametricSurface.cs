/*
 * Draws a parametric surface as a wireframe of line strips. SurfaceLineStrips asks the surface for
 * its lines at a U by V resolution, wraps each line as one SpaceLineStrips and caches the set,
 * which OpenGLRender then draws. Setting U or V clears the cache, so the next render rebuilds it.
 */
using Geometry;
using OpenTK.Graphics.OpenGL;
using System.Collections.Generic;
using System.Linq;

namespace FantasticMesh.Modeling
{
    public class SpaceParametricSurface : Model
    {
        private readonly ParametricSurface _Surface;

        public int U
        {
            get => _U;
            set
            {
                _U = value;
                _SurfaceLineStrips = null;
            }
        }

        public int V
        {
            get => _V;
            set
            {
                _V = value;
                _SurfaceLineStrips = null;
            }
        }

        private SurfaceLineStrips _SurfaceLineStrips;
        public SurfaceLineStrips SurfaceLineStrips
        {
            get
            {
                if (_SurfaceLineStrips == null)
                {
                    List<List<GeneralVector>> Lines = _Surface.GetSurfaceLines(_U, _V);
                    var _lines = from l in Lines select new SpaceLineStrips([.. l]);
                    _SurfaceLineStrips = new SurfaceLineStrips([.. _lines]);
                }
                return _SurfaceLineStrips;
            }
        }

        /// <summary>
        /// Both resolutions start at 10.
        /// </summary>
        private int
            _U = 10,
            _V = 10;


        public SpaceParametricSurface(ParametricSurface surface)
        {
            _Surface = surface;
        }

        public override void OpenGLRender()
        {
            this.SurfaceLineStrips.OpenGLRender();
        }
    }
}
