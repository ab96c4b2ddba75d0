/*
 * Solves a one-variable polynomial equation of degree 1 to 4 exactly and returns its roots as
 * INumberSystem values. SolveEquation chooses a solver by degree. Linear and quadratic roots come
 * straight from closed formulas and are built as NumberProduct and ComplexNumber expressions.
 * Cubic and quartic solving first asks the polynomial for its rational roots, divides them out and
 * solves the leftover quadratic or cubic. When there are no rational roots, it hands the work to
 * GeneralCubicEquation or GeneralQuarticEquation.
 */
using NumberSystem;
using Polynomial;

namespace PolynomialEquation
{
    public static class EquationSolver
    {
        public static List<INumberSystem> SolveEquation(OneVariablePolynomial polynomial)
        {
            if (polynomial == null) throw new ArgumentNullException(nameof(polynomial));

            // Degree 0 and any degree above 4 fall to the default case and throw.
            switch (polynomial.Degree)
            {
                case 1:
                    return SolveLinear(polynomial[1], polynomial[0]);

                case 2:
                    return SolveQuadratic(polynomial[2], polynomial[1], polynomial[0], out _);

                case 3:
                    return SolveCubic(polynomial);

                case 4:
                    return SolveQuartic(polynomial);

                default:
                    throw new ArgumentException(
                        "지원되지 않는 다항식 차수입니다.",
                        nameof(polynomial)
                    );
            }
        }

        public static List<INumberSystem>
        SolveLinear(Rational a, Rational b)
        {
            if (a is null) throw new ArgumentNullException(nameof(a));
            if (b is null) throw new ArgumentNullException(nameof(b));

            if (a.IsZero)
                throw new ArgumentException(
                    "일차방정식에서 계수 a는 0이 될 수 없습니다.",
                    nameof(a)
                );

            // The root -b/a is kept as the product of -b and 1/a; for 2x + 6 it is -6 · 1/2, which
            // is -3.
            INumberSystem root =
                new NumberProduct(
                    b.Negate(),
                    a.Reciprocal()
                );

            return new List<INumberSystem>
            {
                root
            };
        }

        public static List<INumberSystem>
        SolveLinear(OneVariablePolynomial left, OneVariablePolynomial right)
        {
            if (left == null) throw new ArgumentNullException(nameof(left));
            if (right == null) throw new ArgumentNullException(nameof(right));

            // Either side may be a constant. A side of degree above 1 is rejected before any
            // coefficient is read.
            if (left.Degree > 1 || right.Degree > 1)
                throw new ArgumentException(
                    "양변의 다항식은 일차 이하이어야 합니다."
                );

            if (!string.Equals(
                left.Variable,
                right.Variable,
                StringComparison.Ordinal))
            {
                throw new ArgumentException(
                    "양변의 다항식은 같은 변수를 사용해야 합니다."
                );
            }

            // The degree checks keep the indexer in range; a coefficient that a side lacks counts
            // as zero.
            Rational a = left.Degree >= 1 ? left[1] : Rational.Zero;
            Rational b = left.Degree >= 0 ? left[0] : Rational.Zero;

            Rational c = right.Degree >= 1 ? right[1] : Rational.Zero;
            Rational d = right.Degree >= 0 ? right[0] : Rational.Zero;

            // Moving the right side over gives (a - c)x + (b - d) = 0; 3x + 1 = x + 5 becomes 2x -
            // 4 = 0, root 2. Equal x coefficients make a - c zero, so SolveLinear throws, even
            // when both sides are identical.
            return SolveLinear(a - c, b - d);
        }

