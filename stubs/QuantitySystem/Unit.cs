// Stand-in for the outside quantities library, written from this project's callers:
// units, and the "value<unit>" quantity text the project and its users type.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using QuantitySystem.Quantities.BaseQuantities;
using QuantitySystem.Quantities.DimensionlessQuantities;

namespace QuantitySystem.Units
{
    /// <summary>
    /// A unit: its symbol, its dimension and the factor that turns a value in it into the
    /// coherent SI unit (mm: 0.001, deg: π/180). A trailing "!" on a length unit, as in "mm!",
    /// makes a polar length unit. Known symbols: m, s with the prefixes k, c, m, u (mm, cm, ms…),
    /// rad, deg, and "" for a bare number.
    /// </summary>
    public class Unit
    {
        private static readonly Dictionary<string, Unit> NonMetric = new Dictionary<string, Unit>
        {
            { "", new Unit("", 1.0, QuantityDimension.Dimensionless, false) },
            { "rad", new Unit("rad", 1.0, QuantityDimension.OfPlaneAngle, false) },
            { "deg", new Unit("deg", Math.PI / 180.0, QuantityDimension.OfPlaneAngle, false) },
        };

        private static readonly Dictionary<string, QuantityDimension> MetricBases = new Dictionary<string, QuantityDimension>
        {
            { "m", QuantityDimension.OfLength },
            { "s", QuantityDimension.OfTime },
        };

        private static readonly Dictionary<string, double> Prefixes = new Dictionary<string, double>
        {
            { "", 1.0 }, { "k", 1e3 }, { "c", 1e-2 }, { "m", 1e-3 }, { "u", 1e-6 },
        };

        private static readonly Regex QuantityText = new Regex(@"^\s*(?<number>[^<>\s]+)\s*(<(?<unit>[^<>]*)>)?\s*$");

        internal Unit(string symbol, double factor, QuantityDimension dimension, bool isPolar)
        {
            Symbol = symbol;
            Factor = factor;
            Dimension = dimension;
            IsPolar = isPolar;
        }

        internal string Symbol { get; }

        /// <summary>
        /// A value in this unit times Factor is the value in the coherent SI unit.
        /// </summary>
        internal double Factor { get; }

        internal QuantityDimension Dimension { get; }

        private bool IsPolar { get; }

        /// <summary>
        /// Reads a unit symbol such as "mm", "mm!", "deg" or "ms". Unknown symbols throw.
        /// </summary>
        public static Unit Parse(string symbol)
        {
            if (symbol == null)
                throw new ArgumentNullException(nameof(symbol));

            string text = symbol.Trim();
            bool polar = text.EndsWith("!", StringComparison.Ordinal);
            if (polar)
                text = text.Substring(0, text.Length - 1);

            Unit unit = null;
            if (NonMetric.TryGetValue(text, out Unit plain))
            {
                unit = plain;
            }
            else
            {
                foreach (var pair in MetricBases)
                {
                    if (text.EndsWith(pair.Key, StringComparison.Ordinal)
                        && Prefixes.TryGetValue(text.Substring(0, text.Length - pair.Key.Length), out double prefix))
                    {
                        unit = new Unit(text, prefix, pair.Value, false);
                        break;
                    }
                }
            }

            if (unit == null)
                throw new FormatException("Unknown unit \"" + symbol + "\".");
            if (!polar)
                return unit;
            if (!unit.Dimension.Equals(QuantityDimension.OfLength))
                throw new FormatException("Only a length unit can be polar: \"" + symbol + "\".");
            return new Unit(unit.Symbol + "!", unit.Factor, unit.Dimension, true);
        }

        /// <summary>
        /// A quantity of the value in this unit; its runtime type is the quantity the unit measures
        /// (PolarLength, Length, Angle, otherwise AnyQuantity).
        /// </summary>
        public AnyQuantity<T> GetThisUnitQuantity<T>(T value)
        {
            Type kind = typeof(AnyQuantity<>);
            if (IsPolar)
                kind = typeof(PolarLength<>);
            else if (Dimension.Equals(QuantityDimension.OfLength))
                kind = typeof(Length<>);
            else if (Dimension.Equals(QuantityDimension.OfPlaneAngle))
                kind = typeof(Angle<>);

            var quantity = (AnyQuantity<T>)Activator.CreateInstance(kind.MakeGenericType(typeof(T)), true);
            quantity.Unit = this;
            quantity.Value = value;
            return quantity;
        }

        /// <summary>
        /// Reads "value&lt;unit&gt;" text such as "10&lt;mm&gt;", "0&lt;mm!&gt;", "360&lt;deg&gt;" or
        /// a bare number (dimensionless). The number is read in the invariant culture. Bad text
        /// throws a FormatException.
        /// </summary>
        public static AnyQuantity<double> ParseQuantity(string text)
        {
            Match match = QuantityText.Match(text ?? "");
            if (!match.Success)
                throw new FormatException("Not a quantity: \"" + text + "\".");

            string number = match.Groups["number"].Value;
            if (!double.TryParse(number, NumberStyles.Float, CultureInfo.InvariantCulture, out double value))
                throw new FormatException("Not a number: \"" + number + "\" in \"" + text + "\".");

            return Parse(match.Groups["unit"].Value).GetThisUnitQuantity(value);
        }

        public static bool TryParseQuantity(string text, out AnyQuantity<double> quantity)
        {
            try
            {
                quantity = ParseQuantity(text);
                return true;
            }
            catch (FormatException)
            {
                quantity = null;
                return false;
            }
        }
    }

    /// <summary>
    /// A unit that takes metric prefixes.
    /// </summary>
    public abstract class MetricUnit : Unit
    {
        internal MetricUnit(string symbol, QuantityDimension dimension)
            : base(symbol, 1.0, dimension, false)
        {
        }

        /// <summary>
        /// The value in thousandths of TUnit, e.g. Milli&lt;Metre&gt;(5) is 5&lt;mm&gt;.
        /// </summary>
        public static AnyQuantity<double> Milli<TUnit>(double value) where TUnit : MetricUnit, new()
        {
            return Parse("m" + new TUnit().Symbol).GetThisUnitQuantity(value);
        }
    }
}

namespace QuantitySystem.Units.Metric.SI
{
    public sealed class Metre : MetricUnit
    {
        public Metre()
            : base("m", QuantityDimension.OfLength)
        {
        }
    }
}
