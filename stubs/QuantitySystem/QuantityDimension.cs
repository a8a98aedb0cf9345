// Stand-in for the outside quantities library, written from this project's callers:
// the dimension of a quantity as powers of the seven SI base dimensions.
using System;
using System.Collections.Generic;
using QuantitySystem.Quantities;
using QuantitySystem.Quantities.BaseQuantities;
using QuantitySystem.Quantities.DimensionlessQuantities;

namespace QuantitySystem
{
    /// <summary>
    /// The power of one base dimension, e.g. Length.Exponent is 2 for an area.
    /// </summary>
    public struct DimensionExponent
    {
        internal DimensionExponent(int exponent)
        {
            Exponent = exponent;
        }

        public int Exponent { get; }
    }

    /// <summary>
    /// Powers of mass, length, time, electric current, temperature, amount of substance and
    /// luminous intensity. A plane angle is kept as one more power that the seven base
    /// exponents do not show, so radians and degrees convert into each other while an angle is
    /// neither dimensionless nor addable to a bare number.
    /// </summary>
    public sealed class QuantityDimension : IEquatable<QuantityDimension>
    {
        // Order: M, L, T, I, Θ, N, J, then plane angle.
        private readonly int[] _Exponents;

        private QuantityDimension(int mass, int length, int time, int electricCurrent, int temperature, int amountOfSubstance, int luminousIntensity)
            : this(mass, length, time, electricCurrent, temperature, amountOfSubstance, luminousIntensity, 0)
        {
        }

        private QuantityDimension(params int[] exponents)
        {
            _Exponents = exponents;
        }

        public DimensionExponent Mass => new DimensionExponent(_Exponents[0]);
        public DimensionExponent Length => new DimensionExponent(_Exponents[1]);
        public DimensionExponent Time => new DimensionExponent(_Exponents[2]);
        public DimensionExponent ElectricCurrent => new DimensionExponent(_Exponents[3]);
        public DimensionExponent Temperature => new DimensionExponent(_Exponents[4]);
        public DimensionExponent AmountOfSubstance => new DimensionExponent(_Exponents[5]);
        public DimensionExponent LuminousIntensity => new DimensionExponent(_Exponents[6]);

        public bool IsDimensionless => Array.TrueForAll(_Exponents, e => e == 0);

        public static QuantityDimension Dimensionless { get; } = new QuantityDimension(0, 0, 0, 0, 0, 0, 0);

        internal static QuantityDimension OfLength { get; } = new QuantityDimension(0, 1, 0, 0, 0, 0, 0);
        internal static QuantityDimension OfTime { get; } = new QuantityDimension(0, 0, 1, 0, 0, 0, 0);
        internal static QuantityDimension OfPlaneAngle { get; } = new QuantityDimension(0, 0, 0, 0, 0, 0, 0, 1);

        private static readonly Dictionary<Type, QuantityDimension> QuantityTypes = new Dictionary<Type, QuantityDimension>
        {
            { typeof(Length<>), OfLength },
            { typeof(PolarLength<>), OfLength },
            { typeof(Angle<>), OfPlaneAngle },
            { typeof(Velocity<>), new QuantityDimension(0, 1, -1, 0, 0, 0, 0) },
            { typeof(Pressure<>), new QuantityDimension(1, -1, -2, 0, 0, 0, 0) },
            { typeof(KinematicPressure<>), new QuantityDimension(0, 2, -2, 0, 0, 0, 0) },
            { typeof(KinematicViscosity<>), new QuantityDimension(0, 2, -1, 0, 0, 0, 0) },
            { typeof(Density<>), new QuantityDimension(1, -3, 0, 0, 0, 0, 0) },
            { typeof(Temperature<>), new QuantityDimension(0, 0, 0, 0, 1, 0, 0) },
        };

        /// <summary>
        /// The generic quantity types (Length`1, Velocity`1, Angle`1…), as open generic types.
        /// </summary>
        public static IEnumerable<Type> AllQuantitiesTypes => QuantityTypes.Keys;

        /// <summary>
        /// The dimension of a quantity type, open (Length&lt;&gt;) or closed (Length&lt;double&gt;).
        /// </summary>
        public static QuantityDimension DimensionFrom(Type quantityType)
        {
            Type key = quantityType.IsGenericType ? quantityType.GetGenericTypeDefinition() : quantityType;
            if (QuantityTypes.TryGetValue(key, out QuantityDimension dimension))
                return dimension;
            throw new ArgumentException("Not a known quantity type: " + quantityType.Name, nameof(quantityType));
        }

        public bool Equals(QuantityDimension other)
        {
            if (other is null)
                return false;
            for (int i = 0; i < _Exponents.Length; i++)
            {
                if (_Exponents[i] != other._Exponents[i])
                    return false;
            }
            return true;
        }

        public override bool Equals(object obj) => Equals(obj as QuantityDimension);

        public override int GetHashCode()
        {
            int hash = 17;
            foreach (int e in _Exponents)
                hash = hash * 31 + e;
            return hash;
        }
    }
}
