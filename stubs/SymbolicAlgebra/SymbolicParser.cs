// Stand-in for the outside symbolic algebra library, written from this project's callers:
// reads expression text into a SymbolicVariable.
using System;
using System.Globalization;

namespace SymbolicAlgebra
{
    /// <summary>
    /// Recursive descent over: sums and differences of products and quotients of signed powers;
    /// a power's base is a number, a name, a function call Name(expression) or a parenthesis.
    /// Numbers take '.' or the current culture's decimal separator, and NaN, Infinity and ∞.
    /// Names are letters, digits, '_' and '$', not starting with a digit.
    /// </summary>
    internal sealed class SymbolicParser
    {
        private static readonly string[] FunctionNames = { "Sin", "Cos", "Tan", "Exp", "Log", "Sqrt" };

        private readonly string _Text;
        private int _Position;

        private SymbolicParser(string text)
        {
            _Text = text.Replace('\u2212', '-');
        }

        public static SymbolicVariable Parse(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                throw new FormatException("Empty expression.");
            var parser = new SymbolicParser(text);
            SymbolicVariable result = parser.Sum();
            if (parser.Peek() != '\0')
                throw parser.Error("Unexpected '" + parser.Peek() + "'");
            return result;
        }

        private char Peek()
        {
            while (_Position < _Text.Length && char.IsWhiteSpace(_Text[_Position]))
                _Position++;
            return _Position < _Text.Length ? _Text[_Position] : '\0';
        }

        private FormatException Error(string message)
        {
            return new FormatException(message + " at " + _Position + " in \"" + _Text + "\".");
        }

        private SymbolicVariable Sum()
        {
            SymbolicVariable left = Product();
            while (true)
            {
                char c = Peek();
                if (c == '+')
                {
                    _Position++;
                    left = left + Product();
                }
                else if (c == '-')
                {
                    _Position++;
                    left = left - Product();
                }
                else
                    return left;
            }
        }

        private SymbolicVariable Product()
        {
            SymbolicVariable left = Signed();
            while (true)
            {
                char c = Peek();
                if (c == '*')
                {
                    _Position++;
                    left = SymbolicVariable.Multiply(left, Signed());
                }
                else if (c == '/')
                {
                    _Position++;
                    left = SymbolicVariable.Multiply(left, SymbolicVariable.Raise(Signed(), SymbolicVariable.Constant(-1)));
                }
                else
                    return left;
            }
        }

        private SymbolicVariable Signed()
        {
            char c = Peek();
            if (c == '-')
            {
                _Position++;
                return -1 * Signed();
            }
            if (c == '+')
            {
                _Position++;
                return Signed();
            }
            SymbolicVariable baseValue = Primary();
            if (Peek() == '^')
            {
                _Position++;
                return SymbolicVariable.Raise(baseValue, Signed());
            }
            return baseValue;
        }

        private SymbolicVariable Primary()
        {
            char c = Peek();
            if (c == '(')
            {
                _Position++;
                SymbolicVariable inner = Sum();
                Expect(')');
                return inner;
            }
            if (char.IsDigit(c) || IsDecimalSeparator(c))
                return Number();
            if (c == '∞')
            {
                _Position++;
                return SymbolicVariable.Constant(double.PositiveInfinity);
            }
            if (!IsNameStart(c))
                throw Error(c == '\0' ? "Unexpected end" : "Unexpected '" + c + "'");

            int start = _Position;
            while (_Position < _Text.Length && (IsNameStart(_Text[_Position]) || char.IsDigit(_Text[_Position])))
                _Position++;
            string name = _Text.Substring(start, _Position - start);
            if (name == "NaN")
                return SymbolicVariable.Constant(double.NaN);
            if (name == "Infinity")
                return SymbolicVariable.Constant(double.PositiveInfinity);
            if (Peek() != '(')
                return SymbolicVariable.Symbol(name);

            string function = Array.Find(FunctionNames, f => string.Equals(f, name, StringComparison.OrdinalIgnoreCase));
            if (function == null)
                throw Error("Unknown function '" + name + "'");
            _Position++;
            SymbolicVariable argument = Sum();
            Expect(')');
            return SymbolicVariable.Function(function, argument);
        }

        private SymbolicVariable Number()
        {
            int start = _Position;
            while (_Position < _Text.Length && (char.IsDigit(_Text[_Position]) || IsDecimalSeparator(_Text[_Position])))
                _Position++;
            if (_Position < _Text.Length && (_Text[_Position] == 'e' || _Text[_Position] == 'E'))
            {
                int e = _Position + 1;
                if (e < _Text.Length && (_Text[e] == '+' || _Text[e] == '-'))
                    e++;
                if (e < _Text.Length && char.IsDigit(_Text[e]))
                {
                    _Position = e;
                    while (_Position < _Text.Length && char.IsDigit(_Text[_Position]))
                        _Position++;
                }
            }
            string text = _Text.Substring(start, _Position - start);
            string separator = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
            if (separator != ".")
                text = text.Replace(separator, ".");
            double value;
            if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                throw Error("Bad number '" + text + "'");
            return SymbolicVariable.Constant(value);
        }

        private void Expect(char c)
        {
            if (Peek() != c)
                throw Error("Expected '" + c + "'");
            _Position++;
        }

        private static bool IsNameStart(char c)
        {
            return char.IsLetter(c) || c == '_' || c == '$';
        }

        private static bool IsDecimalSeparator(char c)
        {
            string separator = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
            return c == '.' || (separator.Length == 1 && c == separator[0]);
        }
    }
}
