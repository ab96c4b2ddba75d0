/*
 * Solves a degree-2 polynomial by completing the square and records each rewritten equation, with
 * an explanatory note, as a QuadraticEquationStep. Solve first divides by the leading coefficient
 * and moves the constant across. It then adds (p/2)² to both sides and branches on the sign of the
 * right-hand side: negative with or without complex roots, zero for a double root, and positive
 * with either a rational or an irrational square root. Every step passes through Add, which drops
 * a line equal to the previous one, so lastLatex must track the last kept line.
 */
using NumberSystem;
using Polynomial;
using PolynomialEquation;
using System;
using System.Collections.Generic;
using System.Numerics;

namespace QuadraticEquationTutor;

/// <summary>
/// 완전제곱식 해법 결과. Message 는 실근이 없는 경우('허근 포함' 미체크)에만
/// 채워지고, 나머지는 null 입니다.
/// </summary>
public sealed record CompleteSquareSolution(IReadOnlyList<QuadraticEquationStep> Steps, string? RootsLatex, string? Message = null);

/// <summary>
/// 완전제곱식을 만들어 이차방정식을 푸는 절차를 단계별로 보여 줍니다.
/// 근의 공식은 사용하지 않습니다.
///   이차: x²+bx+c=0 → x²+bx = −c → (b/2)²항을 더해 (x+b/2)² = ... → 제곱근 → 근
/// </summary>
public static class CompleteSquareSolver
{
    private const string PlusMinusLatex = "\\pm ";

