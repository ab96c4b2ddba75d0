using System;
using System.Collections.Generic;
using NumberSystem;

namespace Polynomial
{
    /// <summary>
    /// Builds one-variable polynomials with rational coefficients from chosen roots. The
    /// coefficient constructors take the constant term first, in ascending degree.
    /// </summary>
    public static class PolynomialBuilder
    {
        /// <summary>
        /// 이미 알고 있는 근으로부터 다항식을 만든다.
        /// 예: p(x) = (x-r₁)(x-r₂)⋯(x-rₙ), 각 근은 중복도만큼 곱해진다.
        /// 
        /// 증명 개요:
        /// p(rᵢ)=0이면 (x-rᵢ)가 p(x)를 나누고, 근들이 서로 다르면 곱까지 나눈다.
        /// 따라서 p(x)=∏(x-rᵢ)g(x)이고 차수 비교로 g(x)=a가 된다.
        /// </summary>
        public static OneVariablePolynomial FromRoots(IEnumerable<(Rational root, int multiplicity)> roots)
        {
            if (roots == null) throw new ArgumentNullException(nameof(roots));

            // Starting from the constant 1 means an empty root list returns 1, and a root with
            // multiplicity 0 adds no factor.
            OneVariablePolynomial p =
                new OneVariablePolynomial(Rational.One);

            foreach (var rootInfo in roots)
            {
                var root = rootInfo.root;
                int mult = rootInfo.multiplicity;

                if (mult < 0)
                    throw new ArgumentException("중복도는 0 이상이어야 합니다.");

                for (int i = 0; i < mult; i++)
                {
                    // Ascending order, so (-root, 1) is x - root.
                    var factor =
                        new OneVariablePolynomial(-root, Rational.One);

                    p = OneVariablePolynomial.Multiply(p, factor);
                }
            }

            return p;
        }
        /// <summary>
        /// Each listed root gives one factor, so a repeated entry repeats the factor: [1, 2] gives
        /// x^2 - 3x + 2.
        /// </summary>
        public static OneVariablePolynomial FromRoots(
            IEnumerable<Rational> roots)
        {
            if (roots == null)
                throw new ArgumentNullException(nameof(roots));

            OneVariablePolynomial p =
                new OneVariablePolynomial(Rational.One);

            foreach (var root in roots)
            {
                var factor =
                    new OneVariablePolynomial(
                        -root,
                        Rational.One
                    );

                p = OneVariablePolynomial.Multiply(p, factor);
            }

            return p;
        }

        /// <summary>
        /// 유리수 root를 근으로 갖고 최고차항 계수가 1인 일차식 x - root를 만든다.
        /// </summary>
        public static OneVariablePolynomial Linear(
            Rational root)
        {
            return new OneVariablePolynomial(
                -root,
                Rational.One
            );
        }

        /// <summary>
        /// 서로 다른 두 유리수 근을 가지고 최고차항 계수가 1인 이차식을 만드는 함수
        /// </summary>
        /// <param name="a">첫 번째 근</param>
        /// <param name="b">두 번째 근</param>
        /// <returns>x^2 + (-(a+b))x + (ab) 형태의 다항식</returns>
        public static OneVariablePolynomial MakeQuadraticFromTwoRationalRoots(Rational a, Rational b)
        {
            // (x - a)(x - b) = x^2 - (a+b)x + ab
            // P(x) = 1*x^2 + (-(a+b))x + (ab)
            return MakeQuadraticFromTwoRationalRoots(a, b, Rational.One);
        }

        /// <summary>
        /// 서로 다른 두 유리수 근을 가지고 최고차항 계수가 leadingCoefficient인 이차식을 만드는 함수
        /// </summary>
        public static OneVariablePolynomial MakeQuadraticFromTwoRationalRoots(Rational a, Rational b, Rational leadingCoefficient)
        {
            // a = 1, b = 2 with leading 3 gives coefficients (6, -9, 3), that is 3x^2 - 9x + 6.
            // Passing a == b yields the repeated-root quadratic.
            return new OneVariablePolynomial(
                leadingCoefficient * a * b, -(a + b) * leadingCoefficient, leadingCoefficient);
        }
        /// <summary>
        /// 중근인 유리수 근을 가지고 최고차항 계수가 1인 이차식을 만드는 함수
        /// </summary>
        public static OneVariablePolynomial MakeQuadraticFromMultipleRoots(Rational a)
        {
            // (x - a)(x - a) = x^2 - 2ax + a^2
            return MakeQuadraticFromMultipleRoots(a, Rational.One);
        }
        /// <summary>
        /// 중근인 유리수 근을 가지고 최고차항 계수가 leadingCoefficient인 이차식을 만드는 함수
        /// </summary>  
        public static OneVariablePolynomial MakeQuadraticFromMultipleRoots(Rational a, Rational leadingCoefficient)
        {
            // a = 3 gives (9, -6, 1), that is x^2 - 6x + 9, before the whole polynomial is scaled
            // by the leading coefficient.
            return new OneVariablePolynomial(
                a * a,
                (Rational)(-2) * a,
                Rational.One) * leadingCoefficient;
        }
        /// <summary>
        /// 켤레복소수 근을 가지고 최고차항 계수가 1인 이차식을 만드는 함수
        /// </summary>
        /// <param name="c">켤레복소수</param>
        /// <returns>x^2 + (-(c+conjugate(c)))x + (c*conjugate(c)) 형태의 다항식</returns>
        public static OneVariablePolynomial MakeQuadraticFromComplexConjugates(ComplexNumber c)
        {
            // (x - c)(x - conjugate(c)) = x^2 - (c+conjugate(c))x + (c*conjugate(c))
            // P(x) = 1*x^2 + (-(c+conjugate(c)))x + (c*conjugate(c))
            return MakeQuadraticFromComplexConjugates(c, Rational.One);
        }

