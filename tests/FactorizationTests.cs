/*
 * Exercises factoring end to end: each input string is parsed into an OriginalExpression and
 * passed to Factorization.Factor. The tests then check the outcome's IsFactored flag, Result
 * product, shown solution Lines and substitution flag. AssertFactors compares factors as sorted
 * LaTeX strings, so the order the factorizer produces them in does not matter. A few tests instead
 * pin the fully ordered LaTeX wherever order is part of what is shown, such as a leading sign or
 * coefficient. Inputs use the typed form, with explicit parentheses around exponents and
 * fractions.
 */
using Polynomial;
using PolynomialFactorization;

namespace Tests
{
    public class FactorizationTests
    {
        // The same calls as Factor_Click in BasicFactorizationApp/src/MainWindow.xaml.cs.
        private static FactorizationOutcome Factor(string text) =>
            Factorization.Factor(OriginalExpression.Parse(text));

        /// <summary>
        /// Both lists are sorted with ordinal comparison, which makes the check order-insensitive:
        /// for a^(2)-b^(2), (a-b)(a+b) and (a+b)(a-b) compare equal. The input text doubles as the
        /// failure message.
        /// </summary>
        private static void AssertFactors(string text, params string[] expected)
        {
            var outcome = Factor(text);
            Assert.True(outcome.IsFactored, text);
            Assert.Equal(expected.OrderBy(f => f, StringComparer.Ordinal),
                outcome.Result!.Factors.Select(f => f.ToLaTeX()).OrderBy(f => f, StringComparer.Ordinal));
        }

        [Fact]
        public void FactorsTypedQuadraticWithSolutionLines()
        {
            var original = OriginalExpression.Parse("x^(2)-5x+6");
            var outcome = Factorization.Factor(original);

            Assert.True(outcome.IsFactored);
            // More than one line means the working is shown; the first line is the input as LaTeX
            // and the last starts with '=' because it continues the previous line.
            Assert.True(outcome.Lines.Count > 1);
            Assert.Equal("x^{2}-5x+6", outcome.Lines[0].Latex);
            Assert.StartsWith("=", outcome.Lines[^1].Latex);
            string shown = original.Latex + "=" + outcome.Result!.ToLaTeX();
            // Both factor orders are accepted because this joins the whole product into one string
            // rather than sorting factors.
            Assert.Contains(shown, new[]
            {
                "x^{2}-5x+6=\\left(x-2\\right)\\left(x-3\\right)",
                "x^{2}-5x+6=\\left(x-3\\right)\\left(x-2\\right)",
            });
        }

        [Fact]
        public void SpecialProductsAndCommonFactor()
        {
            AssertFactors("a^(2)-b^(2)", "\\left(a+b\\right)", "\\left(a-b\\right)");
            AssertFactors("x^(2)+2xy+y^(2)", "\\left(x+y\\right)^{2}");
            AssertFactors("x^(3)-1", "\\left(x-1\\right)", "\\left(x^{2}+x+1\\right)");
            AssertFactors("2x^(2)+4x", "2x", "\\left(x+2\\right)");
            // The factor set alone cannot tell 2x(x+2) from (x+2)2x, so this pins the common
            // monomial factor as written first.
            Assert.StartsWith("2x", Factor("2x^(2)+4x").Result!.ToLaTeX());

            // A factor of -1 is written first, as a sign.
            Assert.Equal("-\\left(x^{2}+1\\right)\\left(x^{2}-2\\right)", Factor("-x^(4)+x^(2)+2").Result!.ToLaTeX());
            var negative = Factor("-2x^(4)+10x^(2)-8");
            // Lines[2] is the step after taking out -2: -2(x^2-1)(x^2-4) = -2(x^4-5x^2+4) =
            // -2x^4+10x^2-8; only the result's prefix is checked.
            Assert.Equal("=-2\\left(x^{2}-1\\right)\\left(x^{2}-4\\right)", negative.Lines[2].Latex);
            Assert.StartsWith("-2\\left(", negative.Result!.ToLaTeX());
        }

        [Fact]
        public void FractionCoefficientIsTakenOutFirst()
        {
            // The 1/2 comes out as its own factor, leaving x^2-1 = (x+1)(x-1), and the next check
            // makes it lead the product.
            AssertFactors("((1)/(2))x^(2)-((1)/(2))", "\\frac{1}{2}", "\\left(x+1\\right)", "\\left(x-1\\right)");
            var outcome = Factor("((1)/(2))x^(2)-((1)/(2))");
            Assert.StartsWith("\\frac{1}{2}\\left(", outcome.Result!.ToLaTeX());
            Assert.Equal("\\frac{1}{2}x^{2}-\\frac{1}{2}", outcome.Lines[0].Latex);
        }

        [Fact]
        public void BracketsAreExpandedOrSubstituted()
        {
            // One unrepeated bracket: expanded first, with the expansion shown.
            AssertFactors("((x+1)^(2))-4", "\\left(x+3\\right)", "\\left(x-1\\right)");
            var expanded = Factor("((x+1)^(2))-4");
            // Lines[0] keeps the bracket as typed; (x+1)^2-4 = x^2+2x+1-4 = x^2+2x-3, which splits
            // into (x+3)(x-1).
            Assert.Equal("(x+1)^{2}-4", expanded.Lines[0].Latex);
            Assert.Contains(expanded.Lines, l => l.Latex == "=x^{2}+2x-3");

            // A repeated bracket: substituted before expansion, then put back.
            var substituted = Factor("(x+1)^(2)+3(x+1)+2");
            Assert.True(substituted.UsedSubstitution);
            // With X = x+1 the input reads X^2+3X+2 = (X+1)(X+2), which becomes (x+2)(x+3) once
            // x+1 is put back.
            Assert.Contains(substituted.Lines, l => l.SideLatex == "X=x+1");
            AssertFactors("(x+1)^(2)+3(x+1)+2", "\\left(x+2\\right)", "\\left(x+3\\right)");
        }

        [Fact]
        public void UnfactorableAndZeroInputs()
        {
            // The window shows input = result and its status message.
            var prime = Factor("x^(2)+1");
            Assert.False(prime.IsFactored);
            // An unfactorable input still has a Result, so IsFactored, not a null check, tells the
            // cases apart.
            Assert.NotNull(prime.Result);
            Assert.Equal("-1", Factor("-1").Result!.ToLaTeX());

            // No product: the window shows input=0.
            var zero = Factor("x-x");
            // Zero is the case here with a null Result.
            Assert.Null(zero.Result);
            Assert.False(zero.IsFactored);
            Assert.Equal(new[] { "x-x", "=0" }, zero.Lines.Select(l => l.Latex));
        }

        [Fact]
        public void MistakesInTheInputAreReported()
        {
            Assert.Equal("수식이 비어 있습니다.", Assert.Throws<FormatException>(() => Factor("")).Message);
            Assert.Contains("'='", Assert.Throws<FormatException>(() => Factor("x^(2)=1")).Message);
            // A variable in a denominator is a NotSupportedException, whereas empty text and
            // equations fail parsing as FormatException.
            Assert.Throws<NotSupportedException>(() => Factor("1/x"));
        }
    }
}
