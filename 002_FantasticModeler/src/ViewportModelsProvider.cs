using FantasticMesh;

namespace FantasticModeler
{
    /// <summary>
    /// The storage that the main window registers in the quantity console's scope, backed by the
    /// viewport whose models it offers.
    /// </summary>
    public class ViewportModelsProvider
    {
        private readonly ModelingViewport Viewport;

        public ViewportModelsProvider(ModelingViewport viewport)
        {
            Viewport = viewport;
        }
    }
}
