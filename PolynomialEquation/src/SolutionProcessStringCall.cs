/*
 * Supplies fixed Korean phrases for the steps of a written solution, such as factoring, expanding
 * or applying the quadratic formula, plus small helpers that wrap strings in LaTeX. Every method
 * only builds strings and shares no state beyond the invariant culture, so the calls can be made
 * in any order.
 */
using System.Globalization;
using System.Numerics;

namespace PolynomialEquation
{
    public static class SolutionProcessStringCall
    {
        /// <summary>
        /// BigInteger is formatted with the invariant culture so the least common multiple prints
        /// the same digits whatever the current culture is.
        /// </summary>
        private static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;

        public static string BeforeFactorize() => "인수분해하면";
        public static string AfterFactorize() => "인수분해";
        public static string Expand() => "전개하면";
        public static string Simplify() => "정리하면";
        public static string Reduce() => "약분하면";
        public static string TransposeTerms() => "이항하면";
        public static string MoveTermsToLeft() => "모든 항을 좌변으로 이항하면";
        public static string MoveTermsToRight() => "모든 항을 우변으로 이항하면";
        public static string CollectLikeTerms() => "동류항을 정리하면";
        public static string SetEqualToZero() => "우변을 0으로 만들면";
        public static string CompleteSquare() => "완전제곱식으로 만들면";
        public static string ApplyQuadraticFormula() => "근의 공식을 적용하면";
        public static string TakeSquareRoot() => "양변의 제곱근을 구하면";
        public static string RationalizeDenominator() => "분모를 유리화하면";

        /// <summary>
        /// The arguments are inserted into the phrase as given, with no escaping or bracketing.
        /// </summary>
        public static string SubstituteString(string objectName, string substitution) => objectName + "를 " + substitution + "로 치환하면";
        public static string MultiplyBothSidesBy(string value) => "양변에 " + value + "을 곱하면";
        public static string MultiplyBothSidesByLcm(BigInteger lcm) => "분모의 최소공배수 " + lcm.ToString(Invariant) + "을 양변에 곱하면";
        public static string DivideBothSidesBy(string value) => "양변을 " + value + "으로 나누면";
        public static string AddBothSides(string value) => "양변에 " + value + "을 더하면";
        public static string SubtractBothSides(string value) => "양변에서 " + value + "을 빼면";

        /// <summary>
        /// These overloads add the reason in parentheses after the same phrase as the one-argument
        /// forms.
        /// </summary>
        public static string MultiplyBothSidesBy(string value, string reason) => $"양변에 {value}을 곱하면 ({reason})";
        public static string DivideBothSidesBy(string value, string reason) => $"양변을 {value}으로 나누면 ({reason})";
        public static string AddBothSides(string value, string reason) => $"양변에 {value}을 더하면 ({reason})";
        public static string SubtractBothSides(string value, string reason) => $"양변에서 {value}을 빼면 ({reason})";

        public static string ExtractCommonFactor() => "공통인수를 묶으면";
        public static string CompareCoefficients() => "계수를 비교하면";
        public static string UseDiscriminant() => "판별식을 이용하면";
        public static string CalculateDiscriminant() => "판별식을 계산하면";
        public static string FindRoots() => "근을 구하면";
        public static string CheckRoots() => "근을 확인하면";
        public static string Therefore() => "따라서";
        public static string Since(string reason) => reason + "이므로";
        public static string FromEquation() => "주어진 방정식에서";
        public static string DivideIntoCases() => "경우를 나누면";
        public static string CancelCommonFactor() => "공통인수를 소거하면";

        public static string Equation(string left, string right) => left + "=" + right;
        /// <summary>
        /// Example: Fraction("1", "x+1") yields \frac{1}{x+1}; the doubled braces in the
        /// interpolated string produce literal braces.
        /// </summary>
        public static string Fraction(string numerator, string denominator) => $"\\frac{{{numerator}}}{{{denominator}}}";
        public static string Parentheses(string expression) => "\\left(" + expression + "\\right)";
        public static string Brackets(string expression) => "\\left[" + expression + "\\right]";
        public static string AbsoluteValue(string expression) => "\\left|" + expression + "\\right|";
        /// <summary>
        /// The braces group a multi-character base and exponent for LaTeX but add no visible
        /// parentheses, so a sum used as a base should go through Parentheses first.
        /// </summary>
        public static string Power(string expression, string exponent) => $"{{{expression}}}^{{{exponent}}}";
        public static string Square(string expression) => Power(expression, "2");
        public static string Multiply(string left, string right) => left + "\\cdot " + right;
        public static string PlusMinus(string expression) => "\\pm " + expression;
        public static string SquareRoot(string expression) => "\\sqrt{" + expression + "}";
        public static string NthRoot(string degree, string expression) => $"\\sqrt[{degree}]{{{expression}}}";
        public static string Subscript(string expression, string subscript) => $"{{{expression}}}_{{{subscript}}}";
        /// <summary>
        /// The &amp; marks the alignment point for a LaTeX aligned environment and is placed before
        /// the relation, so lines line up on their relation signs.
        /// </summary>
        public static string Align(string left, string relation, string right) => left + "&" + relation + right;
    }
}
