/*
 * Breaks any INumberSystem into a list of terms, does arithmetic on that list and turns it back
 * into a number or LaTeX. Of walks sums, products and powers recursively. Plus merges terms whose
 * Key matches, Times multiplies every pair of non-zero terms and merges the products, and OfPower
 * repeats Times for integer exponents or pulls square factors out of a rational square root.
 * Values it cannot break down become atoms. ToNumber and ToLaTeX read the terms back in Ordered
 * order, skipping zero coefficients.
 */
using System.Numerics;
using System.Text;

namespace NumberSystem
{
    /// <summary>
    /// The normal form behind Simplify and ToLaTeX: a sum of terms, each a rational coefficient
    /// times the square root of a square-free integer times atoms (symbols and anything that is
    /// not a number of this library) raised to integer exponents. Products are multiplied out, so
    /// (2+2√2)·½ becomes 1+√2.
    /// </summary>
    internal sealed class Expansion
    {
        private sealed class Term
        {
            /// <summary>
            /// The defaults of coefficient 1 and radicand 1 make new Term() the unit term that
            /// products start from.
            /// </summary>
            public Rational Coefficient = Rational.One;
            public BigInteger Radicand = BigInteger.One;
            /// <summary>
            /// Keys come from AtomKey and are sorted ordinally, so equal atoms from different
            /// instances merge and Key does not depend on factor order.
            /// </summary>
            public SortedDictionary<string, (INumberSystem Atom, int Exponent)> Atoms = new(StringComparer.Ordinal);

            /// <summary>
            /// The coefficient is left out of Key so that like terms such as 2√3·x and 5√3·x share
            /// a Key and Plus can add them.
            /// </summary>
            public string Key => Radicand + "|" + string.Join("·", Atoms.Select(a => a.Key + "^" + a.Value.Exponent));

            public int Degree => Atoms.Values.Sum(a => a.Exponent);

            public Term Times(Term other)
            {
                // √a·√b = g·√((a/g)(b/g)) with g = gcd(a, b). For radicands 6 and 10, g = 2 moves
                // into the coefficient and the radicand becomes 3·5 = 15. a/g and b/g are coprime,
                // so square-free inputs stay square-free.
                BigInteger gcd = BigInteger.GreatestCommonDivisor(Radicand, other.Radicand);
                var result = new Term
                {
                    Coefficient = Coefficient * other.Coefficient * new Rational(gcd),
                    Radicand = Radicand / gcd * (other.Radicand / gcd),
                    Atoms = new(Atoms, StringComparer.Ordinal),
                };
                foreach (var pair in other.Atoms)
                {
                    // Exponents of the same atom add. A total of 0 removes the atom, so x·x⁻¹
                    // leaves a purely numeric term.
                    int exponent = pair.Value.Exponent + (result.Atoms.TryGetValue(pair.Key, out var mine) ? mine.Exponent : 0);
                    if (exponent == 0)
                        result.Atoms.Remove(pair.Key);
                    else
                        result.Atoms[pair.Key] = (pair.Value.Atom, exponent);
                }
                return result;
            }

            /// <summary>
            /// 1/(c√t·a^n) = (1/(ct))√t·a^-n.
            /// </summary>
            public Term Reciprocal() => new Term
            {
                Coefficient = (Coefficient * new Rational(Radicand)).Reciprocal(),
                Radicand = Radicand,
                Atoms = new(Atoms.ToDictionary(a => a.Key, a => (a.Value.Atom, -a.Value.Exponent)), StringComparer.Ordinal),
            };
        }

        // Insertion order is kept, so a sum that arrives ordered stays in that order.
        private readonly List<Term> _terms = new();

        private Expansion() { }

        private static Expansion Single(Term term)
        {
            var expansion = new Expansion();
            expansion._terms.Add(term);
            return expansion;
        }

        private static Expansion Atom(INumberSystem atom, int exponent = 1)
        {
            var term = new Term();
            term.Atoms[AtomKey(atom)] = (atom, exponent);
            return Single(term);
        }

        /// <summary>
        /// The type name keeps atoms of different types apart even when their LaTeX is the same.
        /// </summary>
        private static string AtomKey(INumberSystem atom)
            => atom.GetType().Name + ":" + (atom is Power power ? power.RawLaTeX() : atom.ToLaTeX());

