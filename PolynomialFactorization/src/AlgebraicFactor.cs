/*
 * Represents one factor of a factored expression: a base, either a single monomial or a
 * polynomial, raised to a positive integer exponent. Both constructors fix the base and check the
 * exponent, and only AddExponent changes it afterwards. Equality and hashing turn either kind of
 * base into a polynomial and compare its terms without regard to order. LaTeX rendering adds
 * parentheses only when the base is not a single atomic term.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using NumberSystem;
using Polynomial;

namespace PolynomialFactorization
{
    /// <summary>
    /// 유리수 계수 다항식에 대한 이 계산기의 결과 표현식용 인수 계약.
    ///
    /// 저장된 밑은 하나여야 합니다.
    /// </summary>
    public sealed class AlgebraicFactor : IEquatable<AlgebraicFactor>
    {
        /// <summary>
        /// Each constructor sets exactly one of these two bases and leaves the other null, which
        /// SingleTerm and ToPolynomialBase rely on.
        /// </summary>
        public Monomial MonomialBase { get; }
        public MultiVariablePolynomial PolynomialBase { get; }
        public int Exponent { get; private set; }

        public bool IsMonomial => MonomialBase is not null;
        public bool IsPolynomial => PolynomialBase is not null;

        public AlgebraicFactor(Monomial monomial, int exponent = 1)
        {
            MonomialBase = monomial ?? throw new ArgumentNullException(nameof(monomial));
            ValidateExponent(exponent);
            Exponent = exponent;
        }

        public AlgebraicFactor(MultiVariablePolynomial polynomial, int exponent = 1)
        {
            PolynomialBase = polynomial ?? throw new ArgumentNullException(nameof(polynomial));
            ValidateExponent(exponent);
            Exponent = exponent;
        }

        private static void ValidateExponent(int exponent)
        {
            if (exponent < 1)
                throw new ArgumentOutOfRangeException(nameof(exponent), "인수의 지수는 1 이상이어야 합니다.");
        }

        /// <summary>
        /// Both sides are first turned into polynomials, so a monomial base and a one-term
        /// polynomial base holding an equal term count as the same base.
        /// </summary>
        public bool HasSameBase(AlgebraicFactor other)
        {
            if (other is null)
                return false;

            var left = ToPolynomialBase();
            var right = other.ToPolynomialBase();
            return PolynomialEquivalent(left, right);
        }

        public void AddExponent(int amount)
        {
            if (amount < 1)
                throw new ArgumentOutOfRangeException(nameof(amount), "더할 지수는 1 이상이어야 합니다.");

            // The checked block makes an overflowing sum throw OverflowException instead of
            // wrapping to a negative exponent.
            checked
            {
                Exponent += amount;
            }
        }

        public string BaseToLaTeX()
        {
            var single = SingleTerm();
            // A base with two or more terms is always wrapped in parentheses, and an empty
            // polynomial prints as "0".
            if (single is null)
                return PolynomialBase.Terms.Count == 0 ? "0" : "\\left(" + PolynomialBase.ToLaTeX() + "\\right)";

            // A bare -1 monomial base with exponent 1 renders as a sign only, so it prefixes
            // whatever follows; products put it first. A -1 polynomial base is an input left
            // unfactored and stays -1. With a higher exponent, ToLaTeX writes "-1" instead.
            if (MonomialBase is not null && IsMinusOneConstant(single))
                return "-";

            return single.ToLaTeX();
        }

        public string ToLaTeX()
        {
            if (Exponent == 1)
                return BaseToLaTeX();

            var single = SingleTerm();
            string baseLaTeX;
            if (single is null)
            {
                baseLaTeX = BaseToLaTeX();
            }
            else
            {
                string text = IsMinusOneConstant(single) ? "-1" : single.ToLaTeX();
                // For example, base x with exponent 3 gives x^{3}, while a base of -2 or x^2 is
                // wrapped in parentheses before ^{3} is added.
                baseLaTeX = IsAtomic(single) ? text : "\\left(" + text + "\\right)";
            }

            return baseLaTeX + "^{" + Exponent.ToString(CultureInfo.InvariantCulture) + "}";
        }

        private Monomial? SingleTerm()
        {
            if (MonomialBase is not null)
                return MonomialBase;

            // The null-forgiving operator holds because a null MonomialBase means the constructor
            // set PolynomialBase.
            return PolynomialBase!.Terms.Count == 1 ? PolynomialBase.Terms[0] : null;
        }

        private static bool IsMinusOneConstant(Monomial term)
        {
            return term.IsConstant && term.Coefficient == -Rational.One;
        }

        /// <summary>
        /// Atomic means a non-negative integer constant, or a single variable to the first power
        /// with coefficient one. So 3 and x are atomic, but -2, 1/2, 2x and x^2 are not.
        /// </summary>
        private static bool IsAtomic(Monomial term)
        {
            if (term.IsConstant)
                return term.Coefficient.Denominator == System.Numerics.BigInteger.One && term.Coefficient.Numerator.Sign >= 0;

            return term.Coefficient.IsOne && term.Powers.Count == 1 && term.Degree == 1;
        }

        public override string ToString()
        {
            return ToLaTeX();
        }

        public bool Equals(AlgebraicFactor? other)
        {
            return other is not null && Exponent == other.Exponent && HasSameBase(other);
        }

        public override bool Equals(object? obj)
        {
            return Equals(obj as AlgebraicFactor);
        }

        public override int GetHashCode()
        {
            var polynomial = ToPolynomialBase();

            int termHash = 0;
            // XOR ignores term order, in line with PolynomialEquivalent, so x+1 and 1+x hash the
            // same.
            foreach (var term in polynomial.Terms)
                termHash ^= term.GetHashCode();

            unchecked
            {
                int hash = 17;
                hash = hash * 31 + polynomial.Terms.Count;
                hash = hash * 31 + termHash;
                hash = hash * 31 + Exponent;
                return hash;
            }
        }

        /// <summary>
        /// Returns a new polynomial on every call, so callers never share or change the stored
        /// base.
        /// </summary>
        internal MultiVariablePolynomial ToPolynomialBase()
        {
            if (PolynomialBase is not null)
                return new MultiVariablePolynomial(PolynomialBase.Terms);

            return new MultiVariablePolynomial(MonomialBase!);
        }

        internal static bool PolynomialEquivalent(MultiVariablePolynomial left, MultiVariablePolynomial right)
        {
            if (ReferenceEquals(left, right))
                return true;

            if (left is null || right is null)
                return false;
            if (left.Terms.Count != right.Terms.Count)
                return false;

            // Each left term removes one equal entry from this copy, so repeated terms must match
            // in number as well, not just be present.
            var unmatched = new List<Monomial>(right.Terms);
            foreach (var term in left.Terms)
            {
                int index = unmatched.FindIndex(candidate => term.Equals(candidate));
                if (index < 0)
                    return false;

                unmatched.RemoveAt(index);
            }

            return true;
        }
    }
}
