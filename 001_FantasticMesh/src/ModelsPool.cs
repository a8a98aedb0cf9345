/*
 * Keeps a process-wide record of which models each owner model shares, keyed by model Id under
 * each owner. Each instance is a view over the owners given to its constructor, so adding and
 * clearing act on every owner in that group at once. A model counts as shared by a group only when
 * every owner in the group holds it. Owners must first be registered by a constructor, since
 * lookups in PoolModels throw KeyNotFoundException for unknown keys.
 */
using FantasticMesh.Modeling;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FantasticMesh
{
    public class ModelsPool
    {
        private List<Model> CurrentModels = new List<Model>();

        static Dictionary<Model, Dictionary<Guid, Model>> PoolModels = new Dictionary<Model, Dictionary<Guid, Model>>();

        /// <summary>
        /// Drops every registration, so existing instances throw on later lookups until their
        /// owners are registered again.
        /// </summary>
        public static void EmptyPool()
        {
            PoolModels.Clear();
            PoolModels = null;
            GC.Collect();
            PoolModels = new Dictionary<Model, Dictionary<Guid, Model>>();
        }

        public ModelsPool(params Model[] models)
        {
            foreach (var m in models)
            {
                // An owner that is already registered keeps the shared models it holds.
                if (!PoolModels.ContainsKey(m))
                    PoolModels.Add(m, new Dictionary<Guid, Model>());
            }
            CurrentModels.AddRange(models);
        }

        public void AddSharedModel(Model model)
        {
            foreach (var m in CurrentModels)
            {
                Dictionary<Guid, Model> sharedmodels = PoolModels[m];
                // A model whose Id an owner already holds is not replaced.
                if (!sharedmodels.ContainsKey(model.Id))
                {
                    sharedmodels.Add(model.Id, model);
                }
            }
        }

        public static Model[] GetSharedModelsIn(params Model[] models)
        {
            Dictionary<Model, int> SharedModels = new Dictionary<Model, int>();
            foreach(var m in models)
            {
                Dictionary<Guid, Model>  sharedmodels = PoolModels[m];
                foreach(var sharedmodel in sharedmodels.Values)
                {
                    int timesshared;
                    if (!SharedModels.TryGetValue(sharedmodel, out timesshared))
                    {
                        SharedModels[sharedmodel] = 0;
                    }
                    SharedModels[sharedmodel] = timesshared + 1; 
                }
            }
            // Only models held by all given owners survive. If A holds X and Y and B holds X, then
            // X counts 2, which equals models.Length, so the result is {X}. With no owners, the
            // result is empty.
            var mshared = SharedModels
                .Where(asm => asm.Value == models.Length)
                .Select(asm => asm.Key);
            var res = mshared.ToArray();
            return res;
        }

        public Model[] GetSharedModels()
        {
            return GetSharedModelsIn(CurrentModels.ToArray());
        }

        public T ScalarSharedModel<T>() where T:Model
        {
            var models = GetSharedModels();
            // Null if nothing is shared, and also if the first shared model is not a T, even when
            // a later one is.
            var res = models.FirstOrDefault() as T;
            return res;
        }

        public T[] VectorSharedModels<T>() where T : Model
        {
            var models = GetSharedModels();
            var smodels = models
                .Where(r => r is T)
                .Select(r => (T)r);
            return smodels.ToArray();
        }

        /// <summary>
        /// Removes only the models held by every owner in the group; models held by some owners
        /// stay.
        /// </summary>
        public void ClearSharedModels()
        {
            var sharedmodels = GetSharedModels();
            foreach (var m in sharedmodels)
            {
                foreach (var model in CurrentModels)
                {
                    Dictionary<Guid, Model> modelspool = PoolModels[model];
                    modelspool.Remove(m.Id);
                }
            }
        }

        /// <summary>
        /// Gathers the models that the given model shares with each other owner, then removes those
        /// Ids from every owner in the pool, including owners that never shared them with it.
        /// </summary>
        public static void ClearAssociations(Model model)
        {
            List<Model> tobempty = new List<Model>();
            foreach (var m in PoolModels.Keys)
            {
                // If the given model is not registered, GetSharedModelsIn throws as soon as any
                // other owner exists.
                if (!m.Equals(model))
                {
                    var res = GetSharedModelsIn(model, m);
                    tobempty.AddRange(res);
                }
            }

            foreach (var m in PoolModels.Keys)
            {
                var hash = PoolModels[m];
                foreach (var tbe in tobempty)
                {
                    hash.Remove(tbe.Id);
                }
            }
        }
    }
}
