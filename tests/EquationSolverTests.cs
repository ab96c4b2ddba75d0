/*
 * Tests EquationSolver and OneVariableFactorization with xUnit. P builds a polynomial from
 * coefficients in ascending order, so P(6, 2) is 2x+6. Most assertions compare the exact LaTeX of
 * the roots, which fixes both their text and their order. AllAtZero also checks each root
 * numerically.
 */
using NumberSystem;
using Polynomial;
using PolynomialEquation;
using PolynomialFactorization;

namespace Tests;

public class EquationSolverTests
{
    private static OneVariablePolynomial P(params int[] ascending)
        => new(ascending.Select(c => new Rational(c)).ToArray());

    private static string[] LaTeX(List<INumberSystem> roots) => roots.Select(r => r.ToLaTeX()).ToArray();

    private static void AllAtZero(OneVariablePolynomial p, IEnumerable<INumberSystem> roots)
    {
        foreach (var r in roots)
            Assert.Equal(0, p.EvaluateDouble(r.ToDouble()), 9);
    }

    [Fact]
    public void SolvesLinearAndQuadratic()
    {
        Assert.Equal(new[] { "-3" }, LaTeX(EquationSolver.SolveEquation(P(6, 2))));
        // Both sides are given: 3x+1 = x+5, so x = 2.
        var linear = EquationSolver.SolveLinear(P(1, 3), P(5, 1));
        Assert.Equal(new[] { "2" }, LaTeX(linear));
        Assert.Equal(2, linear[0].ToDouble());

        // For x² - 2 = 0, the + root is expected before the - root.
        var quadratic = EquationSolver.SolveEquation(P(-2, 0, 1));
        Assert.Equal(new[] { @"\sqrt{2}", @"-\sqrt{2}" }, LaTeX(quadratic));
        AllAtZero(P(-2, 0, 1), quadratic);
    }

    [Fact]
    public void SolvesCubicWithRationalRoots()
    {
        Assert.Equal(new[] { "1", "2", "3" }, LaTeX(EquationSolver.SolveEquation(P(-6, 11, -6, 1))));

        // One rational root, then the quadratic quotient.
        var roots = EquationSolver.SolveEquation(P(0, -2, 0, 1));
        Assert.Equal(new[] { "0", @"\sqrt{2}", @"-\sqrt{2}" }, LaTeX(roots));
        AllAtZero(P(0, -2, 0, 1), roots);
    }

    [Fact]
    public void SolvesCubicByCardano()
    {
        // For x³ - x - 1, p = -1 and q = -1. Cardano's term -q/2 + √(q²/4 + p³/27) = 1/2 + √69/18
        // appears multiplied by 27 as 27/2 + 3√69/2, and the cube-root sum is divided by 3 to
        // compensate.
        var roots = EquationSolver.SolveEquation(P(-1, -1, 0, 1));
        Assert.Equal(3, roots.Count);
        string u = @"\sqrt[3]{\frac{27}{2}+\frac{3\sqrt{69}}{2}}", v = @"\sqrt[3]{\frac{27}{2}-\frac{3\sqrt{69}}{2}}";
        Assert.Equal($@"\frac{{{u}+{v}}}{{3}}", roots[0].ToLaTeX());
        Assert.Equal($@"\frac{{-({u}+{v})+i\sqrt{{3}}({u}-{v})}}{{6}}", roots[1].ToLaTeX());
        Assert.Equal(1.324717957, roots[0].ToDouble(), 9);
        // The other two are complex, so they have no double value.
        Assert.Throws<InvalidOperationException>(() => roots[1].ToDouble());
        Assert.Throws<InvalidOperationException>(() => roots[2].ToDouble());
    }

