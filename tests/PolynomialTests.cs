/*
 * Checks the polynomial types: parsing text into MultiVariablePolynomial, the one-variable
 * RealPolynomial with INumberSystem coefficients such as radicals, and
 * RealMultiVariablePolynomial, whose coefficients may be symbols. Key builds a MonomialKey from
 * name and power pairs, and Terms joins the terms with spaces so that merging and ordering show in
 * one string. Two LaTeX forms appear: ToLaTeX on the Real types shows raw bracketed coefficients
 * joined by " + ", while ToNumberSystem().ToLaTeX() gives the simplified written form.
 */
using NumberSystem;
using Polynomial;

namespace Tests;

public class PolynomialTests
{
    private static readonly INumberSystem Sqrt2 = Radical.Sqrt(new Rational(2));
    private static readonly INumberSystem Sqrt3 = Radical.Sqrt(new Rational(3));

    private static MonomialKey Key(params (string Name, int Power)[] powers)
        => new(powers.Select(p => new KeyValuePair<string, int>(p.Name, p.Power)));

    private static string Terms(MultiVariablePolynomial p) => string.Join(" ", p.Terms);

    [Fact]
    public void Parse_MergesLikeTermsInDescendingDegree()
    {
        MultiVariablePolynomial p = MultiVariablePolynomial.Parse("3x^2y-2xy+1+xy");

        // -2xy and +xy merge into -xy, and terms sort by total degree: 3 for x^2y, 2 for xy and 0
        // for the constant.
        Assert.Equal("3x^2y -xy 1", Terms(p));
        Assert.Equal(new[] { 3, 2, 0 }, p.Terms.Select(t => t.Degree));
        Assert.Equal(new[] { "x", "y" }, p.VariableNames);
        Assert.Equal("3x^{2}y-xy+1", p.ToLaTeX());
        // Degree decides the order, not input position, so x^3 comes first.
        Assert.Equal("x^3 x -2", Terms(MultiVariablePolynomial.Parse("x-2+x^3")));
        // xy and yx are one monomial, so they cancel.
        Assert.True(MultiVariablePolynomial.Parse("xy-yx").IsZero);
    }

    [Fact]
    public void Parse_DropsZerosAndReadsSignedAndStarredFactors()
    {
        MultiVariablePolynomial zero = MultiVariablePolynomial.Parse("x^2-x^2");
        Assert.True(zero.IsZero);
        // A zero polynomial keeps no terms yet still writes as 0.
        Assert.Empty(zero.Terms);
        Assert.Equal("0", zero.ToLaTeX());

        // A sign after * belongs to the next factor: 2*-3x = 2·(-3)x = -6x.
        Assert.Equal("-6x", Terms(MultiVariablePolynomial.Parse("2*-3x")));
        Assert.Equal("6x", Terms(MultiVariablePolynomial.Parse("2*3x")));
        Assert.Equal("-x+3", MultiVariablePolynomial.Parse("x*-1 + 3").ToLaTeX());
        // 1/2x is read as the coefficient 1/2 times x, not as 1/(2x).
        Assert.Equal("\\frac{1}{2}x-\\frac{3}{4}", MultiVariablePolynomial.Parse("1/2x-3/4").ToLaTeX());
        // OriginalExpression keeps the typed structure, so the bracketed 3 is shown as a product
        // rather than multiplied out.
        Assert.Equal("2\\cdot 3x", OriginalExpression.Parse("2(3)x").Latex);
    }

    [Fact]
    public void Parse_RejectsBlankAndBadText()
    {
        foreach (string blank in new[] { "", "   " })
            Assert.Equal("다항식 문자열이 비어 있습니다.",
                Assert.Throws<FormatException>(() => MultiVariablePolynomial.Parse(blank)).Message);

        foreach (string bad in new[] { "3x^", "x+*y", "x^-1", "2**x", "1/0x" })
        {
            // Bad text makes TryParse return false without throwing and leaves the out value null;
            // a negative exponent and a zero denominator count as bad.
            Assert.False(MultiVariablePolynomial.TryParse(bad, out MultiVariablePolynomial? p), bad);
            Assert.Null(p);
        }
        Assert.True(MultiVariablePolynomial.TryParse("x+1", out MultiVariablePolynomial? ok));
        Assert.Equal("x+1", ok!.ToLaTeX());
    }