        public static Expansion Of(INumberSystem value)
        {
            switch (value)
            {
                case Rational r:
                    return Single(new Term { Coefficient = r });
                case NumberSum sum:
                    // The sum starts from a zero term, so an empty sum expands to 0.
                    var total = Single(new Term { Coefficient = Rational.Zero });
                    foreach (var term in sum.Terms)
                        total = total.Plus(Of(term));
                    return total;
                case NumberProduct product:
                    var result = Single(new Term());
                    foreach (var factor in product.Factors)
                        result = result.Times(Of(factor));
                    return result;
                case Power power:
                    return OfPower(power);
                // A complex value whose imaginary part simplifies to zero expands as its real
                // part. Any other complex value falls to the default case and becomes one atom.
                case ComplexNumber complex when complex.Imaginary.Simplify().IsZero:
                    return Of(complex.Real);
                default:
                    return Atom(value);
            }
        }

        private static Expansion OfPower(Power power)
        {
            var exponent = (Rational)power.Exponent;
            Expansion @base = Of(power.Base);
            if (exponent.Denominator.IsOne)
            {
                int n = (int)exponent.Numerator;
                if (n < 0)
                {
                    // Only a single term can be inverted; a sum under a negative power stays an atom.
                    if (@base.NonZeroTerms.Count != 1)
                        return Atom(@base.ToNumber(), n);
                    // For (2√3)^-2 the single term inverts to (1/6)√3. Squaring then gives
                    // (1/36)·3 = 1/12.
                    @base = Single(@base.NonZeroTerms[0].Reciprocal());
                    n = -n;
                }
                var result = Single(new Term());
                for (int i = 0; i < n; i++)
                    result = result.Times(@base);
                return result;
            }
            // A square root is reduced only when the base expands to a single rational. Anything
            // else falls through to an atom.
            if (exponent == Radical.Half && @base.ToNumber() is Rational radicand)
            {
                if (radicand.Sign < 0)
                    throw new ArgumentException("음수의 제곱근은 실수가 아닙니다.");
                // √(p/q) = √(pq)/q, and pq = s²t with t square-free gives (s/q)√t.
                BigInteger rest = radicand.Numerator * radicand.Denominator;
                BigInteger outside = BigInteger.One;
                // Trial division strips each square factor. For 12/5, pq = 60 = 2²·15, so outside
                // is 2 and the result is (2/5)√15.
                for (BigInteger f = 2; f * f <= rest; f++)
                {
                    while ((rest % (f * f)).IsZero)
                    {
                        rest /= f * f;
                        outside *= f;
                    }
                }
                // A zero radicand leaves rest at 0, so the zero value is returned instead of a
                // term with a zero radicand.
                if (rest.IsZero)
                    return Single(new Term { Coefficient = Rational.Zero });
                return Single(new Term { Coefficient = new Rational(outside, radicand.Denominator), Radicand = rest });
            }
            // Any other fractional exponent, or a square root of a non-rational, keeps the
            // expanded base inside a new Power atom.
            return Atom(new Power(@base.ToNumber(), exponent));
        }

        /// <summary>
        /// The sign of a value with no unbound symbol; 0 when it has none to give.
        /// </summary>
        public static int SignOf(INumberSystem value)
        {
            if (value.Simplify() is Rational rational)
                return rational.Sign;
            try
            {
                double number = value.ToDouble();
                return number > 0 ? 1 : number < 0 ? -1 : 0;
            }
            catch (InvalidOperationException)
            {
                return 0;
            }
        }

        /// <summary>
        /// The LCM of the coefficients' denominators, so 1/2+√3/4 gives 4.
        /// </summary>
        public BigInteger CommonDenominator()
            => NonZeroTerms.Aggregate(BigInteger.One, (lcm, t) => Integer.LCM(lcm, t.Coefficient.Denominator));

        public int TermCount => NonZeroTerms.Count;

