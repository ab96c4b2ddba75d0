/*
 * Runs the quadratic tutor through its three ways of solving. Every helper first has
 * QuadraticEquationInputInterpreter.Parse turn the typed equation into a standard polynomial plus
 * recorded rearrangement steps. Factor then tries OneVariableFactorization.TryFactor and lists the
 * rational roots. Formula and CompleteSquare pass the polynomial and its "=0" header to their
 * solvers. The tests compare the produced LaTeX, step notes and messages, along with the parse
 * errors for malformed equations.
 */
using PolynomialEquation;
using PolynomialFactorization;
using QuadraticEquationTutor;

namespace Tests;

/// <summary>
/// QuadraticEquationTutor: the calls MainWindow.Solve_Click makes, in its order.
/// </summary>
public class QuadraticTutorTests
{
    // Solve_Click with 인수분해: null factored form when TryFactor fails.
    private static (string? Factored, string Roots, List<QuadraticEquationStep> Steps) Factor(string input)
    {
        // Parse is where input errors throw; its Steps are copied so the returned steps include
        // the rearrangement.
        QuadraticEquationParseResult parsed = QuadraticEquationInputInterpreter.Parse(input);
        var steps = new List<QuadraticEquationStep>(parsed.Steps);
        if (!OneVariableFactorization.TryFactor(parsed.StandardPolynomial, out FactorProduct factorization))
            return (null, "", steps);
        // Roots are found separately from the factor product; each tuple's first item is the root.
        var roots = parsed.StandardPolynomial.FindAllRationalRoots();
        return (factorization.ToLaTeX() + "=0", $"{parsed.Variable}=" + string.Join(",\\;", roots.Select(r => r.Item1.ToLaTeX())), steps);
    }

    // Solve_Click with 근의 공식 (SolveByQuadraticFormula).
    private static CompleteSquareSolution Formula(string input, bool includeComplex = false)
    {
        var polynomial = QuadraticEquationInputInterpreter.Parse(input).StandardPolynomial;
        // The polynomial's "=0" LaTeX is passed along for the solver to use in its steps.
        return QuadraticFormulaSolver.Solve(polynomial, polynomial.ToLaTeX() + "=0", includeComplex);
    }

    private static CompleteSquareSolution CompleteSquare(string input, bool includeComplex = false)
    {
        var polynomial = QuadraticEquationInputInterpreter.Parse(input).StandardPolynomial;
        return CompleteSquareSolver.Solve(polynomial, polynomial.ToLaTeX() + "=0", includeComplex);
    }

    [Fact]
    public void Factorization_GivesFactoredFormAndRoots()
    {
        var (factored, roots, _) = Factor("x^(2)-5x+6=0");
        Assert.Equal(@"\left(x-2\right)\left(x-3\right)=0", factored);
        Assert.Equal(@"x=2,\;3", roots);
    }

    [Fact]
    public void Factorization_AfterRearrangingOrClearingFractions_AndWhenNotFactorable()
    {
        var (factored, roots, steps) = Factor("2x^(2)=8");
        Assert.Equal("2x^{2}-8=0", steps[0].Latex);
        Assert.Equal(@"2\left(x-2\right)\left(x+2\right)=0", factored);
        // roots[2..] drops "x=", and the two roots are sorted because their order is not fixed
        // here.
        Assert.Equal(new[] { "-2", "2" }, roots[2..].Split(@",\;").Order());

        (factored, roots, steps) = Factor("((1)/(2))x^(2)+x-4=0");
        // The first step keeps the typed equation with a note on multiplying both sides by the
        // denominator lcm 2, giving x^2+2x-8 = (x-2)(x+4).
        Assert.Equal((@"\frac{1}{2}x^{2}+x-4=0", "분모의 최소공배수 2을 양변에 곱하면"), (steps[0].Latex, steps[0].Note));
        Assert.Equal("x^{2}+2x-8=0", steps[^1].Latex);
        Assert.Equal(@"x=2,\;-4", roots);

        (factored, _, _) = Factor("x^(2)-2=0");
        // x^2-2 has the irrational roots ±√2 and is expected not to factor.
        Assert.Null(factored);
    }

    [Fact]
    public void QuadraticFormula_ListsTwoRationalRoots()
    {
        var result = Formula("x^(2)-5x+6=0");
        // The formula path lists 3 before 2, the reverse of the factoring path.
        Assert.Equal(@"x=3,\;2", result.RootsLatex);
        Assert.Equal(@"\therefore x=3,\;2", result.Steps[^1].Latex);
        Assert.Null(result.Message);
    }

