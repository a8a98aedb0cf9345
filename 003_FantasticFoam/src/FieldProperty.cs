using System;



namespace FantasticFoam
{
    /// <summary>
    /// This is the property for the most common field properties, like velocity, pressure, surface
    /// tension, temperature and thermal expansion coefficient
    /// </summary>
    public class FieldProperty : IEquatable<FieldProperty>
    {
        /// <summary>
        /// Field name aka. Property name
        /// </summary>
        public string Name { get; set; }


        /// <summary>
        /// Field Quantitity property for example pressure
        /// </summary>
        public PropertyQuantity Quantity { get; set; }


        /// <summary>
        /// Volume or Scalar
        /// </summary>
        public PropertyRank Rank { get; set; }



        /// <summary>
        /// Returns true if all the required data are filled
        /// </summary>
        public bool IsAllDataFilled
        {
            get
            {
                // Rank is not checked, so an item with a name and a quantity counts as complete
                // whatever its rank.
                if (string.IsNullOrEmpty(Name)) return false;
                else if (Quantity == null) return false;

                return true;
            }
        }


        /// <summary>
        /// Determines whether the specified <see cref="FieldProperty"/> is equal to this instance.
        /// </summary>
        /// <param name="other">The other <see cref="FieldProperty"/> to test.</param>
        /// <returns><c>true</c> if the specified <see cref="FieldProperty"/> is equal to this instance; otherwise, <c>false</c>.</returns>
        public bool Equals(FieldProperty other)
        {
            if (other == null) return false;

            // Two unnamed properties count as equal; one null name against a non-null name falls
            // through to the case-insensitive compare, which returns false.
            if (Name == null && other.Name == null)
            {
                return  true;
            }
            else if (string.Equals(Name, other.Name, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            return false;
        }
    }
}
