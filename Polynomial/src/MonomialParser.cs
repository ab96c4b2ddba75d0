using System;
using System.Globalization;
using System.Numerics;
using System.Collections.Generic;
using System.Linq;
using NumberSystem;

namespace Polynomial
{
    /// <summary>
    /// 단항식 문자열 파서
    ///
    /// 지원 예:
    /// 3xy^2
    /// -x^2
    /// 5
    /// x
    /// -2xyz^3
    /// 3/4xy
    /// -5/7x^2y^3z
    /// x^2y^3z^5
    ///
    /// 분모는 단항식의 계수에만 허용합니다. 변수 지수는 부호를 붙일 수 있는 정수이며,
    /// 일반 분수 지수는 단항식 문법으로 해석하지 않습니다.
    /// </summary>
    public static class MonomialParser
    {
        public static Monomial Parse(string text)
        {
            return ParseExtended(text);
        }

        public static bool TryParse(string text, out Monomial monomial)
        {
            try
            {
                // Every exception is caught, including a zero denominator, and reported as false.
                monomial = Parse(text);
                return true;
            }
            catch
            {
                monomial = null;
                return false;
            }
        }
        public static Monomial ParseExtended(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                throw new FormatException("단항식 문자열이 비어 있습니다.");

            // Each factor between '*' is read on its own and the factors are multiplied, so
            // "2*-3x" gives -6x and "3 * x * y^2" parses the same as "3xy^2".
            if (text.Contains('*')) return text.Split('*').Select(ParseExtended).Aggregate((a, b) => a.Multiply(b));
            string source = new string(text.Where(c => !char.IsWhiteSpace(c)).ToArray());
            if (source.Length == 0) throw new FormatException("올바른 단항식이 아닙니다.");

            int pos = 0;
            int sign = 1;
            // At most one leading sign is accepted.
            if (source[pos] == '+') pos++;
            else if (source[pos] == '-') { sign = -1; pos++; }
            if (pos >= source.Length) throw new FormatException("부호 뒤에 단항식이 필요합니다.");

            BigInteger numerator = BigInteger.One, denominator = BigInteger.One;
            // A coefficient is read only when the text starts with a digit; otherwise it stays 1
            // or -1. There is no decimal point, so "1.5x" fails at the variable check.
            if (char.IsDigit(source[pos]))
            {
                int start = pos;
                while (pos < source.Length && char.IsDigit(source[pos])) pos++;
                numerator = BigInteger.Parse(source[start..pos], CultureInfo.InvariantCulture);
                if (pos < source.Length && source[pos] == '/')
                {
                    pos++;
                    int denominatorStart = pos;
                    while (pos < source.Length && char.IsDigit(source[pos])) pos++;
                    if (denominatorStart == pos) throw new FormatException("계수의 분모가 없습니다.");
                    denominator = BigInteger.Parse(source[denominatorStart..pos], CultureInfo.InvariantCulture);
                    if (denominator.IsZero) throw new DivideByZeroException("계수의 분모는 0일 수 없습니다.");
                }
            }
            // The sign goes on the numerator, so the denominator stays positive.
            numerator *= sign;
            Rational coefficient = new(numerator, denominator);

            var factors = new List<(Symbolics Variable, int Power)>();
            while (pos < source.Length)
            {
                // A name starts with a letter or underscore and runs over the digits or underscores
                // that follow, so "xy" is x times y while "x1" is a single variable name.
                if (!char.IsLetter(source[pos]) && source[pos] != '_')
                    throw new FormatException($"변수 이름이 필요한 위치입니다: '{source[pos]}' (위치 {pos})");
                int start = pos++;
                while (pos < source.Length && (char.IsDigit(source[pos]) || source[pos] == '_')) pos++;
                string variableName = source[start..pos];
                int power = 1;
                if (pos < source.Length && source[pos] == '^')
                {
                    pos++;
                    int expStart = pos;
                    // The exponent may be signed, as in "x^-2". The sign is included in the slice
                    // parsed below.
                    if (pos < source.Length && (source[pos] == '+' || source[pos] == '-')) pos++;
                    int digitsStart = pos;
                    while (pos < source.Length && char.IsDigit(source[pos])) pos++;
                    if (digitsStart == pos) throw new FormatException($"변수 '{variableName}'의 지수가 올바르지 않습니다.");
                    // An exponent outside the Int32 range is reported as a FormatException, not an
                    // OverflowException.
                    if (!int.TryParse(source[expStart..pos], NumberStyles.AllowLeadingSign,
                                      CultureInfo.InvariantCulture, out power))
                        throw new FormatException($"변수 '{variableName}'의 지수가 Int32 범위를 벗어났습니다.");
                }
                // A zero exponent is dropped. A repeated name is merged by the constructor through
                // AddVariable, so "x^2x^3" gives x^5.
                if (power != 0) factors.Add((new Symbolics(variableName), power));
            }
            return new Monomial(coefficient, factors.ToArray());
        }
    }
}