    [Fact]
    public void QuadraticFormula_EvenAndOddB()
    {
        // b = -2 is even, so b' = -1 is used: x = 1 ± √(1+1) = 1 ± √2.
        var even = Formula("x^(2)-2x-1=0");
        Assert.Equal(@"x=1 \pm \sqrt{2}", even.RootsLatex);
        Assert.Contains(even.Steps, s => s.Latex.StartsWith(@"a=1,\;b'=-1"));

        // b = 1 is odd, so the full formula gives (-1 ± √5)/2, written as two fractions.
        var odd = Formula("x^(2)+x-1=0");
        Assert.Equal(@"x=-\frac{1}{2} \pm \frac{\sqrt{5}}{2}", odd.RootsLatex);
        Assert.DoesNotContain(odd.Steps, s => s.Latex.Contains("b'"));
        Assert.Equal(@"a \pm b \pm c", LatexUtil.ConvertToPlusMinus("a+b-c"));
    }

    [Fact]
    public void QuadraticFormula_DoubleRootIsListedOnce()
    {
        // The discriminant 16-16 is 0, so 2 is listed once.
        var result = Formula("x^(2)-4x+4=0");
        Assert.Equal("x=2", result.RootsLatex);
        Assert.Equal("서로 같은 두 실근(중근)", result.Steps[^1].Note);
    }

    [Fact]
    public void QuadraticFormula_ComplexRootsOnlyWhenAsked()
    {
        // The discriminant 4-20 is negative; without includeComplex there are no roots or steps,
        // only a message naming the option.
        var real = Formula("x^(2)+2x+5=0");
        Assert.Null(real.RootsLatex);
        Assert.Empty(real.Steps);
        Assert.Contains("'허근 포함'", real.Message);

        var complex = Formula("x^(2)+2x+5=0", includeComplex: true);
        // (-2 ± √-16)/2 = -1 ± 2i, with the real part written in brackets.
        Assert.Equal(@"x=\left(-1\right)\pm 2i", complex.RootsLatex);
        Assert.Equal(@"\therefore x=\left(-1\right)\pm 2i", complex.Steps[^1].Latex);
        Assert.Equal(@"x=-\frac{1}{2} \pm \frac{\sqrt{3}}{2}i", Formula("x^(2)+x+1=0", true).RootsLatex);
    }

    [Fact]
    public void CompleteSquare_SolvesWithStepsBehindTheLock()
    {
        // x^2+6x+5 becomes (x+3)^2 = 9-5 = 4, so x+3 = ±2 and x = -5 or -1.
        var result = CompleteSquare("x^(2)+6x+5=0");
        Assert.Equal(@"x=-5,\;-1", result.RootsLatex);
        Assert.Contains(result.Steps, s => s.Latex == @"\left(x+3\right)^{2}=4");

        var complex = CompleteSquare("x^(2)+2x+5=0", includeComplex: true);
        // Only the ending is checked; on this path -1 is written without brackets.
        Assert.EndsWith(@"x=-1 \pm 2i", complex.RootsLatex);

        var real = CompleteSquare("x^(2)+2x+5=0");
        Assert.Null(real.RootsLatex);
        Assert.NotNull(real.Message);
    }

    [Fact]
    public void Parse_ReportsInputMistakes()
    {
        Assert.Equal("등호의 양쪽에 식을 모두 입력해 주세요.", Assert.Throws<FormatException>(() => QuadraticEquationInputInterpreter.Parse("x^(2)=")).Message);
        Assert.Equal("등호는 한 개만 입력해 주세요.", Assert.Throws<FormatException>(() => QuadraticEquationInputInterpreter.Parse("x^(2)=1=0")).Message);
        // A second variable and a degree-1 equation throw NotSupportedException rather than
        // FormatException.
        Assert.Contains("미지수는 한 개만", Assert.Throws<NotSupportedException>(() => QuadraticEquationInputInterpreter.Parse("x^(2)+y=0")).Message);
        Assert.Contains("이차방정식이 아닙니다", Assert.Throws<NotSupportedException>(() => QuadraticEquationInputInterpreter.Parse("x=1")).Message);
    }

    [Fact]
    public void Parse_StepsAndStandardForm()
    {
        // Input already in standard form with leading coefficient 1 records no steps.
        Assert.Empty(QuadraticEquationInputInterpreter.Parse("x^(2)-5x+6=0").Steps);

        // A negative leading coefficient is made positive by multiplying by -1.
        var negative = QuadraticEquationInputInterpreter.Parse("-x^(2)+1=0");
        Assert.Equal("x^{2}-1", negative.StandardPolynomial.ToLaTeX());
        Assert.Contains("−1을 곱하여", negative.Steps[0].Note);
        Assert.Equal("x^{2}-1=0", negative.Steps[^1].Latex);

        // The denominators 2 and 3 give lcm 6, so the equation becomes 3x^2+2x=6, and then 6 moves
        // across.
        var fractions = QuadraticEquationInputInterpreter.Parse("((x^(2))/(2))+((x)/(3))=1");
        Assert.Equal(6, (int)fractions.DenominatorLcm);
        Assert.Equal(new[] { "3x^{2}+2x=6", "3x^{2}+2x-6=0" }, fractions.Steps.Skip(1).Select(s => s.Latex));
    }
}
