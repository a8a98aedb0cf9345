/*
 * Builds a name-sorted array of PropertyQuantity values, one for each quantity type
 * QuantityDimension lists, each with the dimension derived from that type and the type's name.
 */
using QuantitySystem;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FantasticFoam
{
    public class QuantitiesProvider
    {
        public static PropertyQuantity[] GetAllQuantities()
        {
            List<PropertyQuantity> quantitiesList = new List<PropertyQuantity>();
            foreach (var item in QuantityDimension.AllQuantitiesTypes)
            {
                quantitiesList.Add(new PropertyQuantity() { Dimension = QuantityDimension.DimensionFrom(item), Name = item.Name });
            }
            quantitiesList.Sort();
            return quantitiesList.ToArray();
        }
    }
}
