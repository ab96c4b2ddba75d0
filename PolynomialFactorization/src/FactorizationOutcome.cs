/*
 * Bundles what a factorization run reports: the original expression, the solution lines, the
 * factor product or null, a substitution flag, method names and a strategy label. Original and
 * lines are required, while null methods or strategy become empty.
 */
using Polynomial;

namespace PolynomialFactorization;

public sealed class FactorizationOutcome
{
    public OriginalExpression Original { get; }

    public IReadOnlyList<SolutionLine> Lines { get; }

    public FactorProduct? Result { get; }

    public bool UsedSubstitution { get; }

    public IReadOnlyList<string> Methods { get; }

    public string Strategy { get; }

    /// <summary>
    /// Null is not factored, and neither is a result holding a single polynomial factor with
    /// exponent 1. A single monomial factor still counts as factored.
    /// </summary>
    public bool IsFactored =>
        Result is not null &&
        !(Result.Factors.Count == 1 &&
          Result.Factors[0].IsPolynomial &&
          Result.Factors[0].Exponent == 1);

    public FactorizationOutcome(
        OriginalExpression original,
        IReadOnlyList<SolutionLine> lines,
        FactorProduct? result,
        bool usedSubstitution,
        IReadOnlyList<string> methods,
        string strategy)
    {
        Original = original
            ?? throw new ArgumentNullException(nameof(original));

        Lines = lines
            ?? throw new ArgumentNullException(nameof(lines));

        Result = result;

        UsedSubstitution = usedSubstitution;

        Methods = methods ?? Array.Empty<string>();

        Strategy = strategy ?? string.Empty;
    }
}
