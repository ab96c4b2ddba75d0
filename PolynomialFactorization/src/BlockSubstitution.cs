/*
 * Immutable holders that pair a placeholder symbol with a polynomial and carry polynomials and
 * factor products from one step to the next. Each class sets its getter-only properties once, in
 * its constructor. Only SubstitutionBlock rejects null arguments; the three result classes store
 * whatever they are given, including null.
 */
using Polynomial;

namespace PolynomialFactorization;

//Represents a block replaced by a symbolic placeholder.
public sealed class SubstitutionBlock
{
    public Symbolics Placeholder { get; }

    public MultiVariablePolynomial Inner { get; }

    public SubstitutionBlock(
        Symbolics placeholder,
        MultiVariablePolynomial inner)
    {
        // A null placeholder or inner polynomial throws before either property is set, so a
        // constructed block never holds null.
        Placeholder =
            placeholder
            ?? throw new ArgumentNullException(nameof(placeholder));

        Inner =
            inner
            ?? throw new ArgumentNullException(nameof(inner));
    }
}

public sealed class BlockSubstitutionResult
{
    public Symbolics Placeholder { get; }

    public MultiVariablePolynomial Inner { get; }

    public MultiVariablePolynomial Outer { get; }

    public FactorProduct OuterFactors { get; }

    public FactorProduct Result { get; }

    public BlockSubstitutionResult(
        Symbolics placeholder,
        MultiVariablePolynomial inner,
        MultiVariablePolynomial outer,
        FactorProduct outerFactors,
        FactorProduct result)
    {
        // Unlike SubstitutionBlock there are no null checks here, so any of these properties may
        // read as null if a caller passed null.
        Placeholder = placeholder;
        Inner = inner;
        Outer = outer;
        OuterFactors = outerFactors;
        Result = result;
    }
}

public sealed class MultiBlockSubstitutionResult
{
    public IReadOnlyList<SubstitutionBlock> Blocks { get; }

    public MultiVariablePolynomial Outer { get; }

    public FactorProduct OuterFactors { get; }

    public FactorProduct Result { get; }

    public MultiBlockSubstitutionResult(
        IReadOnlyList<SubstitutionBlock> blocks,
        MultiVariablePolynomial outer,
        FactorProduct outerFactors,
        FactorProduct result)
    {
        // The list reference is stored as given, so changes a caller later makes through a mutable
        // list behind it are visible here.
        Blocks = blocks;
        Outer = outer;
        OuterFactors = outerFactors;
        Result = result;
    }
}

public sealed class PartialBlockRewriteResult
{
    public MultiVariablePolynomial Plain { get; }

    public FactorProduct PlainFactors { get; }

    public MultiVariablePolynomial Rewritten { get; }

    public PartialBlockRewriteResult(
        MultiVariablePolynomial plain,
        FactorProduct plainFactors,
        MultiVariablePolynomial rewritten)
    {
        Plain = plain;
        PlainFactors = plainFactors;
        Rewritten = rewritten;
    }
}
