/*
 * A body that renders itself with OpenGL.
 */
namespace FantasticMesh.Modeling
{
    public interface IBody
    {
        void OpenGLRender();
    }
}
