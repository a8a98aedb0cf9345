// Stand-in for the outside symbolic algebra library, written from this project's callers:
// the pieces of the expanded form that SymbolicVariable keeps.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace SymbolicAlgebra
{
    internal enum FactorKind
    {
        Symbol,
        Function,
        Power
    }

    /// <summary>
    /// What a term multiplies: a symbol, a function of an expression, or a power that can't be
    /// expanded (a non-integer or symbolic exponent, or a negative one over a sum).
    /// </summary>
    internal sealed class Factor
    {
        public readonly FactorKind Kind;
        public readonly string Name;
        public readonly SymbolicVariable Argument;
        public readonly SymbolicVariable Exponent;
        public readonly string Key;

        private Factor(FactorKind kind, string name, SymbolicVariable argument, SymbolicVariable exponent)
        {
            Kind = kind;
            Name = name;
            Argument = argument;
            Exponent = exponent;
            if (kind == FactorKind.Symbol)
                Key = name;
            else if (kind == FactorKind.Function)
                Key = name + "(" + argument.Key + ")";
            else
                Key = "(" + argument.Key + ")^(" + exponent.Key + ")";
        }

        public static Factor Symbol(string name)
        {
            return new Factor(FactorKind.Symbol, name, null, null);
        }

        public static Factor Function(string name, SymbolicVariable argument)
        {
            return new Factor(FactorKind.Function, name, argument, null);
        }

        public static Factor Power(SymbolicVariable baseValue, SymbolicVariable exponent)
        {
            return new Factor(FactorKind.Power, null, baseValue, exponent);
        }

        public override string ToString()
        {
            if (Kind == FactorKind.Symbol)
                return Name;
            if (Kind == FactorKind.Function)
                return Name + "(" + Argument + ")";
            return "(" + Argument + ")^(" + Exponent + ")";
        }
    }

    /// <summary>
    /// A number times a product of factors raised to integer powers; Key names the product only,
    /// so terms with equal keys add up.
    /// </summary>
    internal sealed class Term
    {
        public readonly double Coefficient;
        public readonly List<KeyValuePair<Factor, int>> Factors;
        public readonly string Key;

        public Term(double coefficient, List<KeyValuePair<Factor, int>> factors)
        {
            Coefficient = coefficient;
            Factors = factors.Where(f => f.Value != 0).ToList();
            Key = string.Join("*", Factors.Select(f => f.Key.Key + "^" + f.Value).OrderBy(k => k, System.StringComparer.Ordinal));
        }

        public Term WithCoefficient(double coefficient)
        {
            return new Term(coefficient, Factors);
        }

        public Term Multiply(Term other)
        {
            var factors = new List<KeyValuePair<Factor, int>>(Factors);
            foreach (var f in other.Factors)
            {
                int i = factors.FindIndex(g => g.Key.Key == f.Key.Key);
                if (i < 0)
                    factors.Add(f);
                else
                    factors[i] = new KeyValuePair<Factor, int>(factors[i].Key, factors[i].Value + f.Value);
            }
            return new Term(Coefficient * other.Coefficient, factors);
        }

        public override string ToString()
        {
            string number = SymbolicVariable.NumberText(Coefficient);
            if (Factors.Count == 0)
                return number;
            string product = string.Join("*", Factors.Select(f => FactorText(f.Key, f.Value)));
            if (Coefficient == 1)
                return product;
            if (Coefficient == -1)
                return "-" + product;
            return number + "*" + product;
        }

        private static string FactorText(Factor factor, int power)
        {
            if (power == 1)
                return factor.ToString();
            string text = factor.Kind == FactorKind.Power ? "(" + factor + ")" : factor.ToString();
            string exponent = power.ToString(CultureInfo.InvariantCulture);
            return text + "^" + (power < 0 ? "(" + exponent + ")" : exponent);
        }
    }
}
