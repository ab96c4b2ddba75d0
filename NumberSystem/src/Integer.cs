using System.Numerics;

namespace NumberSystem
{
    /// <summary>
    /// 정수에 대한 보조 계산 (제곱근, 최소공배수, 약수).
    /// </summary>
    public static class Integer
    {
        /// <summary>
        /// The floor of the square root, by Newton's method. A negative n throws.
        /// </summary>
        public static BigInteger IntegerSquareRoot(BigInteger n)
        {
            if (n.Sign < 0)
                throw new ArgumentOutOfRangeException(nameof(n), "음수의 제곱근은 구할 수 없습니다.");
            if (n < 2)
                return n;
            BigInteger x = BigInteger.One << (int)((n.GetBitLength() + 1) / 2);
            while (true)
            {
                BigInteger next = (x + n / x) >> 1;
                if (next >= x)
                    return x;
                x = next;
            }
        }

        /// <summary>
        /// True when n is a perfect square; a negative n is not.
        /// </summary>
        public static bool TryGetSquareRoot(BigInteger n, out BigInteger root)
        {
            root = n.Sign < 0 ? BigInteger.Zero : IntegerSquareRoot(n);
            return n.Sign >= 0 && root * root == n;
        }

        /// <summary>
        /// Always nonnegative; zero when either argument is zero.
        /// </summary>
        public static BigInteger LCM(BigInteger a, BigInteger b)
        {
            if (a.IsZero || b.IsZero)
                return BigInteger.Zero;
            return BigInteger.Abs(a / BigInteger.GreatestCommonDivisor(a, b) * b);
        }

        /// <summary>
        /// The positive divisors of |n| in ascending order, then their negatives when asked for.
        /// Zero has none.
        /// </summary>
        public static List<int> GetDivisors(int n, bool includeNegative)
            => GetDivisors((BigInteger)n, includeNegative).Select(d => (int)d).ToList();

        public static List<BigInteger> GetDivisors(BigInteger n, bool includeNegative = false)
        {
            n = BigInteger.Abs(n);
            var small = new List<BigInteger>();
            var large = new List<BigInteger>();
            for (BigInteger d = 1; d * d <= n; d++)
            {
                if (!(n % d).IsZero)
                    continue;
                small.Add(d);
                if (d * d != n)
                    large.Insert(0, n / d);
            }
            small.AddRange(large);
            if (includeNegative)
                small.AddRange(small.Select(d => -d).ToList());
            return small;
        }
    }
}
