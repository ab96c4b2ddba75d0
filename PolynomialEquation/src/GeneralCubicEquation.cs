using System.Numerics;

using NumberSystem;

using Polynomial;

namespace PolynomialEquation;

/// <summary>
/// ax³+bx²+cx+d = 0 을 풀 때 만들어지는 일반 삼차근 표현.
///
/// A, P, Q는 유리수이고,
/// Cardano 판별식 D = Q²/4 + P³/27 는 항상 유리수이다.
///
/// 하지만 ToComplexDouble()은 LaTeX 표시용이 아니라
/// 수치 검산과 근의 위치 확인을 위한 값이므로 Complex.Pow 와
/// Complex.Sqrt 를 사용하여 근사적으로 계산한다.
/// </summary>
internal class GeneralCubicEquation :
    INumberSystem,
    IEquatable<GeneralCubicEquation>
{
    public TypeOfNumber Kind => TypeOfNumber.Constant;
    public NumberState State => NumberState.Representation;
    public bool IsInfinity => false;
    public bool IsUndefined => false;
    public bool IsExact => true;
    /// <summary>
    /// These checks evaluate the root in floating point, so they carry rounding error. Zero,
    /// positive and negative use a 1e-12 tolerance.
    /// </summary>
    public bool IsZero => Math.Abs(ToComplexDouble().Magnitude) < 1e-12;
    public bool IsOne => ToComplexDouble() == Complex.One;
    public bool IsMinusOne => ToComplexDouble() == -Complex.One;
    public bool IsPositive => Math.Abs(ToComplexDouble().Imaginary) < 1e-12 && ToComplexDouble().Real > 0;
    public bool IsNegative => Math.Abs(ToComplexDouble().Imaginary) < 1e-12 && ToComplexDouble().Real < 0;

    /// <summary>
    /// A, B and C are b/a, c/a and d/a of the monic form, not the constructor's arguments.
    /// </summary>
    public Rational A { get; }
    public Rational B { get; }
    public Rational C { get; }

    /// <summary>
    /// P and Q are the coefficients of the depressed cubic t³ + Pt + Q = 0, obtained by
    /// substituting x = t - A/3.
    /// </summary>
    public Rational P { get; }
    public Rational Q { get; }

    /// <summary>
    /// Q²/4 + P³/27
    ///
    /// 항상 유리수이다.
    /// 값이 실수인지, 삼실근인지 등은 이 값의 부호와 0 여부로 판단한다.
    /// </summary>
    public Rational CardanoDiscriminant { get; }

    /// <summary>
    /// 0, 1, 2 중 하나.
    ///
    /// 실수해가 하나뿐인 경우에는 0만이 실수해이고,
    /// 나머지는 복소근이다.
    /// </summary>
    public int Branch { get; }

    /// <summary>
    /// Example: for x³ - 6x² + 11x - 6, A = -6, B = 11, C = -6, P = 11 - 12 = -1, Q = -16 + 22 - 6
    /// = 0, and the discriminant is -1/27.
    /// </summary>
    public GeneralCubicEquation(
        Rational a,
        Rational b,
        Rational c,
        Rational d,
        int branch = 0)
    {
        if (a == null || a.IsZero)
            throw new ArgumentException(
                "3차항의 계수 a는 0이 될 수 없습니다.",
                nameof(a));

        // Branch picks one of the three cube-root choices. Instances with branches 0, 1 and 2
        // together stand for all the roots.
        if (branch < 0 || branch > 2)
            throw new ArgumentOutOfRangeException(nameof(branch));

        A = b / a;
        B = c / a;
        C = d / a;

        Branch = branch;

        P =
            B -
            (A * A) / new Rational(3);

        Q =
            ((new Rational(2) * A * A * A)
                / new Rational(27))
            -
            ((A * B) / new Rational(3))
            +
            C;

        CardanoDiscriminant =
            (Q * Q) / new Rational(4)
            +
            (P * P * P) / new Rational(27);
    }

    public static List<INumberSystem>
        SolveCubicExact(OneVariablePolynomial p)
        => SolveCubicExact(
            p[3],
            p[2],
            p[1],
            p[0]);

    public static List<INumberSystem>
        SolveCubicExact(
            Rational a,
            Rational b,
            Rational c,
            Rational d)
    {
        if (a.IsZero)
            throw new ArgumentException("최고차항 계수가 0입니다.");

        // 최고차항 계수를 1로 만든 monic cubic 으로 변환
        Rational A = b / a;
        Rational B = c / a;
        Rational C = d / a;

        // p = B - A²/3
        Rational P =
            B - (A * A) / new Rational(3);

        // q = 2A³/27 - AB/3 + C
        Rational Q =
            ((new Rational(2) * A * A * A)
                / new Rational(27))
            -
            ((A * B) / new Rational(3))
            +
            C;

        // (q / 2)² + (p / 3)³
        Rational D =
            (Q * Q) / new Rational(4)
            +
            (P * P * P) / new Rational(27);

        var result = new List<INumberSystem>();

        // Every sign of D yields the same three branches in the order 0, 1, 2. The sign only
        // changes how each instance is evaluated and typeset.
        if (D > Rational.Zero)
        {
            result.Add(
                new GeneralCubicEquation(a, b, c, d, 0));

            result.Add(
                new GeneralCubicEquation(a, b, c, d, 1));

            result.Add(
                new GeneralCubicEquation(a, b, c, d, 2));

            return result;
        }
        else if (D.IsZero)
        {
            result.Add(
                new GeneralCubicEquation(a, b, c, d, 0));

            result.Add(
                new GeneralCubicEquation(a, b, c, d, 1));

            result.Add(
                new GeneralCubicEquation(a, b, c, d, 2));

            return result;
        }
        else
        {
            result.Add(
                new GeneralCubicEquation(a, b, c, d, 0));

            result.Add(
                new GeneralCubicEquation(a, b, c, d, 1));

            result.Add(
                new GeneralCubicEquation(a, b, c, d, 2));

            return result;
        }
    }

    public Complex ToComplexDouble()
    {
        double A = this.A.ToDouble();
        double p = P.ToDouble();
        double q = Q.ToDouble();
        double D = CardanoDiscriminant.ToDouble();

        // Adds back -A/3 to undo the depressing substitution.
        Complex shift =
            (Complex)(-A / 3.0);

        // omega is the cube root of unity e^(2πi/3) and omegaBar is its conjugate. Multiplying a
        // cube root by either gives the other two cube roots.
        Complex omega = new Complex(
            -0.5,
            Math.Sqrt(3.0) / 2.0);

        Complex omegaBar = new Complex(
            -0.5,
            -Math.Sqrt(3.0) / 2.0);

        // p ≈ 0이면 Cardano 공식의 sqrt(D) - q/2 가 수치적으로 불안정해진다.
        // 이 경우는 x³ + q = 0 형태이므로 실수 세제곱근 x = ∛(-q) 를 standard branch로 사용한다.
        if (Math.Abs(p) < 1e-15)
        {
            Complex wholeCubeRoot =
                Math.Cbrt(-q);

            return Branch switch
            {
                0 => shift + wholeCubeRoot,
                1 => shift + omega * wholeCubeRoot,
                _ => shift + omegaBar * wholeCubeRoot
            };
        }

        // s is the principal square root, which is purely imaginary when D < 0. In that case u is
        // complex even when all three roots are real. With D >= 0, u is the real cube root, so
        // branch 0 is the real root.
        Complex s =
            Complex.Sqrt(
                new Complex(D, 0.0));

        Complex u = D >= 0
            ? Math.Cbrt(-q / 2.0 + s.Real)
            : Complex.Pow(
                new Complex(-q / 2.0, 0.0) + s,
                1.0 / 3.0);

        // v comes from uv = -p/3 rather than from a second cube root, which keeps u and v paired.
        // With p nonzero, -q/2 + s cannot be zero, so 3u is nonzero.
        Complex v =
            -p / (3.0 * u);

        // Branches 1 and 2 pair omega·u with omegaBar·v, or the reverse, so that their product
        // stays -p/3.
        return Branch switch
        {
            0 => shift + u + v,
            1 => shift + omega * u + omegaBar * v,
            _ => shift + omegaBar * u + omega * v
        };
    }

    public double ToDouble()
    {
        Complex value = ToComplexDouble();

        // Real roots still come out with a small imaginary part from rounding, hence the 1e-10
        // tolerance.
        if (Math.Abs(value.Imaginary) > 1e-10)
            throw new InvalidOperationException(
                "이 CubicRoot는 복소근이므로 " +
                "double로 변환할 수 없습니다.");

        return value.Real;
    }

    /// <summary>
    /// Negation wraps this root in a product with -1 instead of building another cubic instance.
    /// </summary>
    public INumberSystem Negate()
        => new NumberProduct(
            new Rational(-1),
            this);

    public INumberSystem Abs()
    {
        // IsNegative is false for non-real values, so complex roots are returned unchanged.
        if (IsNegative)
            return Negate();

        return this;
    }

    public INumberSystem Simplify()
        => this;

    private string SqrtDiscriminantLaTeX()
    {
        if (CardanoDiscriminant.IsZero)
            return "0";

        if (CardanoDiscriminant > Rational.Zero)
            return Radical.Sqrt(CardanoDiscriminant).ToLaTeX();

        // D < 0 이면 sqrt(D) = i*sqrt(-D).
        // 따라서 i는 LaTeX 식의 앞에 붙인다.
        return "i" + Radical.Sqrt(CardanoDiscriminant.Negate()).ToLaTeX();
    }

    private string CubeRootLaTeX(string value)
    {
        return $@"\sqrt[3]{{{value}}}";
    }


    /// <summary>
    /// Example: for Q = 2 and D = 1 the inner text is -27 ± √729, that is -27 ± 27. The resulting
    /// cube roots are 3u and 3v.
    /// </summary>
    private string CardanoCubeRootLaTeX(bool positive)
    {
        // -q/2 를 27배 하면
        // -27q/2 가 된다.
        Rational radicand =
            -Q / new Rational(2) * new Rational(27);

        string qTerm = radicand.ToLaTeX();

        // sqrt(729D) = 27sqrt(D) 이므로 세제곱근 안 전체가 27배가 되고,
        // 결과 세제곱근은 원래 값의 3배가 된다.
        Rational scaledRadicand =
            CardanoDiscriminant * new Rational(729);

        // D < 0 이면 sqrt(729D) = i*sqrt(-729D) 이므로 i를 앞에 붙인다.
        string discriminantTerm = scaledRadicand < Rational.Zero
            ? "i" + Radical.Sqrt(scaledRadicand.Negate()).ToLaTeX()
            : Radical.Sqrt(scaledRadicand).ToLaTeX();

        string inner = positive
            ? qTerm + "+" + discriminantTerm
            : qTerm + "-" + discriminantTerm;

        return $@"\sqrt[3]{{{inner}}}";
    }

    /// <summary>
    /// -2A over 6 equals the shift -A/3. It serves as the shift in the branch 1 and 2 numerators,
    /// and is empty when A is zero.
    /// </summary>
    private string NegativeTwoA()
    {
        return A.IsZero ? "" : (-new Rational(2) * A).ToLaTeX();
    }

    /// <summary>
    /// An empty side is dropped without leaving a stray plus sign. A right side starting with "-"
    /// is appended as it is.
    /// </summary>
    private string Add(
        string a,
        string b)
    {
        if (string.IsNullOrEmpty(a))
            return b;

        if (string.IsNullOrEmpty(b))
            return a;

        if (b.StartsWith("-"))
            return a + b;

        return a + "+" + b;
    }

    /// <summary>
    /// Returns empty when A is zero, so Add leaves the shift out.
    /// </summary>
    private string ShiftLaTeX()
    {
        Rational shift =
            -A / new Rational(3);

        return shift.IsZero
            ? ""
            : shift.ToLaTeX();
    }
    
    public string ToLaTeX()
    {
        // With P = 0 the depressed cubic is t³ = -Q. The other branches expand omega·t and
        // omegaBar·t as -t/2 ± i√3·t/2.
        if (P.IsZero)
        {
            string t =
                $@"\sqrt[3]{{{(-Q).ToLaTeX()}}}";

            if (Branch == 0)
                return Add(
                    ShiftLaTeX(),
                    t);

            if (Branch == 1)
                return Add(
                    ShiftLaTeX(),
                    $@"-\frac{{{t}}}{{2}}+\frac{{i\sqrt{{3}}{t}}}{{2}}");

            return Add(
                ShiftLaTeX(),
                $@"-\frac{{{t}}}{{2}}-\frac{{i\sqrt{{3}}{t}}}{{2}}");
        }

        // 카르다노용 3제곱근
        // 공식에서 A는 monic일 때의 x^2 계수이다.
        //
        // CardanoCubeRootLaTeX 가 돌려주는 세제곱근은 u, v 의 3배이므로
        // 식 전체를 3 (또는 6) 으로 나누어 표시한다.
        if (CardanoDiscriminant > Rational.Zero)
        {
            string uTerm =
                CardanoCubeRootLaTeX(true);

            string vTerm =
                CardanoCubeRootLaTeX(false);

            string twoANegative =
                NegativeTwoA();

            // (-A + 3u + 3v)/3 equals -A/3 + u + v. A zero A is left out.
            if (Branch == 0)
            {
                return $@"\frac{{{(A.IsZero ? "" : (-A).ToLaTeX() + "+")}{uTerm}+{vTerm}}}{{3}}";
            }

            // omega·u + omegaBar·v equals -(u+v)/2 + i√3(u-v)/2. Writing it over 6 with the
            // tripled roots gives -(U+V)/6 + i√3(U-V)/6, with -2A/6 as the shift.
            if (Branch == 1)
            {
                return
                    $@"\frac{{{twoANegative}-({uTerm}+{vTerm})+i\sqrt{{3}}({uTerm}-{vTerm})}}{{6}}";
            }

            return
                $@"\frac{{{twoANegative}-({uTerm}+{vTerm})-i\sqrt{{3}}({uTerm}-{vTerm})}}{{6}}";
        }

        // For D ≤ 0 the shift stays a separate term added through Add, and only the cube-root part
        // is divided.
        string u =
            CardanoCubeRootLaTeX(true);

        string v =
            CardanoCubeRootLaTeX(false);

        if (Branch == 0)
            return Add(
                ShiftLaTeX(),
                $@"\frac{{{u}+{v}}}{{3}}");

        if (Branch == 1)
            return Add(
                ShiftLaTeX(),
                $@"-\frac{{{u}+{v}}}{{6}}+\frac{{i\sqrt{{3}}({u}-{v})}}{{6}}");

        return Add(
            ShiftLaTeX(),
            $@"-\frac{{{u}+{v}}}{{6}}-\frac{{i\sqrt{{3}}({u}-{v})}}{{6}}");
    }

    public override string ToString()
    {
        Rational shift =
            -A / new Rational(3);

        string shiftText =
            shift.IsZero
                ? ""
                : shift.ToString();

        string sqrtD;

        if (CardanoDiscriminant.IsZero)
            sqrtD = "0";
        else if (CardanoDiscriminant > Rational.Zero)
            sqrtD = $"√({CardanoDiscriminant})";
        else
            sqrtD = $"i√({CardanoDiscriminant.Negate()})";

        // t corresponds to u in ToComplexDouble, and uvTerm corresponds to v = -P/(3u).
        string t =
            $"∛(-({Q})/2 + {sqrtD})";

        if (P.IsZero)
        {
            string zeroPTerm =
                $"∛(-({Q}))";

            if (Branch == 0)
            {
                return string.IsNullOrEmpty(shiftText)
                    ? zeroPTerm
                    : shiftText + " + " + zeroPTerm;
            }

            string zeroPTail =
                Branch == 1
                    ? $"-{zeroPTerm}/2 + i√3{zeroPTerm}/2"
                    : $"-{zeroPTerm}/2 - i√3{zeroPTerm}/2";

            return string.IsNullOrEmpty(shiftText)
                ? zeroPTail
                : shiftText + " + " + zeroPTail;
        }

        string uvTerm =
            $"-({P})/(3{t})";

        string tail;

        if (Branch == 0)
            tail = t + " + " + uvTerm;
        else if (Branch == 1)
            tail =
                $"-({t} + {uvTerm})/2 + " +
                $"i√3({t} - {uvTerm})/2";
        else
            tail =
                $"-({t} + {uvTerm})/2 - " +
                $"i√3({t} - {uvTerm})/2";

        return string.IsNullOrEmpty(shiftText)
            ? tail
            : shiftText + " + " + tail;
    }

    public System.Windows.Controls.Canvas ToCanvas(
        double fontSize = 24,
        double padding = 4)
        => LaTexRenderer.Render(
            ToLaTeX(),
            fontSize,
            padding,
            null);

    /// <summary>
    /// A, P and Q determine B and C, so equality uses only them. Cubics with proportional
    /// coefficients therefore compare equal branch by branch.
    /// </summary>
    public bool Equals(GeneralCubicEquation? other)
        => other is not null
           && A == other.A
           && P == other.P
           && Q == other.Q
           && Branch == other.Branch;

    public override bool Equals(object? obj)
        => Equals(obj as GeneralCubicEquation);

    /// <summary>
    /// Uses the same fields as Equals, so equal instances hash alike.
    /// </summary>
    public override int GetHashCode()
        => HashCode.Combine(
            A,
            P,
            Q,
            Branch);
}
