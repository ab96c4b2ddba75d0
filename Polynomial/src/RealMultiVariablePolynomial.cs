/*
 * Stores a multivariate polynomial as a map from MonomialKey to a coefficient expression and
 * implements arithmetic, differentiation, substitution and output on it. Every change goes through
 * AddTerm, which simplifies the coefficient, merges it with an existing term of the same monomial
 * and drops results that are zero, so the map never holds a zero coefficient. Add, Subtract,
 * Multiply, Scale, Differentiate and the substitution methods each build a fresh instance and feed
 * terms into it through AddTerm, leaving their inputs unchanged. Coefficient arithmetic goes
 * through NumberSum, NumberProduct and Power, followed by Simplify, and output orders terms by
 * descending total degree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NumberSystem;

namespace Polynomial
{
    /// <summary>
    /// 여러 변수를 가진 다항식이다. 키는 변수와 지수의 조합(단항식)을 표현하고,
    /// 값은 해당 항의 계수를 표현한다.
    /// </summary>
    public sealed class RealMultiVariablePolynomial
    {
        /// <summary>
        /// Invariant: no stored coefficient has IsZero true; IsZero and TotalDegree rely on this.
        /// </summary>
        private readonly Dictionary<MonomialKey, INumberSystem> _terms = new Dictionary<MonomialKey, INumberSystem>();

        public IReadOnlyDictionary<MonomialKey, INumberSystem> Terms => _terms;

        public RealMultiVariablePolynomial() { }

        public RealMultiVariablePolynomial(INumberSystem constant)
        {
            AddTerm(new MonomialKey(), constant);
        }

        public RealMultiVariablePolynomial(MonomialKey key, INumberSystem coefficient)
        {
            AddTerm(key, coefficient);
        }

        /// <summary>
        /// Wraps both values in a NumberSum and simplifies, so the sum comes back as a single
        /// simplified coefficient.
        /// </summary>
        private static INumberSystem AddCoefficient(INumberSystem a, INumberSystem b)
        {
            NumberSum s = new NumberSum();
            s.Add(a);
            s.Add(b);
            return s.Simplify();
        }

        private static INumberSystem NegateCoefficient(INumberSystem value)
        {
            return value.Negate().Simplify();
        }

        private static INumberSystem SubtractCoefficient(INumberSystem a, INumberSystem b)
        {
            return AddCoefficient(a, NegateCoefficient(b));
        }

        private static INumberSystem MultiplyCoefficient(INumberSystem a, INumberSystem b)
        {
            return new NumberProduct(a, b).Simplify();
        }

        /// <summary>
        /// Turns an integer factor, such as an exponent from differentiation, into a Rational
        /// before multiplying.
        /// </summary>
        private static INumberSystem MultiplyByInteger(INumberSystem value, int multiplier)
        {
            return MultiplyCoefficient(value, new Rational(multiplier));
        }

        public void AddTerm(MonomialKey key, INumberSystem coefficient)
        {
            if (key == null) throw new ArgumentNullException(nameof(key));
            if (coefficient == null) throw new ArgumentNullException(nameof(coefficient));

            // Simplifying first means the zero check and the stored value both use the simplified
            // form.
            coefficient = coefficient.Simplify();
            if (coefficient.IsZero) return;

            // Like terms merge: adding 3 to an existing 2 under x*y stores 5, and adding -2 to 2
            // removes the key.
            if (_terms.TryGetValue(key, out INumberSystem existing))
            {
                INumberSystem combined = AddCoefficient(existing, coefficient);
                if (combined.IsZero) _terms.Remove(key);
                else _terms[key] = combined;
            }
            else
            {
                _terms.Add(key, coefficient);
            }
        }

        public INumberSystem GetCoefficient(MonomialKey key)
        {
            // A missing monomial reads as zero without adding an entry.
            return _terms.TryGetValue(key, out INumberSystem value) ? value : Rational.Zero;
        }

        public bool IsZero => _terms.Count == 0;

        /// <summary>
        /// Gives the largest total degree over all terms; the zero polynomial reports 0, the same
        /// as a nonzero constant.
        /// </summary>
        public int TotalDegree => _terms.Count == 0 ? 0 : _terms.Keys.Max(key => key.TotalDegree);

        public int Degree(string variable)
        {
            if (string.IsNullOrWhiteSpace(variable)) throw new ArgumentException(nameof(variable));
            // Gives the highest exponent of that variable in any term; a variable that appears
            // nowhere gives 0.
            return _terms.Count == 0 ? 0 : _terms.Keys.Max(key => key.GetExponent(variable));
        }

        /// <summary>
        /// Names are collected from every term, de-duplicated and sorted ordinally, and a new array
        /// is returned on each access.
        /// </summary>
        public IReadOnlyCollection<string> Variables =>
            _terms.Keys.SelectMany(key => key.Powers.Keys).Distinct(StringComparer.Ordinal).OrderBy(name => name, StringComparer.Ordinal).ToArray();

        public RealMultiVariablePolynomial Clone()
        {
            RealMultiVariablePolynomial result = new RealMultiVariablePolynomial();
            // Re-adding each term yields a separate dictionary, so later AddTerm calls on the
            // clone leave this instance unchanged.
            foreach (KeyValuePair<MonomialKey, INumberSystem> term in _terms)
                result.AddTerm(term.Key, term.Value);
            return result;
        }

        public static RealMultiVariablePolynomial Add(RealMultiVariablePolynomial a, RealMultiVariablePolynomial b)
        {
            if (a == null || b == null) throw new ArgumentNullException();
            RealMultiVariablePolynomial result = a.Clone();
            foreach (KeyValuePair<MonomialKey, INumberSystem> term in b._terms)
                result.AddTerm(term.Key, term.Value);
            return result;
        }

        public static RealMultiVariablePolynomial operator +(RealMultiVariablePolynomial a, RealMultiVariablePolynomial b) => Add(a, b);

        public static RealMultiVariablePolynomial Subtract(RealMultiVariablePolynomial a, RealMultiVariablePolynomial b)
        {
            if (a == null || b == null) throw new ArgumentNullException();
            RealMultiVariablePolynomial result = a.Clone();
            // Each term of b is negated and added, so terms that are equal in both cancel and
            // disappear.
            foreach (KeyValuePair<MonomialKey, INumberSystem> term in b._terms)
            {
                INumberSystem negatedCoefficient = NegateCoefficient(term.Value);
                result.AddTerm(term.Key, negatedCoefficient);
            }
            return result;
        }

        public static RealMultiVariablePolynomial operator -(RealMultiVariablePolynomial a, RealMultiVariablePolynomial b) => Subtract(a, b);

        public static RealMultiVariablePolynomial Multiply(RealMultiVariablePolynomial a, RealMultiVariablePolynomial b)
        {
            if (a == null || b == null) throw new ArgumentNullException();
            RealMultiVariablePolynomial result = new RealMultiVariablePolynomial();
            // Every pair of terms is multiplied, and AddTerm collects like terms: (x+1)(x-1) gives
            // x^2, -x, x and -1; the two x terms cancel, leaving x^2 - 1.
            foreach (KeyValuePair<MonomialKey, INumberSystem> left in a._terms)
            {
                foreach (KeyValuePair<MonomialKey, INumberSystem> right in b._terms)
                {
                    MonomialKey monomial = left.Key.Multiply(right.Key);
                    INumberSystem coefficient = MultiplyCoefficient(left.Value, right.Value);
                    result.AddTerm(monomial, coefficient);
                }
            }
            return result;
        }

        public static RealMultiVariablePolynomial operator *(RealMultiVariablePolynomial a, RealMultiVariablePolynomial b) => Multiply(a, b);

        public RealMultiVariablePolynomial Scale(INumberSystem scalar)
        {
            if (scalar == null) throw new ArgumentNullException(nameof(scalar));
            RealMultiVariablePolynomial result = new RealMultiVariablePolynomial();
            foreach (KeyValuePair<MonomialKey, INumberSystem> term in _terms)
            {
                // A product whose IsZero is true is dropped by AddTerm.
                result.AddTerm(term.Key, MultiplyCoefficient(term.Value, scalar));
            }
            return result;
        }

        public RealMultiVariablePolynomial Differentiate(string variable)
        {
            if (string.IsNullOrWhiteSpace(variable)) throw new ArgumentException(nameof(variable));
            RealMultiVariablePolynomial result = new RealMultiVariablePolynomial();
            foreach (KeyValuePair<MonomialKey, INumberSystem> term in _terms)
            {
                // Terms without the variable report multiplier 0 and are skipped; otherwise the
                // exponent multiplies the coefficient, so 3*x^2*y with respect to x becomes 6*x*y.
                MonomialKey monomial = term.Key.Differentiate(variable, out int multiplier);
                if (multiplier == 0) continue;
                INumberSystem coefficient = MultiplyByInteger(term.Value, multiplier);
                result.AddTerm(monomial, coefficient);
            }
            return result;
        }

        public RealMultiVariablePolynomial Substitute(IReadOnlyDictionary<string, INumberSystem> values)
        {
            if (values == null) throw new ArgumentNullException(nameof(values));
            RealMultiVariablePolynomial result = new RealMultiVariablePolynomial();
            foreach (KeyValuePair<MonomialKey, INumberSystem> term in _terms)
            {
                // Variables found in values are folded into the coefficient as value^exponent, and
                // the rest stay in the monomial. With x = 2, the term 5*x^2*y gets coefficient
                // 5*2^2 and key y. Terms that end up with the same key are merged by AddTerm.
                Dictionary<string, int> remainingPowers = new Dictionary<string, int>();
                INumberSystem coefficient = term.Value;
                foreach (KeyValuePair<string, int> pair in term.Key.Powers)
                {
                    if (values.TryGetValue(pair.Key, out INumberSystem replacement))
                    {
                        coefficient = MultiplyCoefficient(coefficient, IntegerPower(replacement, pair.Value));
                    }
                    else
                    {
                        remainingPowers[pair.Key] = pair.Value;
                    }
                }
                result.AddTerm(new MonomialKey(remainingPowers), coefficient);
            }
            return result;
        }

        private static INumberSystem IntegerPower(INumberSystem value, int exponent)
        {
            // Exponent 0 gives 1 and exponent 1 returns the value unchanged; larger exponents
            // become a simplified Power.
            if (exponent < 0) throw new ArgumentOutOfRangeException(nameof(exponent));
            if (exponent == 0) return Rational.One;
            if (exponent == 1) return value;
            return new Power(value, exponent).Simplify();
        }

        public RealMultiVariablePolynomial SubstituteCoefficients(IReadOnlyDictionary<string, INumberSystem> values)
        {
            if (values == null) throw new ArgumentNullException(nameof(values));
            RealMultiVariablePolynomial result = new RealMultiVariablePolynomial();
            foreach (KeyValuePair<MonomialKey, INumberSystem> term in _terms)
            {
                INumberSystem coefficient = term.Value;
                // Only a coefficient that is itself a Symbolics with a name in values is replaced;
                // symbols inside sums or products are left alone. A replacement that is zero
                // removes the term through AddTerm.
                if (coefficient is Symbolics symbol && values.TryGetValue(symbol.Name, out INumberSystem value))
                {
                    coefficient = value;
                }
                result.AddTerm(term.Key, coefficient);
            }
            return result;
        }

        public IReadOnlyList<Symbolics> GetUnassignedCoefficientSymbols()
        {
            List<Symbolics> symbols = new List<Symbolics>();
            foreach (INumberSystem coefficient in _terms.Values)
            {
                // Collects bare Symbolics coefficients whose Value is null, keeping only the first
                // symbol seen for each name.
                if (coefficient is Symbolics symbol
                    && symbol.Value == null
                    && !symbols.Any(existing => existing.Name == symbol.Name))
                {
                    symbols.Add(symbol);
                }
            }
            return symbols;
        }

        public INumberSystem ToNumberSystem()
        {
            NumberSum sum = new NumberSum();
            foreach (KeyValuePair<MonomialKey, INumberSystem> term in _terms)
            {
                INumberSystem product = term.Value;
                // Each variable becomes a Symbolics, raised with Power when its exponent exceeds
                // 1, and the product with the coefficient is added to one sum that is simplified
                // at the end.
                foreach (KeyValuePair<string, int> pair in term.Key.Powers)
                {
                    INumberSystem variable = new Symbolics(pair.Key);
                    INumberSystem power = pair.Value == 1 ? variable : new Power(variable, pair.Value);
                    product = MultiplyCoefficient(product, power);
                }
                sum.Add(product);
            }
            return sum.Simplify();
        }

        public override string ToString()
        {
            if (IsZero) return "0";

            List<string> parts = new List<string>();
            foreach (KeyValuePair<MonomialKey, INumberSystem> term in OrderedTerms())
            {
                string monomial = term.Key.ToString();
                // The constant monomial prints as "1", which marks the constant term: it is shown
                // bare, while other terms read like "(3)*x^2*y".
                if (monomial == "1") parts.Add(term.Value.ToString());
                else parts.Add($"({term.Value})*{monomial}");
            }
            return string.Join(" + ", parts);
        }

        public string ToLaTeX()
        {
            if (IsZero) return "0";

            List<string> parts = new List<string>();
            foreach (KeyValuePair<MonomialKey, INumberSystem> term in OrderedTerms())
            {
                string monomial = ToMonomialLaTeX(term.Key);
                // ToMonomialLaTeX returns an empty string for the constant monomial, so that term
                // is shown without parentheses.
                if (monomial.Length == 0) parts.Add(term.Value.ToLaTeX());
                else parts.Add("\\left(" + term.Value.ToLaTeX() + "\\right)" + monomial);
            }
            return string.Join(" + ", parts);
        }

        private IEnumerable<KeyValuePair<MonomialKey, INumberSystem>> OrderedTerms()
        {
            // Higher total degree comes first, and ties fall back to the ordinal order of the
            // monomial text, giving a stable output order.
            return _terms
                .OrderByDescending(term => term.Key.TotalDegree)
                .ThenBy(term => term.Key.ToString(), StringComparer.Ordinal);
        }

        private static string ToMonomialLaTeX(MonomialKey key)
        {
            if (key.Powers.Count == 0) return string.Empty;
            // Factors are joined without a separator, with exponents above 1 in braces, as in
            // x^{2}y.
            return string.Concat(key.Powers.Select(pair => pair.Value == 1 ? pair.Key : $"{pair.Key}^{{{pair.Value}}}"));
        }
    }
}
