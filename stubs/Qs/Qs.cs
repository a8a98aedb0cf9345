// Stand-in for the outside quantity scripting library, written from this project's callers:
// a console that evaluates typed quantity text, an evaluator scope, and the scalar it returns.
using QuantitySystem.Quantities.BaseQuantities;
using QuantitySystem.Units;

namespace Qs
{
    public static class Qs
    {
        /// <summary>
        /// The value as a quantity of the unit, e.g. ToQuantity(5, "mm!") is a PolarLength.
        /// </summary>
        public static AnyQuantity<double> ToQuantity(double value, string unit)
        {
            return Unit.Parse(unit).GetThisUnitQuantity(value);
        }
    }
}

namespace Qs.Types
{
    /// <summary>
    /// A single quantity value.
    /// </summary>
    public class QsScalar
    {
        internal QsScalar(AnyQuantity<double> numericalQuantity)
        {
            NumericalQuantity = numericalQuantity;
        }

        public AnyQuantity<double> NumericalQuantity { get; }
    }
}

namespace Qs.Runtime
{
    using global::Qs.Types;

    /// <summary>
    /// Named storages that the evaluator's scripts can reach.
    /// </summary>
    public class QsScope
    {
        /// <summary>
        /// Nothing here reads a scope's storages, so they are not kept.
        /// </summary>
        public void RegisterScopeStorage(string name, object storage)
        {
        }
    }

    public class QsEvaluator
    {
        public static QsEvaluator CurrentEvaluator { get; } = new QsEvaluator();

        public QsScope Scope { get; } = new QsScope();
    }

    public static class QsConsole
    {
        /// <summary>
        /// Evaluates a quantity such as "12", "12&lt;mm&gt;" or "30&lt;deg&gt;" into a QsScalar;
        /// a bare number is dimensionless. Bad text throws a FormatException.
        /// </summary>
        public static object Execute(string line)
        {
            return new QsScalar(Unit.ParseQuantity(line));
        }
    }
}