        public static List<INumberSystem>
        SolveQuadratic(Rational a, Rational b, Rational c, out Rational D)
        {
            if (a is null) throw new ArgumentNullException(nameof(a));
            if (b is null) throw new ArgumentNullException(nameof(b));
            if (c is null) throw new ArgumentNullException(nameof(c));

            if (a.IsZero)
                throw new ArgumentException(
                    "이차방정식에서 a는 0이 될 수 없습니다.",
                    nameof(a)
                );

            // D is handed back through the out parameter so callers can tell which case was taken;
            // for x² - 5x + 6, D = 25 - 24 = 1.
            D = b * b - 4 * a * c;

            // With D = 1 in that example, the roots are (5 ± 1)/2, which gives 3 and 2, in that
            // order.
            if (D > Rational.Zero)
            {
                INumberSystem sqrtD = Radical.Sqrt(D);

                INumberSystem x1 = new NumberProduct(NumberOperation.Add(-b, sqrtD), (2 * a).Reciprocal());

                INumberSystem x2 = new NumberProduct(NumberOperation.Add(-b, sqrtD.Negate()), (2 * a).Reciprocal());

                return new List<INumberSystem> { x1, x2 };
            }

            // A zero discriminant returns one root, -b/(2a), not two equal entries.
            if (D.IsZero)
            {
                INumberSystem x = new NumberProduct(-b, (2 * a).Reciprocal());

                return new List<INumberSystem> { x };
            }

            // D < 0: the square root of the positive value -D becomes the imaginary part. For x² +
            // 2x + 5, D = -16, the real part is -1, the imaginary part is 4/2 = 2, and the roots
            // are -1 + 2i and -1 - 2i.
            Rational negativeD = -D;

            INumberSystem sqrtNegativeD = Radical.Sqrt(negativeD);

            INumberSystem realPart = new NumberProduct(-b, (2 * a).Reciprocal());

            INumberSystem imaginaryPart = new NumberProduct(sqrtNegativeD, (2 * a).Reciprocal());

            ComplexNumber z1 = new ComplexNumber(realPart, imaginaryPart);

            // The second root is the conjugate of the first.
            ComplexNumber z2 = new ComplexNumber(realPart, imaginaryPart.Negate());

            return new List<INumberSystem>
            {
                z1,
                z2
            };
        }

        public static List<INumberSystem>
        SolveQuadratic(OneVariablePolynomial polynomial, out Rational D)
        {
            if (polynomial == null) throw new ArgumentNullException(nameof(polynomial));

            // Unlike SolveEquation, this overload checks the degree itself, because it indexes up
            // to [2].
            if (polynomial.Degree != 2)
                throw new ArgumentException(
                    "이차방정식은 2차 다항식이어야 합니다.",
                    nameof(polynomial)
                );

            return SolveQuadratic(
                polynomial[2],
                polynomial[1],
                polynomial[0],
                out D
            );
        }

        public static List<INumberSystem> SolveCubic(OneVariablePolynomial polynomial)
        {
            if (polynomial == null) throw new ArgumentNullException(nameof(polynomial));
            if (polynomial.Degree != 3) throw new ArgumentException("3차방정식은 정확히 3차 다항식이어야 합니다.", nameof(polynomial));

            // Each entry pairs a distinct rational root with its multiplicity. The branches below
            // depend on both the count and the multiplicity.
            var rationalRoots = polynomial.FindAllRationalRoots(); // List<(Rational Root, int Multiplicity)>

            if (rationalRoots.Count == 0)
            {
                // 유리근이 없으면 일반 Cardano 공식으로 삼차근 3개 제시
                return GeneralCubicEquation.SolveCubicExact(polynomial[3], polynomial[2], polynomial[1], polynomial[0]);
            }
            else if (rationalRoots.Count == 1 && rationalRoots[0].Multiplicity == 1)
            {
                // 유리근이 하나인 경우: (x - root).Q(x)로 나누고 남은 2차식을 풀어 3개 근 반환
                var root = rationalRoots[0].Root;
                // The coefficients -root and 1 give the divisor x - root.
                var divisor = new OneVariablePolynomial(new[] { -root, Rational.One });
                // The remainder is discarded, since dividing by the factor of an exact root leaves
                // none.
                var (quotient, _) = OneVariablePolynomial.Divide(polynomial, divisor);

                // quotient는 2차식일 것임을 기대
                if (quotient.Degree != 2) throw new InvalidOperationException("유리근을 제거한 뒤 이차식이 만들어지지 않았습니다.");

                var quadRoots = SolveQuadratic(quotient[2], quotient[1], quotient[0], out _);
                // The rational root comes first, followed by the two roots of the quotient.
                return new List<INumberSystem> { root, quadRoots[0], quadRoots[1] };
            }
            else
            {
                // 모든 근이 유리근인 경우: 서로 다른 유리근을 한 번씩 반환
                var list = new List<INumberSystem>();
                // Each distinct rational root is added once, and multiplicities are dropped; (x -
                // 1)²(x - 2) yields [1, 2], so fewer than three entries can come back.
                foreach (var tuple in rationalRoots)
                {
                    list.Add(tuple.Root);
                }
                return list;
            }
        }

