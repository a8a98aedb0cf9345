// Stand-in for the outside quantities library, written from this project's callers:
// a value with its unit, and the specific quantity kinds the project casts to.
using System;
using System.Globalization;
using QuantitySystem.Units;

namespace QuantitySystem.Quantities.BaseQuantities
{
    /// <summary>
    /// A value in a unit. Unit.GetThisUnitQuantity and Unit.ParseQuantity create it with the
    /// runtime type of the quantity the unit measures, so callers downcast it to Length,
    /// PolarLength or Angle.
    /// </summary>
    public class AnyQuantity<T>
    {
        internal AnyQuantity()
        {
        }

        public T Value { get; internal set; }

        internal Unit Unit { get; set; }

        public QuantityDimension Dimension => Unit.Dimension;

        /// <summary>
        /// "360&lt;deg&gt;" style text, or the bare number when dimensionless, which
        /// Unit.TryParseQuantity reads back.
        /// </summary>
        public string ToShortString()
        {
            string number = Value is IFormattable formattable
                ? formattable.ToString(null, CultureInfo.InvariantCulture)
                : Convert.ToString(Value, CultureInfo.InvariantCulture);
            return Unit.Symbol.Length == 0 ? number : number + "<" + Unit.Symbol + ">";
        }

        public override string ToString() => ToShortString();

        /// <summary>
        /// The sum in the left operand's unit: 0&lt;rad&gt; + 360&lt;deg&gt; is 2π&lt;rad&gt;.
        /// Different dimensions throw.
        /// </summary>
        public static AnyQuantity<T> operator +(AnyQuantity<T> left, AnyQuantity<T> right)
        {
            double sum = ToDouble(left.Value) + InUnitOf(right, left);
            return left.Unit.GetThisUnitQuantity((T)Convert.ChangeType(sum, typeof(T), CultureInfo.InvariantCulture));
        }

        public static bool operator <(AnyQuantity<T> left, AnyQuantity<T> right)
        {
            return ToDouble(left.Value) < InUnitOf(right, left);
        }

        public static bool operator >(AnyQuantity<T> left, AnyQuantity<T> right)
        {
            return ToDouble(left.Value) > InUnitOf(right, left);
        }

        private static double ToDouble(T value) => Convert.ToDouble(value, CultureInfo.InvariantCulture);

        /// <summary>
        /// The quantity's value converted into the unit of another quantity of the same dimension.
        /// </summary>
        private static double InUnitOf(AnyQuantity<T> quantity, AnyQuantity<T> target)
        {
            if (!quantity.Dimension.Equals(target.Dimension))
                throw new InvalidOperationException("Quantities of different dimensions: " + quantity.ToShortString() + " and " + target.ToShortString() + ".");
            return ToDouble(quantity.Value) * (quantity.Unit.Factor / target.Unit.Factor);
        }
    }

    public class Length<T> : AnyQuantity<T>
    {
        internal Length()
        {
        }
    }

    public class Temperature<T> : AnyQuantity<T>
    {
        internal Temperature()
        {
        }
    }

    /// <summary>
    /// A length measured from an axis, such as a radius; its units end in "!" ("mm!").
    /// </summary>
    public class PolarLength<T> : AnyQuantity<T>
    {
        internal PolarLength()
        {
        }
    }
}

namespace QuantitySystem.Quantities.DimensionlessQuantities
{
    using QuantitySystem.Quantities.BaseQuantities;

    public class Angle<T> : AnyQuantity<T>
    {
        internal Angle()
        {
        }
    }
}

namespace QuantitySystem.Quantities
{
    using QuantitySystem.Quantities.BaseQuantities;

    public class Velocity<T> : AnyQuantity<T>
    {
        internal Velocity()
        {
        }
    }

    public class Pressure<T> : AnyQuantity<T>
    {
        internal Pressure()
        {
        }
    }

    /// <summary>
    /// A pressure divided by the density, as incompressible solvers take p.
    /// </summary>
    public class KinematicPressure<T> : AnyQuantity<T>
    {
        internal KinematicPressure()
        {
        }
    }

    public class KinematicViscosity<T> : AnyQuantity<T>
    {
        internal KinematicViscosity()
        {
        }
    }

    public class Density<T> : AnyQuantity<T>
    {
        internal Density()
        {
        }
    }
}
