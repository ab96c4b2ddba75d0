/*
 * Keeps a product of algebraic factors as a list where factors equal to one are dropped and
 * factors with the same base share one entry, so an empty list means the product 1. Add is the
 * single entry point: both constructors and Multiply send every factor through it, and it stores a
 * new AlgebraicFactor rather than the caller's object. ExpandProduct multiplies the list back into
 * one polynomial, and ToLaTeX and ToCanvas render it.
 */
using NumberSystem;
using Polynomial;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
namespace PolynomialFactorization;

public sealed class FactorProduct
{
    private readonly List<AlgebraicFactor> _factors = new();

    /// <summary>
    /// A read-only wrapper over the live list, so it reflects later Add calls but cannot be changed
    /// through it.
    /// </summary>
    public IReadOnlyList<AlgebraicFactor> Factors => _factors.AsReadOnly();

    /// <summary>
    /// An empty list means 1, and since Add drops factors equal to one, a product built only from
    /// ones is empty too.
    /// </summary>
    public bool IsOne => _factors.Count == 0;

    public FactorProduct()
    {
    }

    public FactorProduct(IEnumerable<AlgebraicFactor> factors)
    {
        if (factors == null)
            throw new ArgumentNullException(nameof(factors));

        foreach (AlgebraicFactor factor in factors)
            Add(factor);
    }

    public FactorProduct(params AlgebraicFactor[] factors)
        : this((IEnumerable<AlgebraicFactor>)factors)
    {
    }

    public void Add(AlgebraicFactor factor)
    {
        if (factor == null)
            throw new ArgumentNullException(nameof(factor));

        //  Remove factors equal to one.
        if (IsOneFactor(factor))
            return;

        //  Merge equal visible factors.
        for (int i = 0; i < _factors.Count; i++)
        {
            // The first entry with the same base takes the incoming exponent through AddExponent
            // and no new entry is added.
            if (_factors[i].HasSameBase(factor))
            {
                _factors[i].AddExponent(factor.Exponent);
                return;
            }
        }

        //  Add a stable copy of the factor. A bare -1 goes first, since it renders as a sign
        //  that prefixes the factors after it.
        int index = factor.ToLaTeX() == "-" ? 0 : _factors.Count;
        // The stored copy is rebuilt from whichever base the factor holds, so a later AddExponent
        // on the stored entry leaves the caller's object untouched.
        if (factor.IsMonomial)
        {
            _factors.Insert(index,
                new AlgebraicFactor(
                    factor.MonomialBase,
                    factor.Exponent));
        }
        else
        {
            _factors.Insert(index,
                new AlgebraicFactor(
                    factor.PolynomialBase,
                    factor.Exponent));
        }
    }

    /// <summary>
    /// A monomial counts as one through its own IsOne. A polynomial counts only when it has exactly
    /// one term and that term is one; a null polynomial base is not treated as one.
    /// </summary>
    private static bool IsOneFactor(AlgebraicFactor factor)
    {
        if (factor.IsMonomial)
            return factor.MonomialBase.IsOne;

        MultiVariablePolynomial polynomial =
            factor.PolynomialBase;

        return polynomial is not null &&
               polynomial.Terms.Count == 1 &&
               polynomial.Terms[0].IsOne;
    }

    public FactorProduct Multiply(FactorProduct other)
    {
        if (other == null)
            throw new ArgumentNullException(nameof(other));

        // Building from this list sends each factor through Add, which copies it, so merging the
        // other product's factors leaves this product unchanged.
        FactorProduct result =
            new FactorProduct(_factors);

        foreach (AlgebraicFactor factor in other._factors)
            result.Add(factor);

        return result;
    }

    public static MultiVariablePolynomial ExpandProduct(
        FactorProduct product)
    {
        // Starts from the constant polynomial 1, which is also the result for an empty product.
        MultiVariablePolynomial result =
            new MultiVariablePolynomial(new Monomial(Rational.One));

        foreach (AlgebraicFactor factor in product.Factors)
        {
            MultiVariablePolynomial baseValue =
                factor.IsMonomial
                    ? new MultiVariablePolynomial(factor.MonomialBase)
                    : factor.PolynomialBase;

            // The base is multiplied in Exponent times, so (x+1)^3 costs three multiplications and
            // an exponent of 0 or less adds nothing.
            for (int i = 0; i < factor.Exponent; i++)
                result = MultiVariablePolynomial.Multiply(result, baseValue);
        }
        return result;
    }

    public string ToLaTeX()
    {
        // An empty product renders as 1; otherwise each factor's LaTeX is joined with no
        // separator.
        if (_factors.Count == 0)
            return "1";

        return string.Concat(
            _factors.Select(f => f.ToLaTeX()));
    }

    public override string ToString()
        => ToLaTeX();
    /// <summary>
    /// Renders the same string that ToLaTeX returns.
    /// </summary>
    public System.Windows.Controls.Canvas ToCanvas(double fontSize = 24, double padding = 4) => NumberSystem.LaTexRenderer.Render(this.ToLaTeX(), fontSize, padding);
}