    [Fact]
    public void CardanoRootsWithShiftAndNegativeDiscriminant()
    {
        // Three real irrational roots (negative Cardano discriminant), shifted by 1.
        var p = P(3, 0, -3, 1);
        var roots = EquationSolver.SolveEquation(p);
        AllAtZero(p, roots);
        Assert.StartsWith(@"1+\frac{\sqrt[3]{-\frac{27}{2}+i\frac{27\sqrt{3}}{2}}+", roots[0].ToLaTeX());
        Assert.StartsWith(@"1-\frac{\sqrt[3]{", roots[1].ToLaTeX());

        // (x-1)^3 = 2: the depressed cubic has no linear term.
        var pure = EquationSolver.SolveEquation(P(-3, 3, -3, 1));
        Assert.Equal(@"1+\sqrt[3]{2}", pure[0].ToLaTeX());
        Assert.Equal(@"1-\frac{\sqrt[3]{2}}{2}+\frac{i\sqrt{3}\sqrt[3]{2}}{2}", pure[1].ToLaTeX());
        Assert.Equal(0, P(-3, 3, -3, 1).EvaluateDouble(pure[0].ToDouble()), 9);

        // One real root: branch 0 takes the real cube root, also of a negative -q/2+√D or -q.
        Assert.Equal(-2.1038034, EquationSolver.SolveEquation(P(3, -3, 0, 1))[0].ToDouble(), 6);
        Assert.Equal(-Math.Cbrt(2), EquationSolver.SolveEquation(P(2, 0, 0, 1))[0].ToDouble(), 9);
    }

    [Fact]
    public void SolvesQuarticByRationalRootsAndTwoQuadratics()
    {
        // x⁴ - 5x² + 4 = (x² - 1)(x² - 4); the test pins the solver's root order 1, 2, -1, -2.
        Assert.Equal(new[] { "1", "2", "-1", "-2" }, LaTeX(EquationSolver.SolveEquation(P(4, 0, -5, 0, 1))));
        // (2x^2+1)(x^2+x+1): a leading coefficient other than 1.
        Assert.Equal(new[] { @"-\frac{1}{2}+\frac{\sqrt{3}}{2}i", @"-\frac{1}{2}-\frac{\sqrt{3}}{2}i", @"\frac{\sqrt{2}}{2}i", @"-\frac{\sqrt{2}}{2}i" },
            LaTeX(EquationSolver.SolveEquation(P(1, 1, 3, 2, 2))));
        // A biquadratic whose discriminant 12 is not a square.
        Assert.Equal(new[] { @"\sqrt{2+\sqrt{3}}", @"-\sqrt{2+\sqrt{3}}", @"\sqrt{2-\sqrt{3}}", @"-\sqrt{2-\sqrt{3}}" },
            LaTeX(EquationSolver.SolveEquation(P(1, 0, -4, 0, 1))));

        // x⁴ - 3x² + 1 = (x² + x - 1)(x² - x - 1), whose roots are -1/2 ± √5/2 and 1/2 ± √5/2 in
        // that order.
        var p = P(1, 0, -3, 0, 1);
        var roots = EquationSolver.SolveEquation(p);
        Assert.Equal(new[]
        {
            @"-\frac{1}{2}+\frac{\sqrt{5}}{2}", @"-\frac{1}{2}-\frac{\sqrt{5}}{2}",
            @"\frac{1}{2}+\frac{\sqrt{5}}{2}", @"\frac{1}{2}-\frac{\sqrt{5}}{2}"
        }, LaTeX(roots));
        AllAtZero(p, roots);
    }