    public static CompleteSquareSolution Solve(OneVariablePolynomial polynomial, string standardLatex, bool includeComplexRoots = false)
    {
        // Only degree 2 is accepted; the coefficient indices below are those of x², x and the
        // constant.
        if (polynomial.Degree != 2) throw new NotSupportedException("이차방정식이 아닙니다.");

        string v = polynomial.Variable;
        Rational a = polynomial.Coefficients[2];
        Rational b = polynomial.Coefficients[1];
        Rational c = polynomial.Coefficients[0];
        var steps = new List<QuadraticEquationStep>();
        // lastLatex starts as the caller's standard form, so a first step whose text is identical
        // to it is not recorded twice.
        string lastLatex = standardLatex;

        // p and q are the coefficients of the monic form x²+px+q=0; for 2x²+8x+6 they are 4 and 3.
        Rational p = b / a;
        Rational q = c / a;

        // 이차항의 계수가 1이 아니면, 양변을 그 계수로 나누어 x²+px+q=0 꼴로 만든다.
        if (a != Rational.One)
            Add($"{v}^{{2}}{LinearTerm(p, v)}{ConstTerm(q)}=0", $"양변을 {v}²의 계수 {Plain(a)}로 나눈다", ref steps, ref lastLatex);

        // x²+px = −q
        Add($"{v}^{{2}}{LinearTerm(p, v)}={(-q).ToLaTeX()}", "상수항을 이항", ref steps, ref lastLatex);

        // 좌변이 완전제곱식이 되려면 일차항의 계수 p 의 절반의 제곱을 양변에 더한다.
        // (p=0 이면 좌변이 이미 완전제곱식이므로 생략)
        Rational half = p / new Rational(2);
        Rational rhs;
        // With p = 0 there is nothing to add, so no step is recorded here and the right-hand side
        // is just -q.
        if (p.IsZero)
        {
            rhs = -q;
        }
        else
        {
            string halfSq = "\\left(" + half.ToLaTeX() + "\\right)^{2}";
            Add($"{v}^{{2}}{LinearTerm(p, v)}+{halfSq}={(-q).ToLaTeX()}+{halfSq}", $"양변에 {v}의 계수 {Plain(p)}의 절반의 제곱 ({Plain(half)})²을 더한다", ref steps, ref lastLatex);
            // Worked case: for x²+4x+3, half = 2 and rhs = -3 + 4 = 1, giving (x+2)² = 1.
            rhs = -q + half * half;
            Add($"\\left({XPlus(v, half)}\\right)^{{2}}={rhs.ToLaTeX()}", "좌변을 완전제곱식으로 나타내고 우변을 계산한다", ref steps, ref lastLatex);
        }

        Rational r = -half; // (x+p/2)² = rhs 에서 x+p/2 = ±√rhs
        // A negative rhs has no real square root. Without includeComplexRoots, the method returns
        // with RootsLatex null and Message set, after appending the no-real-root remark to the
        // last step, or adding a step with the standard form if no step exists.
        if (rhs.Sign < 0)
        {
            if (!includeComplexRoots)
            {
                // 직전 줄에 실근이 없음을 덧붙인다.
                if (steps.Count > 0)
                {
                    var prev = steps[^1];
                    steps[^1] = new QuadraticEquationStep(prev.Latex, prev.Note + " → 우변이 음수이므로 실수 범위에서 해가 존재하지 않는다.");
                }
                else
                {
                    steps.Add(new QuadraticEquationStep(standardLatex, "우변이 음수이므로 실수 범위에서 해가 존재하지 않는다."));
                }
                return new CompleteSquareSolution(steps, null, "'허근 포함'을 선택하면 허근을 구할 수 있습니다.");
            }
            // 제곱해서 음수가 되는 수(허수): √(−k) = √k·i (i²=−1)
            INumberSystem k = Radical.FromRational(2, rhs.Abs());
            // sqrtInside pairs zero with k for the ± step, while rootsComplex pairs r with k and
            // supplies the common-denominator form of the final root.
            var sqrtInside = new ComplexNumber(Rational.Zero, k);
            var rootsComplex = new ComplexNumber(r, k);
            Add($"{XPlus(v, half)}={PlusMinusLatex}{sqrtInside.ToLaTeX()}", "우변이 음수이므로 허수단위 i (i²=−1)를 이용하여 제곱근을 취한다: √(−k) = √k·i", ref steps, ref lastLatex);
            // When half is zero, the ± line already isolates x, so that line itself is returned as
            // the roots.
            if (half.IsZero)
                return new CompleteSquareSolution(steps, lastLatex, null);
            Add($"{v}={r.ToLaTeX()}{PlusMinusLatex}{sqrtInside.ToLaTeX()}", "상수를 우변으로 이항한다", ref steps, ref lastLatex);
            string rootGeneral = v + "=" + rootsComplex.ToCommonDenominatorLaTeX();
            string rootFinal = "\\therefore " + LatexUtil.ConvertToPlusMinus(rootGeneral);
            Add(rootFinal, "", ref steps, ref lastLatex);
            return new CompleteSquareSolution(steps, lastLatex, null);
        }
        // Double-root case: for x²-4x+4, half = -2 and rhs = 0, giving x-2 = 0 and then x = 2.
        if (rhs.IsZero)
        {
            // (x+p/2)² = 0 → x = −p/2 (중근)
            Add($"{XPlus(v, half)}=0", "우변이 0이므로 완전제곱식 자체가 0이어야 한다 (중근)", ref steps, ref lastLatex);
            string rootLatex0 = $"{v}={r.ToLaTeX()}";
            Add(rootLatex0, "일차항을 이항하여 x를 구한다", ref steps, ref lastLatex);
            return new CompleteSquareSolution(steps, rootLatex0, null);
        }

        BigInteger num = rhs.SignedNumerator;
        BigInteger den = rhs.Denominator;
        // rhs = num/den is the square of a rational exactly when num·den is a perfect square,
        // because num/den = num·den/den². For rhs = 9/4: sq = 36, s = 6 and t = 6/4 = 3/2.
        BigInteger sq = num * den;
        BigInteger s = Integer.IntegerSquareRoot(sq);
        if (s * s == sq)
        {
            // 우변이 유리제곱수 → 제곱근이 유리수입니다 (근의 공식 미사용)
            Rational t = new Rational(s) / new Rational(den);
            Add($"{XPlus(v, half)}={PlusMinusLatex}{t.ToLaTeX()}", "양변의 제곱근을 취한다 (제곱해서 같아지는 수는 ± 두 개)", ref steps, ref lastLatex);
            if (!half.IsZero)
                Add($"{v}={r.ToLaTeX()}{PlusMinusLatex}{t.ToLaTeX()}", "상수를 우변으로 이항한다", ref steps, ref lastLatex);
            // The smaller root r - t is listed first; with r = -2 and t = 1 the line reads x=-3,
            // -1.
            Rational x1 = r - t, x2 = r + t;
            string roots = $"{v}={x1.ToLaTeX()},\\;{x2.ToLaTeX()}";
            Add(roots, "두 근을 구한다", ref steps, ref lastLatex);
            return new CompleteSquareSolution(steps, roots, null);
        }
        else
        {
            // 근의 공식을 사용하지 않는 푸는 과정이므로 무리제곱근을 그대로 둔다:
            //   x + p/2 = ±√(rhs)  →  x = −p/2 ± √(rhs)
            INumberSystem rootSq = Radical.FromRational(2, rhs.Abs());
            string sqrtLatex = rootSq.ToLaTeX();
            Add($"{XPlus(v, half)}={PlusMinusLatex}{sqrtLatex}", "양변의 제곱근을 취한다 (제곱해서 같아지는 수는 ± 두 개)", ref steps, ref lastLatex);
            if (half.IsZero)
                return new CompleteSquareSolution(steps, lastLatex, null);
            // Only r + √rhs is built as a NumberSum, and its LaTeX is the text passed to
            // ConvertToPlusMinus.
            NumberSum x1 = new NumberSum(r, rootSq);
            Add($"{v}={r.ToLaTeX()}{PlusMinusLatex}{sqrtLatex}", "상수를 우변으로 이항한다", ref steps, ref lastLatex);
            string rootGeneral = v + "=" + x1.ToLaTeX();
            string rootFinal = "\\therefore " + LatexUtil.ConvertToPlusMinus(rootGeneral);
            Add(rootFinal, "", ref steps, ref lastLatex);
            return new CompleteSquareSolution(steps, lastLatex, null);
        }
    }

