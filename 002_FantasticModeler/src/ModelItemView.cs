/*
 * Pairs a model's points with its sub-models so that both can be bound as one item.
 */
using FantasticMesh.Modeling;
using Geometry;
using System.Collections.Generic;

namespace FantasticModeler
{
    public class ModelItemView
    {
        public IEnumerable<GeneralVector> Points { get; set; }
        public IEnumerable<Model> SubModels { get; set; }
    }
}
