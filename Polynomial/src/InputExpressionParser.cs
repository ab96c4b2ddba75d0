/*
 * Turns a typed formula into an expression tree with a recursive-descent parser. One cursor, _pos,
 * walks the space-stripped text, and each method consumes only the characters it recognises.
 * Precedence runs from loosest to tightest: ParseSum handles + and -, ParseTerm handles *, / and
 * implicit multiplication, ParseUnary handles signs, ParsePower handles ^, and ParseAtom handles
 * numbers, one-letter variables and parentheses. Parse succeeds only if the whole text is
 * consumed.
 */
using System;

namespace Polynomial
{
    /// <summary>
    /// 일반식 입력창의 수식을 파싱합니다.
    /// 지원 형식 예: 5x+3, 3xy-4x^2y+5yz^3+1
    /// </summary>
    public sealed class InputExpressionParser
    {
        /// <summary>
        /// Text with space characters removed; only ' ' is stripped, so a tab reaches ParseAtom and
        /// is reported as an unexpected character.
        /// </summary>
        private readonly string _text;
        /// <summary>
        /// Index of the next unread character, shared and advanced by every parse method.
        /// </summary>
        private int _pos;

        private InputExpressionParser(string text) => _text = text;

        public static ExprNode Parse(string expression)
        {
            if (string.IsNullOrWhiteSpace(expression))
                throw new FormatException("수식이 비어 있습니다.");

            var parser = new InputExpressionParser(expression.Replace(" ", ""));
            ExprNode result = parser.ParseSum();
            // ParseSum stops at the first character it cannot use, so leftovers such as the ')' in
            // "2)" end up here as an error.
            if (parser._pos < parser._text.Length)
                throw parser.Error($"해석할 수 없는 문자 '{parser._text[parser._pos]}'");
            return result;
        }

        /// <summary>
        /// '\0' marks end of input; no predicate accepts it, so every loop stops there.
        /// </summary>
        private char Peek => _pos < _text.Length ? _text[_pos] : '\0';

        /// <summary>
        /// The reported position is 1-based; a failure at _pos 0 says position 1.
        /// </summary>
        private FormatException Error(string message)
            => new($"수식 오류: {message} (위치 {_pos + 1})");

        /// <summary>
        /// A variable is exactly one ASCII letter, so "xy" is read as x times y.
        /// </summary>
        private static bool IsVariableChar(char c)
            => char.IsAsciiLetter(c);

        private static bool IsDigit(char c) => c is >= '0' and <= '9';

        /// <summary>
        /// These are the characters that trigger implicit multiplication in ParseTerm; '-' and '+'
        /// are absent, so "x-y" stays a subtraction.
        /// </summary>
        private static bool StartsFactor(char c)
            => IsVariableChar(c) || IsDigit(c) || c == '.' || c == '(';

        private ExprNode ParseSum()
        {
            ExprNode node = ParseTerm();
            // The loop builds a left-nested tree: "a-b-c" becomes Sum(Sum(a,b,-),c,-).
            while (Peek is '+' or '-')
            {
                bool isSubtraction = Peek == '-';
                _pos++;
                ExprNode right = ParseTerm();
                node = new SumNode(node, right, isSubtraction);
            }
            return node;
        }

        private ExprNode ParseTerm()
        {
            ExprNode node = ParseUnary();

            while (true)
            {
                char c = Peek;
                if (c == '*')
                {
                    _pos++;
                    // After an explicit '*' a signed factor is allowed, so "2*-3" parses.
                    node = new ProductNode(node, ParseUnary(), true);
                }
                else if (c == '/')
                {
                    _pos++;
                    node = new QuotientNode(node, ParseUnary());
                }
                else if (StartsFactor(c))
                {
                    // Juxtaposed factors go through ParsePower, not ParseUnary, so a following
                    // sign is never swallowed; "3xy" becomes Product(Product(3,x),y) with the
                    // explicit flag false.
                    node = new ProductNode(node, ParsePower(), false);
                }
                else break;
            }
            return node;
        }

        private ExprNode ParseUnary()
        {
            // A sign binds looser than ^, so "-x^2" becomes Negate(Power(x,2)).
            if (Peek == '-')
            {
                _pos++;
                return new NegateNode(ParseUnary());
            }
            if (Peek == '+')
            {
                _pos++;
                return ParseUnary();
            }
            return ParsePower();
        }

        private ExprNode ParsePower()
        {
            ExprNode node = ParseAtom();
            if (Peek == '^')
            {
                _pos++;
                // Parsing the exponent with ParseUnary makes ^ right-associative and allows signs:
                // "x^2^3" is x^(2^3), and "x^-1" is accepted.
                ExprNode exponent = ParseUnary();
                return new PowerNode(node, exponent);
            }
            return node;
        }

        private ExprNode ParseAtom()
        {
            char c = Peek;
            if (IsDigit(c) || c == '.')
                return ParseNumber();

            if (IsVariableChar(c))
            {
                _pos++;
                return new VariableNode(c);
            }

            if (c == '(')
            {
                _pos++;
                ExprNode inner = ParseSum();
                if (Peek != ')') throw Error("닫는 괄호 ')'가 필요합니다");
                _pos++;
                // The parentheses are kept as a GroupNode rather than being discarded.
                return new GroupNode(inner);
            }

            throw Error(c == '\0' ? "수식이 완성되지 않았습니다" : $"예상하지 못한 문자 '{c}'");
        }

        private ExprNode ParseNumber()
        {
            int start = _pos;
            bool dot = false;
            // At most one '.' is consumed per number; "5." and ".5" are accepted.
            while (IsDigit(Peek) || (Peek == '.' && !dot))
            {
                if (Peek == '.') dot = true;
                _pos++;
            }
            string text = _text[start.._pos];
            // A lone "." contains no digits and is rejected.
            if (text == ".") throw Error("숫자가 올바르지 않습니다");
            return new NumberNode(text);
        }
    }
}