    [Fact]
    public void SolvesGeneralQuartic()
    {
        // x^4+x+1 has roots 0.72714 ± 0.93410i and -0.72714 ± 0.43001i; ToDouble gives the real part.
        var roots = EquationSolver.SolveEquation(P(1, 1, 0, 0, 1));
        // Order sorts the rounded values, so this check does not depend on the order in which the
        // roots come back.
        Assert.Equal(new[] { -0.727136, -0.727136, 0.727136, 0.727136 },
            roots.Select(r => Math.Round(r.ToDouble(), 6)).Order());
        string m = @"\frac{\sqrt[3]{\frac{27}{16}+i\frac{3\sqrt{687}}{16}}+\sqrt[3]{\frac{27}{16}-i\frac{3\sqrt{687}}{16}}}{3}";
        Assert.Equal($@"\frac{{\sqrt{{2({m})}}+\sqrt{{-(2({m})+\frac{{2}}{{\sqrt{{2({m})}}}})}}}}{{2}}", roots[0].ToLaTeX());

        // (x-1)^4 + (x-1)^2 + (x-1) + 1: a shift of 1 and a nonzero x^2 term after it.
        var shifted = EquationSolver.SolveEquation(P(2, -5, 7, -4, 1));
        Assert.Equal(new[] { 0.452576, 0.452576, 1.547424, 1.547424 },
            shifted.Select(r => Math.Round(r.ToDouble(), 6)).Order());
        Assert.StartsWith(@"1+\frac{\sqrt{1+2(-\frac{5}{6}+\frac{\sqrt[3]{", shifted[0].ToLaTeX());
        Assert.Contains(@"\sqrt{-(3+2(-\frac{5}{6}+", shifted[0].ToLaTeX());
    }

    [Fact]
    public void FactorsOneVariablePolynomials()
    {
        Assert.True(OneVariableFactorization.TryFactor(P(-1, 0, 0, 1), out var cube));
        Assert.Equal(@"\left(x-1\right)\left(x^{2}+x+1\right)", cube!.ToLaTeX());
        // 2x² - 8 keeps the common factor 2 in front of (x-2)(x+2).
        Assert.True(OneVariableFactorization.TryFactor(P(-8, 0, 2), out var scaled));
        Assert.Equal(@"2\left(x-2\right)\left(x+2\right)", scaled!.ToLaTeX());
        // x² + 1 has no rational factorization, so TryFactor returns false and sets the output to
        // null.
        Assert.False(OneVariableFactorization.TryFactor(P(1, 0, 1), out var none));
        Assert.Null(none);

        Assert.True(OneVariableFactorization.TryFactor(MultiVariablePolynomial.Parse("x^3-1"), out var parsed));
        Assert.Equal(@"\left(x-1\right)\left(x^{2}+x+1\right)", parsed!.ToLaTeX());
        // A polynomial in two variables is rejected by the one-variable factorizer.
        Assert.False(OneVariableFactorization.TryFactor(MultiVariablePolynomial.Parse("x^2+2xy+y^2"), out _));
    }

    [Fact]
    public void FactorsQuarticIntoTwoQuadratics()
    {
        // x⁴ - 3x² + 1 splits as x² + x - 1 first and x² - x - 1 second.
        Assert.True(OneVariableFactorization.TryFactorIntoQuadratics(P(1, 0, -3, 0, 1), out var q1, out var q2));
        Assert.Equal(P(-1, 1, 1), q1);
        Assert.Equal(P(-1, -1, 1), q2);
        Assert.True(OneVariableFactorization.TryFactor(P(1, 0, -3, 0, 1), out var product));
        Assert.Equal(@"\left(x^{2}+x-1\right)\left(x^{2}-x-1\right)", product!.ToLaTeX());
    }

    [Fact]
    public void RejectsUnsupportedDegreesAndZeroLeadingCoefficient()
    {
        // A constant and a degree-5 polynomial are both rejected, as is a zero x coefficient in
        // SolveLinear.
        Assert.Throws<ArgumentException>(() => EquationSolver.SolveEquation(P(5)));
        Assert.Throws<ArgumentException>(() => EquationSolver.SolveEquation(P(1, 0, 0, 0, 0, 1)));
        Assert.Throws<ArgumentException>(() => EquationSolver.SolveLinear(Rational.Zero, Rational.One));
        // x + 1 = x + 5: the x terms cancel.
        Assert.Throws<ArgumentException>(() => EquationSolver.SolveLinear(P(1, 1), P(5, 1)));
    }
}
