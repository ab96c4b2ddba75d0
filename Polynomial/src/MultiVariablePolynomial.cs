/*
 * Stores a polynomial in several named variables as a list of Monomial terms. Every insertion goes
 * through AddTerm, which merges terms that share a variable part and drops terms whose
 * coefficients cancel. The arithmetic methods (Add, Subtract, Multiply, Pow, and both Divide
 * overloads) each build a fresh instance by feeding products or negations through that same merge.
 * Values stored on Symbolics variables are substituted exactly by EvaluatePartial or as doubles by
 * TryEvaluate. From, ToNumberSystem and FromExpression convert between this type, INumberSystem
 * expressions and parsed ExprNode trees.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using NumberSystem;

namespace Polynomial
{
    public sealed class MultiVariablePolynomial
    {
        // ---------------------------------------------
        // Fields, Properties, and Constructors
        // ---------------------------------------------

        private const int MaxExpressionExponent = 24;
        /// <summary>
        /// Only AddTerm writes to this list, so each variable part appears at most once and terms
        /// whose IsZero is true are never appended. Insertion order is kept until ToOrdered
        /// rebuilds the list.
        /// </summary>
        private readonly System.Collections.Generic.List<Monomial> _terms = new();
        public IReadOnlyList<Monomial> Terms => _terms;
        /// <summary>
        /// The empty list (the zero polynomial) reports -1; otherwise this is the largest total
        /// degree of any term.
        /// </summary>
        public int Degree => _terms.Count == 0 ? -1 : _terms.Max(x => x.Degree);
        /// <summary>
        /// An empty list counts as zero, as does a list whose terms all report IsZero.
        /// </summary>
        public bool IsZero => _terms.Count == 0 || _terms.All(x => x.IsZero);
        /// <summary>
        /// The empty polynomial counts as constant, because a list with no terms has no term with
        /// variables.
        /// </summary>
        public bool IsConstant => _terms.Count == 0 || _terms.All(x => x.Variables.Count == 0);
        /// <summary>
        /// Zero terms are skipped, so a variable that appears only in a zero term is not listed.
        /// The list is rebuilt on every access, so VariableCount, GetMinDegreeVariable and
        /// GetVariableDegrees each pay for a fresh scan.
        /// </summary>
        public IReadOnlyList<string> VariableNames => _terms.Where(t => !t.IsZero)
            .SelectMany(t => t.Powers.Keys)
            .Distinct(StringComparer.Ordinal)
            .OrderBy(n => n, StringComparer.Ordinal)
            .ToList();

        public int VariableCount => VariableNames.Count;

        public MultiVariablePolynomial() { }
        /// <summary>
        /// Terms pass through AddTerm one by one, so duplicate inputs such as x and x collapse into
        /// a single 2x term.
        /// </summary>
        public MultiVariablePolynomial(IEnumerable<Monomial> terms)
        {
            if (terms is null) throw new ArgumentNullException(nameof(terms));
            foreach (var t in terms) AddTerm(t);
        }

        /// <summary>
        /// The cast sends the array to the sequence constructor instead of calling this overload
        /// again.
        /// </summary>
        public MultiVariablePolynomial(params Monomial[] terms) : this((IEnumerable<Monomial>)terms) { }
        public MultiVariablePolynomial(Monomial monomial)
        {
            if (monomial is null) throw new ArgumentNullException(nameof(monomial));
            AddTerm(monomial);
        }

        /// <summary>
        /// A linear scan finds the first term with the same variable part and adds the two
        /// coefficients. For example, 2xy plus 5xy becomes 7xy, while 3xy plus -3xy sums to zero
        /// and removes the term entirely.
        /// </summary>
        public void AddTerm(Monomial term)
        {
            if (term is null) throw new ArgumentNullException(nameof(term));
            if (term.IsZero) return;
            for (int i = 0; i < _terms.Count; i++)
            {
                var existing = _terms[i];
                if (existing.SameVariablePart(term))
                {
                    var c = existing.Coefficient + term.Coefficient;
                    if (c.IsZero) _terms.RemoveAt(i);
                    else _terms[i] = new Monomial(c, existing.Variables.Values.Select(v => (v, existing.Powers[v.ToString()])).ToArray());
                    return;
                }
            }
            // Only a term with a new variable part reaches this line, and it is appended at the
            // end.
            _terms.Add(term);
        }

        /// <summary>
        /// Terms with higher total degree come first. Ties are broken by comparing a string such as
        /// "x^2*y^1", built from the sorted variable names, using the default string comparer.
        /// </summary>
        public IEnumerable<Monomial> OrderedTerms() => _terms
            .OrderByDescending(x => x.Degree)
            .ThenBy(x => string.Join("*", x.Powers.OrderBy(p => p.Key).Select(p => $"{p.Key}^{p.Value}")));

        /// <summary>
        /// Returns the largest exponent of the named variable over all non-zero terms. A variable
        /// that never appears gives 0, just as it would if it appeared only to the power 0. For
        /// example, x^2y + xy^3 gives 3 for y.
        /// </summary>
        public int DegreeIn(string variableName)
        {
            if (string.IsNullOrWhiteSpace(variableName)) throw new ArgumentException("변수 이름이 비어 있습니다.", nameof(variableName));
            int degree = 0;
            foreach (var t in _terms)
            {
                if (t.IsZero) continue;
                if (t.Powers.TryGetValue(variableName, out int exp) && exp > degree) degree = exp;
            }
            return degree;
        }

        /// <summary>
        /// Picks the variable with the smallest DegreeIn value. The comparison is strict and
        /// VariableNames is sorted ordinally, so on a tie the ordinally first name wins. The method
        /// returns that variable's Symbolics object, or null when the polynomial has no variables.
        /// </summary>
        public Symbolics? GetMinDegreeVariable()
        {
            string? bestName = null;
            int bestDegree = int.MaxValue;
            foreach (var name in VariableNames)
            {
                int d = DegreeIn(name);
                if (d < bestDegree)
                {
                    bestDegree = d;
                    bestName = name;
                }
            }

            if (bestName is null) return null;
            // The name is turned back into the Symbolics instance held by the first term that
            // contains it.
            foreach (var t in _terms)
                if (t.Variables.TryGetValue(bestName, out var variable)) return variable;
            return null;
        }

        public static MultiVariablePolynomial Parse(string? text) => MultiVariablePolynomialParser.Parse(text);
        public static bool TryParse(string? text, out MultiVariablePolynomial? polynomial) => MultiVariablePolynomialParser.TryParse(text, out polynomial);

        /// <summary>
        /// Maps each variable name to its highest exponent across the terms, using ordinal key
        /// comparison.
        /// </summary>
        public IReadOnlyDictionary<string, int> GetVariableDegrees()
        {
            var result = new Dictionary<string, int>(StringComparer.Ordinal);
            foreach (var name in VariableNames)
                result[name] = DegreeIn(name);
            return result;
        }

        /// <summary>
        /// Orders terms by the exponent of the given variable, highest first, ignoring total
        /// degree. Ties are broken ordinally by a string built from the term's other variables and
        /// their exponents.
        /// </summary>
        public IEnumerable<Monomial> OrderedTerms(string variableName)
        {
            ValidateVariableName(variableName);
            return _terms
                .OrderByDescending(t => GetPower(t, variableName))
                .ThenBy(t => string.Join("*", t.Powers.Where(p => p.Key != variableName)
                    .OrderBy(p => p.Key, StringComparer.Ordinal)
                    .Select(p => $"{p.Key}^{p.Value}")), StringComparer.Ordinal);
        }

        /// <summary>
        /// A term that lacks the variable counts as having exponent 0, which puts it last under
        /// OrderedTerms(string).
        /// </summary>
        private static int GetPower(Monomial term, string variableName) =>
            term.Powers.TryGetValue(variableName, out var e) ? e : 0;

        private static void ValidateVariableName(string variableName)
        {
            if (string.IsNullOrWhiteSpace(variableName))
                throw new ArgumentException("변수 이름이 비어 있습니다.", nameof(variableName));
        }

        /// <summary>
        /// 지정한 변수의 차수별로 항을 묶어 계수 다항식을 만듭니다.
        /// </summary>
        /// <param name="variableName">계수비교를 진행할 기준 변수의 이름</param>
        /// <returns>기준 변수의 차수(Power)를 Key로 하고, 그에 해당하는 계수 다항식을 Value로 하는 SortedDictionary. Key는 내림차순으로 정렬됨.</returns>
        public System.Collections.Generic.SortedDictionary<int, MultiVariablePolynomial> CollectByVariable(string variableName)
        {
            if (string.IsNullOrWhiteSpace(variableName))
                throw new System.ArgumentException("변수 이름이 비어 있습니다.", nameof(variableName));

            // 내림차순으로 정렬하기 위해 Comparer 사용 (예: x^2, x^1, x^0 순서)
            var result = new System.Collections.Generic.SortedDictionary<int, MultiVariablePolynomial>(
                System.Collections.Generic.Comparer<int>.Create((a, b) => b.CompareTo(a))
            );

            // For example, collecting x^2y + 3x^2 + y by x gives {2: y + 3, 0: y}. Terms with no x
            // fall under key 0.
            foreach (var term in _terms)
            {
                // 1. 현재 항(Term)에서 기준 변수의 차수(지수)를 추출
                int currentPower = term.Powers.TryGetValue(variableName, out var p) ? p : 0;

                // 2. 기준 변수를 제외한 나머지 변수들로만 새로운 항(계수 부분)을 생성
                var remainingVars = term.Powers
                                        .Where(pair => pair.Key != variableName)
                                        .Select(pair => (term.Variables[pair.Key], pair.Value))
                                        .ToArray();
                // When the term has no variables other than the target one, this becomes a
                // constant monomial that holds only the coefficient.
                var coeffTerm = new Monomial(term.Coefficient, remainingVars);

                // 3. 차수(Key)에 해당하는 다항식이 없으면 새로 만들고, 있으면 기존 계수 다항식에 항을 추가
                if (!result.TryGetValue(currentPower, out var polyForPower))
                {
                    // The new polynomial is stored before the term is added, so later terms with
                    // the same exponent find it and merge into it.
                    polyForPower = new MultiVariablePolynomial();
                    result.Add(currentPower, polyForPower);
                }

                polyForPower.AddTerm(coeffTerm);
            }

            return result;
        }

        /// <summary>
        /// 값이 지정된 변수를 계수에 곱해 새로운 다항식으로 돌려줍니다. 값이 없는 변수는 미지수로 그대로 남습니다.
        /// 대입값이 Rational이 아니면 <see cref="InvalidOperationException"/>이 발생합니다.
        /// </summary>
        public MultiVariablePolynomial EvaluatePartial()
        {
            // Each term's coefficient is multiplied by every assigned Rational value raised to its
            // exponent, and only the unassigned variables are kept. For example, with x = 2 and y
            // unset, xy + 2y becomes 2y + 2y, which AddTerm merges into 4y.
            var result = new MultiVariablePolynomial();
            foreach (var term in Terms)
            {
                var coefficient = term.Coefficient;
                var remainingVariables = new List<(Symbolics Variable, int Power)>();

                foreach (var pair in term.Powers)
                {
                    var variable = term.Variables[pair.Key];
                    if (variable.Value is null)
                    {
                        remainingVariables.Add((variable, pair.Value));
                        continue;
                    }

                    // A non-Rational value always throws. The message depends on whether this term
                    // still contains an unassigned variable; if every variable in the term has a
                    // value, the message points to TryEvaluate instead.
                    if (variable.Value is not Rational rational)
                    {
                        if (term.Powers.Any(p => term.Variables[p.Key].Value is null))
                            throw new InvalidOperationException(
                                $"변수 '{variable}'의 대입값이 Rational이 아닙니다. " +
                                $"미지수가 남은 다항식으로 표현하려면 유리수 값을 사용해야 합니다.");

                        throw new InvalidOperationException(
                            $"변수 '{variable}'의 값이 Rational이 아닙니다. " +
                            "모든 변수의 수치 계산에는 TryEvaluate(out double)을 사용하세요.");
                    }

                    // The power is applied by repeated multiplication, so an exponent of 0 leaves
                    // the coefficient unchanged.
                    for (int i = 0; i < pair.Value; i++) coefficient *= rational;
                }

                result.AddTerm(new Monomial(coefficient, remainingVariables.ToArray()));
            }

            return result;
        }

        public bool TryEvaluate(out double result)
        {
            result = 0;
            // Collects one variable per name, taking the first occurrence, so the value check
            // below looks at that occurrence only.
            var variables = Terms
                .SelectMany(t => t.Variables.Values)
                .GroupBy(v => v.ToString(), StringComparer.Ordinal)
                .Select(g => g.First());

            // If any variable is unassigned, the method returns false and leaves result at 0
            // without evaluating anything.
            foreach (var variable in variables)
                if (variable.Value is null) return false;

            // Terms are summed in double precision using Math.Pow, so results can carry rounding
            // error. An empty polynomial returns true with 0.
            double total = 0;
            foreach (var term in Terms)
            {
                double termValue = term.Coefficient.ToDouble();
                foreach (var pair in term.Powers)
                {
                    var variable = term.Variables[pair.Key];
                    termValue *= Math.Pow(variable.Value!.ToDouble(), pair.Value);
                }

                total += termValue;
            }

            result = total;
            return true;
        }

        /// <summary>
        /// Behaves like TryEvaluate, but turns a false result into an InvalidOperationException.
        /// </summary>
        public double EvaluateToDouble()
        {
            if (!TryEvaluate(out var value)) throw new InvalidOperationException("값이 지정되지 않은 변수가 있어 다항식을 계산할 수 없습니다.");
            return value;
        }
        public static MultiVariablePolynomial FromConstant(Rational value)
        {
            if (value is null) throw new ArgumentNullException(nameof(value));
            return new MultiVariablePolynomial(new Monomial(value));
        }

        /// <summary>
        /// Builds the single term 1·name^1, backed by a new Symbolics instance.
        /// </summary>
        public static MultiVariablePolynomial FromVariable(string name) => string.IsNullOrWhiteSpace(name)
            ? throw new ArgumentException("변수 이름이 비어 있습니다.", nameof(name))
            : new MultiVariablePolynomial(new Monomial(Rational.One, (new Symbolics(name), 1)));
        public static MultiVariablePolynomial FromMonomial(Monomial monomial)
        {
            if (monomial is null) throw new ArgumentNullException(nameof(monomial));
            return new MultiVariablePolynomial(monomial);
        }
        /// <summary>
        /// Uses binary exponentiation. For exponent 5 (binary 101), result becomes p, factor is
        /// squared to p^2 and then to p^4, and result becomes p·p^4. An exponent of 0 returns the
        /// constant 1, even for the zero polynomial.
        /// </summary>
        public static MultiVariablePolynomial Pow(MultiVariablePolynomial polynomial, int exponent)
        {
            if (polynomial is null) throw new ArgumentNullException(nameof(polynomial));
            if (exponent < 0) throw new ArgumentOutOfRangeException(nameof(exponent), "지수는 0 이상이어야 합니다.");

            var result = FromConstant(Rational.One);
            var factor = polynomial;
            while (exponent > 0)
            {
                if ((exponent & 1) == 1) result = Multiply(result, factor);
                exponent >>= 1;
                // The squaring is skipped once no exponent bits remain, which saves one full
                // polynomial multiplication.
                if (exponent > 0) factor = Multiply(factor, factor);
            }
            return result;
        }
        /// <summary>
        /// Dividing by a Rational is done by multiplying by its reciprocal; a zero divisor throws
        /// before the reciprocal is formed.
        /// </summary>
        public static MultiVariablePolynomial Divide(MultiVariablePolynomial polynomial, Rational divisor)
        {
            if (polynomial is null) throw new ArgumentNullException(nameof(polynomial));
            if (divisor is null) throw new ArgumentNullException(nameof(divisor));
            return divisor.IsZero
                ? throw new DivideByZeroException("0으로 나눌 수 없습니다.")
                : Multiply(polynomial, Rational.One / divisor);
        }

        /// <summary>
        /// The empty polynomial succeeds with value zero. A single term with no variables succeeds
        /// with its coefficient. Anything else fails and leaves value as zero.
        /// </summary>
        public bool TryGetConstant(out Rational value)
        {
            value = Rational.Zero;
            if (_terms.Count == 0) return true;
            if (_terms.Count == 1 && _terms[0].Powers.Count == 0)
            {
                value = _terms[0].Coefficient;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Passing the sorted terms through the constructor stores them in that order, so Terms,
        /// ToString and ToNumberSystem all follow OrderedTerms.
        /// </summary>
        public MultiVariablePolynomial ToOrdered() => new(OrderedTerms());
        /// <summary>
        /// Equality ignores term order: the two term counts must match, and each term here must
        /// equal some term in the other polynomial. The check compares every pair of terms, so its
        /// cost grows quadratically.
        /// </summary>
        public bool Equals(MultiVariablePolynomial? other)
        {
            if (ReferenceEquals(this, other)) return true;
            if (other is null || _terms.Count != other._terms.Count) return false;
            foreach (var term in _terms)
                if (!other._terms.Any(candidate => term.Equals(candidate))) return false;
            return true;
        }
        public override bool Equals(object? obj) => Equals(obj as MultiVariablePolynomial);
        /// <summary>
        /// The term hashes are added together, so the hash does not depend on term order, matching
        /// how Equals treats order.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 0;
            foreach (var term in _terms) hash += term.GetHashCode();
            return (hash * 397) ^ _terms.Count;
        }
        /// <summary>
        /// The zero polynomial maps to Rational.Zero. Otherwise the ordered terms are summed in a
        /// NumberSum and simplified, so text and LaTeX output follow OrderedTerms.
        /// </summary>
        public INumberSystem ToNumberSystem()
        {
            if (_terms.Count == 0) return Rational.Zero;
            var sum = new NumberSum();
            foreach (var term in OrderedTerms()) sum.Add(term.ToNumberSystem());
            return sum.Simplify();
        }
        public static string ToLaTeX(MultiVariablePolynomial polynomial)
        {
            if (polynomial is null) throw new ArgumentNullException(nameof(polynomial));
            return polynomial.ToNumberSystem().ToLaTeX();
        }

        public string ToLaTeX() => ToNumberSystem().ToLaTeX();
        /// <summary>
        /// Checking references first makes two nulls compare equal; a single null compares unequal.
        /// </summary>
        public static bool operator ==(MultiVariablePolynomial? left, MultiVariablePolynomial? right)
        {
            if (ReferenceEquals(left, right)) return true;
            if (left is null || right is null) return false;
            return left.Equals(right);
        }
        public static bool operator !=(MultiVariablePolynomial? left, MultiVariablePolynomial? right) => !(left == right);

        /// <summary>
        /// A NumberSum is split into its terms, each converted by Monomial.From and merged. Any
        /// other expression is treated as a single monomial.
        /// </summary>
        public static MultiVariablePolynomial From(INumberSystem expression)
        {
            if (expression is null) throw new ArgumentNullException(nameof(expression));
            if (expression is NumberSum sum)
            {
                var polynomial = new MultiVariablePolynomial();
                foreach (var term in sum.Terms)
                {
                    polynomial.AddTerm(Monomial.From(term));
                }
                return polynomial;
            }
            return new MultiVariablePolynomial(Monomial.From(expression));
        }

        /// <summary>
        /// The result starts as a copy of a's term list, so neither operand's list is modified.
        /// </summary>
        public static MultiVariablePolynomial Add(MultiVariablePolynomial a, MultiVariablePolynomial b)
        {
            Validate(a, b);
            var result = new MultiVariablePolynomial(a.Terms);
            foreach (var term in b.Terms) result.AddTerm(term);
            return result;
        }

        /// <summary>
        /// Adds the negation of each term of b, so Subtract(a, a) produces the empty polynomial.
        /// </summary>
        public static MultiVariablePolynomial Subtract(MultiVariablePolynomial a, MultiVariablePolynomial b)
        {
            Validate(a, b);
            var result = new MultiVariablePolynomial(a.Terms);
            foreach (var term in b.Terms) result.AddTerm(term.Negate());
            return result;
        }

        /// <summary>
        /// Every pair of terms is multiplied and the products are merged. For example, (x+1)(x-1)
        /// produces x^2, -x, x and -1; the x terms cancel, leaving x^2 - 1. An empty operand gives
        /// an empty result.
        /// </summary>
        public static MultiVariablePolynomial Multiply(MultiVariablePolynomial a, MultiVariablePolynomial b)
        {
            Validate(a, b);
            var result = new MultiVariablePolynomial();
            foreach (var left in a.Terms)
                foreach (var right in b.Terms)
                    result.AddTerm(left.Multiply(right));
            return result;
        }

        /// <summary>
        /// Each term is rebuilt with its coefficient scaled, keeping the same variables, and each
        /// exponent is looked up by the variable's Name.
        /// </summary>
        public static MultiVariablePolynomial Multiply(MultiVariablePolynomial polynomial, Rational coefficient)
        {
            if (polynomial is null) throw new ArgumentNullException(nameof(polynomial));
            if (coefficient is null) throw new ArgumentNullException(nameof(coefficient));

            var result = new MultiVariablePolynomial();
            foreach (var term in polynomial.Terms)
            {
                result.AddTerm(new Monomial(
                    term.Coefficient * coefficient,
                    term.Variables.Values.Select(v => (v, term.Powers[v.Name])).ToArray()));
            }

            return result;
        }

        /// <summary>
        /// Division is all-or-nothing: the first term that is not divisible throws, and the partly
        /// built result is discarded. For example, dividing x^2y + y by x fails on y, because y has
        /// x exponent 0, which is less than 1.
        /// </summary>
        public static MultiVariablePolynomial Divide(MultiVariablePolynomial polynomial, Monomial divisor)
        {
            if (polynomial is null) throw new ArgumentNullException(nameof(polynomial));
            if (divisor is null) throw new ArgumentNullException(nameof(divisor));
            if (divisor.Coefficient.IsZero) throw new DivideByZeroException("계수가 0인 단항식으로 나눌 수 없습니다.");

            var result = new MultiVariablePolynomial();
            foreach (var term in polynomial.Terms)
            {
                if (term.IsZero) continue;

                // 분모 단항식에 꼭 필요한 만큼의 변수와 지수가 현재 항에 없으면 (지수가 음수가 됨)
                // 예: a / a^2 => a^(1-2) = a^(-1)
                string? insufficient = FindInsufficientVariable(term, divisor);
                if (insufficient is not null)
                    throw new InvalidOperationException(
                        $"다항식이 단항식으로 나누어떨어지지 않습니다: 항 '{term}'을(를) '{divisor}'(으)로 나누면 " +
                        $"변수 '{insufficient}'의 지수가 음수가 됩니다.");

                result.AddTerm(term.Divide(divisor));
            }

            return result;
        }

        /// <summary>
        /// A variable missing from the term reads as exponent 0 through TryGetValue's default. The
        /// method returns the first divisor variable, in the divisor's Powers order, whose exponent
        /// the term does not reach.
        /// </summary>
        private static string? FindInsufficientVariable(Monomial term, Monomial divisor)
        {
            foreach (var pair in divisor.Powers)
            {
                term.Powers.TryGetValue(pair.Key, out var exponent);
                if (exponent < pair.Value)
                    return pair.Key;
            }

            return null; // 현재 항이 나누어짐
        }

        /// <summary>
        /// Runs the same divisibility check as Divide but returns false instead of throwing. Null
        /// arguments still throw, and quotient stays null whenever the method returns false.
        /// </summary>
        public static bool TryDivide(MultiVariablePolynomial polynomial, Monomial divisor, out MultiVariablePolynomial? quotient)
        {
            quotient = null;
            if (polynomial is null) throw new ArgumentNullException(nameof(polynomial));
            if (divisor is null) throw new ArgumentNullException(nameof(divisor));
            if (divisor.Coefficient.IsZero) return false;

            var result = new MultiVariablePolynomial();
            foreach (var term in polynomial.Terms)
            {
                if (term.IsZero) continue;
                if (FindInsufficientVariable(term, divisor) is not null) return false;
                result.AddTerm(term.Divide(divisor));
            }

            quotient = result;
            return true;
        }
        private static void Validate(MultiVariablePolynomial a, MultiVariablePolynomial b)
        {
            if (a is null) throw new ArgumentNullException(nameof(a));
            if (b is null) throw new ArgumentNullException(nameof(b));
        }

        /// <summary>
        /// Each term is negated and the results are merged through the sequence constructor.
        /// </summary>
        public static MultiVariablePolynomial Negate(MultiVariablePolynomial p) => new(p.Terms.Select(t => t.Negate()));

        public static MultiVariablePolynomial operator +(MultiVariablePolynomial left, MultiVariablePolynomial right) => Add(left, right);
        public static MultiVariablePolynomial operator -(MultiVariablePolynomial left, MultiVariablePolynomial right) => Subtract(left, right);
        public static MultiVariablePolynomial operator *(MultiVariablePolynomial left, MultiVariablePolynomial right) => Multiply(left, right);
        public static MultiVariablePolynomial operator -(MultiVariablePolynomial value) => Multiply(value, new Rational(-1));
        public static MultiVariablePolynomial operator *(MultiVariablePolynomial polynomial, Rational coefficient) => Multiply(polynomial, coefficient);
        public static MultiVariablePolynomial operator *(Rational coefficient, MultiVariablePolynomial polynomial) => Multiply(polynomial, coefficient);
        /// <summary>
        /// The mixed Monomial and Rational operators wrap the scalar operand in a one-term
        /// polynomial and reuse Add, Subtract or Multiply. The commuted forms delegate to the ones
        /// above.
        /// </summary>
        public static MultiVariablePolynomial operator +(MultiVariablePolynomial polynomial, Monomial monomial) => Add(polynomial, new MultiVariablePolynomial(monomial));
        public static MultiVariablePolynomial operator +(MultiVariablePolynomial polynomial, Rational rational) => polynomial + new MultiVariablePolynomial(new Monomial(rational));
        public static MultiVariablePolynomial operator +(Rational rational, MultiVariablePolynomial polynomial) => polynomial + rational;
        public static MultiVariablePolynomial operator +(Monomial monomial, MultiVariablePolynomial polynomial) => polynomial + monomial;
        public static MultiVariablePolynomial operator -(MultiVariablePolynomial polynomial, Monomial monomial) => Subtract(polynomial, new MultiVariablePolynomial(monomial));
        public static MultiVariablePolynomial operator -(MultiVariablePolynomial polynomial, Rational rational) => Subtract(polynomial, new MultiVariablePolynomial(new Monomial(rational)));
        public static MultiVariablePolynomial operator -(Rational rational, MultiVariablePolynomial polynomial) => Subtract(new MultiVariablePolynomial(new Monomial(rational)), polynomial);
        public static MultiVariablePolynomial operator *(MultiVariablePolynomial polynomial, Monomial monomial) => Multiply(polynomial, new MultiVariablePolynomial(monomial));
        public static MultiVariablePolynomial operator *(Monomial monomial, MultiVariablePolynomial polynomial) => polynomial * monomial;
        /// <summary>
        /// The text comes from ToNumberSystem, so terms appear in OrderedTerms order.
        /// </summary>
        public override string ToString() => ToNumberSystem().ToString();

        public static INumberSystem ToNumberSystem(MultiVariablePolynomial polynomial)
        {
            if (polynomial is null) throw new ArgumentNullException(nameof(polynomial));
            return polynomial.ToNumberSystem();
        }

        /// <summary>
        /// 인수분해된 결과 문자열로부터 <see cref="MultiVariablePolynomial"/>을 구성한다. 예: "(x+1)^2" 같은 입력을 다항식으로 확장한다.
        /// </summary>
        public static MultiVariablePolynomial FromExpression(ExprNode node)
        {
            // The expanded result is reordered so that callers always receive terms in
            // OrderedTerms order.
            if (node is null) throw new ArgumentNullException(nameof(node));
            return EvaluateExpression(node).ToOrdered();
        }

        /// <summary>
        /// Parse errors come from InputExpressionParser; building the polynomial can then throw
        /// NotSupportedException.
        /// </summary>
        public static MultiVariablePolynomial FromExpression(string? text) => FromExpression(InputExpressionParser.Parse(text));

        /// <summary>
        /// Evaluates the tree recursively, building child polynomials before combining them. For
        /// example, (x+1)^2 is a GroupNode over a SumNode, which gives x + 1, and that is raised by
        /// Pow to x^2 + 2x + 1. Node types not listed here throw NotSupportedException.
        /// </summary>
        private static MultiVariablePolynomial EvaluateExpression(ExprNode node) => node switch
        {
            NumberNode number => FromConstant(ParseDecimal(number.Text)),
            VariableNode variable => FromVariable(variable.Name.ToString()),
            NegateNode negate => Negate(EvaluateExpression(negate.Operand)),
            SumNode sum => sum.IsSubtraction
                ? Subtract(EvaluateExpression(sum.Left), EvaluateExpression(sum.Right))
                : Add(EvaluateExpression(sum.Left), EvaluateExpression(sum.Right)),
            ProductNode product => Multiply(EvaluateExpression(product.Left), EvaluateExpression(product.Right)),
            // 분모가 상수일 경우에만 다항식 연산으로 처리
            QuotientNode quotient => DivideExpression(EvaluateExpression(quotient.Numerator), EvaluateExpression(quotient.Denominator)),
            PowerNode power => Pow(EvaluateExpression(power.Base), ReadExpressionExponent(power.Exponent)),
            GroupNode group => EvaluateExpression(group.Inner),
            _ => throw new NotSupportedException("지원하지 않는 노드: " + node.GetType().Name)
        };

        /// <summary>
        /// The denominator must evaluate to a non-zero constant. (x^2+x)/2 and x/(1+1) are
        /// accepted, but x^2/x is rejected even though the division would be exact.
        /// </summary>
        private static MultiVariablePolynomial DivideExpression(MultiVariablePolynomial numerator, MultiVariablePolynomial denominator)
        {
            if (!denominator.TryGetConstant(out var divisor) || divisor.IsZero)
                throw new NotSupportedException("분모가 0이거나 문자를 포함하는 식은 다항식으로 인수분해할 수 없습니다.");
            return Divide(numerator, divisor);
        }

        /// <summary>
        /// The exponent must be a plain digit string, because NumberStyles.None rejects signs and
        /// whitespace. It must also contain no dot and be at most MaxExpressionExponent. For
        /// example, "3" is accepted, while "2.0", "-1" and "25" throw.
        /// </summary>
        private static int ReadExpressionExponent(ExprNode node)
        {
            node = node.Unwrap();
            if (node is NumberNode number && !number.Text.Contains('.') &&
                int.TryParse(number.Text, NumberStyles.None, CultureInfo.InvariantCulture, out int value) &&
                value <= MaxExpressionExponent)
            {
                return value;
            }

            throw new NotSupportedException($"지수는 0 이상 {MaxExpressionExponent} 이하의 정수만 지원합니다.");
        }

        /// <summary>
        /// The dot is removed and the scale counts the digits after it. For example, "12.50"
        /// becomes 1250 divided by 100, ".5" becomes 5 divided by 10, and "12." becomes 12 with
        /// scale 0.
        /// </summary>
        private static Rational ParseDecimal(string text)
        {
            int dot = text.IndexOf('.');
            string digits = dot < 0 ? text : text.Remove(dot, 1);
            int scale = dot < 0 ? 0 : text.Length - dot - 1;
            // Limiting the scale to 9 keeps 10^scale within int range for the loop below, and the
            // digit string itself must fit in an int.
            if (scale > 9 || !int.TryParse(digits, NumberStyles.None, CultureInfo.InvariantCulture, out int digitValue))
                throw new NotSupportedException("숫자 '" + text + "'가 너무 큽니다.");
            if (scale == 0) return new Rational(digitValue);

            int denominator = 1;
            for (int i = 0; i < scale; i++) denominator *= 10;
            return new Rational(digitValue) / new Rational(denominator);
        }
    }
}
