// Stand-in for the outside symbolic algebra library, written from this project's callers:
// a small symbolic expression engine with the members the project uses.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace SymbolicAlgebra
{
    /// <summary>
    /// An expression kept expanded as a sum of terms, each a number times symbols, functions and
    /// unexpandable powers raised to integer powers. Values never change: every operation returns
    /// a new expression. ToString gives text that Parse reads back to the same expression.
    /// </summary>
    public class SymbolicVariable
    {
        private readonly List<Term> _Terms;

        private SymbolicVariable(List<Term> terms)
        {
            _Terms = terms;
        }

        /// <summary>
        /// A symbol name such as "x" or a number such as "25" (any parseable text works).
        /// </summary>
        public SymbolicVariable(string text)
        {
            _Terms = SymbolicParser.Parse(text)._Terms;
        }

        public static SymbolicVariable Parse(string text)
        {
            return SymbolicParser.Parse(text);
        }

        public SymbolicVariable Clone()
        {
            return new SymbolicVariable(new List<Term>(_Terms));
        }

        public IEnumerable<string> InvolvedSymbols
        {
            get
            {
                var names = new List<string>();
                CollectSymbols(names);
                return names;
            }
        }

        /// <summary>
        /// Binds the one free symbol, whatever its name, to the value; a constant ignores it.
        /// </summary>
        public double Execute(double value)
        {
            var names = InvolvedSymbols.ToList();
            if (names.Count > 1)
                throw new InvalidOperationException("The expression " + this + " has more than one symbol: " + string.Join(", ", names) + ".");
            return Evaluate(name => value);
        }

        public double Execute(double u, double v)
        {
            return Evaluate(name => name == "u" ? u : name == "v" ? v : throw new KeyNotFoundException("No value for symbol '" + name + "'; only u and v are bound."));
        }

        public double Execute(Dictionary<string, double> values)
        {
            return Evaluate(name => values.TryGetValue(name, out double x) ? x : throw new KeyNotFoundException("No value for symbol '" + name + "'."));
        }

        /// <summary>
        /// The number multiplying symbol^1 alone in the expanded form; "" asks for the constant
        /// term. Null when there is no such term.
        /// </summary>
        public double? CoefficientOf(string symbol)
        {
            return CoefficientOf(symbol, 1);
        }

        public double? CoefficientOf(string symbol, int power)
        {
            bool constant = string.IsNullOrEmpty(symbol) || power == 0;
            foreach (Term t in _Terms)
            {
                if (constant ? t.Factors.Count == 0
                    : t.Factors.Count == 1 && t.Factors[0].Key.Kind == FactorKind.Symbol && t.Factors[0].Key.Name == symbol && t.Factors[0].Value == power)
                    return t.Coefficient;
            }
            return null;
        }

        public SymbolicVariable Substitute(string symbol, double value)
        {
            return Substitute(symbol, Constant(value));
        }

        public SymbolicVariable Substitute(string symbol, SymbolicVariable value)
        {
            SymbolicVariable result = Constant(0);
            foreach (Term t in _Terms)
            {
                SymbolicVariable product = Constant(t.Coefficient);
                foreach (var f in t.Factors)
                    product = Multiply(product, Raise(SubstituteFactor(f.Key, symbol, value), Constant(f.Value)));
                result = result + product;
            }
            return result;
        }

        /// <summary>
        /// Solves expression = 0 for a symbol appearing linearly; a constant NaN when the symbol's
        /// coefficient is zero.
        /// </summary>
        public SymbolicVariable Solve(string symbol)
        {
            SymbolicVariable slope = Constant(0);
            SymbolicVariable rest = Constant(0);
            foreach (Term t in _Terms)
            {
                int i = t.Factors.FindIndex(f => f.Key.Kind == FactorKind.Symbol && f.Key.Name == symbol);
                var others = t.Factors.Where((f, j) => j != i).ToList();
                var names = new List<string>();
                foreach (var f in others)
                    CollectSymbols(f.Key, names);
                if (names.Contains(symbol) || (i >= 0 && t.Factors[i].Value != 1))
                    throw new NotSupportedException("Only a linear expression in " + symbol + " can be solved: " + this + ".");
                if (i >= 0)
                    slope = slope + new SymbolicVariable(new List<Term> { new Term(t.Coefficient, others) });
                else
                    rest = rest + new SymbolicVariable(new List<Term> { t });
            }
            if (slope._Terms.Count == 0)
                return Constant(double.NaN);
            return Multiply(-1 * rest, Raise(slope, Constant(-1)));
        }

        /// <summary>
        /// The root of a linear expression in one symbol; NaN when there is none.
        /// </summary>
        public double Solve()
        {
            var names = InvolvedSymbols.ToList();
            if (names.Count == 0)
                return double.NaN;
            if (names.Count > 1)
                throw new InvalidOperationException("The expression " + this + " has more than one symbol: " + string.Join(", ", names) + ".");
            Solve(names[0]);
            // Linear in one symbol, so a*x + b: divide as numbers, keeping NaN from infinite slopes.
            double? a = CoefficientOf(names[0]);
            double? b = CoefficientOf("");
            return a.HasValue ? -(b ?? 0) / a.Value : double.NaN;
        }

        public SymbolicVariable Differentiate(string symbol)
        {
            SymbolicVariable result = Constant(0);
            foreach (Term t in _Terms)
            {
                for (int i = 0; i < t.Factors.Count; i++)
                {
                    SymbolicVariable inner = DifferentiateFactor(t.Factors[i].Key, symbol);
                    if (inner._Terms.Count == 0)
                        continue;
                    int power = t.Factors[i].Value;
                    var others = t.Factors.ToList();
                    others[i] = new KeyValuePair<Factor, int>(others[i].Key, power - 1);
                    result = result + Multiply(new SymbolicVariable(new List<Term> { new Term(t.Coefficient * power, others) }), inner);
                }
            }
            return result;
        }

        public SymbolicVariable Power(int power)
        {
            return Raise(this, Constant(power));
        }

        public static SymbolicVariable operator +(SymbolicVariable a, SymbolicVariable b)
        {
            var terms = new List<Term>(a._Terms);
            foreach (Term t in b._Terms)
            {
                int i = terms.FindIndex(s => s.Key == t.Key);
                if (i < 0)
                {
                    if (t.Coefficient != 0)
                        terms.Add(t);
                }
                else if (terms[i].Coefficient + t.Coefficient == 0)
                    terms.RemoveAt(i);
                else
                    terms[i] = terms[i].WithCoefficient(terms[i].Coefficient + t.Coefficient);
            }
            return new SymbolicVariable(terms);
        }

        public static SymbolicVariable operator -(SymbolicVariable a, SymbolicVariable b)
        {
            return a + -1 * b;
        }

        public static SymbolicVariable operator *(double a, SymbolicVariable b)
        {
            return Multiply(Constant(a), b);
        }

        public override string ToString()
        {
            if (_Terms.Count == 0)
                return "0";
            var text = new StringBuilder(_Terms[0].ToString());
            for (int i = 1; i < _Terms.Count; i++)
            {
                string term = _Terms[i].ToString();
                text.Append(term.StartsWith("-") ? " - " + term.Substring(1) : " + " + term);
            }
            return text.ToString();
        }

        /// <summary>
        /// The same for equal expressions whatever the order of their terms.
        /// </summary>
        internal string Key
        {
            get
            {
                return string.Join(" + ", _Terms.Select(t => NumberText(t.Coefficient) + "*" + t.Key).OrderBy(k => k, StringComparer.Ordinal));
            }
        }

        private bool IsConstant
        {
            get { return _Terms.Count == 0 || (_Terms.Count == 1 && _Terms[0].Factors.Count == 0); }
        }

        private double ConstantValue
        {
            get { return _Terms.Count == 0 ? 0 : _Terms[0].Coefficient; }
        }

        internal static string NumberText(double value)
        {
            return value.ToString("R", CultureInfo.InvariantCulture);
        }

        internal static SymbolicVariable Constant(double value)
        {
            var terms = new List<Term>();
            if (value != 0)
                terms.Add(new Term(value, new List<KeyValuePair<Factor, int>>()));
            return new SymbolicVariable(terms);
        }

        internal static SymbolicVariable Symbol(string name)
        {
            return FromFactor(Factor.Symbol(name));
        }

        internal static SymbolicVariable Function(string name, SymbolicVariable argument)
        {
            if (argument.IsConstant)
                return Constant(Apply(name, argument.ConstantValue));
            return FromFactor(Factor.Function(name, argument));
        }

        internal static SymbolicVariable Multiply(SymbolicVariable a, SymbolicVariable b)
        {
            SymbolicVariable result = Constant(0);
            foreach (Term s in a._Terms)
            {
                foreach (Term t in b._Terms)
                    result = result + new SymbolicVariable(new List<Term> { s.Multiply(t) });
            }
            return result;
        }

        /// <summary>
        /// Integer powers are expanded (a sum only for a non-negative power); any other power
        /// stays a factor of its own.
        /// </summary>
        internal static SymbolicVariable Raise(SymbolicVariable baseValue, SymbolicVariable exponent)
        {
            if (exponent.IsConstant)
            {
                double e = exponent.ConstantValue;
                if (baseValue.IsConstant)
                    return Constant(Math.Pow(baseValue.ConstantValue, e));
                if (e == Math.Floor(e) && Math.Abs(e) <= 64)
                {
                    int n = (int)e;
                    if (baseValue._Terms.Count == 1)
                    {
                        Term t = baseValue._Terms[0];
                        var factors = t.Factors.Select(f => new KeyValuePair<Factor, int>(f.Key, f.Value * n)).ToList();
                        return new SymbolicVariable(new List<Term> { new Term(Math.Pow(t.Coefficient, n), factors) });
                    }
                    if (n >= 0)
                    {
                        SymbolicVariable result = Constant(1);
                        for (int i = 0; i < n; i++)
                            result = Multiply(result, baseValue);
                        return result;
                    }
                }
            }
            return FromFactor(Factor.Power(baseValue, exponent));
        }

        private static SymbolicVariable FromFactor(Factor factor)
        {
            var factors = new List<KeyValuePair<Factor, int>> { new KeyValuePair<Factor, int>(factor, 1) };
            return new SymbolicVariable(new List<Term> { new Term(1, factors) });
        }

        private static double Apply(string function, double x)
        {
            switch (function)
            {
                case "Sin": return Math.Sin(x);
                case "Cos": return Math.Cos(x);
                case "Tan": return Math.Tan(x);
                case "Exp": return Math.Exp(x);
                case "Log": return Math.Log(x);
                case "Sqrt": return Math.Sqrt(x);
                default: throw new NotSupportedException("Unknown function " + function + ".");
            }
        }

        private double Evaluate(Func<string, double> valueOf)
        {
            double sum = 0;
            foreach (Term t in _Terms)
            {
                double product = t.Coefficient;
                foreach (var f in t.Factors)
                {
                    double x = EvaluateFactor(f.Key, valueOf);
                    product *= f.Value == 1 ? x : Math.Pow(x, f.Value);
                }
                sum += product;
            }
            return sum;
        }

        private static double EvaluateFactor(Factor f, Func<string, double> valueOf)
        {
            if (f.Kind == FactorKind.Symbol)
                return valueOf(f.Name);
            if (f.Kind == FactorKind.Function)
                return Apply(f.Name, f.Argument.Evaluate(valueOf));
            return Math.Pow(f.Argument.Evaluate(valueOf), f.Exponent.Evaluate(valueOf));
        }

        private void CollectSymbols(List<string> names)
        {
            foreach (Term t in _Terms)
            {
                foreach (var f in t.Factors)
                    CollectSymbols(f.Key, names);
            }
        }

        private static void CollectSymbols(Factor f, List<string> names)
        {
            if (f.Kind == FactorKind.Symbol)
            {
                if (!names.Contains(f.Name))
                    names.Add(f.Name);
                return;
            }
            f.Argument.CollectSymbols(names);
            if (f.Exponent != null)
                f.Exponent.CollectSymbols(names);
        }

        private static SymbolicVariable SubstituteFactor(Factor f, string symbol, SymbolicVariable value)
        {
            if (f.Kind == FactorKind.Symbol)
                return f.Name == symbol ? value : FromFactor(f);
            if (f.Kind == FactorKind.Function)
                return Function(f.Name, f.Argument.Substitute(symbol, value));
            return Raise(f.Argument.Substitute(symbol, value), f.Exponent.Substitute(symbol, value));
        }

        private static SymbolicVariable DifferentiateFactor(Factor f, string symbol)
        {
            if (f.Kind == FactorKind.Symbol)
                return Constant(f.Name == symbol ? 1 : 0);

            SymbolicVariable x = f.Argument;
            SymbolicVariable dx = x.Differentiate(symbol);
            if (f.Kind == FactorKind.Power)
            {
                SymbolicVariable e = f.Exponent;
                SymbolicVariable de = e.Differentiate(symbol);
                // d(x^e) = x^e * (e' ln x + e x' / x), which is e x^(e-1) x' for a constant e.
                if (de._Terms.Count == 0)
                    return Multiply(Multiply(e, Raise(x, e - Constant(1))), dx);
                SymbolicVariable rate = Multiply(de, Function("Log", x)) + Multiply(Multiply(e, dx), Raise(x, Constant(-1)));
                return Multiply(FromFactor(f), rate);
            }
            if (dx._Terms.Count == 0)
                return Constant(0);
            switch (f.Name)
            {
                case "Sin": return Multiply(Function("Cos", x), dx);
                case "Cos": return Multiply(-1 * Function("Sin", x), dx);
                case "Tan": return Multiply(Raise(Function("Cos", x), Constant(-2)), dx);
                case "Exp": return Multiply(FromFactor(f), dx);
                case "Log": return Multiply(Raise(x, Constant(-1)), dx);
                case "Sqrt": return Multiply(0.5 * Raise(FromFactor(f), Constant(-1)), dx);
                default: throw new NotSupportedException("Unknown function " + f.Name + ".");
            }
        }
    }
}
