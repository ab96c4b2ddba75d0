/*
 * Solves a degree-2 polynomial with the quadratic formula and records each LaTeX step with a short
 * Korean note for a tutoring display. The root values and the discriminant come from
 * EquationSolver.SolveQuadratic, and the code then only formats them. It uses the half-coefficient
 * formula when b is even and the full formula otherwise. Complex roots are shown only when the
 * caller asks for them; otherwise a negative discriminant ends with no steps, no answer and an
 * explanatory message.
 */
using System;
using System.Collections.Generic;
using System.Numerics;
using NumberSystem;
using Polynomial;
using PolynomialEquation;

namespace QuadraticEquationTutor;

/// <summary>
/// 근의 공식을 이용하여 이차방정식을 풉니다. 단계별로 풀이 과정을 만들고,
/// 실근/허근 여부에 따른 사용자의 선택을 반영합니다.
/// </summary>
public static class QuadraticFormulaSolver
{
    /// <summary>
    /// Goes between the negated b term and the root term; the trailing space keeps the LaTeX
    /// command apart from a following digit.
    /// </summary>
    private const string PM = "\\pm ";

    /// <summary>
    /// standardLatex seeds the duplicate check in Push, so a first step identical to it is dropped.
    /// </summary>
    public static CompleteSquareSolution Solve(OneVariablePolynomial polynomial, string standardLatex,
        bool includeComplexRoots = false)
    {
        if (polynomial.Degree != 2)
            throw new NotSupportedException("이차식이 아니어서 근의 공식으로 풀 수 없습니다.");

        var variable = polynomial.Variable;
        var a = polynomial.Coefficients[2];
        var b = polynomial.Coefficients[1];
        var c = polynomial.Coefficients[0];

        var steps = new List<QuadraticEquationStep>();
        var last = standardLatex;
        void Push(string latex, string note)
        {
            // Skips a step whose LaTeX equals the previous one, so a substitution that changes
            // nothing is not shown twice.
            if (latex == last) return;
            steps.Add(new QuadraticEquationStep(latex, note));
            last = latex;
        }

        // 판별식(정수 스케일)을 이용하여 근의 존재 여부 및 근의 형태를 구합니다.
        var roots = EquationSolver.SolveQuadratic(polynomial, out var scaledDiscriminant);
        var scaledD = scaledDiscriminant.SignedNumerator;

        string finalLatex;
        // The test runs on |scaledD|, so for a negative value the same result chooses between an
        // integer times i and a radical times i.
        bool isPerfectSquare = Integer.TryGetSquareRoot(BigInteger.Abs(scaledD), out var squareRoot);
        // Irrational or complex roots are written as one ± expression; otherwise the two rational
        // roots are listed, a double root once.
        if (!isPerfectSquare || scaledD < 0)
            finalLatex = $"{variable}={LatexUtil.ConvertToPlusMinus(roots[0].ToLaTeX())}";
        else
            finalLatex = $"{variable}={roots[0].ToLaTeX()}" + (roots.Count > 1 ? $",\\;{roots[1].ToLaTeX()}" : "");

        // Nothing has been pushed yet, so this result carries an empty step list and a null
        // answer.
        if (scaledD < 0 && !includeComplexRoots)
        {
            return new CompleteSquareSolution(steps, null,
                $"실근 존재 안함 (b²−4ac < 0). '허근 포함'을 선택하면 허근을 구할 수 있습니다.");
        }

        // Only the numerators are used as the displayed coefficients.
        var aInt = a.SignedNumerator;
        var bInt = b.SignedNumerator;
        var cInt = c.SignedNumerator;

        Push($"a={aInt},\\;b={bInt},\\;c={cInt}", "이차방정식의 계수");

        var aLatex = LatexUtil.FormatCoefficient(aInt);
        var bLatex = LatexUtil.FormatCoefficient(bInt);
        var cLatex = LatexUtil.FormatCoefficient(cInt);

        // For x²+6x+5, b′ is 3; if scaledD is 16, reducedD is 4 and reducedSqrt is 2, so the
        // numerator becomes −3±2.
        if (bInt.IsEven)
        {
            var reduced = bInt.IsEven ? bInt / 2 : bInt;
            var reducedLatex = LatexUtil.FormatCoefficient(reduced);
            var reducedD = bInt.IsEven ? scaledD / 4 : scaledD;
            var reducedSqrt = squareRoot / 2;
            var negated = LatexUtil.FormatResultInteger(-reduced);
            var reducedRadical = Radical.FromRational(2, new Rational(reducedD).Abs());

            Push($"a={aInt},\\;b'={bInt / 2},\\;c={cInt}", $"b가 짝수이므로 b′=b/2={reduced} 로 놓고짝수 공식에 적용");
            Push($"{variable}=\\frac{{-b'\\pm \\sqrt{{b'^{{2}}-ac}}}}{{a}}=\\frac{{-{reducedLatex}\\pm \\sqrt{{{reducedLatex}^{{2}}-{aLatex}\\cdot{cLatex}}}}}{{{aLatex}}}", " ");

            if (scaledD > 0)
            {
                var numerator = isPerfectSquare
                    ? $"{negated}{PM}{reducedSqrt}"
                    : $"{negated}{PM}{reducedRadical.ToLaTeX()}";
                // When a is 1 the fraction is dropped and the numerator alone is shown.
                if (a == Rational.One) Push($"={numerator}", " ");
                else Push($"=\\frac{{{numerator}}}{{{aLatex}}}", " ");
                Push($"\\therefore {finalLatex}", "서로 다른 두 실근");
            }
            else if (scaledD == 0)
            {
                if (a == Rational.One) Push($"={negated}", " ");
                else Push($"=\\frac{{{negated}}}{{{aLatex}}}", " ");
                Push($"\\therefore {variable}={roots[0].ToLaTeX()}", "서로 같은 두 실근(중근)");
                // The double root returns here with roots[0] alone rather than finalLatex.
                return new CompleteSquareSolution(steps, $"{variable}={roots[0].ToLaTeX()}");
            }
            else // scaledD < 0
            {
                if (isPerfectSquare)
                {
                    var imag = $"{negated}{PM}{LatexUtil.ImaginaryUnitLatex(reducedSqrt)}";
                    if (a == Rational.One)
                    {
                        Push($"={imag}", " ");
                        // Only this case replaces finalLatex, so the conclusion repeats the i-form
                        // numerator instead of the ± form built from roots[0].
                        finalLatex = $"{variable}={imag}";
                    }
                    else Push($"=\\frac{{{imag}}}{{{aLatex}}}", " ");
                }
                else
                {
                    // A non-square negative value appends i after the radical of |reducedD|.
                    var imag = $"{negated}{PM}{reducedRadical.ToLaTeX()}i";
                    if (a == Rational.One) Push($"={imag}", " ");
                    else Push($"=\\frac{{{imag}}}{{{aLatex}}}", " ");
                }
                Push($"\\therefore {finalLatex}", "서로 다른 두 허근");
            }
            return new CompleteSquareSolution(steps, finalLatex);
        }
        else
        {
            // twoA keeps 2·a unevaluated for the substitution line, while twoAValue holds the
            // evaluated product used in later lines.
            var twoA = $"2\\cdot{aLatex}";
            var d = scaledD;
            var negB = LatexUtil.FormatResultInteger(-bInt);
            var twoAValue = LatexUtil.FormatResultInteger(2 * aInt);
            var sqrtD = Radical.FromRational(2, new Rational(d).Abs());

            Push($"{variable}=\\frac{{-b\\pm \\sqrt{{b^{{2}}-4ac}}}}{{2a}}=\\frac{{-{bLatex}\\pm \\sqrt{{{bLatex}^{{2}}-4\\cdot{aLatex}\\cdot{cLatex}}}}}{{{twoA}}}", " ");

            if (d > 0)
            {
                if (isPerfectSquare)
                    Push($"=\\frac{{{negB}{PM}{squareRoot}}}{{{twoAValue}}}", " ");
                else
                    Push($"=\\frac{{{negB}{PM}{sqrtD.ToLaTeX()}}}{{{twoAValue}}}", " ");
                Push($"\\therefore {finalLatex}", "서로 다른 두 실근");
            }
            else if (d == 0)
            {
                Push($"=\\frac{{{negB}}}{{{twoAValue}}}", " ");
                // The conclusion shows roots[0] alone, but the returned answer is still
                // finalLatex.
                Push($"\\therefore {variable}={roots[0].ToLaTeX()}", "서로 같은 두 실근(중근)");
            }
            else
            {
                if (isPerfectSquare)
                    Push($"=\\frac{{{negB}{PM}{LatexUtil.ImaginaryUnitLatex(squareRoot)}}}{{{twoAValue}}}", " ");
                else
                    Push($"=\\frac{{{negB}{PM}{sqrtD.ToLaTeX()}i}}{{{twoAValue}}}", " ");
                Push($"\\therefore {finalLatex}", "서로 다른 두 허근");
            }
            return new CompleteSquareSolution(steps, finalLatex);
        }
    }
}