    /// <summary>
    /// Builds a signed x term to follow x². A zero coefficient gives an empty string, and a
    /// magnitude of 1 drops the number, so -1 gives -x and 3/2 gives +\frac{3}{2}x.
    /// </summary>
    internal static string LinearTerm(Rational coef, string v)
    {
        if (coef.IsZero) return string.Empty;
        Rational abs = coef.Abs();
        string num = abs == Rational.One ? "" : abs.ToLaTeX();
        return (coef.Sign < 0 ? "-" : "+") + num + v;
    }

    /// <summary>
    /// Builds a signed constant with an explicit + or -, or an empty string for zero; -3 gives -3
    /// and 5 gives +5.
    /// </summary>
    internal static string ConstTerm(Rational c)
    {
        if (c.IsZero) return string.Empty;
        return (c.Sign < 0 ? "-" : "+") + c.Abs().ToLaTeX();
    }

    /// <summary>
    /// Folds the sign into the text: r = -2 gives x-2, r = 1/2 gives x+\frac{1}{2}, and r = 0 gives
    /// just x.
    /// </summary>
    internal static string XPlus(string v, Rational r) => r.Sign > 0 ? $"{v}+{r.ToLaTeX()}" : r.Sign < 0 ? $"{v}-{r.Abs().ToLaTeX()}" : v;

    /// <summary>(p√t)/den 꼴의 LaTeX.  p=1 이고 den=1 이면 √t 만.</summary>
    internal static string SqrtLatex(BigInteger p, BigInteger den, BigInteger t)
    {
        string lead = p.IsOne ? "" : p.ToString();
        string num = $"{lead}\\sqrt{{{t}}}";
        return den.IsOne ? num : $"\\frac{{{num}}}{{{den}}}";
    }

    /// <summary>
    /// Plain text for the notes: the sign stays on the numerator, so -1/2 prints as -1/2, and an
    /// integer prints without a denominator.
    /// </summary>
    internal static string Plain(Rational r) => r.Denominator == 1 ? r.Numerator.ToString() : $"{r.Numerator}/{r.Denominator}";

    /// <summary>
    /// Newton iteration started from a power of two no smaller than the root; it stops once the
    /// next estimate no longer decreases, which yields the floor. Zero and negative inputs return 0
    /// instead of throwing.
    /// </summary>
    internal static BigInteger ISqrt(BigInteger n)
    {
        if (n.Sign <= 0) return BigInteger.Zero;
        BigInteger x = BigInteger.One << (int)((n.GetBitLength() + 1) / 2);
        while (true)
        {
            BigInteger next = (x + n / x) >> 1;
            if (next >= x) return x;
            x = next;
        }
    }

    private static void Add(string latex, string note, ref List<QuadraticEquationStep> steps, ref string lastLatex)
    {
        // Skipping a line equal to the last kept one keeps consecutive duplicates out of the
        // steps; lastLatex changes only when a step is actually added.
        if (latex == lastLatex) return;
        steps.Add(new QuadraticEquationStep(latex, note));
        lastLatex = latex;
    }
}
