/*
 * Factors a polynomial in one variable over the rationals. The multivariable overload checks for
 * exactly one variable of degree at least two, converts the polynomial and hands it to the
 * one-variable overload. That overload makes the polynomial monic and divides out a linear factor
 * for each rational root, keeping what remains as one more factor. It makes each factor primitive,
 * gathers their constants into one overall constant, and returns a FactorProduct only if expanding
 * it gives back the input. With no rational root, degree-four inputs fall back to a search for two
 * monic quadratics with rational coefficients.
 */
using Polynomial;
using NumberSystem;
using System;
using System.Collections.Generic;

namespace PolynomialFactorization;

public static class OneVariableFactorization
{
    /// <summary>
    /// Returns false rather than throwing when the input has no single variable, has degree below
    /// two or cannot be converted, and result stays null in each of these cases.
    /// </summary>
    public static bool TryFactor(
    MultiVariablePolynomial polynomial,
    out FactorProduct? result)
    {
        if (polynomial == null)
            throw new ArgumentNullException(nameof(polynomial));

        // Set before the early returns so that every false path leaves result null.
        result = null;

        //  Must contain exactly one symbolic variable.
        if (!PolynomialTools.TryGetSingleVariable(
            polynomial,
            out Symbolics variable,
            out int degree))
        {
            return false;
        }

        //  Must have plain degree at least two.
        if (degree < 2)
            return false;

        //  Convert to OneVariablePolynomial.
        OneVariablePolynomial oneVariable;

        if (!PolynomialTools.TryToOneVariable(
            polynomial,
            variable,
            out oneVariable))
        {
            return false;
        }

        //  Reuse the OneVariablePolynomial factorization engine.
        return TryFactor(oneVariable, out result);
    }
    public static bool TryFactor(
        OneVariablePolynomial polynomial,
        out FactorProduct? result)
    {
        if (polynomial == null)
            throw new ArgumentNullException(nameof(polynomial));

        result = null;

        // Constants and linear polynomials return false with result still null.
        if (polynomial.Degree < 2)
            return false;
        try
        {
            string variable = polynomial.Variable;

            //  ------------------------------------------------------------
            //  1. Extract leading coefficient.
            //  ------------------------------------------------------------
            Rational overallConstant =
                polynomial.LeadingCoefficient;

            // Dividing by the leading coefficient makes the polynomial monic; for example 2x^2 - 2
            // becomes x^2 - 1 with overallConstant 2. A polynomial of degree two or more has a
            // nonzero leading coefficient, so the division is defined.
            OneVariablePolynomial monic =
                polynomial / overallConstant;

            //  ------------------------------------------------------------
            //  2. Find all rational roots.
            //  ------------------------------------------------------------
            IReadOnlyList<(Rational root, int multiplicity)> roots =
                monic.FindAllRationalRoots();
            if (roots.Count == 0)
            {
                //Try quartic factorization
                if (polynomial.Degree==4)
                {
                    Console.WriteLine("here");
                    if (TryFactorIntoQuadratics(monic, out var quad1, out var quad2))
                    {
                        //Add both quadratics as factors
                        FactorProduct product = new FactorProduct();
                        // A leading coefficient of exactly 1 is left out; any other value becomes
                        // a monomial factor ahead of the two quadratics.
                        if (!overallConstant.Equals(Rational.One))
                        {
                            product.Add(
                                new AlgebraicFactor(
                                    new Monomial(overallConstant), 1)
                                );
                        }
                        product.Add(
                            new AlgebraicFactor(
                                PolynomialTools.ToMultiVariablePolynomial(quad1, variable), 1)
                            );
                        product.Add(
                            new AlgebraicFactor(
                                PolynomialTools.ToMultiVariablePolynomial(quad2, variable), 1)
                            );
                        result = product;
                        return true;
                    }
                }
                // With no rational root and no quadratic split, or with a degree other than four,
                // the polynomial is reported as not factored.
                return false;
            }

            //  ------------------------------------------------------------
            //  3. Repeatedly divide by (x - rootᵢ).
            //  ------------------------------------------------------------
            List<(OneVariablePolynomial p, int m)> factorList =
                new List<(OneVariablePolynomial, int)>();

            OneVariablePolynomial quotient = monic;

            foreach ((Rational root, int multiplicity) in roots)
            {
                // Roots reported with multiplicity zero or less are ignored.
                if (multiplicity <= 0)
                    continue;

                OneVariablePolynomial linear =
                    PolynomialBuilder.Linear(root);

                int factorMultiplicity = 0;

                // Division repeats up to the reported multiplicity but stops at the first nonzero
                // remainder, so factorMultiplicity counts only exact divisions. A root reported
                // with multiplicity 3 that divides exactly only twice gets 2.
                for (int i = 0; i < multiplicity; i++)
                {
                    (OneVariablePolynomial div,
                     OneVariablePolynomial rem)
                        = OneVariablePolynomial.Divide(
                            quotient,
                            linear);

                    if (!rem.IsZero)
                        break;

                    // The quotient carries over between roots, so each later root is divided out
                    // of what the earlier ones left.
                    quotient = div;
                    factorMultiplicity++;
                }

                if (factorMultiplicity > 0)
                    factorList.Add((linear, factorMultiplicity));
            }

            // Roots were found but none divided exactly, so nothing is reported.
            if (factorList.Count == 0)
                return false;

            //  ------------------------------------------------------------
            //  4. Add remaining irreducible part.
            //  ------------------------------------------------------------

            if (quotient.Degree >= 1)
                factorList.Add(
                    (quotient, 1));

            //  ------------------------------------------------------------
            //  5. Primitify factors.
            //  Move denominators into the leading coefficient.
            //  ------------------------------------------------------------
            List<(OneVariablePolynomial p, int m)> primitiveFactors =
                new List<(OneVariablePolynomial, int)>();

            foreach ((OneVariablePolynomial factor, int multiplicity)
                     in factorList)
            {
                // MakePrimitive returns a primitive factor and a constant. The constant is
                // multiplied into overallConstant once per unit of multiplicity, because the
                // factor appears that many times in the product.
                OneVariablePolynomial primitive =
                    PolynomialTools.MakePrimitive(
                        factor,
                        out Rational factorConstant);

                for (int i = 0; i < multiplicity; i++)
                    overallConstant *= factorConstant;

                primitiveFactors.Add(
                    (primitive, multiplicity));
            }

            //  ------------------------------------------------------------
            //  6. Verify product.
            //  ------------------------------------------------------------
            OneVariablePolynomial expandedProduct =
                new OneVariablePolynomial(
                    new Rational[] { overallConstant });

            // Rebuilds the product from overallConstant and every primitive factor, each repeated
            // by its multiplicity. The result is compared with the original input, not the monic
            // form, and any mismatch makes the whole attempt return false.
            foreach ((OneVariablePolynomial factor, int multiplicity)
                     in primitiveFactors)
            {
                for (int i = 0; i < multiplicity; i++)
                {
                    expandedProduct =
                        OneVariablePolynomial.Multiply(
                            expandedProduct,
                            factor);
                }
            }

            if (!expandedProduct.Equals(polynomial))
                return false;

            //  ------------------------------------------------------------
            //  7. Create FactorProduct result.
            //  ------------------------------------------------------------
            FactorProduct factorProduct =
                new FactorProduct();

            // As in the quartic path, a constant of exactly 1 is left out of the product.
            if (!overallConstant.Equals(Rational.One))
            {
                factorProduct.Add(
                    new AlgebraicFactor(
                        new Monomial(overallConstant),
                        1));
            }
            foreach ((OneVariablePolynomial factor, int multiplicity)
         in primitiveFactors)
            {
                // Each factor is turned back into a multivariable polynomial under the original
                // variable name, with its multiplicity as the exponent. Add merges any factors
                // that come out with the same base.
                factorProduct.Add(
                    new AlgebraicFactor(
                        PolynomialTools.ToMultiVariablePolynomial(factor, variable),
                        multiplicity
                        )
                        );
            }

            result = factorProduct;

            return true;
        }
        catch (OverflowException)
        {
            // An OverflowException thrown in any step above ends the attempt with false instead of
            // propagating.
            result = null;
            return false;
        }
    }

