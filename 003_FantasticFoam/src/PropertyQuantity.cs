/*
 * Pairs a physical dimension from QuantitySystem with a name and renders it in OpenFOAM's
 * seven-exponent dimension form. Equality and hashing use only the dimension, while sorting uses
 * only the name, so two quantities with the same dimension but different names are equal yet sort
 * apart.
 */
using System;
using System.Globalization;
using QuantitySystem;

namespace FantasticFoam
{
    public class PropertyQuantity:IEquatable<PropertyQuantity>, IComparable<PropertyQuantity>
    {
        public QuantityDimension Dimension
        {
            get;
            set;
        }
        public string Name
        {
            get;
            set;
        }

        public bool Equals(PropertyQuantity other)
        {
            if (other == null) return false;
            // Names are ignored here, so quantities that share a dimension compare equal.
            return (this.Dimension.Equals(other.Dimension));
        }

        public override bool Equals(Object obj)
        {
            PropertyQuantity tObj = obj as PropertyQuantity;
            return Equals(tObj);
        }

        public override int GetHashCode()
        {
            return Dimension.GetHashCode();
        }

        public string DimensionString
        {
            get
            {
                // Exponent order is mass, length, time, current, temperature, amount of substance
                // and luminous intensity; for pressure-like dimensions this gives [1 -1 -2 0 0 0
                // 0].
                return string.Format("[{0} {1} {2} {3} {4} {5} {6}]",
                Dimension.Mass.Exponent.ToString(CultureInfo.InvariantCulture), Dimension.Length.Exponent.ToString(CultureInfo.InvariantCulture),
                Dimension.Time.Exponent.ToString(CultureInfo.InvariantCulture), Dimension.ElectricCurrent.Exponent.ToString(CultureInfo.InvariantCulture),
                Dimension.Temperature.Exponent.ToString(CultureInfo.InvariantCulture), Dimension.AmountOfSubstance.Exponent.ToString(CultureInfo.InvariantCulture),
                Dimension.LuminousIntensity.Exponent.ToString(CultureInfo.InvariantCulture));
            }
        }
        public override string ToString()
        {
            string nn = "";

            nn += "M" + Dimension.Mass.Exponent.ToString(CultureInfo.InvariantCulture);
            nn += string.Format("L{0}", Dimension.Length.Exponent.ToString(CultureInfo.InvariantCulture));
            nn += "T" + Dimension.Time.Exponent.ToString(CultureInfo.InvariantCulture);
            nn += "I" + Dimension.ElectricCurrent.Exponent.ToString(CultureInfo.InvariantCulture);
            nn += "O" + Dimension.Temperature.Exponent.ToString(CultureInfo.InvariantCulture);
            nn += "N" + Dimension.AmountOfSubstance.Exponent.ToString(CultureInfo.InvariantCulture);
            nn += "J" + Dimension.LuminousIntensity.Exponent.ToString(CultureInfo.InvariantCulture);


            // The label is the name minus its last two characters, then the compact code in
            // brackets; exponents 1, -1 and -2 for mass, length and time give the code
            // M1L-1T-2I0O0N0J0.
            string pnn = Name.Substring(0,Name.Length-2)+" [" + nn+"]";
            return pnn;
        }

        public static PropertyQuantity Dimensionless
        {
            get {
                // Each read returns a new instance.
                return new PropertyQuantity() { Dimension = QuantityDimension.Dimensionless, Name = "Dimensionless" };
            }
        }

        /// <summary>
        /// Sorts based on name.
        /// </summary>
        public int CompareTo(PropertyQuantity other)
        {
            // Ordering is by name only, which is what List.Sort uses in QuantitiesProvider.
            return Name.CompareTo(other.Name);
        }
    }
}
