/*
 * Represents one term of a polynomial: a Rational coefficient times variables raised to integer
 * exponents. The exponents live in two dictionaries keyed by name, one holding each Symbolics
 * object and one holding its exponent, and AddVariable is the single place that inserts into or
 * removes from both together. Multiply, Divide, Pow, Negate, Abs, Substitute and WithCoefficient
 * build new instances, while AddVariable and SortVariables change this one in place. From and its
 * helpers flatten a NumberSystem expression tree into a monomial by multiplying the pieces
 * recursively, and ToNumberSystem turns a monomial back into such a tree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Text;
using NumberSystem;

namespace Polynomial
{
    /// <summary>
    /// 단항식:
    /// Coefficient * x1^p1 * x2^p2 * ... * xn^pn
    ///
    /// 예:
    /// 3x^2y^3z^5
    /// </summary>
    public sealed class Monomial : IEquatable<Monomial>
    {
        /// <summary>
        /// The symbol object stored per name; it has the same keys as _powers because AddVariable
        /// adds and removes both entries together.
        /// </summary>
        private readonly Dictionary<string, Symbolics> _variables;
        /// <summary>
        /// Nonzero exponents per variable name; a zero exponent is never stored, so an absent key
        /// means the variable does not appear.
        /// </summary>
        private readonly Dictionary<string, int> _powers;

        public Rational Coefficient { get; private set; }

        public IReadOnlyDictionary<string, Symbolics> Variables => _variables;
        public IReadOnlyDictionary<string, int> Powers => _powers;

        /// <summary>
        /// Sum of the exponents: x^2y^3 gives 5, and a negative exponent lowers the total.
        /// </summary>
        public int Degree => _powers.Values.Sum();

        public bool IsZero => Coefficient.IsZero;
        /// <summary>
        /// True only for the constant 1; x with coefficient 1 is not one.
        /// </summary>
        public bool IsOne => Coefficient.IsOne && IsConstant;
        public bool IsConstant => _powers.Count == 0;

        /// <summary>
        /// 계수 1인 빈 단항식 생성
        /// </summary>
        public Monomial() : this(Rational.One)
        {
        }

        public Monomial(Rational coefficient)
        {
            // A null coefficient is rejected here, so every constructor chained to this one has a
            // non-null Coefficient.
            Coefficient = coefficient ?? throw new ArgumentNullException(nameof(coefficient));
            _variables = new Dictionary<string, Symbolics>();
            _powers = new Dictionary<string, int>();
        }

        /// <summary>
        /// Monomial(variable)
        /// </summary>
        public Monomial(Symbolics variable) : this(Rational.One, variable)
        {
        }

        /// <summary>
        /// Monomial(coefficient, variable) 또는 Monomial(3, x)
        /// </summary>
        public Monomial(Rational coefficient, Symbolics variable) : this(coefficient)
        {
            AddVariable(variable, 1);
        }

        /// <summary>
        /// Monomial(coefficient, (variable1, power1), (variable2, power2))
        ///
        /// 예:
        /// new Monomial(3, (x, 2), (y, 3), (z, 5))
        /// </summary>
        public Monomial(Rational coefficient, params (Symbolics Variable, int Power)[] factors) : this(coefficient)
        {
            // A null params array is treated as having no variable factors.
            if (factors is null)
                return;

            foreach ((Symbolics variable, int power) in factors)
            {
                // Repeated names merge through AddVariable: (x,2) followed by (x,3) gives x^5.
                AddVariable(variable, power);
            }
        }

        /// <summary>
        /// 다항식 입력창의 별도 수식 트리를 단항식으로 변환합니다.
        /// 예: 2/3·x²y, x·y·x^2y^3·5/3z
        /// </summary>
        public static Monomial From(INumberSystem expression)
        {
            if (expression is null)
                throw new ArgumentNullException(nameof(expression));

            // The rational test runs first, so any expression that reduces to a number becomes a
            // constant monomial.
            if (RationalRadicalHelper.TryGetRational(expression, out Rational rational))
                return new Monomial(rational);

            if (expression is Symbolics variable)
            {
                // Only symbols of kind Variable are allowed; any other kind of symbol is rejected.
                if (variable.SymbolKind != SymbolicsKind.Variable)
                    throw new InvalidOperationException("π와 e는 일반적인 다항식 변수로 사용할 수 없습니다.");
                return new Monomial(variable);
            }

            if (expression is NumberProduct product)
                return FromProduct(product);

            if (expression is Power power)
                return FromPower(power);

            throw new InvalidOperationException(
                "다음 표현식은 단항식으로 변환할 수 없습니다: " + expression.GetType().Name);
        }

        /// <summary>
        /// 3x * 5y^2 처럼 각 항을 차례로 곱해 (15, (x,1), (y,2)) 형태로 평탄화합니다.
        /// </summary>
        public static Monomial FromProduct(NumberProduct product)
        {
            Monomial result = new(Rational.One);
            foreach (INumberSystem factor in product.Factors)
            {
                // Each factor is converted recursively and multiplied in, so nested products
                // flatten: 3x times 5y^2 gives 15xy^2.
                Monomial term = From(factor);
                result = result.Multiply(term);
            }
            return result;
        }

        private static Monomial FromPower(Power power)
        {
            if (power.Exponent is not Rational exponent)
                throw new InvalidOperationException("단항식의 지수는 유리수여야 합니다.");
            // The exponent must be a non-negative whole rational; 1/2 and -1 both throw.
            if (exponent.Denominator != BigInteger.One)
                throw new InvalidOperationException("다항식의 변수 지수는 정수여야 합니다.");
            if (exponent.Numerator < 0)
                throw new InvalidOperationException("다항식의 변수 지수는 음수가 될 수 없습니다.");

            // A numerator above int.MaxValue makes this explicit BigInteger-to-int cast throw
            // OverflowException.
            int count = (int)exponent.Numerator;
            // A zero exponent returns 1 without converting the base, so the base is never checked
            // in that case.
            if (count == 0) return new Monomial(Rational.One);

            Monomial @base = From(power.Base);
            Monomial result = new(Rational.One);
            // Repeated multiplication: (2x)^3 multiplies 2x three times to give 8x^3, with work
            // proportional to the exponent.
            for (int i = 0; i < count; i++)
                result = result.Multiply(@base);
            return result;
        }

        /// <summary>
        /// 변수 항 추가
        /// 같은 변수가 이미 있으면 지수를 더합니다.
        ///
        /// 예:
        /// x^2 * x^3 = x^5
        /// </summary>
        public void AddVariable(Symbolics variable, int power)
        {
            if (variable == null)
                throw new ArgumentNullException(nameof(variable));

            if (variable.SymbolKind != SymbolicsKind.Variable)
                throw new ArgumentException(
                    "Monomial에는 일반 변수만 사용할 수 있습니다.",
                    nameof(variable));

            // Skipping a zero exponent keeps x^0 out of the dictionaries.
            if (power == 0)
                return;

            string name = variable.Name;

            if (_powers.TryGetValue(name, out int oldPower))
            {
                int newPower = oldPower + power;

                // When exponents cancel, as x^2 times x^-2 does, both dictionary entries are
                // removed so the variable disappears.
                if (newPower == 0)
                {
                    _powers.Remove(name);
                    _variables.Remove(name);
                }
                else
                {
                    _powers[name] = newPower;
                }
            }
            else
            {
                // The first Symbolics seen for a name is the one stored; later factors with the
                // same name only change the exponent.
                _powers[name] = power;
                _variables[name] = variable;
            }
        }

        /// <summary>
        /// 다항식의 평가와 같은 규칙으로 지정한 변수에 수치를 대입합니다.
        /// </summary>
        public Monomial Substitute(string variableName, Rational value)
        {
            if (string.IsNullOrWhiteSpace(variableName))
                throw new ArgumentException("변수 이름이 비어 있습니다.", nameof(variableName));
            if (value is null)
                throw new ArgumentNullException(nameof(value));
            // Substituting a variable that is not present throws instead of leaving the monomial
            // unchanged.
            if (!_powers.TryGetValue(variableName, out int power))
                throw new KeyNotFoundException($"단항식에 변수 '{variableName}'가 없습니다.");

            // The stored exponent and the value go to Rational.PowerFraction, and its result
            // scales the coefficient; every other variable is copied unchanged, so substituting x
            // in 3x^2y keeps only the y factor.
            Rational coefficient = Coefficient * Rational.PowerFraction(value, power);
            (Symbolics Variable, int Power)[] remainingFactors = _powers
                .Where(pair => pair.Key != variableName)
                .Select(pair => (Variable: _variables[pair.Key], Power: pair.Value))
                .ToArray();

            return new Monomial(coefficient, remainingFactors);
        }

        public Monomial Substitute(string variableName, double value)
        {
            if (string.IsNullOrWhiteSpace(variableName))
                throw new ArgumentException("변수 이름이 비어 있습니다.", nameof(variableName));
            if (!_powers.TryGetValue(variableName, out int power))
                throw new KeyNotFoundException($"단항식에 변수 '{variableName}'가 없습니다.");
            // NaN and infinities are rejected before any Rational is built from the double.
            if (double.IsNaN(value) || double.IsInfinity(value))
                throw new ArgumentOutOfRangeException(nameof(value), "대입값은 유한한 실수여야 합니다.");
            // Zero raised to a negative stored exponent is rejected here, before conversion.
            if (value == 0.0 && power < 0)
                throw new DivideByZeroException("0의 음수 거듭제곱은 정의되지 않습니다.");

            return Substitute(variableName, new Rational(value));
        }

        /// <summary>
        /// 계수는 제외하고 변수와 지수가 완전히 같은지 확인
        /// </summary>
        public bool SameVariablePart(Monomial other)
        {
            if (other is null)
                return false;

            // Comparing counts first makes a monomial whose variables are a subset of the other's,
            // such as xy against xyz, fail at once.
            if (_powers.Count != other._powers.Count)
                return false;

            foreach (KeyValuePair<string, int> pair in _powers)
            {
                if (!other._powers.TryGetValue(pair.Key, out int otherPower))
                    return false;

                if (otherPower != pair.Value)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// 단항식 곱셈
        ///
        /// 예:
        /// 3xy² * 5x²y³ = 15x³y⁵
        /// </summary>
        public Monomial Multiply(Monomial other)
        {
            if (other is null)
                throw new ArgumentNullException(nameof(other));

            // The coefficients multiply, and then the exponents of both operands are added in
            // through AddVariable, which merges shared names and drops any that cancel.
            Monomial result = new(Coefficient * other.Coefficient);

            foreach (KeyValuePair<string, int> pair in _powers)
            {
                result.AddVariable(_variables[pair.Key], pair.Value);
            }

            foreach (KeyValuePair<string, int> pair in other._powers)
            {
                result.AddVariable(other._variables[pair.Key], pair.Value);
            }

            return result;
        }

        public static Monomial Multiply(Monomial a, Monomial b)
        {
            return a.Multiply(b);
        }

        public static Monomial Multiply(params Monomial[] monomials)
        {
            // A null or empty list gives the constant 1, the identity for multiplication.
            if (monomials == null || monomials.Length == 0)
                return new Monomial();

            Monomial result = new();

            foreach (Monomial monomial in monomials)
            {
                result = result.Multiply(monomial);
            }

            return result;
        }

        /// <summary>
        /// 단항식 나눗셈
        ///
        /// 조건:
        /// 1. 나누는 식의 변수가 모두 이 단항식에 있어야 함
        /// 2. 지수 차이가 음수가 되면 단항식으로 나누어떨어지지 않음
        ///
        /// 예:
        /// 15x³y⁵ / (3xy²) = 5x²y³
        /// x² / x = x
        /// 3x / 2y = 3/2 x y^-1  -> 불가능
        /// </summary>
        public Monomial Divide(Monomial other)
        {
            if (other is null)
                throw new ArgumentNullException(nameof(other));

            // Only a zero divisor coefficient is rejected; a zero dividend divides normally.
            if (other.Coefficient.IsZero)
                throw new DivideByZeroException("계수가 0인 단항식으로 나눌 수 없습니다.");

            var resultVariables = new Dictionary<string, (Symbolics Variable, int Power)>(StringComparer.Ordinal);

            foreach (KeyValuePair<string, int> pair in _powers)
            {
                resultVariables[pair.Key] = (_variables[pair.Key], pair.Value);
            }

            foreach (KeyValuePair<string, int> pair in other._powers)
            {
                // A divisor variable missing from this monomial counts as exponent 0, so x / y
                // reaches -1 and throws below.
                int currentPower = resultVariables.TryGetValue(pair.Key, out var v)
                    ? v.Power
                    : 0;

                int newPower = currentPower - pair.Value;

                // The result must have only non-negative exponents: x^2 / x^3 throws, while x^2 /
                // x gives x.
                if (newPower < 0)
                {
                    throw new InvalidOperationException(
                        $"단항식으로 나누어떨어지지 않습니다: " +
                        $"변수 '{pair.Key}'의 지수가 {newPower}이 됩니다.");
                }

                // An exponent that reaches exactly zero is removed, so x / x leaves a constant.
                if (newPower == 0)
                {
                    resultVariables.Remove(pair.Key);
                }
                else
                {
                    // The divisor's Symbolics object replaces the one taken from this monomial.
                    resultVariables[pair.Key] = (other._variables[pair.Key], newPower);
                }
            }

            return new Monomial(
                Coefficient / other.Coefficient,
                resultVariables.Values.ToArray()
            );
        }

        public static Monomial Divide(Monomial a, Monomial b)
        {
            return a.Divide(b);
        }

        /// <summary>
        /// 계수 부호 반전
        ///
        /// 예:
        /// -3x²y
        /// </summary>
        public Monomial Negate()
        {
            // The variable/exponent pairs are copied into a new instance, so the original is left
            // unchanged.
            return new Monomial(
                Coefficient.Negate(),
                _variables.Values.Select(x => (x, _powers[x.Name])).ToArray()
            );
        }

        /// <summary>
        /// 계수의 절댓값
        ///
        /// 예:
        /// -3x²y -> 3x²y
        /// </summary>
        public Monomial Abs()
        {
            return new Monomial(
                Coefficient.Abs(),
                _variables.Values.Select(x => (x, _powers[x.Name])).ToArray()
            );
        }

        /// <summary>
        /// 변수 이름순 정렬
        /// 내부 표현에는 영향이 거의 없지만 ToString 순서가 일정해짐
        /// </summary>
        public void SortVariables()
        {
            // Ordinal ordering compares raw character codes, so uppercase names sort before
            // lowercase ones.
            string[] sortedNames = _powers.Keys
                .OrderBy(x => x, StringComparer.Ordinal)
                .ToArray();

            var newVariables = new Dictionary<string, Symbolics>(StringComparer.Ordinal);
            var newPowers = new Dictionary<string, int>(StringComparer.Ordinal);

            foreach (string name in sortedNames)
            {
                newVariables[name] = _variables[name];
                newPowers[name] = _powers[name];
            }

            // Both dictionaries are cleared and refilled in sorted order on this same instance, so
            // the change is visible to anyone holding a reference to it.
            _variables.Clear();
            foreach (KeyValuePair<string, Symbolics> pair in newVariables)
                _variables.Add(pair.Key, pair.Value);

            _powers.Clear();
            foreach (KeyValuePair<string, int> pair in newPowers)
                _powers.Add(pair.Key, pair.Value);
        }

        /// <summary>
        /// 다항식 정규화를 위한 단항식 정렬 기준입니다.
        /// 현재 구현은 변수 이름순 정렬을 사용합니다.
        /// </summary>
        public void Sort()
        {
            SortVariables();
        }

        /// <summary>
        /// ToString and ToLaTeX use this order, so their text does not depend on the order
        /// variables were added.
        /// </summary>
        private IEnumerable<string> SortedVariableNames()
        {
            return _powers.Keys.OrderBy(x => x, StringComparer.Ordinal);
        }

        /// <summary>
        /// 단항식 거듭제곱
        /// </summary>
        public Monomial Pow(int exponent)
        {
            if (exponent < 0)
                throw new ArgumentOutOfRangeException(
                    nameof(exponent),
                    "단항식의 지수는 0 이상이어야 합니다.");

            // Square-and-multiply: for exponent 5 (binary 101), result becomes b, base becomes b^2
            // and then b^4, and result becomes b·b^4 = b^5. Exponent 0 returns the constant 1.
            Monomial result = new(Rational.One);
            Monomial baseMonomial = this;
            int remain = exponent;

            while (remain > 0)
            {
                if ((remain & 1) == 1)
                    result = result.Multiply(baseMonomial);

                remain >>= 1;

                // Squaring is skipped after the last bit because its result would never be used.
                if (remain > 0)
                    baseMonomial = baseMonomial.Multiply(baseMonomial);
            }

            return result;
        }

        /// <summary>
        /// 외부 수식 트리와 LaTeX 변환을 위해 이 단항식을 NumberSystem 식으로 변환합니다.
        /// </summary>
        public INumberSystem ToNumberSystem()
        {
            var factors = new List<INumberSystem>();
            // A coefficient of 1 is left out unless there are no variables, so x yields only the
            // factor x and the constant 5 yields just 5.
            if (Coefficient != Rational.One || _powers.Count == 0)
                factors.Add(Coefficient);

            foreach (string name in _powers.Keys.OrderBy(x => x))
            {
                Symbolics variable = _variables[name];
                int power = _powers[name];
                // An exponent of 1 is emitted as the bare variable instead of a Power node.
                if (power == 1)
                    factors.Add(variable);
                else
                    factors.Add(new Power(variable, power));
            }

            return new NumberProduct(factors).Simplify();
        }

        public static Monomial operator *(Monomial a, Monomial b)
        {
            return a.Multiply(b);
        }

        public static Monomial operator /(Monomial a, Monomial b)
        {
            if (a is null)
                throw new ArgumentNullException(nameof(a));

            return a.Divide(b);
        }

        public static Monomial operator ^(Monomial monomial, int exponent)
        {
            if (monomial is null)
                throw new ArgumentNullException(nameof(monomial));

            return monomial.Pow(exponent);
        }

        public bool Equals(Monomial other)
        {
            if (ReferenceEquals(this, other))
                return true;

            if (other is null)
                return false;

            // Coefficients are compared first, and only if they match does the variable part
            // decide equality.
            if (Coefficient != other.Coefficient)
                return false;

            return SameVariablePart(other);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Monomial);
        }

        public static bool operator ==(Monomial a, Monomial b)
        {
            if (ReferenceEquals(a, b))
                return true;

            if (a is null || b is null)
                return false;

            return a.Equals(b);
        }

        public static bool operator !=(Monomial a, Monomial b)
        {
            return !(a == b);
        }

        public override int GetHashCode()
        {
            int hash = Coefficient.GetHashCode();

            // Entries are hashed in key order, so monomials that are equal regardless of insertion
            // order get the same hash.
            foreach (KeyValuePair<string, int> pair in _powers.OrderBy(x => x.Key))
            {
                hash = HashCode.Combine(hash, pair.Key, pair.Value);
            }

            return hash;
        }

        public override string ToString()
        {
            if (IsZero)
                return "0";

            var result = new StringBuilder();

            // A coefficient of -1 before variables prints as a bare "-", and 1 is omitted: -x^2y
            // prints as "-x^2y", while the constant -1 still prints its coefficient.
            if (Coefficient == -Rational.One && !IsConstant)
                result.Append("-");
            else if (Coefficient != Rational.One || IsConstant)
                result.Append(Coefficient.ToString());

            foreach (string variableName in SortedVariableNames())
            {
                int power = _powers[variableName];

                result.Append(variableName);

                if (power != 1)
                    result.Append("^").Append(power);
            }

            return result.ToString();
        }

        public string ToLaTeX()
        {
            if (IsZero)
                return "0";

            var result = new StringBuilder();

            if (Coefficient == -Rational.One && !IsConstant)
                result.Append("-");
            else if (Coefficient != Rational.One || IsConstant)
                result.Append(Coefficient.ToLaTeX());

            foreach (string variableName in SortedVariableNames())
            {
                int power = _powers[variableName];

                result.Append(variableName);

                // Braces keep multi-digit or negative exponents together in LaTeX, as in x^{12}.
                if (power != 1)
                    result.Append("^{").Append(power).Append("}");
            }

            return result.ToString();
        }

        /// <summary>
        /// Variables and exponents are kept and only the coefficient changes; a zero coefficient is
        /// accepted.
        /// </summary>
        public Monomial WithCoefficient(Rational coefficient)
        {
            if (coefficient is null)
                throw new ArgumentNullException(nameof(coefficient));

            var vars = _variables.Values
                .Select(v => (Variable: v, Power: _powers[v.Name]))
                .ToArray();

            return new Monomial(coefficient, vars);
        }
    }
}