    /// <summary>
    /// Looks for (x^2 + firstLinear·x + firstConstant)(x^2 + secondLinear·x + secondConstant). The
    /// x^4 coefficient of the product is always 1 and is never compared, so the input must be
    /// monic. For x^4 + 4, firstConstant = 2 gives x^2 + 2x + 2 and x^2 - 2x + 2.
    /// </summary>
    public static bool TryFactorIntoQuadratics(OneVariablePolynomial polynomial, out OneVariablePolynomial? quadratic1, out OneVariablePolynomial?  quadratic2)
    {
        // The outputs are cleared first so they hold null on every false return below.
        quadratic1 = null; 
        quadratic2 = null;
        if (polynomial == null)
            throw new ArgumentNullException(nameof(polynomial));

        // Only an exact degree of four is searched.
        if (polynomial.Degree != 4)
            return false;

        // a4 only supplies the candidate denominators through FindRationalCandidates.
        Rational a4 = polynomial[4];
        Rational a3 = polynomial[3];
        Rational a2 = polynomial[2];
        Rational a1 = polynomial[1];
        Rational a0 = polynomial[0];

        //Candidates for the constant term of the first quadratic
        List<Rational> constantCandidates =
            FindRationalCandidates(a0, a4);

        // The first candidate that gives a full match wins, so the order of the candidate list
        // decides which split is returned when several exist.
        foreach (Rational firstConstant in constantCandidates)
        {
            // Zero is skipped because secondConstant is a0 divided by it.
            if (firstConstant.IsZero)
                continue;

            // Forces the two constants to multiply to a0; for x^4 + 4 this is 4 / 2 = 2.
            Rational secondConstant = a0 / firstConstant;

            // firstLinear and secondLinear must sum to a3 and multiply to a2 - firstConstant -
            // secondConstant, so they are the roots of t^2 - a3·t + linearProduct. For x^4 + 4
            // this gives -4, a discriminant of 16, and the roots 2 and -2.
            Rational linearProduct =
                a2 - firstConstant - secondConstant;

            Rational discriminant = a3 * a3 -
                new Rational(4) * linearProduct;

            // A negative discriminant means the linear coefficients are not real, so this
            // candidate is abandoned.
            if (discriminant < Rational.Zero)
                continue;
            // The square root is used only when Radical.Sqrt returns a Rational; any other result
            // makes the as-cast yield null.
            Rational? sqrtDiscriminant = Radical.Sqrt(discriminant) as Rational;
            if (sqrtDiscriminant == null)
            {
                continue;   //  Not a rational square.
            }

            // These are the two roots of t^2 - a3·t + linearProduct; for x^4 + 4 they are (0 +
            // 4)/2 = 2 and (0 - 4)/2 = -2.
            Rational firstLinear = (a3 + sqrtDiscriminant) / new Rational(2);
            Rational secondLinear = (a3 - sqrtDiscriminant) / new Rational(2);

            // The x coefficient must equal firstLinear·secondConstant +
            // firstConstant·secondLinear, which decides which root goes to which quadratic, so
            // both orders are tried. For x^4 + 4, 2·2 + 2·(-2) = 0 = a1 matches on the first
            // order.
            if (firstLinear * secondConstant + firstConstant * secondLinear != a1)
            {
                firstLinear = (a3 - sqrtDiscriminant) / new Rational(2);
                secondLinear = (a3 + sqrtDiscriminant) / new Rational(2);

                if (firstLinear * secondConstant + firstConstant * secondLinear != a1)
                    continue;
            }

            // Coefficients run from the constant term upward, so {firstConstant, firstLinear, 1}
            // is x^2 + firstLinear·x + firstConstant.
            quadratic1 =
                new OneVariablePolynomial(
                    new Rational[]
                    {
                    firstConstant,
                    firstLinear,
                    Rational.One
                    });

            quadratic2 =
                new OneVariablePolynomial(
                    new Rational[]
                    {
                    secondConstant,
                    secondLinear,
                    Rational.One
                    });

            return true;
        }

        return false;
    }

    /// <summary>
    /// Builds p/q and its negation for every divisor p of the constant's numerator and every
    /// nonzero divisor q of the leading coefficient's numerator. The denominators of both inputs
    /// are not used, and equal values can appear more than once.
    /// </summary>
    private static List<Rational>
    FindRationalCandidates(Rational constant, Rational leading)
    {
        List<Rational> result =
            new List<Rational>();

        var pNumerators = Integer.GetDivisors(constant.Numerator);
        var qNumerators = Integer.GetDivisors(leading.Numerator);

        foreach (var p in pNumerators)
        { 
            foreach (var q in qNumerators)
            {
                // Skipping a zero divisor keeps every candidate's denominator nonzero.
                if (q.IsZero)
                    continue;

                Rational candidate = new Rational(p, q);

                result.Add(candidate);
                result.Add(candidate.Negate());
            }
        }

        return result;
    }
}
