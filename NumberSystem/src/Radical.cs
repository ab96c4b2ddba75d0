namespace NumberSystem
{
    /// <summary>
    /// 유리수의 제곱근. 완전제곱수이면 Rational을, 아니면 √8 = 2√2처럼 정리된 식을 돌려줍니다.
    /// </summary>
    public static class Radical
    {
        internal static readonly Rational Half = new Rational(1, 2);

        /// <summary>
        /// A negative radicand throws.
        /// </summary>
        public static INumberSystem Sqrt(Rational radicand) => new Power(radicand, Half).Simplify();

        /// <summary>
        /// Only the square root (index 2) is supported.
        /// </summary>
        public static INumberSystem FromRational(int index, Rational radicand)
        {
            if (index != 2)
                throw new NotSupportedException("제곱근만 지원합니다.");
            return Sqrt(radicand);
        }
    }

    /// <summary>
    /// 식의 제곱근. 유리수는 Radical.Sqrt와 같고, 그 밖의 식은 √(식)으로 남습니다.
    /// </summary>
    public static class SquareRootExpression
    {
        public static INumberSystem Sqrt(INumberSystem value) => new Power(value, Radical.Half).Simplify();
    }

    /// <summary>
    /// 정리된 식에서 유리수나 p + q√r 꼴을 읽어 냅니다.
    /// </summary>
    public static class RationalRadicalHelper
    {
        public static bool TryGetRational(INumberSystem value, out Rational rational)
        {
            INumberSystem simplified = value.Simplify();
            rational = simplified as Rational ?? Rational.Zero;
            return simplified is Rational;
        }

        /// <summary>
        /// root = p + q√r with r a square-free integer; a rational root gives q = 0 and r = 0.
        /// </summary>
        public static bool TryGetRationalPlusSquareRoot(INumberSystem root, out Rational p, out Rational q, out Rational r)
            => Expansion.Of(root).TryGetRationalPlusSquareRoot(out p, out q, out r);
    }

    /// <summary>
    /// 수 사이의 연산.
    /// </summary>
    public static class NumberOperation
    {
        public static INumberSystem Add(INumberSystem a, INumberSystem b) => new NumberSum(a, b).Simplify();
    }
}