        public static List<INumberSystem> SolveQuartic(OneVariablePolynomial polynomial)
        {
            if (polynomial == null) throw new ArgumentNullException(nameof(polynomial));
            if (polynomial.Degree != 4) throw new ArgumentException("4차방정식은 정확히 4차 다항식이어야 합니다.", nameof(polynomial));

            var rationalRoots = polynomial.FindAllRationalRoots(); // List<(Rational Root, int Multiplicity)>

            if (rationalRoots.Count == 0)
            {
                // With no rational root, the solver first tries to split the quartic into two
                // quadratics and solve each one. Only if that fails does it use the general
                // quartic formula.
                if (GeneralQuarticEquation.TryFactorIntoQuadratics(
                        polynomial,
                        out OneVariablePolynomial p,
                        out OneVariablePolynomial q))
                {
                    var pRoots = SolveQuadratic(p[2], p[1], p[0], out _);
                    var qRoots = SolveQuadratic(q[2], q[1], q[0], out _);

                    // Each quadratic contributes its own root list, so a quadratic with a double
                    // root adds one entry, not two.
                    return new List<INumberSystem>(pRoots.Concat(qRoots));
                }

                return GeneralQuarticEquation.SolveQuarticExact(
                    polynomial[4],
                    polynomial[3],
                    polynomial[2],
                    polynomial[1],
                    polynomial[0]
                );
            }
            else if (rationalRoots.Count == 1 && rationalRoots[0].Multiplicity == 1)
            {
                var root = rationalRoots[0].Root;
                // Dividing out the single simple root leaves a cubic, which is handed to the
                // general cubic formula.
                var divisor = PolynomialBuilder.Linear(root);
                var (quotient, _) = OneVariablePolynomial.Divide(polynomial, divisor);

                if (quotient.Degree != 3)
                    throw new InvalidOperationException("유리근을 제거한 뒤 삼차식이 만들어지지 않았습니다.");

                var cubicRoots = GeneralCubicEquation.SolveCubicExact(quotient);
                // The rational root is placed at the front of the cubic roots.
                cubicRoots.Insert(0, root);

                return cubicRoots;
            }
            else if (
                (rationalRoots.Count == 2 && rationalRoots[0].Multiplicity == 1 && rationalRoots[1].Multiplicity == 1) ||
                (rationalRoots.Count == 1 && rationalRoots[0].Multiplicity == 2))
            {
                // Handles two simple rational roots, or one double root. For (x - 1)(x + 2)(x² +
                // 1), the divisor is built from 1 and -2, and the quotient x² + 1 gives ±i.
                var divisor = PolynomialBuilder.FromRoots(rationalRoots);
                var (quotient, _) = OneVariablePolynomial.Divide(polynomial, divisor);

                if (quotient.Degree != 2)
                    throw new InvalidOperationException("유리근을 제거한 뒤 이차식이 만들어지지 않았습니다.");

                var quadRoots = SolveQuadratic(quotient[2], quotient[1], quotient[0], out _);

                var result = new List<INumberSystem>();

                // A double root appears only once here, even though the divisor used it twice.
                foreach (var tuple in rationalRoots)
                {
                    result.Add(tuple.Root);
                }

                result.AddRange(quadRoots);

                return result;
            }
            else
            {
                // Every other mix of rational roots and multiplicities lists each distinct root
                // once, without solving a quotient.
                var result = new List<INumberSystem>();

                foreach (var tuple in rationalRoots)
                {
                    result.Add(tuple.Root);
                }

                return result;
            }
        }
    }
}
