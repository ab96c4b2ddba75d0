/*
 * Checks the exact number types the polynomial code is built on: Rational fractions over
 * BigInteger, integer helpers, simplified square roots, sums, products, powers and complex
 * numbers. Each test builds values directly and compares them by value equality or by their LaTeX
 * output, so the expected strings record how each type writes itself. Several assertions fix
 * normalization rules, such as a reduced fraction with a positive denominator, that equality and
 * hashing rely on.
 */
using System.Numerics;
using NumberSystem;

namespace Tests
{
    public class NumberSystemTests
    {
        [Fact]
        public void RationalIsReducedWithPositiveDenominator()
        {
            // 4/-6 reduces by the gcd 2 to -2/3, with the sign moved onto the numerator so the
            // denominator stays positive.
            var r = new Rational(4, -6);
            Assert.Equal(new BigInteger(-2), r.Numerator);
            Assert.Equal(new BigInteger(3), r.Denominator);
            Assert.Equal(-1, r.Sign);
            Assert.Equal("-\\frac{2}{3}", r.ToLaTeX());
            // The double 0.1 is expected to become exactly 1/10, not the nearest binary fraction.
            Assert.Equal(new Rational(1, 10), new Rational(0.1));
            Assert.Throws<DivideByZeroException>(() => new Rational(1, 0));
        }

        [Fact]
        public void RationalEqualityIsByValueAndNullTolerant()
        {
            Rational? none = null;
            Assert.True(new Rational(2, 4) == new Rational(1, 2));
            Assert.True(none == null);
            // Comparing with a null Rational must not throw; a value and null are unequal.
            Assert.False(new Rational(1, 2) == none);
            // 3/6 and 1/2 collapse to one set entry, so equal values must also hash alike.
            Assert.Single(new HashSet<Rational> { new Rational(3, 6), new Rational(1, 2) });
            Assert.True(new Rational(-1, 2) < new Rational(1, 3));
        }

        [Fact]
        public void RationalGcdAndLcmAndRoots()
        {
            // gcd of fractions is gcd of numerators over lcm of denominators, gcd(2,4)/lcm(3,9) =
            // 2/9; the lcm is lcm(2,4)/gcd(3,9) = 4/3.
            Assert.Equal(new Rational(2, 9), Rational.RationalGCD(new Rational(2, 3), new Rational(4, 9)));
            Assert.Equal(new Rational(4, 3), Rational.RationalLCM(new Rational(2, 3), new Rational(4, 9)));
            Assert.True(Rational.TryRationalSquareRoot(new Rational(9, 4), out var root));
            Assert.Equal(new Rational(3, 2), root);
            Assert.False(Rational.TryRationalSquareRoot(new Rational(-4), out _));
            // An odd root keeps the sign: the cube root of -8/27 is -2/3, while a negative square
            // root fails.
            Assert.True(Rational.TryRationalNthRoot(new Rational(-8, 27), 3, out var cube));
            Assert.Equal(new Rational(-2, 3), cube);
            // A negative exponent inverts: (2/3)^-2 = (3/2)^2 = 9/4.
            Assert.Equal(new Rational(9, 4), Rational.PowerFraction(new Rational(2, 3), -2));
        }

        [Fact]
        public void IntegerSquareRootsLcmAndDivisors()
        {
            // The integer square root rounds down: 3^2 = 9 ≤ 15 < 16.
            Assert.Equal(new BigInteger(3), Integer.IntegerSquareRoot(15));
            Assert.True(Integer.TryGetSquareRoot(16, out var four));
            Assert.Equal(new BigInteger(4), four);
            Assert.False(Integer.TryGetSquareRoot(-16, out _));
            // The lcm is positive even with a negative argument.
            Assert.Equal(new BigInteger(12), Integer.LCM(-4, 6));
            // With the flag set, the negative divisors follow the positive ones in the same order
            // of size.
            Assert.Equal(new List<int> { 1, 2, 3, 6, -1, -2, -3, -6 }, Integer.GetDivisors(-6, true));
            Assert.Equal(new List<BigInteger> { 1, 3, 9 }, Integer.GetDivisors(new BigInteger(9)));
        }

        [Fact]
        public void SquareRootsSimplify()
        {
            Assert.Equal(new Rational(3, 2), Radical.Sqrt(new Rational(9, 4)));
            // sqrt(8) = sqrt(4·2) = 2√2, and sqrt(1/2) is written with a rational denominator as
            // √2/2.
            Assert.Equal("2\\sqrt{2}", Radical.Sqrt(new Rational(8)).ToLaTeX());
            Assert.Equal("\\frac{\\sqrt{2}}{2}", Radical.Sqrt(new Rational(1, 2)).ToLaTeX());
            // √2·√18 = √36 = 6, which simplifies to a plain Rational.
            Assert.Equal(new Rational(6), new NumberProduct(Radical.Sqrt(new Rational(2)), Radical.Sqrt(new Rational(18))).Simplify());
            Assert.Throws<ArgumentException>(() => Radical.Sqrt(new Rational(-1)));
        }

        [Fact]
        public void SumsAndProductsReadAsAStudentWrites()
        {
            var half = new Rational(1, 2);
            var sum = NumberOperation.Add(new Rational(2), Radical.Sqrt(new Rational(8)));
            // (2+2√2)·1/2 is distributed and written as 1+√2 rather than as a product.
            Assert.Equal("1+\\sqrt{2}", new NumberProduct(sum, half).ToLaTeX());
            Assert.Equal("\\frac{3}{4}", new NumberProduct(new Rational(3, 2), half).ToLaTeX());
            var root2 = Radical.Sqrt(new Rational(2));
            Assert.True(new NumberSum(root2, root2.Negate()).IsZero);
            Assert.Equal(new Rational(1, 4), new Power(new Rational(2), -2).Simplify());
            // The exact value is checked against 1+√2 in floating point to 12 decimal places.
            Assert.Equal(1 + Math.Sqrt(2), new NumberProduct(sum, half).ToDouble(), 12);
        }

        [Fact]
        public void ComplexNumbersWriteBothParts()
        {
            var z = new ComplexNumber(new Rational(-1, 2), Radical.Sqrt(new Rational(3, 4)));
            Assert.Equal("-\\frac{1}{2}+\\frac{\\sqrt{3}}{2}i", z.ToLaTeX());
            // Both parts go over the common denominator 2; the conjugate sum is 2·(-1/2) = -1 and
            // the product is 1/4+3/4 = 1.
            Assert.Equal("\\frac{-1+\\sqrt{3}i}{2}", z.ToCommonDenominatorLaTeX());
            Assert.Equal(new Rational(-1), z.ConjugateSum());
            Assert.Equal(new Rational(1), z.ConjugateProduct());
            Assert.Equal("-i", new ComplexNumber(Rational.Zero, new Rational(-1)).ToLaTeX());
            // A number with a nonzero imaginary part has no real double value.
            Assert.Throws<InvalidOperationException>(() => z.ToDouble());
        }
    }
}
