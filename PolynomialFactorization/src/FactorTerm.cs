/*
 * Pairs a rational coefficient with a factor product, and a missing product becomes an empty one,
 * meaning 1. ToLaTeX hides a coefficient of 1 and writes -1 as a bare minus sign. Multiply
 * multiplies the coefficients and merges the products through FactorProduct.Multiply.
 */
using System;
using NumberSystem;
using Polynomial;

namespace PolynomialFactorization;

public sealed class FactorTerm
{
    public Rational Coefficient { get; }

    public FactorProduct Product { get; }

    public FactorTerm(
        Rational coefficient,
        FactorProduct? product = null)
    {
        Coefficient =
            coefficient ??
            throw new ArgumentNullException(nameof(coefficient));

        Product =
            product ??
            new FactorProduct();
    }

    public string ToLaTeX()
    {
        // Zero is checked first, so a zero coefficient prints 0 whatever the product holds.
        if (Coefficient.IsZero)
            return "0";

        string productText =
            Product.ToLaTeX();

        // With an empty product only the coefficient is printed, so 1 and -1 still appear as
        // numbers here.
        if (Product.IsOne)
            return Coefficient.ToLaTeX();

        if (Coefficient == Rational.One)
            return productText;

        if (Coefficient == -Rational.One)
            return "-" + productText;

        return Coefficient.ToLaTeX() + productText;
    }

    public FactorTerm Multiply(FactorTerm other)
    {
        if (other == null)
            throw new ArgumentNullException(nameof(other));

        return new FactorTerm(
            Coefficient * other.Coefficient,
            Product.Multiply(other.Product));
    }

    public override string ToString()
        => ToLaTeX();
}
