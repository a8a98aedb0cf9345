// Stand-in for the outside lexer library, written from this project's callers:
// splits a line into tokens, merges runs of non-space characters into words, drops spaces.
using System.Collections.Generic;
using System.Text;

namespace ParticleLexer
{
    /// <summary>
    /// A piece of text with child tokens. Token.ParseText gives a token for the whole line whose
    /// children are one token per character; the merge and remove methods return a new token with
    /// rewritten children. TokenValue is the text the token covers.
    /// </summary>
    public class Token
    {
        private readonly List<Token> _Children = new List<Token>();

        public string TokenValue { get; set; } = "";

        public int Count => _Children.Count;

        public Token this[int index] => _Children[index];

        private bool IsSpace => TokenValue.Length > 0 && TokenValue.Trim().Length == 0;

        public static Token ParseText(string text)
        {
            var line = new Token { TokenValue = text ?? "" };
            foreach (char c in line.TokenValue)
                line._Children.Add(new Token { TokenValue = c.ToString() });
            return line;
        }

        /// <summary>
        /// Children before start are kept; from start on, each run of non-space children becomes
        /// one TToken, so "f 1/2/3 -1.5e-3" gives "f", " ", "1/2/3", " ", "-1.5e-3".
        /// </summary>
        public Token MergeAllButSpaces<TToken>(int start = 0) where TToken : Token, new()
        {
            var result = new Token { TokenValue = TokenValue };
            var run = new StringBuilder();
            for (int i = 0; i < _Children.Count; i++)
            {
                Token child = _Children[i];
                if (i < start)
                {
                    result._Children.Add(child);
                }
                else if (child.IsSpace)
                {
                    AddRun<TToken>(result, run);
                    result._Children.Add(child);
                }
                else
                {
                    run.Append(child.TokenValue);
                }
            }
            AddRun<TToken>(result, run);
            return result;
        }

        private static void AddRun<TToken>(Token parent, StringBuilder run) where TToken : Token, new()
        {
            if (run.Length == 0)
                return;
            parent._Children.Add(new TToken { TokenValue = run.ToString() });
            run.Clear();
        }

        public Token RemoveAnySpaceTokens()
        {
            var result = new Token { TokenValue = TokenValue };
            result._Children.AddRange(_Children.FindAll(child => !child.IsSpace));
            return result;
        }
    }
}

namespace ParticleLexer.StandardTokens
{
    /// <summary>
    /// A run of non-space characters.
    /// </summary>
    public class WordToken : Token
    {
    }
}
