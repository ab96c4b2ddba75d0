using System.Windows.Controls;

namespace NumberSystem
{
    /// <summary>
    /// 거듭제곱 Base^Exponent. 지수 1/2은 제곱근입니다.
    /// </summary>
    public class Power : INumberSystem
    {
        public INumberSystem Base { get; }

        /// <summary>
        /// Always a Rational.
        /// </summary>
        public INumberSystem Exponent { get; }

        /// <summary>
        /// The public constructor turns an int into a Rational, so Exponent holds a Rational from
        /// either constructor; only internal code can pass a fractional exponent.
        /// </summary>
        public Power(INumberSystem @base, int exponent) : this(@base, new Rational(exponent)) { }

        internal Power(INumberSystem @base, Rational exponent)
        {
            Base = @base ?? throw new ArgumentNullException(nameof(@base));
            Exponent = exponent;
        }

        public TypeOfNumber Kind => TypeOfNumber.Statement;
        public NumberState State => NumberState.Normal;
        /// <summary>
        /// Only the base is consulted, because the exponent is a Rational, and a Rational is exact.
        /// </summary>
        public bool IsExact => Base.IsExact;
        public bool IsInfinity => false;
        public bool IsUndefined => false;
        public bool IsZero => Simplify() is Rational { IsZero: true };
        public bool IsOne => Simplify() is Rational { IsOne: true };
        public bool IsMinusOne => Simplify() is Rational { IsMinusOne: true };
        public bool IsPositive => Expansion.SignOf(this) > 0;
        public bool IsNegative => Expansion.SignOf(this) < 0;

        public double ToDouble() => Math.Pow(Base.ToDouble(), Exponent.ToDouble());

        public string ToLaTeX() => Expansion.Of(this).ToLaTeX();

        /// <summary>
        /// This power as written, with no simplification: \sqrt{b} or b^{n}.
        /// </summary>
        internal string RawLaTeX()
        {
            string @base = Base.ToLaTeX();
            // Equals compares numerator and denominator, so any exponent whose value is 1/2 prints
            // as a square root, and the radical needs no parentheses around the base.
            if (Radical.Half.Equals(Exponent))
                return $"\\sqrt{{{@base}}}";
            // Parentheses are skipped only for a nonnegative integer base or for base text one
            // character long. A base of -3 becomes \left(-3\right)^{2}, and a base of 2/3 is
            // wrapped as well, while 12 stays bare.
            if (Base is not Rational { IsNegative: false, Denominator.IsOne: true } && @base.Length > 1)
                @base = $"\\left({@base}\\right)";
            return $"{@base}^{{{Exponent.ToLaTeX()}}}";
        }

        public override string ToString() => ToLaTeX();

        public Canvas ToCanvas(double fontSize = 24, double padding = 4)
            => LaTexRenderer.Render(ToLaTeX(), fontSize, padding);

        public INumberSystem Negate() => new NumberProduct(new Rational(-1), this).Simplify();

        public INumberSystem Abs() => IsNegative ? Negate() : this;

        public INumberSystem Simplify() => Expansion.Of(this).ToNumber();
    }
}
