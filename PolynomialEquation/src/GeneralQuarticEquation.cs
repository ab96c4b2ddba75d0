using System;
using System.Collections.Generic;
using System.Numerics;
using System.Windows.Controls;
using NumberSystem;
using Polynomial;

namespace PolynomialEquation
{
    /// <summary>
    /// 일반 4차 방정식 a x^4 + b x^3 + c x^2 + d x + e = 0 의 한 근을 표현한다.
    /// Branch는 Ferrari 공식에서 선택된 근이다.
    /// 0, 1 : 앞쪽 이차방정식 x^2 + p x + q = 0 의 근
    /// 2, 3 : 뒤쪽 이차방정식 x^2 - p x + r = 0 의 근
    /// </summary>
    internal class GeneralQuarticEquation :
        INumberSystem,
        IEquatable<GeneralQuarticEquation>
    {
        /// <summary>
        /// Every flag is a constant: the root is reported as exact, never zero, one, infinite or
        /// undefined, and as neither positive nor negative, whatever the coefficients are.
        /// </summary>
        public TypeOfNumber Kind => TypeOfNumber.Auxiliary;

        public NumberState State => NumberState.Plus;

        public bool IsInfinity => false;

        public bool IsUndefined => false;

        public bool IsExact => true;

        public bool IsZero => false;

        public bool IsOne => false;

        public bool IsMinusOne => false;

        public bool IsPositive => false;

        public bool IsNegative => false;

        /// <summary>고차항의 계수를 1로 정규화한 값</summary>
        public Rational A { get; }

        /// <summary>고차항의 계수를 1로 정규화한 값</summary>
        public Rational B { get; }

        /// <summary>고차항의 계수를 1로 정규화한 값</summary>
        public Rational C { get; }

        /// <summary>고차항의 계수를 1로 정규화한 값</summary>
        public Rational D { get; }

        /// <summary>치환 후의 이차항 계수</summary>
        public Rational Alpha { get; }

        /// <summary>치환 후의 일차항 계수</summary>
        public Rational Beta { get; }

        /// <summary>치환 후의 상수항</summary>
        public Rational Gamma { get; }

        /// <summary>선택된 근의 분기</summary>
        public int Branch { get; }

        /// <summary>
        /// Only a is checked; the other coefficients are used as given. The instance keeps the
        /// normalized and depressed coefficients, not a through e themselves.
        /// </summary>
        public GeneralQuarticEquation(
            Rational a,
            Rational b,
            Rational c,
            Rational d,
            Rational e,
            int branch = 0)
        {
            if (a == null || a.IsZero)
                throw new ArgumentException(
                    "4차항의 계수 a는 0이 될 수 없습니다.",
                    nameof(a));

            // Branch picks one of the four roots, in the order used by both SolveNumerically's
            // result array and the switches in the LaTeX methods.
            if (branch < 0 || branch > 3)
                throw new ArgumentOutOfRangeException(nameof(branch));

            // Dividing by a makes the quartic monic, so 2x^4 + 4x^3 + ... and x^4 + 2x^3 + ...
            // both give A = 2.
            A = b / a;
            B = c / a;
            C = d / a;
            D = e / a;

            /*
             * x = y - A/4로 놓으면 다음과 같은 축약된 쌍이차식이 된다.
             *
             * y^4 + Alpha y^2 + Beta y + Gamma = 0
             */
            Alpha =
                B - 3 * A * A / 8;

            Beta =
                C - A * B / 2 + A * A * A / 8;

            // Example: (x+1)^4 = x^4 + 4x^3 + 6x^2 + 4x + 1 gives A = 4, B = 6, C = 4, D = 1, and
            // Alpha, Beta and Gamma all come out 0, leaving y^4 = 0 with y = x + 1.
            Gamma =
                D - A * C / 4 + A * A * B / 16
                - 3 * A * A * A * A / 256;

            Branch = branch;
        }

        /// <summary>
        /// Rational 계수의 4차 방정식에 대해 Ferrari 공식으로 구한 4개의 근을 반환한다.
        ///
        /// 이 메서드는 정확한 대수적 복소근을 반환한다.
        /// double 값으로 재평가하지 않는다.
        /// </summary>
        public static List<INumberSystem> SolveQuarticExact(
            Rational a,
            Rational b,
            Rational c,
            Rational d,
            Rational e)
        {
            if (a == null || a.IsZero)
                throw new ArgumentException(
                    "4차항의 계수 a는 0이 될 수 없습니다.");

            List<INumberSystem> result =
                new List<INumberSystem>();

            // All four instances share the same coefficients and differ only in Branch; each
            // constructor call recomputes the normalization and the depressed coefficients.
            for (int branch = 0; branch < 4; branch++)
            {
                result.Add(
                    new GeneralQuarticEquation(
                        a,
                        b,
                        c,
                        d,
                        e,
                        branch));
            }

            return result;
        }

        /// <summary>
        /// 근삿값이 필요한 경우를 대비한 double 표현이다.
        /// 다항식의 정확한 인수분해 판정에는 사용하지 않는다.
        /// </summary>
        public double ToDouble()
        {
            // The Rational coefficients are converted to double, so precision is that of double.
            // Only the real part of the selected root is returned, so a complex root reports just
            // its real part.
            double a = A.ToDouble();
            double b = B.ToDouble();
            double c = C.ToDouble();
            double d = D.ToDouble();

            Complex[] roots =
                SolveNumerically(a, b, c, d);

            return roots[Branch].Real;
        }

        /// <summary>
        /// Recomputes the depressed coefficients in double from the monic coefficients it is given
        /// rather than reading Alpha, Beta and Gamma, and returns all four roots indexed by Branch.
        /// </summary>
        private Complex[] SolveNumerically(
            double a,
            double b,
            double c,
            double d)
        {
            double alpha =
                b - 3 * a * a / 8;

            double beta =
                c - a * b / 2 + a * a * a / 8;

            double gamma =
                d - a * c / 4 + a * a * b / 16
                - 3 * a * a * a * a / 256;

            /*
             * y^4 + alpha y^2 + beta y + gamma = 0
             */
            double p =
                -alpha * alpha / 12 - gamma;

            // p and cubicR are the coefficients of the reduced form of the resolvent cubic in m,
            // the same cubic ResolventRootLaTeX solves exactly. m is then found by Cardano's
            // formula as -5 alpha/6 plus a cube-root term.
            double cubicR =
                -alpha * alpha * alpha / 108
                + alpha * gamma / 3
                - beta * beta / 8;

            // A negative value gives an imaginary square root and a complex z. m is still real, since
            // -p/(3z) is then the conjugate of z, so only the real part of z - p/(3z) is kept.
            Complex sqrt =
                Complex.Sqrt(
                    cubicR * cubicR / 4
                    + p * p * p / 27);

            // When the square root is real, the real cube root is taken with CubeRoot, because
            // Complex.Pow returns the principal root and would make z complex for a negative base.
            // Otherwise the principal complex cube root is used.
            Complex z = sqrt.Imaginary == 0
                ? CubeRoot(-cubicR / 2 + sqrt.Real)
                : Complex.Pow(-cubicR / 2 + sqrt, 1.0 / 3.0);

            double m;

            // A z near zero would make p/(3z) blow up; Ferrari's formula then uses the negated
            // real cube root of cubicR instead.
            if (z.Magnitude < 1e-14)
            {
                m =
                    -5 * alpha / 6
                    - CubeRoot(cubicR);
            }
            else
            {
                m =
                    -5 * alpha / 6
                    + (z - p / (3 * z)).Real;
            }

            // alpha + 2m can be negative, in which case sqrtM is purely imaginary and the roots
            // below come out complex.
            Complex sqrtM =
                Complex.Sqrt(new Complex(alpha + 2 * m, 0));

            Complex u =
                new Complex(-a / 4, 0);

            // With sqrtM about zero, 2 beta / sqrtM below would divide by zero, so this path
            // returns u ± sqrtD/2 without it. Branches 0 and 2 then give the same value, as do 1
            // and 3.
            if (Math.Abs(sqrtM.Real) < 1e-14
                && Math.Abs(sqrtM.Imaginary) < 1e-14)
            {
                /*
                 * alpha + 2m가 0인 특수한 경우.
                 */
                Complex sqrtD =
                    Complex.Sqrt(
                        new Complex(-(3 * alpha + 2 * m), 0));

                return new Complex[]
                {
                    u + sqrtD / 2,
                    u - sqrtD / 2,
                    u + sqrtD / 2,
                    u - sqrtD / 2
                };
            }

            // term goes with +sqrtM and term2 with -sqrtM, and the sign before 2 beta / sqrtM
            // follows the sign of sqrtM, matching root1 and root2 in ToLaTeX.
            Complex term =
                Complex.Sqrt(
                    -(3 * alpha + 2 * m + 2 * beta / sqrtM));

            Complex term2 =
                Complex.Sqrt(
                    -(3 * alpha + 2 * m - 2 * beta / sqrtM));

            return new Complex[]
            {
                u + (sqrtM + term) / 2,   // Branch 0
                u + (sqrtM - term) / 2,   // Branch 1
                u + (-sqrtM + term2) / 2, // Branch 2
                u + (-sqrtM - term2) / 2  // Branch 3
            };
        }

        /// <summary>
        /// Math.Pow returns NaN for a negative base with a fractional exponent, so the sign is
        /// taken out first: CubeRoot(-8) = -Math.Pow(8, 1/3) = -2.
        /// </summary>
        private static double CubeRoot(double value)
        {
            if (value >= 0)
                return Math.Pow(value, 1.0 / 3.0);

            return -Math.Pow(-value, 1.0 / 3.0);
        }

        /// <summary>
        /// Negation is not evaluated; the root is wrapped in a product with -1.
        /// </summary>
        public INumberSystem Negate() =>
            new NumberProduct(
                new Rational(-1),
                this);

        /// <summary>
        /// IsNegative is always false, so this returns the instance itself.
        /// </summary>
        public INumberSystem Abs()
        {
            return IsNegative ? Negate() : this;
        }

        public INumberSystem Simplify() => this;

        /// <summary>
        /// The output follows the same branch order as SolveNumerically, with m written as the
        /// LaTeX of a resolvent cubic root instead of a number.
        /// </summary>
        public string ToLaTeX()
        {
            // With Beta zero the y term vanishes and the quartic is a quadratic in y^2, which the
            // biquadratic methods write without the resolvent cubic or the 2 Beta / p fraction.
            if (Beta.IsZero)
                return ToLaTeXBiquadratic();

            string a = A.ToLaTeX();
            string alpha = Alpha.ToLaTeX();
            string twoBeta = (2 * Beta).ToLaTeX();
            // This is the LaTeX of one real root m of the resolvent cubic, preferring one with
            // alpha + 2m > 0, so that p below is the square root of a positive number.
            string rootOfCube = ResolventRootLaTeX();
            string twoM = "2(" + rootOfCube + ")";
            // Add drops a left side that prints as 0, so when 3 Alpha prints as 0 this is just
            // 2(m).
            string threeAlphaPlusTwoM = Add((3 * Alpha).ToLaTeX(), twoM);

            string p =
                "\\sqrt{"
                + Add(alpha, twoM)
                + "}";

            string root1 =
                $"\\sqrt{{-({threeAlphaPlusTwoM}+\\frac{{{twoBeta}}}{{{p}}})}}";

            string root2 =
                $"\\sqrt{{-({threeAlphaPlusTwoM}-\\frac{{{twoBeta}}}{{{p}}})}}";

            string shift =
                (-A / new Rational(4)).ToLaTeX();

            // The shift -A/4 is prefixed only when A does not print as 0; the test compares LaTeX
            // strings, not values.
            if (a != "0")
            {
                return Branch switch
                {
                    0 =>
                        $"{shift}+\\frac{{{p}+{root1}}}{{2}}",
                    1 =>
                        $"{shift}+\\frac{{{p}-{root1}}}{{2}}",
                    2 =>
                        $"{shift}+\\frac{{-{p}+{root2}}}{{2}}",
                    _ =>
                        $"{shift}+\\frac{{-{p}-{root2}}}{{2}}"
                };
            }

            return Branch switch
            {
                0 => $"\\frac{{{p}+{root1}}}{{2}}",
                1 => $"\\frac{{{p}-{root1}}}{{2}}",
                2 => $"\\frac{{-{p}+{root2}}}{{2}}",
                _ => $"\\frac{{-{p}-{root2}}}{{2}}"
            };
        }

        /// <summary>Beta=0인 경우(쌍이차식)의 LaTeX 출력</summary>
        private string ToLaTeXBiquadratic()
        {
            // 방정식: y^4 + Alpha y^2 + Gamma = 0 를 y^2 에 대한 2차로 본다.
            Rational discriminant = Alpha * Alpha - new Rational(4) * Gamma;

            // With z = y^2, z^2 + Alpha z + Gamma = 0 has two real z when the discriminant is
            // non-negative and a conjugate pair otherwise; each z gives two values of y.
            if (discriminant >= Rational.Zero)
            {
                return ToLaTeXBiquadraticReal(discriminant);
            }
            else
            {
                return ToLaTeXBiquadraticComplex(discriminant);
            }
        }

        private string ToLaTeXBiquadraticReal(Rational discriminant)
        {
            INumberSystem sqrtDisc = Radical.Sqrt(discriminant);
            Rational negAlpha = Alpha.Negate();

            INumberSystem z1, z2;
            // Example: x^4 - 5x^2 + 4 has Alpha = -5, Gamma = 4, discriminant 9 and r = 3, so z1 =
            // 4 and z2 = 1; the roots are the square roots of 4 and 1, with no shift because A =
            // 0.
            if (sqrtDisc is Rational r)
            {
                z1 = (negAlpha + r) / new Rational(2);
                z2 = (negAlpha - r) / new Rational(2);
            }
            else
            {
                // An irrational square root leaves z1 and z2 as sums. Example: x^4 - 4x^2 + 1 has
                // discriminant 12, so z1 = 2+√3 and z2 = 2-√3.
                z1 = new NumberProduct(new Rational(1, 2), new NumberSum(negAlpha, sqrtDisc)).Simplify();
                z2 = new NumberProduct(new Rational(1, 2), new NumberSum(negAlpha, sqrtDisc.Negate())).Simplify();
            }

            // z1, z2에서 4개의 근: ±√z1, ±√z2
            // LaTeX로 출력: ±sqrt(z) 또는 ±sqrt(-z)i 형태
            string s1, s2, t1, t2;
            // A negative z has imaginary square roots, so the square root of -z is printed
            // followed by i.
            if (!z1.IsNegative)
            {
                string z1Str = z1.ToLaTeX();
                s1 = $"\\sqrt{{{z1Str}}}";
                s2 = $"-\\sqrt{{{z1Str}}}";
            }
            else
            {
                string neg1 = z1.Negate().ToLaTeX();
                s1 = $"\\sqrt{{{neg1}}}i";
                s2 = $"-\\sqrt{{{neg1}}}i";
            }

            if (!z2.IsNegative)
            {
                string z2Str = z2.ToLaTeX();
                t1 = $"\\sqrt{{{z2Str}}}";
                t2 = $"-\\sqrt{{{z2Str}}}";
            }
            else
            {
                string neg2 = z2.Negate().ToLaTeX();
                t1 = $"\\sqrt{{{neg2}}}i";
                t2 = $"-\\sqrt{{{neg2}}}i";
            }

            // x = y - A/4
            Rational shiftR = -A / new Rational(4);
            string shift = shiftR.ToLaTeX();
            // Branches 0 and 1 are the two square roots of z1, branches 2 and 3 those of z2.
            string rootStr = Branch switch
            {
                0 => s1,
                1 => s2,
                2 => t1,
                _ => t2
            };

            // The shift is tested by value here, unlike the string test in ToLaTeX and
            // ToLaTeXBiquadraticComplex.
            if (shiftR.IsZero) return rootStr;
            return Add(shift, rootStr);
        }

        /// <summary>
        /// Here z = y^2 is w = u ± v i with u = -Alpha/2 and v = √(-discriminant)/2. Each square
        /// root of u + vi is ±(xVal + i yVal) with xVal = √((|w| + u)/2) and yVal = √((|w| - u)/2);
        /// the conjugate gives ±(xVal - i yVal).
        /// </summary>
        private string ToLaTeXBiquadraticComplex(Rational discriminant)
        {
            // |Discriminant| = D1 since D < 0
            Rational d1 = discriminant.Negate();
            INumberSystem sqrtDiscSys = Radical.Sqrt(d1);

            INumberSystem u = Alpha.Negate() / new Rational(2);

            INumberSystem v = new NumberProduct(new Rational(1, 2), sqrtDiscSys).Simplify();
            // The discriminant is negative on this path, so v is nonzero in value; if it
            // simplifies to zero the method throws instead of producing roots.
            if (v.IsZero)
                throw new InvalidOperationException("복소 쌍이차식의 허수부를 계산할 수 없습니다.");

            INumberSystem uSquared = new NumberProduct(u, u).Simplify();
            INumberSystem vSquared = new NumberProduct(v, v).Simplify();
            INumberSystem modulusSquared = new NumberSum(uSquared, vSquared).Simplify();
            if (modulusSquared is NumberSum modulusSum) modulusSquared = modulusSum.GetSingleTerm();

            // modulus is |w| = sqrt(u^2 + v^2). Example: x^4 + 1 gives u=0, v=1 and modulus=1, so
            // x = y = sqrt(1/2).
            INumberSystem modulus = SquareRootExpression.Sqrt(modulusSquared);

            // Example: x^4 + x^2 + 1 has Alpha = Gamma = 1, discriminant -3, u = -1/2 and v =
            // √3/2, so |w|^2 = 1/4 + 3/4 = 1, xSquared = (1 - 1/2)/2 = 1/4 and ySquared = (1 +
            // 1/2)/2 = 3/4, giving the roots ±1/2 ± i√3/2.
            INumberSystem xSquared = new NumberProduct(new Rational(1, 2), new NumberSum(modulus, u).Simplify()).Simplify();
            if (xSquared is NumberSum nsX) xSquared = nsX.GetSingleTerm();

            INumberSystem ySquared = new NumberProduct(new Rational(1, 2), new NumberSum(modulus, u.Negate()).Simplify()).Simplify();
            if (ySquared is NumberSum nsY) ySquared = nsY.GetSingleTerm();

            INumberSystem xVal = SquareRootExpression.Sqrt(xSquared);
            INumberSystem yVal = SquareRootExpression.Sqrt(ySquared);

            string sqrtX = xVal.ToLaTeX();
            string sqrtY = yVal.ToLaTeX();
            // A root that prints as 1 or -1 is shown as a bare i or -i; otherwise i is written in
            // front of the printed root.
            string varY = sqrtY == "1" ? "i" : (sqrtY == "-1" ? "-i" : "i" + sqrtY);
            string varY_neg = sqrtY == "1" ? "-i" : (sqrtY == "-1" ? "i" : "-i" + sqrtY);

            // r1 and r2 are the roots for u + vi, r3 and r4 those for its conjugate u - vi;
            // varY_neg already carries its minus sign, so no + is inserted before it.
            string r1 = $"{sqrtX}+{varY}";
            string r2 = $"-{sqrtX}{varY_neg}";
            string r3 = $"{sqrtX}{varY_neg}";
            string r4 = $"-{sqrtX}+{varY}";

            Rational shiftR = -A / new Rational(4);
            string shift = shiftR.ToLaTeX();
            string rootStr = Branch switch
            {
                0 => r1,
                1 => r2,
                2 => r3,
                _ => r4
            };

            if (shift == "0") return rootStr;
            return Add(shift, rootStr);
        }


        /// <summary>
        /// The cubic is the resolvent in m written with the depressed coefficients; it is the same
        /// cubic whose reduced form SolveNumerically solves by Cardano's formula.
        /// </summary>
        private string ResolventRootLaTeX()
        {
            /*
             * Ferrari 공식의 resolvent cubic:
             *
             * m^3 + (5 alpha / 2) m^2 + (2 alpha^2 - gamma) m + (alpha^3 / 2 - alpha gamma / 2 - beta^2 / 8) = 0
             */
            Rational cubicB = new Rational(5) * Alpha / new Rational(2);
            Rational cubicC = new Rational(2) * Alpha * Alpha - Gamma;
            Rational cubicD =
                Alpha * Alpha * Alpha / new Rational(2) - Alpha * Gamma / new Rational(2)
                - Beta * Beta / new Rational(8);

            List<INumberSystem> cubicRoots =
                GeneralCubicEquation.SolveCubicExact(
                    Rational.One,
                    cubicB,
                    cubicC,
                    cubicD);

            /*
             * 2m + alpha > 0을 만족하는 실수 resolvent를 먼저 선택한다.
             * 그런 값이 없으면 실수 resolvent를 선택한다.
             */
            for (int i = 0; i < cubicRoots.Count; i++)
            {
                INumberSystem root = cubicRoots[i];

                if (root is GeneralCubicEquation cubicRoot)
                {
                    Complex z = cubicRoot.ToComplexDouble();

                    if (Math.Abs(z.Imaginary) < 1e-10)
                    {
                        double alphaPlusTwoM = 2 * z.Real + Alpha.ToDouble();

                        if (alphaPlusTwoM > 0)
                            return root.ToLaTeX();
                    }
                }
                else
                {
                    if (root.IsExact && 2 * root.ToDouble() + Alpha.ToDouble() > 0)
                        return root.ToLaTeX();
                }
            }

            // Second pass, reached when no real root gives alpha + 2m > 0: the first real root is
            // taken, and p in ToLaTeX is then the square root of a zero or negative expression.
            for (int i = 0; i < cubicRoots.Count; i++)
            {
                INumberSystem root = cubicRoots[i];

                if (root is GeneralCubicEquation cubicRoot)
                {
                    if (Math.Abs(cubicRoot.ToComplexDouble().Imaginary) < 1e-10)
                        return root.ToLaTeX();
                }
                else if (root.IsExact)
                {
                    return root.ToLaTeX();
                }
            }

            throw new InvalidOperationException(
                "Ferrari 공식의 resolvent cubic에서 실수 근을 찾을 수 없습니다.");
        }

        /// <summary>
        /// Joins two LaTeX terms with +, drops an empty side or a left side of 0, and adds no +
        /// when the right side starts with a minus: Add("1", "-x") gives 1-x. A right side of 0 is
        /// kept.
        /// </summary>
        private static string Add(string left, string right)
        {
            if (string.IsNullOrEmpty(left))
                return right;

            if (string.IsNullOrEmpty(right))
                return left;

            if (left == "0")
                return right;

            if (right.StartsWith("-"))
                return left + right;

            return left + "+" + right;
        }

        public override string ToString() => ToLaTeX();

        public Canvas ToCanvas(
            double fontSize = 24,
            double padding = 4)
        {
            return LaTexRenderer.Render(
                ToLaTeX(),
                fontSize,
                padding,
                null);
        }

        /// <summary>
        /// Alpha, Beta and Gamma follow from A through D, so comparing the normalized coefficients
        /// and Branch covers them; quartics that differ only by a constant factor compare equal.
        /// </summary>
        public bool Equals(GeneralQuarticEquation other)
        {
            return other != null
                   && A == other.A
                   && B == other.B
                   && C == other.C
                   && D == other.D
                   && Branch == other.Branch;
        }

        public override bool Equals(object obj) =>
            Equals(obj as GeneralQuarticEquation);

        /// <summary>
        /// Uses the same fields as Equals, so equal instances hash alike.
        /// </summary>
        public override int GetHashCode() =>
            HashCode.Combine(A, B, C, D, Branch);

        /// <summary>
        /// a x⁴ + b x³ + c x² + d x + e = 0 을 두 유리계수 monic 이차식의 곱 a*qc(x)*qs(x)로
        /// 나눌 수 있으면 true와 그 두 이차식을 out으로, 아니면 false와 null을 반환한다.
        /// </summary>
        public static bool TryFactorIntoQuadratics(
            OneVariablePolynomial polynomial,
            out OneVariablePolynomial quadratic1,
            out OneVariablePolynomial quadratic2)
        {
            // The out values are set first so that every false return leaves them null.
            quadratic1 = null;
            quadratic2 = null;

            if (polynomial == null)
                throw new ArgumentNullException(nameof(polynomial));

            if (polynomial.Degree != 4)
                return false;

            // The coefficients are divided by a, since the two factors are monic; the candidates
            // still come from the unscaled constant and leading coefficients.
            Rational a = polynomial[4];
            Rational b = polynomial[3] / a;
            Rational c = polynomial[2] / a;
            Rational d = polynomial[1] / a;
            Rational e = polynomial[0] / a;

            // Each candidate k is tried as the constant term of the first monic factor, and l =
            // e/k makes the two constant terms multiply to e.
            List<Rational> candidates =
                FindRationalCandidates(polynomial[0], a);

            foreach (Rational k in candidates)
            {
                // l = e / k below would divide by zero.
                if (k.IsZero)
                    continue;

                Rational l = e / k;

                // m = p q
                Rational m = c - k - l;

                // p and q are the roots of t^2 - b t + m, so they are rational only when this
                // discriminant has a rational square root; a negative discriminant or an
                // irrational root skips the candidate.
                Rational discriminant =
                    b * b - 4 * m;

                if (discriminant < Rational.Zero)
                    continue;

                INumberSystem sqrtObj =
                    Radical.Sqrt(discriminant);

                if (!(sqrtObj is Rational sqrtD))
                    continue;

                /*
                 * q_c = x^2 + p x + k
                 * q_s = x^2 + q x + l
                 *
                 * p + q = b
                 * p q + k + l = c
                 * p l + q k = d
                 *
                 * 따라서 p와 q는
                 *
                 * t^2 - b t + (c - k - l) = 0
                 *
                 * 의 근이다.
                 */
                Rational sum = b;

                // Example: x^4 - 5x^2 + 4 with k = -1 gives l = -4, m = 0, discriminant 0 and p =
                // q = 0; the linear check 0·l + k·0 = 0 = d holds, so the factors are x^2 - 1 and
                // x^2 - 4.
                Rational root1 =
                    (sum + sqrtD) / new Rational(2);

                Rational root2 =
                    (sum - sqrtD) / new Rational(2);

                /*
                 * p와 q를 어느 쪽에 배정하든
                 * 일차항 조건 p l + q k = d를 만족해야 한다.
                 */
                if (root1 * l + k * root2 != d)
                {
                    // The first order failed the linear term, so p and q are swapped and tested
                    // once more; if both orders fail, the next k is tried.
                    root1 =
                        (sum - sqrtD) / new Rational(2);

                    root2 =
                        (sum + sqrtD) / new Rational(2);

                    if (root1 * l + k * root2 != d)
                        continue;
                }

                // Coefficients are listed from the constant term up, so {k, root1, 1} is x^2 +
                // root1 x + k. The first candidate that passes is returned and the rest are not
                // tried.
                quadratic1 =
                    new OneVariablePolynomial(
                        new Rational[]
                        {
                            k,
                            root1,
                            Rational.One
                        });

                quadratic2 =
                    new OneVariablePolynomial(
                        new Rational[]
                        {
                            l,
                            root2,
                            Rational.One
                        });

                return true;
            }

            return false;
        }

        /// <summary>
        /// constant / leading의 분모·분자가 될 수 있는 모든 유리수 후보를
        /// ± 부호까지 포함해 돌려준다.
        /// </summary>
        private static List<Rational> FindRationalCandidates(
            Rational constant,
            Rational leading)
        {
            // Pairs every divisor of the constant's numerator with every divisor of the leading
            // numerator, adding both signs; equal values from different pairs appear more than
            // once and are simply tested again.
            List<Rational> candidates = new List<Rational>();

            List<BigInteger> constantDivisors =
                Integer.GetDivisors(constant.Numerator, false);

            List<BigInteger> leadingDivisors =
                Integer.GetDivisors(leading.Numerator, false);

            foreach (BigInteger p in constantDivisors)
            {
                foreach (BigInteger q in leadingDivisors)
                {
                    // A zero divisor is skipped so no candidate has a zero denominator.
                    if (q.IsZero)
                        continue;

                    Rational candidate =
                        new Rational(p, q);

                    candidates.Add(candidate);
                    candidates.Add(candidate.Negate());
                }
            }

            return candidates;
        }
    }
}
