/*
 * A model that contains nested inner models.
 */
namespace FantasticMesh.Modeling
{
    public interface ISubModels
    {
        Model[] InnerModels { get; }
    }
}