    [Fact]
    public void RealPolynomial_MultipliesRadicalsToRationalCoefficients()
    {
        // Coefficients are given from the constant term upward, so plus is x+√2 and minus is x-√2.
        var plus = new RealPolynomial(Sqrt2, Rational.One);
        var minus = new RealPolynomial(Sqrt2.Negate(), Rational.One);

        // (x+√2)(x-√2) = x^2-2: the cross terms cancel and √2·(-√2) becomes the Rational -2.
        RealPolynomial product = plus * minus;
        Assert.Equal(2, product.Degree);
        Assert.Equal(new Rational(-2), product[0]);
        Assert.True(product[1].IsZero);
        Assert.Equal("(1)x^{2} + -2", product.ToLaTeX());
        Assert.Equal("x^{2}-2", product.ToNumberSystem().ToLaTeX());

        Assert.Equal("2x", (plus + minus).ToNumberSystem().ToLaTeX());
        RealPolynomial difference = plus - minus;
        // The difference 2√2 has no x term, so the degree drops to 0.
        Assert.Equal(0, difference.Degree);
        Assert.Equal("2\\sqrt{2}", difference.ToNumberSystem().ToLaTeX());
        // Scaling multiplies every coefficient: √2(x+√2) = √2x+2.
        Assert.Equal("\\sqrt{2}x+2", plus.Scale(Sqrt2).ToNumberSystem().ToLaTeX());
    }

    [Fact]
    public void RealPolynomial_EvaluatesAndDifferentiates()
    {
        var squareMinusTwo = new RealPolynomial(new Rational(-2), Rational.Zero, Rational.One);
        // Radical arithmetic is exact, so (√2)^2-2 is exactly zero.
        Assert.True(squareMinusTwo.Evaluate(Sqrt2).IsZero);
        Assert.Equal(new Rational(7), squareMinusTwo.Evaluate(new Rational(3)));

        var cubic = new RealPolynomial(Rational.Zero, Sqrt3, Rational.Zero, Rational.One);
        Assert.Equal("x^{3}+\\sqrt{3}x", cubic.ToNumberSystem().ToLaTeX());
        // d/dx(x^3+√3x) = 3x^2+√3, of degree 2.
        RealPolynomial derivative = cubic.Differentiate();
        Assert.Equal(2, derivative.Degree);
        Assert.Equal("3x^{2}+\\sqrt{3}", derivative.ToNumberSystem().ToLaTeX());
        Assert.True(new RealPolynomial(Sqrt3).Differentiate().IsZero);
        Assert.Equal("x^{2}-2x+3", new RealPolynomial(new Rational(3), new Rational(-2), Rational.One).ToNumberSystem().ToLaTeX());
    }

    [Fact]
    public void RealMultiVariablePolynomial_SymbolicCoefficient()
    {
        var a = new Symbolics("a");
        // p is ax^2+1, with the symbol a as the x^2 coefficient.
        var p = new RealMultiVariablePolynomial(Key(("x", 2)), a) + new RealMultiVariablePolynomial(Rational.One);

        Assert.Equal("\\left(a\\right)x^{2} + 1", p.ToLaTeX());
        Assert.Equal("ax^{2}+1", p.ToNumberSystem().ToLaTeX());
        Assert.Equal(new[] { "a" }, p.GetUnassignedCoefficientSymbols().Select(s => s.Name));
        // Only symbols without a value count as unassigned, and b has been given 1.
        Assert.Empty(new RealMultiVariablePolynomial(Key(("x", 1)), new Symbolics("b", Rational.One)).GetUnassignedCoefficientSymbols());

        var a2 = new Dictionary<string, INumberSystem> { ["a"] = new Rational(2) };
        // SubstituteCoefficients replaces coefficient symbols, while Substitute replaces
        // variables: x=1 gives a+1 and x=√2 gives 2a+1.
        Assert.Equal("2x^{2}+1", p.SubstituteCoefficients(a2).ToNumberSystem().ToLaTeX());
        var x1 = new Dictionary<string, INumberSystem> { ["x"] = Rational.One };
        Assert.Equal("a+1", p.Substitute(x1).ToNumberSystem().ToLaTeX());
        var xSqrt2 = new Dictionary<string, INumberSystem> { ["x"] = Sqrt2 };
        Assert.Equal("2a+1", p.Substitute(xSqrt2).ToNumberSystem().ToLaTeX());

        // a is held constant: d/dx(ax^2+1) = 2ax, and p has no y, so its y-derivative is zero.
        Assert.Equal("2ax", p.Differentiate("x").ToNumberSystem().ToLaTeX());
        Assert.True(p.Differentiate("y").IsZero);
        // (ax^2+1)^2 = a^2x^4+2ax^2+1.
        Assert.Equal("a^{2}x^{4}+2ax^{2}+1", (p * p).ToNumberSystem().ToLaTeX());
        Assert.True((p - p).IsZero);
        Assert.Equal("\\sqrt{2}ax^{2}+\\sqrt{2}", p.Scale(Sqrt2).ToNumberSystem().ToLaTeX());

        var signed = new RealMultiVariablePolynomial(Key(("x", 2)), new Rational(-3))
            + new RealMultiVariablePolynomial(Key(("x", 1), ("y", 1)), Sqrt2);
        // The sign of a negative coefficient leads its term, and the radical is written before the
        // variables.
        Assert.Equal("-3x^{2}+\\sqrt{2}xy", signed.ToNumberSystem().ToLaTeX());
    }
}
