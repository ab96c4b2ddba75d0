/*
 * Represents a single-variable polynomial as a list of coefficient expressions indexed by
 * exponent, with index 0 the constant term. Every operation returns a new instance through the
 * main constructor, which simplifies each coefficient and trims trailing entries whose IsZero is
 * true, keeping at least one entry. The indexer reads past the end as zero, which lets Add and
 * Subtract walk two lists of different length. Binary operations first require both operands to
 * use the same variable name. Coefficient arithmetic is built from NumberSum, NumberProduct and
 * Power, followed by Simplify.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using NumberSystem;

namespace Polynomial
{
    /// <summary>
    /// The coefficient list is only filled and trimmed in the constructor and is exposed read-only,
    /// so an instance does not change after construction.
    /// </summary>
    public sealed class RealPolynomial
    {
        private readonly List<INumberSystem> _coefficients;

        public string Variable { get; }
        public IReadOnlyList<INumberSystem> Coefficients => _coefficients.AsReadOnly();

        // 다항식의 차수 계산
        public int Degree
        {
            get
            {
                // Scans from the top for the first coefficient not known to be zero; the zero
                // polynomial reports degree 0.
                for (int i = _coefficients.Count - 1; i >= 0; i--)
                {
                    if (!_coefficients[i].IsZero)
                        return i;
                }
                return 0;
            }
        }

        public INumberSystem this[int exponent]
        {
            get
            {
                if (exponent < 0) throw new ArgumentOutOfRangeException(nameof(exponent));
                // Exponents beyond the stored list read as zero, so index 5 of 1 + x gives 0;
                // negative exponents throw.
                return exponent < _coefficients.Count ? _coefficients[exponent] : Rational.Zero;
            }
        }

        /// <summary>
        /// For the zero polynomial this is the stored constant 0.
        /// </summary>
        public INumberSystem LeadingCoefficient => this[Degree];
        public bool IsZero => _coefficients.All(c => c.IsZero);

        public RealPolynomial(string variable, params INumberSystem[] coefficients)
        {
            if (string.IsNullOrWhiteSpace(variable))
                throw new ArgumentException("변수 이름을 지정해야 합니다.", nameof(variable));
            if (coefficients == null || coefficients.Length == 0)
                throw new ArgumentException("계수를 하나 이상 지정해야 합니다.", nameof(coefficients));
            if (coefficients.Any(c => c == null))
                throw new ArgumentException("계수에는 null을 사용할 수 없습니다.", nameof(coefficients));

            Variable = variable;
            _coefficients = coefficients.Select(SimplifyCoefficient).ToList();
            TrimKnownZeroLeadingCoefficients();
        }

        /// <summary>
        /// Defaults the variable name to "x".
        /// </summary>
        public RealPolynomial(params INumberSystem[] coefficients) : this("x", coefficients) { }

        public RealPolynomial(string variable, INumberSystem constant) : this(variable, new[] { constant }) { }

        // 각 계수를 내부 연산이 사용할 수 있도록 정리한다.
        private static INumberSystem SimplifyCoefficient(INumberSystem coefficient)
        {
            if (coefficient == null) throw new ArgumentNullException(nameof(coefficient));
            return coefficient.Simplify();
        }

        private void TrimKnownZeroLeadingCoefficients()
        {
            // Trimming stops at one entry, so the zero polynomial is stored as [0]; for inputs 1,
            // 2, 0, 0 the list becomes [1, 2].
            while (_coefficients.Count > 1 && _coefficients[^1].IsZero)
                _coefficients.RemoveAt(_coefficients.Count - 1);

            if (_coefficients.Count == 0)
                _coefficients.Add(Rational.Zero);
        }

        // 계수 사이의 기본 연산을 구현한다.
        private static INumberSystem AddCoefficient(INumberSystem a, INumberSystem b)
        {
            NumberSum sum = new NumberSum();
            sum.Add(a);
            sum.Add(b);
            return sum.Simplify();
        }

        private static INumberSystem NegateCoefficient(INumberSystem value) => value.Negate().Simplify();

        private static INumberSystem SubtractCoefficient(INumberSystem a, INumberSystem b) =>
            AddCoefficient(a, NegateCoefficient(b));

        private static INumberSystem MultiplyCoefficient(INumberSystem a, INumberSystem b) =>
            new NumberProduct(a, b).Simplify();

        private static INumberSystem DivideCoefficient(INumberSystem a, INumberSystem b)
        {
            // A Rational divisor is inverted exactly, and a zero divisor throws
            // DivideByZeroException; any other divisor is multiplied in as b^-1 and left to
            // Simplify.
            if (b is Rational denominator)
            {
                if (denominator.IsZero)
                    throw new DivideByZeroException();
                return MultiplyCoefficient(a, Rational.One / denominator);
            }

            return new NumberProduct(a, new Power(b, -1)).Simplify();
        }

        public static RealPolynomial Add(RealPolynomial a, RealPolynomial b)
        {
            EnsureSameVariable(a, b);
            // The length covers the longer operand; for a = 1 + x and b = 3, b[1] reads as 0 and
            // the result is 4 + x.
            int length = Math.Max(a._coefficients.Count, b._coefficients.Count);
            INumberSystem[] result = new INumberSystem[length];

            for (int i = 0; i < length; i++)
            {
                result[i] = AddCoefficient(a[i], b[i]);
            }

            return new RealPolynomial(a.Variable, result);
        }

        public static RealPolynomial Subtract(RealPolynomial a, RealPolynomial b)
        {
            EnsureSameVariable(a, b);
            int length = Math.Max(a._coefficients.Count, b._coefficients.Count);
            INumberSystem[] result = new INumberSystem[length];

            // This is the same walk as Add with b negated; leading entries that simplify to zero
            // are trimmed by the constructor, so the degree can drop.
            for (int i = 0; i < length; i++)
                result[i] = SubtractCoefficient(a[i], b[i]);

            return new RealPolynomial(a.Variable, result);
        }

        public static RealPolynomial Multiply(RealPolynomial a, RealPolynomial b)
        {
            EnsureSameVariable(a, b);
            // The product has degree a.Degree + b.Degree, and each pair of coefficients
            // accumulates at index i + j: (1 + x)(1 + x) gives [1, 1 + 1, 1], that is 1 + 2x +
            // x^2.
            INumberSystem[] result = Enumerable.Repeat((INumberSystem)Rational.Zero, a.Degree + b.Degree + 1).ToArray();

            for (int i = 0; i <= a.Degree; i++)
            {
                for (int j = 0; j <= b.Degree; j++)
                {
                    INumberSystem product = MultiplyCoefficient(a[i], b[j]);
                    result[i + j] = AddCoefficient(result[i + j], product);
                }
            }

            return new RealPolynomial(a.Variable, result);
        }

        public static RealPolynomial operator +(RealPolynomial a, RealPolynomial b) => Add(a, b);
        public static RealPolynomial operator -(RealPolynomial a, RealPolynomial b) => Subtract(a, b);
        public static RealPolynomial operator *(RealPolynomial a, RealPolynomial b) => Multiply(a, b);
        public static RealPolynomial operator *(RealPolynomial a, INumberSystem b) => a.Scale(b);
        public static RealPolynomial operator *(INumberSystem a, RealPolynomial b) => b.Scale(a);

        public RealPolynomial Scale(INumberSystem scalar)
        {
            if (scalar == null) throw new ArgumentNullException(nameof(scalar));
            // Every coefficient is multiplied by the scalar; results that are zero at the top are
            // trimmed by the constructor, down to a single constant if needed.
            INumberSystem[] result = _coefficients.Select(c => MultiplyCoefficient(c, scalar)).ToArray();
            return new RealPolynomial(Variable, result);
        }

        public RealPolynomial Differentiate()
        {
            // A constant differentiates to the zero polynomial.
            if (Degree == 0) return new RealPolynomial(Variable, Rational.Zero);
            INumberSystem[] result = new INumberSystem[Degree];
            // Coefficient i moves to index i - 1, multiplied by i: 5 + 3x + 2x^2 gives [3, 4],
            // that is 3 + 4x.
            for (int i = 1; i <= Degree; i++)
            {
                result[i - 1] = MultiplyCoefficient(_coefficients[i], new Rational(i));
            }

            return new RealPolynomial(Variable, result);
        }

        public INumberSystem Evaluate(INumberSystem value)
        {
            if (value == null) throw new ArgumentNullException(nameof(value));
            // Uses Horner's rule from the leading coefficient down: 2x^2 + 3x + 5 at 2 runs 2,
            // then 2*2 + 3 = 7, then 7*2 + 5 = 19.
            INumberSystem result = _coefficients[Degree];
            for (int index = Degree - 1; index >= 0; index--)
            {
                result = AddCoefficient(MultiplyCoefficient(result, value), _coefficients[index]);
            }

            return result.Simplify();
        }

        private static void EnsureSameVariable(RealPolynomial a, RealPolynomial b)
        {
            if (a == null || b == null) throw new ArgumentNullException("다항식은 null일 수 없습니다.");
            // Names are compared with ordinal string equality, so "x" and "X" are different
            // variables.
            if (a.Variable != b.Variable)
            {
                throw new ArgumentException("서로 다른 변수의 다항식은 직접 연산할 수 없습니다. 먼저 변수 이름을 통일하세요.");
            }
        }

        public INumberSystem ToNumberSystem()
        {
            NumberSum sum = new NumberSum();
            Symbolics variable = new Symbolics(Variable);

            for (int i = 0; i <= Degree; i++)
            {
                INumberSystem coefficient = _coefficients[i];
                if (coefficient.IsZero) continue;

                // The constant term is added as it is, x^1 uses the bare Symbolics, and higher
                // degrees use Power; zero coefficients contribute nothing.
                if (i == 0)
                {
                    sum.Add(coefficient);
                    continue;
                }

                INumberSystem power = i == 1 ? variable : new Power(variable, i);
                sum.Add(new NumberProduct(coefficient, power));
            }

            return sum.Simplify();
        }

        public string ToLaTeX()
        {
            if (IsZero) return "0";

            StringBuilder result = new StringBuilder();
            bool needsPlus = false;

            // Terms run from the highest degree down, each non-constant one written as "(c)x^{n}"
            // with the exponent left out at 1, all joined with " + ".
            for (int degreeValue = Degree; degreeValue >= 0; degreeValue--)
            {
                INumberSystem coefficient = _coefficients[degreeValue];
                if (coefficient.IsZero) continue;

                if (needsPlus) result.Append(" + ");
                string coefficientText = coefficient.ToLaTeX();

                if (degreeValue == 0) result.Append(coefficientText);
                else
                {
                    result.Append("(").Append(coefficientText).Append(")");
                    result.Append(Variable);
                    if (degreeValue > 1) result.Append("^{").Append(degreeValue).Append("}");
                }
                needsPlus = true;
            }

            return result.ToString();
        }

        public override string ToString()
        {
            if (IsZero) return "0";

            StringBuilder result = new StringBuilder();
            bool needsPlus = false;

            // Uses the same layout as ToLaTeX in plain text: 2x^2 + 3x + 5 prints as "(2)*x^2 +
            // (3)*x + 5".
            for (int degreeValue = Degree; degreeValue >= 0; degreeValue--)
            {
                INumberSystem coefficient = _coefficients[degreeValue];
                if (coefficient.IsZero) continue;

                if (needsPlus) result.Append(" + ");

                if (degreeValue == 0) result.Append(coefficient);
                else
                {
                    result.Append("(").Append(coefficient).Append(")*").Append(Variable);
                    if (degreeValue > 1) result.Append("^").Append(degreeValue);
                }

                needsPlus = true;
            }

            return result.ToString();
        }
    }
}
