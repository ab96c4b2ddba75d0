using System.Numerics;
using System.Windows.Controls;

namespace NumberSystem
{
    /// <summary>
    /// BigInteger 분자와 분모로 나타낸 유리수. 항상 기약분수이고 분모는 양수입니다.
    /// </summary>
    public class Rational : INumberSystem
    {
        /// <summary>
        /// Signed; the sign of the whole value.
        /// </summary>
        public BigInteger Numerator { get; }

        /// <summary>
        /// Always positive.
        /// </summary>
        public BigInteger Denominator { get; }

        public BigInteger SignedNumerator => Numerator;

        public int Sign => Numerator.Sign;

        public static Rational Zero { get; } = new Rational(0);
        public static Rational One { get; } = new Rational(1);

        public Rational(int value) : this((BigInteger)value) { }

        public Rational(BigInteger value) : this(value, BigInteger.One) { }

        public Rational(BigInteger numerator, BigInteger denominator)
        {
            if (denominator.IsZero)
                throw new DivideByZeroException("분모는 0이 될 수 없습니다.");
            BigInteger gcd = BigInteger.GreatestCommonDivisor(numerator, denominator);
            if (denominator.Sign < 0)
                gcd = -gcd;
            Numerator = numerator / gcd;
            Denominator = denominator / gcd;
        }

        /// <summary>
        /// Goes through decimal, so a value typed as 0.1 becomes exactly 1/10.
        /// </summary>
        public Rational(double value) : this(FromDecimal((decimal)value)) { }

        private Rational(Rational value) : this(value.Numerator, value.Denominator) { }

        private static Rational FromDecimal(decimal value)
        {
            int[] bits = decimal.GetBits(value);
            var magnitude = new BigInteger((uint)bits[0])
                | new BigInteger((uint)bits[1]) << 32
                | new BigInteger((uint)bits[2]) << 64;
            int scale = (bits[3] >> 16) & 0xFF;
            if (value < 0)
                magnitude = -magnitude;
            return new Rational(magnitude, BigInteger.Pow(10, scale));
        }

        public static implicit operator Rational(int value) => new Rational(value);

        // ── INumberSystem 구현 ──
        public TypeOfNumber Kind => TypeOfNumber.Constant;
        public NumberState State => NumberState.Normal;
        public bool IsExact => true;
        public bool IsInfinity => false;
        public bool IsUndefined => false;
        public bool IsZero => Numerator.IsZero;
        public bool IsOne => Numerator.IsOne && Denominator.IsOne;
        public bool IsMinusOne => Numerator == BigInteger.MinusOne && Denominator.IsOne;
        public bool IsPositive => Numerator.Sign > 0;
        public bool IsNegative => Numerator.Sign < 0;

        public double ToDouble() => (double)Numerator / (double)Denominator;

        public decimal ToDecimal() => (decimal)Numerator / (decimal)Denominator;

        public Rational Negate() => new Rational(-Numerator, Denominator);

        public Rational Abs() => Sign < 0 ? Negate() : this;

        public Rational Reciprocal()
        {
            if (IsZero)
                throw new DivideByZeroException("0의 역수는 없습니다.");
            return new Rational(Denominator, Numerator);
        }

        INumberSystem INumberSystem.Negate() => Negate();

        INumberSystem INumberSystem.Abs() => Abs();

        public INumberSystem Simplify() => this;

        /// <summary>
        /// An integer reads as itself; a fraction as \frac{p}{q} with the sign in front.
        /// </summary>
        public string ToLaTeX()
        {
            if (Denominator.IsOne)
                return Numerator.ToString();
            return (Sign < 0 ? "-" : "") + $"\\frac{{{BigInteger.Abs(Numerator)}}}{{{Denominator}}}";
        }

        public Canvas ToCanvas(double fontSize = 24, double padding = 4)
            => LaTexRenderer.Render(ToLaTeX(), fontSize, padding);

        public override string ToString()
            => Denominator.IsOne ? Numerator.ToString() : $"{Numerator}/{Denominator}";

        // ── 정적 계산 ──