        /// <summary>
        /// Reads the value as p + q√r with rational p and q and square-free r; a rational gives q = 0.
        /// </summary>
        public bool TryGetRationalPlusSquareRoot(out Rational p, out Rational q, out Rational r)
        {
            p = q = r = Rational.Zero;
            foreach (var term in NonZeroTerms)
            {
                if (term.Atoms.Count > 0)
                    return false;
                // Plus has already merged like terms, so at most one term has radicand 1. A second
                // radical term, as in 1+√2+√3, makes the read fail, and any term with atoms fails
                // at once.
                if (term.Radicand.IsOne)
                    p = term.Coefficient;
                else if (q.IsZero)
                    (q, r) = (term.Coefficient, new Rational(term.Radicand));
                else
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Cancelled terms, as in x + (-x), stay in _terms with coefficient 0. This filter keeps
        /// them out of counting, ordering, products and output.
        /// </summary>
        private List<Term> NonZeroTerms => _terms.Where(t => !t.Coefficient.IsZero).ToList();

        private Expansion Plus(Expansion other)
        {
            var result = new Expansion();
            foreach (var term in _terms.Concat(other._terms))
            {
                // Each distinct Key is added as a new Term, so adding to its coefficient leaves
                // the input expansions unchanged. The Atoms dictionary is shared, not copied. 2√3
                // + 5√3 becomes 7√3.
                Term? same = result._terms.FirstOrDefault(t => t.Key == term.Key);
                if (same == null)
                    result._terms.Add(new Term { Coefficient = term.Coefficient, Radicand = term.Radicand, Atoms = term.Atoms });
                else
                    same.Coefficient += term.Coefficient;
            }
            return result;
        }

        private Expansion Times(Expansion other)
        {
            // Starting from a zero term means a product with no non-zero terms on either side is
            // 0.
            var result = Single(new Term { Coefficient = Rational.Zero });
            foreach (var left in NonZeroTerms)
                foreach (var right in other.NonZeroTerms)
                    result = result.Plus(Single(left.Times(right)));
            return result;
        }

        /// <summary>
        /// Terms with symbols come first, by degree; then the rational term; then radicals.
        /// </summary>
        private List<Term> Ordered =>
            NonZeroTerms.OrderByDescending(t => t.Degree).ThenBy(t => t.Radicand.IsOne ? 0 : 1).ToList();

        public INumberSystem ToNumber()
        {
            // x² + 3 + √2 comes out in the order x², 3, √2: higher degree first, then the rational
            // term before the radical.
            var terms = Ordered.Select(TermToNumber).ToList();
            return terms.Count switch
            {
                0 => Rational.Zero,
                1 => terms[0],
                _ => new NumberSum(terms.ToArray()),
            };
        }

        private static INumberSystem TermToNumber(Term term)
        {
            var factors = new List<INumberSystem>();
            // Of expands Power(t, Radical.Half) with a square-free t back into radicand t, so
            // ToNumber and Of round-trip.
            if (!term.Radicand.IsOne)
                factors.Add(new Power(new Rational(term.Radicand), Radical.Half));
            foreach (var (atom, exponent) in term.Atoms.Values)
                factors.Add(exponent == 1 ? atom : new Power(atom, exponent));
            // The coefficient is written only when it is not 1 or is the only factor, so 1·√2
            // becomes √2 and an empty term becomes 1.
            if (!term.Coefficient.IsOne || factors.Count == 0)
                factors.Insert(0, term.Coefficient);
            return factors.Count == 1 ? factors[0] : new NumberProduct(factors);
        }

        public string ToLaTeX()
        {
            var text = new StringBuilder();
            foreach (var term in Ordered)
            {
                string latex = TermLaTeX(term);
                if (text.Length > 0 && !latex.StartsWith('-'))
                    text.Append('+');
                text.Append(latex);
            }
            return text.Length == 0 ? "0" : text.ToString();
        }

        private static string TermLaTeX(Term term)
        {
            Rational c = term.Coefficient;
            string root = term.Radicand.IsOne ? "" : $"\\sqrt{{{term.Radicand}}}";
            var atoms = new StringBuilder();
            foreach (var (atom, exponent) in term.Atoms.Values)
            {
                string latex = atom is Power power ? power.RawLaTeX() : atom.ToLaTeX();
                // A sum, a complex number or a negative value is bracketed so that it reads as one factor.
                if (atom is not Power && (latex.StartsWith('-') || latex.IndexOfAny(new[] { '+', '-' }) > 0))
                    latex = $"\\left({latex}\\right)";
                atoms.Append(exponent == 1 ? latex : $"{latex}^{{{exponent}}}");
            }
            if (root.Length == 0 && atoms.Length == 0)
                return c.ToLaTeX();
            // A radical over a denominator is written as one fraction, as \frac{\sqrt{5}}{2}.
            if (atoms.Length == 0 && !c.Denominator.IsOne)
            {
                BigInteger p = BigInteger.Abs(c.Numerator);
                // Coefficient -3/2 with radicand 5 gives -\frac{3\sqrt{5}}{2}. A numerator of 1 is
                // dropped, as in \frac{\sqrt{5}}{2}.
                return (c.Sign < 0 ? "-" : "") + $"\\frac{{{(p.IsOne ? "" : p.ToString())}{root}}}{{{c.Denominator}}}";
            }
            // Coefficients 1 and -1 print as nothing and '-', so -1·√2 gives -\sqrt{2}. A term
            // with atoms keeps a fractional coefficient in Rational's own LaTeX.
            string coefficient = c.IsOne ? "" : c.IsMinusOne ? "-" : c.ToLaTeX();
            return coefficient + root + atoms;
        }
    }
}