        /// <summary>
        /// 켤레복소수 근을 가지고 최고차항 계수가 leadingCoefficient인 이차식을 만드는 함수
        /// </summary>
        /// <param name="c">켤레복소수. 합과 곱은 INumberSystem 객체로 계산되며, 유리수일 때만 이차식을 만든다.</param>
        /// <returns>x^2 + (-(c+conjugate(c)))x + (c*conjugate(c)) 형태의 다항식</returns>
        public static OneVariablePolynomial MakeQuadraticFromComplexConjugates(
            ComplexNumber c,
            Rational leadingCoefficient)
        {
            if (c == null) throw new ArgumentNullException(nameof(c));
            // A purely real c would make the pair a double real root, so it is rejected here.
            if (c.Imaginary.IsZero) throw new ArgumentException("복소수가 아닌 경우에는 이 메서드를 사용할 수 없습니다.");

            var sum = c.ConjugateSum();
            var product = c.ConjugateProduct();

            // The sum and product must both reduce to rationals. 1+2i gives sum 2 and product 5,
            // so x^2 - 2x + 5. A radical real part, as in √2+i, makes the sum 2√2 and throws.
            if (RationalRadicalHelper.TryGetRational(sum, out Rational sumRational) && 
                RationalRadicalHelper.TryGetRational(product, out Rational productRational))
            {
                return new OneVariablePolynomial(
                    productRational, -sumRational, Rational.One) * leadingCoefficient;
            }
            else throw new InvalidOperationException("복소수 근의 합과 곱이 유리수가 아닙니다.");
        }

        public static OneVariablePolynomial MakeQuadraticEquationFromConjugateRealRoots(NumberSum root)
            => MakeQuadraticEquationFromConjugateRealRoots(root, Rational.One);

        /// <summary>
        /// p + q√r 꼴 실수근(예: √3-1)이 주어졌을 때, 켤레상 p - q√r을
        /// 근으로 갖는 최고차항 계수 leadingCoefficient인 이차식을 만든다.
        /// </summary>
        public static OneVariablePolynomial MakeQuadraticEquationFromConjugateRealRoots(
            NumberSum root, Rational leadingCoefficient)
        {
            if (root == null) throw new ArgumentNullException(nameof(root));

            // √3 - 1 splits as p = -1, q = 1, r = 3, which gives sum -2 and product 1 - 3 = -2, so
            // x^2 + 2x - 2.
            if (!RationalRadicalHelper.TryGetRationalPlusSquareRoot(
                    root, out Rational p, out Rational q, out Rational r))
            {
                throw new ArgumentException(
                    "근이 p + q√r (p, q, r은 유리수) 형태가 아닙니다.", nameof(root));
            }

            // (x-(p+q√r))(x-(p-q√r)) = x² - 2px + (p² - q²r)
            Rational sum   = new Rational(2) * p;   // 합 = 2p
            Rational prod  = p * p - q * q * r;       // 곱 = p² - q²r

            return new OneVariablePolynomial(
                new Rational[] { prod, sum.Negate(), Rational.One }) * leadingCoefficient;
        }

        public static OneVariablePolynomial MakeCubicEquationFromConjugateRealRoots(
            NumberSum root, Rational thirdRoot)
        {
            return MakeCubicEquationFromConjugateRealRoots(root, thirdRoot, Rational.One);
        }

        /// <summary>
        /// Builds a cubic whose roots are p + q√r, p - q√r, and thirdRoot.
        ///
        /// Proof: (x-(p+q√r))(x-(p-q√r)) = x² - 2p x + (p² - r q²).
        /// Multiply this quadratic by (x - thirdRoot).
        /// </summary>
        public static OneVariablePolynomial MakeCubicEquationFromConjugateRealRoots(
            NumberSum root, Rational thirdRoot, Rational leadingCoefficient)
        {
            if (!RationalRadicalHelper.TryGetRationalPlusSquareRoot(
                root, out var p, out var q, out var r))
            {
                throw new ArgumentException("The root must have the form p + q√r.", nameof(root));
            }

            // This is the same pair sum and product used by the conjugate radical quadratic.
            var pairSum = new Rational(2) * p;
            var pairProduct = p * p - q * q * r;
            return BuildCubicFromPair(pairSum, pairProduct, thirdRoot, leadingCoefficient);
        }