        /// <summary>
        /// A negative exponent gives the reciprocal's power; 0 to a negative power throws.
        /// </summary>
        public static Rational PowerFraction(Rational value, int exponent)
        {
            if (exponent < 0)
                return PowerFraction(value.Reciprocal(), -exponent);
            return new Rational(BigInteger.Pow(value.Numerator, exponent), BigInteger.Pow(value.Denominator, exponent));
        }

        /// <summary>
        /// The largest positive rational that divides both into integers: gcd of the numerators
        /// over lcm of the denominators. For 2/3 and 4/9 that is 2/9.
        /// </summary>
        public static Rational RationalGCD(Rational a, Rational b)
            => new Rational(BigInteger.GreatestCommonDivisor(a.Numerator, b.Numerator), Integer.LCM(a.Denominator, b.Denominator));

        /// <summary>
        /// The smallest positive rational that both divide into an integer: lcm of the numerators
        /// over gcd of the denominators.
        /// </summary>
        public static Rational RationalLCM(Rational a, Rational b)
            => new Rational(Integer.LCM(a.Numerator, b.Numerator), BigInteger.GreatestCommonDivisor(a.Denominator, b.Denominator));

        public static bool TryRationalSquareRoot(Rational value, out Rational root)
            => TryRationalNthRoot(value, 2, out root);

        /// <summary>
        /// True when value is the n-th power of a rational. A negative value has one only for an
        /// odd n.
        /// </summary>
        public static bool TryRationalNthRoot(Rational value, int n, out Rational root)
        {
            root = Zero;
            if (n < 1 || (value.Sign < 0 && n % 2 == 0))
                return false;
            if (!TryIntegerNthRoot(BigInteger.Abs(value.Numerator), n, out BigInteger p)
                || !TryIntegerNthRoot(value.Denominator, n, out BigInteger q))
                return false;
            root = new Rational(value.Sign < 0 ? -p : p, q);
            return true;
        }

        private static bool TryIntegerNthRoot(BigInteger value, int n, out BigInteger root)
        {
            root = (BigInteger)Math.Round(Math.Exp(BigInteger.Log(value) / n));
            if (value.IsZero)
                root = BigInteger.Zero;
            // The floating estimate can be off by one for large values, so its neighbours are
            // checked too.
            for (BigInteger candidate = BigInteger.Max(root - 1, 0); candidate <= root + 1; candidate++)
            {
                if (BigInteger.Pow(candidate, n) == value)
                {
                    root = candidate;
                    return true;
                }
            }
            return false;
        }

        // ── 연산자 ──
        public static Rational operator +(Rational a, Rational b)
            => new Rational(a.Numerator * b.Denominator + b.Numerator * a.Denominator, a.Denominator * b.Denominator);

        public static Rational operator -(Rational a, Rational b) => a + b.Negate();

        public static Rational operator -(Rational a) => a.Negate();

        public static Rational operator *(Rational a, Rational b)
            => new Rational(a.Numerator * b.Numerator, a.Denominator * b.Denominator);

        public static Rational operator /(Rational a, Rational b) => a * b.Reciprocal();

        private static int Compare(Rational a, Rational b)
            => (a.Numerator * b.Denominator).CompareTo(b.Numerator * a.Denominator);

        public static bool operator <(Rational a, Rational b) => Compare(a, b) < 0;
        public static bool operator >(Rational a, Rational b) => Compare(a, b) > 0;
        public static bool operator <=(Rational a, Rational b) => Compare(a, b) <= 0;
        public static bool operator >=(Rational a, Rational b) => Compare(a, b) >= 0;

        public static bool operator ==(Rational? a, Rational? b)
            => ReferenceEquals(a, b) || (a is not null && b is not null && a.Equals(b));

        public static bool operator !=(Rational? a, Rational? b) => !(a == b);

        public override bool Equals(object? obj)
            => obj is Rational other && Numerator == other.Numerator && Denominator == other.Denominator;

        public override int GetHashCode() => HashCode.Combine(Numerator, Denominator);
    }
}
