/*
 * Holds a complex number as two INumberSystem parts and answers the shared number interface from
 * them. Its predicates are true only when the imaginary part is zero, and text output goes through
 * Simplify and Expansion. Simplify returns just the real part once the imaginary part simplifies
 * to zero, so the result need not be a ComplexNumber.
 */
using System.Numerics;
using System.Windows.Controls;

namespace NumberSystem
{
    /// <summary>
    /// 복소수 Real + Imaginary·i.
    /// </summary>
    public class ComplexNumber : INumberSystem
    {
        public INumberSystem Real { get; }
        public INumberSystem Imaginary { get; }

        public ComplexNumber(INumberSystem real, INumberSystem imaginary)
        {
            Real = real ?? throw new ArgumentNullException(nameof(real));
            Imaginary = imaginary ?? throw new ArgumentNullException(nameof(imaginary));
        }

        public TypeOfNumber Kind => TypeOfNumber.Constant;
        public NumberState State => NumberState.Normal;
        public bool IsExact => Real.IsExact && Imaginary.IsExact;
        public bool IsInfinity => false;
        public bool IsUndefined => false;
        public bool IsZero => Real.IsZero && Imaginary.IsZero;
        public bool IsOne => Real.IsOne && Imaginary.IsZero;
        public bool IsMinusOne => Real.IsMinusOne && Imaginary.IsZero;
        /// <summary>
        /// Sign tests apply only to purely real values, so 3+2i is neither positive nor negative.
        /// </summary>
        public bool IsPositive => Real.IsPositive && Imaginary.IsZero;
        public bool IsNegative => Real.IsNegative && Imaginary.IsZero;

        /// <summary>
        /// Only a complex number with no imaginary part has a real value; any other throws.
        /// </summary>
        public double ToDouble()
        {
            // Throws rather than drop the imaginary part. Expansion.SignOf catches this exception
            // and reports sign 0.
            if (!Imaginary.IsZero)
                throw new InvalidOperationException("허수부가 있는 복소수는 실수로 바꿀 수 없습니다.");
            return Real.ToDouble();
        }

        /// <summary>
        /// z + z̄ = 2·Real.
        /// </summary>
        public INumberSystem ConjugateSum() => new NumberProduct(new Rational(2), Real).Simplify();

        /// <summary>
        /// z·z̄ = Real² + Imaginary².
        /// </summary>
        public INumberSystem ConjugateProduct()
            => new NumberSum(new NumberProduct(Real, Real), new NumberProduct(Imaginary, Imaginary)).Simplify();

        public INumberSystem Negate() => new ComplexNumber(Real.Negate(), Imaginary.Negate());

        /// <summary>
        /// The modulus √(z·z̄).
        /// </summary>
        public INumberSystem Abs() => SquareRootExpression.Sqrt(ConjugateProduct());

        public INumberSystem Simplify()
            => Imaginary.Simplify().IsZero ? Real.Simplify() : new ComplexNumber(Real.Simplify(), Imaginary.Simplify());

        /// <summary>
        /// -1+2i, \frac{\sqrt{3}}{2}i; an imaginary part with several terms is bracketed.
        /// </summary>
        public string ToLaTeX()
        {
            INumberSystem imaginary = Imaginary.Simplify();
            if (imaginary.IsZero)
                return Real.Simplify().ToLaTeX();
            string im = imaginary.ToLaTeX();
            // An imaginary part of -1 gives -i. An imaginary part of 1+√2 expands to two terms and
            // reads \left(1+\sqrt{2}\right)i. A single term such as 3 gives 3i.
            im = im == "1" ? "i" : im == "-1" ? "-i"
                : Expansion.Of(imaginary).TermCount > 1 ? $"\\left({im}\\right)i" : im + "i";
            INumberSystem real = Real.Simplify();
            if (real.IsZero)
                return im;
            // A '+' is added only when the imaginary text carries no sign of its own, so real 2
            // and imaginary -1 give 2-i.
            return real.ToLaTeX() + (im.StartsWith('-') ? "" : "+") + im;
        }

        /// <summary>
        /// Both parts over their common denominator: -1/2 + (√3/2)i reads \frac{-1+\sqrt{3}i}{2}.
        /// </summary>
        public string ToCommonDenominatorLaTeX()
        {
            // For -1/2 + (√3/2)i both denominators are 2, so lcm is 2. When lcm is 1 no fraction
            // is needed.
            BigInteger lcm = Integer.LCM(Expansion.Of(Real).CommonDenominator(), Expansion.Of(Imaginary).CommonDenominator());
            if (lcm.IsOne)
                return ToLaTeX();
            var scale = new Rational(lcm);
            // Both parts are multiplied by lcm before ToLaTeX simplifies them: 2·(-1/2) = -1 and
            // 2·(√3/2) = √3, giving \frac{-1+\sqrt{3}i}{2}.
            var scaled = new ComplexNumber(new NumberProduct(scale, Real), new NumberProduct(scale, Imaginary));
            return $"\\frac{{{scaled.ToLaTeX()}}}{{{lcm}}}";
        }

        public override string ToString() => ToLaTeX();

        public Canvas ToCanvas(double fontSize = 24, double padding = 4)
            => LaTexRenderer.Render(ToLaTeX(), fontSize, padding);
    }
}
