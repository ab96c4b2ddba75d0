/*
 * Pairs a polynomial with a factor product and renders them as the equation original = product.
 */
using Polynomial;
using System;
using System.Collections.Generic;
namespace PolynomialFactorization;

public sealed class FactorizationResult
{
    public MultiVariablePolynomial Original { get; }

    public FactorProduct Product { get; }

    /// <summary>
    /// True for two or more entries, or for one entry raised above the first power such as (x+1)^2.
    /// Because FactorProduct merges equal bases, x·x is stored as a single x^2 entry and still
    /// counts.
    /// </summary>
    public bool HasMultipleFactors =>
        Product.Factors.Count > 1 ||
        (Product.Factors.Count == 1 && Product.Factors[0].Exponent > 1);

    public FactorizationResult(
        MultiVariablePolynomial original,
        FactorProduct product)
    {
        Original =
            original ?? throw new ArgumentNullException(nameof(original));

        Product =
            product ?? throw new ArgumentNullException(nameof(product));
    }

    public FactorizationResult(
        MultiVariablePolynomial original,
        IEnumerable<AlgebraicFactor> factors)
        : this(original, new FactorProduct(factors))
    {
    }
    public string ToLaTeX()
        => Product.ToLaTeX();



    /// <summary>
    /// Joins the two LaTeX strings with an = sign and no spacing; ToString and ToCanvas both use
    /// this form.
    /// </summary>
    public string ToEquationLaTeX() => Original.ToLaTeX() + "=" + Product.ToLaTeX();

    public override string ToString()=>ToEquationLaTeX();

    public System.Windows.Controls.Canvas ToCanvas(double fontSize = 24, double padding = 4) => NumberSystem.LaTexRenderer.Render(this.ToEquationLaTeX(), fontSize, padding);
}
