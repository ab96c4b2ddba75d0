/*
 * Computes the greatest common divisor, least common multiple and exact roots of monomials. Each
 * combines a coefficient from the Rational helpers with a per-variable exponent rule: minimum for
 * GCD, maximum for LCM, exact division for roots. Each builds a new Monomial from that coefficient
 * and adds variables one by one. The sequence overloads fold the pairwise versions from left to
 * right.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NumberSystem;

namespace Polynomial;

public static class MonomialTools
{
    public static Monomial GCD(Monomial a, Monomial b)
    {
        if (a is null) throw new ArgumentNullException(nameof(a));
        if (b is null) throw new ArgumentNullException(nameof(b));

        // A zero operand yields the other operand's absolute value, so GCD(0, -3x) is 3x.
        if (a.IsZero) return b.Abs();
        if (b.IsZero) return a.Abs();

        var c = Rational.RationalGCD(a.Coefficient, b.Coefficient);
        var result = new Monomial(c);

        // Only variables present in both keep a factor, at the smaller exponent. For 6x^2y and
        // 4xy^3 the variable part is xy.
        foreach (var kv in a.Powers)
        {
            if (b.Powers.TryGetValue(kv.Key, out var otherExp))
            {
                var e = Math.Min(kv.Value, otherExp);
                if (e > 0)
                {
                    result.AddVariable(a.Variables[kv.Key], e);
                }
            }
        }

        return result;
    }

    public static Monomial GCD(IEnumerable<Monomial> monomials)
    {
        if (monomials is null) throw new ArgumentNullException(nameof(monomials));

        // Nulls and zeros are dropped before folding, and if none remain the result is the zero
        // monomial.
        var list = monomials.Where(x => x is not null && !x.IsZero).ToList();
        if (list.Count == 0) return new Monomial(Rational.Zero);

        // Abs makes a one-element input return a non-negative coefficient.
        var acc = list[0].Abs();
        for (var i = 1; i < list.Count; i++)
        {
            acc = GCD(acc, list[i]);
        }
        return acc;
    }
    public static Monomial LCM(Monomial a, Monomial b)
    {
        if (a is null) throw new ArgumentNullException(nameof(a));
        if (b is null) throw new ArgumentNullException(nameof(b));

        if (a.IsZero || b.IsZero)
            return new Monomial(Rational.Zero);

        var c = Rational.RationalLCM(a.Coefficient, b.Coefficient);
        var result = new Monomial(c);

        // The union of variable keys is sorted, so variables are added in a fixed key order.
        var allVars = a.Powers.Keys.Union(b.Powers.Keys).OrderBy(x => x);

        foreach (var v in allVars)
        {
            var e1 = a.Powers.TryGetValue(v, out var p1) ? p1 : 0;
            var e2 = b.Powers.TryGetValue(v, out var p2) ? p2 : 0;

            // A variable missing from one side counts as exponent 0. For x^2 and xy^3 the variable
            // part is x^2y^3.
            var e = Math.Max(e1, e2);
            if (e > 0)
            {
                // The symbol comes from a when a has the variable, otherwise from b.
                var sym = a.Variables.TryGetValue(v, out var s) ? s : b.Variables[v];
                result.AddVariable(sym, e);
            }
        }

        return result;
    }


    public static Monomial LCM(params Monomial[] monomials)
    {
        if (monomials is null || monomials.Length == 0)
            throw new ArgumentException("최소 하나의 Monomial이 필요합니다.");

        // A single argument is returned as is, without Abs, and a null element throws in the
        // pairwise LCM.
        Monomial acc = monomials[0];
        for (int i = 1; i < monomials.Length; i++)
        {
            acc = LCM(acc, monomials[i]);
        }

        return acc;
    }

    public static bool TrySquareRoot(Monomial monomial, out Monomial? result)
    {
        result = null;
        if (monomial is null || monomial.IsZero)
            return false;

        var c = monomial.Coefficient;
        if (!Rational.TryRationalSquareRoot(c, out var cRoot))
            return false;

        // Result is assigned before the exponents are checked, so a false return can still leave
        // it non-null.
        result = new Monomial(cRoot);

        foreach (var kv in monomial.Powers)
        {
            var e = kv.Value;
            // Every exponent must be even and non-negative; x^4y^2 gives x^2y.
            if (e < 0 || (e % 2) != 0)
                return false;

            var sym = monomial.Variables[kv.Key];
            var newExp = e / 2;
            if (newExp > 0)
            {
                result.AddVariable(sym, newExp);
            }
        }

        return true;
    }

    public static bool TryNthRoot(Monomial monomial, int n, out Monomial? result)
    {
        result = null;
        // A null or zero monomial returns false before n is validated.
        if (monomial is null || monomial.IsZero)
            return false;
        if (n <= 0)
            throw new ArgumentException("n은 양의 정수여야 합니다.", nameof(n));

        var c = monomial.Coefficient;
        if (!Rational.TryRationalNthRoot(c, n, out var cRoot))
            return false;

        result = new Monomial(cRoot);

        foreach (var kv in monomial.Powers)
        {
            var e = kv.Value;
            // Each exponent must be divisible by n; for n = 3, x^6 gives x^2.
            if (e < 0 || (e % n) != 0)
                return false;

            var sym = monomial.Variables[kv.Key];
            var newExp = e / n;
            if (newExp > 0)
            {
                result.AddVariable(sym, newExp);
            }
        }
        return true;
    }

    internal static Monomial Scale(Monomial m, Rational c)
        => m.WithCoefficient(m.Coefficient * c);

    internal static bool IsNegative(Monomial m)
        => m.Coefficient < Rational.Zero;

    /// <summary>
    /// Negate is applied only when the coefficient is below zero; otherwise the same instance is
    /// returned.
    /// </summary>
    internal static Monomial Positive(Monomial m)
        => m.Coefficient < Rational.Zero ? m.Negate() : m;
}