        /// <summary>
        /// 켤레근 a+bi에서 만든 이차식 x²-2ax+(a²+b²)을 세 번째 유리수 근과 곱한다.
        /// 근이 a+bi, a-bi, thirdRoot인 최고차항 1의 삼차식을 만든다.
        /// </summary>
        public static OneVariablePolynomial MakeCubicEquationFromComplexConjugates(
            ComplexNumber root, Rational thirdRoot)
        {
            return MakeCubicEquationFromComplexConjugates(root, thirdRoot, Rational.One);
        }

        /// <summary>
        /// Builds a cubic whose roots are a + bi, a - bi, and thirdRoot.
        ///
        /// Proof: the sum is 2a and the product is a² + b².
        /// Multiply this quadratic by (x - thirdRoot) to form the monic cubic.
        /// </summary>
        public static OneVariablePolynomial MakeCubicEquationFromComplexConjugates(
            ComplexNumber root, Rational thirdRoot, Rational leadingCoefficient)
        {
            // Both parts must be Rational instances, so radical parts are rejected. An imaginary
            // part of 0 is not rejected here; the pair then becomes a double root at a.
            if (root.Real is not Rational a || root.Imaginary is not Rational b)
            {
                throw new ArgumentException(
                    "The real and imaginary parts must be rational.", nameof(root));
            }
            // 1+2i with third root 3: pair sum 2 and product 5 give x^3 - 5x^2 + 11x - 15.
            var pairSum = new Rational(2) * a;
            var pairProduct = a * a + b * b;
            return BuildCubicFromPair(pairSum, pairProduct, thirdRoot, leadingCoefficient);
        }

        /// <summary>
        /// Wrapper for tasks that provide three rational roots with multiplicity one.
        /// </summary>
        public static OneVariablePolynomial MakeCubicEquationFromThreeRationalRoots(Rational a, Rational b, Rational c)
        {
            return MakeCubicEquationFromThreeRationalRoots(a, b, c, Rational.One);
        }

        public static OneVariablePolynomial MakeCubicEquationFromThreeRationalRoots(
            Rational a, Rational b, Rational c, Rational leadingCoefficient)
        {
            ValidateLeadingCoefficient(leadingCoefficient);

            // Vieta's formulas for three roots: roots 1, 2, 3 give sum 6, pairwise sum 11 and
            // product 6, so x^3 - 6x^2 + 11x - 6.
            var rootSum = a + b + c;
            var pairSum = a * b + a * c + b * c;
            var product = a * b * c;

            return new OneVariablePolynomial(
                -leadingCoefficient * product,
                leadingCoefficient * pairSum,
                -leadingCoefficient * rootSum,
                leadingCoefficient);
        }

        /// <summary>
        /// If pairSum = first+second and pairProduct = first*second,
        /// then first and second are the roots of t² - pairSum t + pairProduct.
        /// Multiplying that quadratic by (t - thirdRoot) and scaling by a gives:
        /// a t³ - a(pairSum + thirdRoot)t² + a(pairProduct + pairSum*thirdRoot)t - a*pairProduct*thirdRoot.
        /// </summary>
        private static OneVariablePolynomial BuildCubicFromPair(
            Rational pairSum, Rational pairProduct, Rational thirdRoot,
            Rational leadingCoefficient)
        {
            ValidateLeadingCoefficient(leadingCoefficient);

            // Coefficients are listed from the constant term up, matching the constructor's
            // ascending order.
            var constant = -pairProduct * thirdRoot;
            var linear = pairProduct + pairSum * thirdRoot;
            var quadratic = -(pairSum + thirdRoot);

            return new OneVariablePolynomial(
                leadingCoefficient * constant,
                leadingCoefficient * linear,
                leadingCoefficient * quadratic,
                leadingCoefficient);
        }

        /// <summary>
        /// Only the cubic builders call this; the quadratic builders scale without this check.
        /// </summary>
        private static void ValidateLeadingCoefficient(Rational leadingCoefficient)
        {
            if (leadingCoefficient == null)
                throw new ArgumentNullException(nameof(leadingCoefficient));
            if (leadingCoefficient.IsZero)
                throw new ArgumentException(
                    "Leading coefficient cannot be zero.", nameof(leadingCoefficient));
        }
        /// <summary>
        /// 중복도가 있는 유리수 근들을 풀어서 개별 근 목록으로 반환합니다.
        /// 예: (1, 중복도 3) -> [1, 1, 1]
        ///     (5, 중복도 1) -> [5]
        ///     </summary>
        public static IEnumerable<Rational> ExpandRoots(
            IEnumerable<(Rational root, int multiplicity)> roots)
        {
            // Because this is an iterator, this check and the multiplicity check run only when
            // enumeration begins, not at the call. A negative multiplicity throws after the
            // earlier roots have already been yielded.
            if (roots == null) throw new ArgumentNullException(nameof(roots));
            
            foreach (var (root, multiplicity) in roots)
            {
                if (multiplicity < 0) throw new ArgumentException("중복도는 0 이상이어야 합니다.");
                for (int i = 0; i < multiplicity; i++)
                    yield return root;
            }
        }
    }
}
