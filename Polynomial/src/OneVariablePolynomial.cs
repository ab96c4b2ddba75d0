/*
 * Single-variable polynomial with Rational coefficients stored in ascending order, where index i
 * holds the coefficient of the i-th power. Every constructor trims trailing zeros, so the zero
 * polynomial is the one-element array [0]; arithmetic and division rely on that form to find
 * Degree and the leading coefficient. Operations return new instances built by the params
 * constructor. Root finding takes candidates from the rational root theorem, tests them by Horner
 * evaluation and deflates by long division. Formatting writes terms from highest power to lowest,
 * with Name as a prefix.
 */
using NumberSystem;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Text;
using System.Windows.Controls;

namespace Polynomial
{
    public class OneVariablePolynomial : IEquatable<OneVariablePolynomial>
    {
        /// <summary>
        /// Trimmed, ascending array; it is never empty and never ends in a zero unless it is
        /// exactly [0].
        /// </summary>
        public Rational[] Coefficients { get; private set; }
        public int Degree => Coefficients.Length - 1;
        public Rational LeadingCoefficient => Coefficients[Degree];
        /// <summary>
        /// Correct only because of trimming: the sole zero polynomial has Degree 0 and a zero
        /// constant.
        /// </summary>
        public bool IsZero => Degree == 0 && Coefficients[0].IsZero;
        /// <summary>
        /// A new instance on each access, so callers can set Variable or Name on it without
        /// affecting other results.
        /// </summary>
        public static OneVariablePolynomial Zero => new OneVariablePolynomial(new Rational[] { Rational.Zero });
        public OneVariablePolynomial() : this(new Rational[] { Rational.Zero }) { }
        /// <summary>
        /// Variable and Name only affect formatting; results of arithmetic come from the params
        /// constructor and revert to "x" and "f(x)".
        /// </summary>
        public string Variable { get; set; } = "x";
        public string Name { get; set; } = "f(x)";
        public OneVariablePolynomial(params Rational[] coefficients)
        {
            if (coefficients == null || coefficients.Length == 0)
                Coefficients = new Rational[] { Rational.Zero };
            else
                Coefficients = Trim(coefficients);
        }

        /// <summary>
        /// A null name is kept and makes ToString and ToLaTeX print the bare polynomial; a null or
        /// empty variable falls back to "x".
        /// </summary>
        public OneVariablePolynomial(string variable, string name, params Rational[] coefficients)
        {
            Variable = string.IsNullOrEmpty(variable) ? "x" : variable;
            Name = name;

            if (coefficients == null || coefficients.Length == 0)
                Coefficients = new Rational[] { Rational.Zero };
            else
                Coefficients = Trim(coefficients);
        }

        /// <summary>
        /// Reverses highest-first input into storage order: (1, -3, 2) becomes [2, -3, 1], which is
        /// x^2 - 3x + 2.
        /// </summary>
        public static OneVariablePolynomial FromDescending(params Rational[] coefficients)
        {
            if (coefficients == null || coefficients.Length == 0) return Zero;
            Rational[] ascending = new Rational[coefficients.Length];
            for (int i = 0; i < coefficients.Length; i++) ascending[i] = coefficients[coefficients.Length - 1 - i];
            return new OneVariablePolynomial(ascending);
        }
        /// <summary>
        /// Stops at index 0, so [1, 2, 0, 0] becomes [1, 2] and [0, 0] becomes [0].
        /// </summary>
        private static Rational[] Trim(Rational[] source)
        {
            int end = source.Length - 1;
            while (end > 0 && source[end].IsZero)
                end--;

            Rational[] r = new Rational[end + 1];
            Array.Copy(source, r, r.Length);
            return r;
        }

        /// <summary>
        /// Out-of-range powers read as zero, which lets Add and Subtract loop to the longer length
        /// without checking the shorter operand.
        /// </summary>
        public Rational this[int degree]
        {
            get
            {
                if (degree < 0 || degree >= Coefficients.Length)
                    return Rational.Zero;
                return Coefficients[degree];
            }
        }

        /// <summary>
        /// Horner's scheme from the top coefficient down; for x^2 - 3x + 2 at x = 2 the running
        /// value is 1, then -1, then 0.
        /// </summary>
        public Rational Evaluate(Rational x)
        {
            Rational result = Rational.Zero;
            for (int i = Degree; i >= 0; i--)
                result = result * x + Coefficients[i];
            return result;
        }

        /// <summary>
        /// The same Horner loop in double, so coefficients are converted and the result can carry
        /// rounding error.
        /// </summary>
        public double EvaluateDouble(double x)
        {
            double result = 0;
            for (int i = Degree; i >= 0; i--)
                result = result * x + Coefficients[i].ToDouble();
            return result;
        }

        public decimal EvaluateDecimal(decimal x)
        {
            decimal result = 0;
            for (int i = Degree; i >= 0; i--)
                result = result * x + Coefficients[i].ToDecimal();
            return result;
        }

        /// <summary>
        /// Horner's loop again, built from NumberProduct and NumberOperation.Add so x may be any
        /// INumberSystem value.
        /// </summary>
        public INumberSystem Evaluate(INumberSystem x)
        {
            INumberSystem result = Rational.Zero;
            for (int i = Degree; i >= 0; i--)
                result = NumberOperation.Add(new NumberProduct(result, x), Coefficients[i]);
            return result;
        }

        /// <summary>
        /// Remainder theorem: dividing by (x - a) leaves the constant f(a).
        /// </summary>
        public Rational RemainderAt(Rational x) => Evaluate(x);

        public bool IsRoot(Rational x) => Evaluate(x).IsZero;
        public bool IsFactor(Rational x) => IsRoot(x);

        /// <summary>
        /// The divisor [-root, 1] is x - root; a nonzero remainder means root is not a root, and
        /// the method throws.
        /// </summary>
        public OneVariablePolynomial DivideByRoot(Rational root)
        {
            OneVariablePolynomial divisor = new OneVariablePolynomial(-root, Rational.One);
            var (quotient, remainder) = Divide(this, divisor);

            if (!remainder.IsZero)
                throw new ArithmeticException("주어진 값은 근이 아니므로 (x-r)로 나누어 떨어지지 않습니다.");

            return quotient;
        }

        /// <summary>
        /// The constructor trims the sum, so (x^2 + 1) + (-x^2) gives [1] with Degree 0.
        /// </summary>
        public static OneVariablePolynomial Add(OneVariablePolynomial a, OneVariablePolynomial b)
        {
            if (a is null || b is null) throw new ArgumentNullException();

            int length = Math.Max(a.Coefficients.Length, b.Coefficients.Length);
            Rational[] result = new Rational[length];

            for (int i = 0; i < length; i++)
                result[i] = a[i] + b[i];

            return new OneVariablePolynomial(result);
        }

        public static OneVariablePolynomial Subtract(OneVariablePolynomial a, OneVariablePolynomial b)
        {
            if (a is null || b is null) throw new ArgumentNullException();

            int length = Math.Max(a.Coefficients.Length, b.Coefficients.Length);
            Rational[] result = new Rational[length];

            for (int i = 0; i < length; i++)
                result[i] = a[i] - b[i];

            return new OneVariablePolynomial(result);
        }

        /// <summary>
        /// Convolution: the coefficient of x^(i+j) collects a[i]*b[j], and the result has degree
        /// a.Degree + b.Degree.
        /// </summary>
        public static OneVariablePolynomial Multiply(OneVariablePolynomial a, OneVariablePolynomial b)
        {
            if (a is null || b is null) throw new ArgumentNullException();
            if (a.IsZero || b.IsZero) return Zero;

            Rational[] result = new Rational[a.Degree + b.Degree + 1];

            // Rational is a reference type (it is compared with null elsewhere here), so the slots
            // must hold zero before += can add to them.
            for (int i = 0; i < result.Length; i++)
                result[i] = Rational.Zero;

            for (int i = 0; i <= a.Degree; i++)
            {
                for (int j = 0; j <= b.Degree; j++)
                    result[i + j] += a[i] * b[j];
            }

            return new OneVariablePolynomial(result);
        }

        public static OneVariablePolynomial MultiplyScalar(OneVariablePolynomial a, Rational scalar)
        {
            if (a == null) throw new ArgumentNullException(nameof(a));
            // Returns the zero polynomial at once; no all-zero array needs to be built and
            // trimmed.
            if (scalar.IsZero) return Zero;

            Rational[] result = new Rational[a.Coefficients.Length];
            for (int i = 0; i < result.Length; i++)
                result[i] = a[i] * scalar;

            return new OneVariablePolynomial(result);
        }

        public OneVariablePolynomial Add(OneVariablePolynomial other) => Add(this, other);
        public OneVariablePolynomial Subtract(OneVariablePolynomial other) => Subtract(this, other);
        public OneVariablePolynomial Multiply(OneVariablePolynomial other) => Multiply(this, other);
        public OneVariablePolynomial MultiplyScalar(Rational scalar) => MultiplyScalar(this, scalar);
        public OneVariablePolynomial Negate() => MultiplyScalar(this, -Rational.One);

        public static OneVariablePolynomial operator +(OneVariablePolynomial a, OneVariablePolynomial b)
            => Add(a, b);

        public static OneVariablePolynomial operator -(OneVariablePolynomial a, OneVariablePolynomial b)
            => Subtract(a, b);

        public static OneVariablePolynomial operator *(OneVariablePolynomial a, OneVariablePolynomial b)
            => Multiply(a, b);
        public static OneVariablePolynomial operator *(OneVariablePolynomial a, Rational b)
            => MultiplyScalar(a, b);
        public static OneVariablePolynomial operator *(Rational a, OneVariablePolynomial b)
            => MultiplyScalar(b, a);
        public static OneVariablePolynomial operator /(OneVariablePolynomial a, Rational b)
        {
            // Checked before Reciprocal, so dividing by zero fails with DivideByZeroException.
            if (b.IsZero) throw new DivideByZeroException();
            return MultiplyScalar(a, b.Reciprocal());
        }
        /// <summary>
        /// Discards the remainder, so (x^2 + 1) / x gives x.
        /// </summary>
        public static OneVariablePolynomial operator /(OneVariablePolynomial a, OneVariablePolynomial b)
            => Divide(a, b).quotient;

        /// <summary>
        /// Polynomial long division; each step cancels the remainder's leading term. For (x^2 - 3x
        /// + 2) / (x - 1), step one adds 1 at power 1 and leaves -2x + 2, step two adds -2 at power
        /// 0 and leaves 0, giving (x - 2, 0). On return the remainder is zero or of lower degree
        /// than the divisor.
        /// </summary>
        public static (OneVariablePolynomial quotient, OneVariablePolynomial remainder) Divide(
            OneVariablePolynomial dividend,
            OneVariablePolynomial divisor)
        {
            if (dividend is null || divisor is null) throw new ArgumentNullException();
            if (divisor.IsZero)
                throw new DivideByZeroException("0인 다항식으로 나눌 수 없습니다.");

            if (dividend.IsZero)
                return (Zero, Zero);

            // The dividend instance itself is returned as the remainder.
            if (dividend.Degree < divisor.Degree)
                return (Zero, dividend);

            OneVariablePolynomial remainder = dividend;
            // One slot per power from 0 to the degree difference, each filled with zero because
            // Rational slots start as null.
            Rational[] quotientCoefficients = new Rational[dividend.Degree - divisor.Degree + 1];

            for (int i = 0; i < quotientCoefficients.Length; i++)
                quotientCoefficients[i] = Rational.Zero;

            while (!remainder.IsZero && remainder.Degree >= divisor.Degree)
            {
                int degreeDifference = remainder.Degree - divisor.Degree;
                Rational coefficient = remainder.LeadingCoefficient / divisor.LeadingCoefficient;

                quotientCoefficients[degreeDifference] += coefficient;

                Rational[] termCoefficients = new Rational[degreeDifference + 1];
                for (int i = 0; i < termCoefficients.Length; i++)
                    termCoefficients[i] = Rational.Zero;

                termCoefficients[degreeDifference] = coefficient;
                OneVariablePolynomial quotientTerm = new OneVariablePolynomial(termCoefficients);

                OneVariablePolynomial next = remainder - (quotientTerm * divisor);

                // Each step must lower the remainder's degree; if it does not, the loop throws
                // rather than running forever.
                if (!next.IsZero && next.Degree >= remainder.Degree)
                    throw new InvalidOperationException("다항식 나눗셈 중 차수가 감소하지 않았습니다.");

                remainder = next;
            }

            return (new OneVariablePolynomial(quotientCoefficients), remainder);
        }

        public (OneVariablePolynomial quotient, OneVariablePolynomial remainder) Divide(
            OneVariablePolynomial divisor)
            => Divide(this, divisor);

        public OneVariablePolynomial Quotient(OneVariablePolynomial divisor)
            => Divide(this, divisor).quotient;

        public OneVariablePolynomial Remainder(OneVariablePolynomial divisor)
            => Divide(this, divisor).remainder;
        /// <summary>
        /// Scales every coefficient by the LCM of all denominators to get integers with the same
        /// roots; [1/2, 1/3] uses LCM 6 and becomes [3, 2].
        /// </summary>
        private int[] ToIntegerCoefficients()
        {
            BigInteger lcm = 1;
            foreach (var coeff in Coefficients)
                lcm = Integer.LCM(lcm, coeff.Denominator);

            int[] intCoeffs = new int[Coefficients.Length];
            for (int i = 0; i < Coefficients.Length; i++)
            {
                Rational val = Coefficients[i] * new Rational(lcm);
                // Assuming numbers are small enough to fit into Int
                intCoeffs[i] = val.Sign * (int)val.Numerator / (int)val.Denominator;
            }
            return intCoeffs;
        }
        /// <summary>
        /// Lazily yields candidates p/q, with p a divisor of the constant term and q a divisor of
        /// the leading coefficient, each distinct value once. A caller that stops enumerating stops
        /// the generation.
        /// </summary>
        public IEnumerable<Rational> GenerateRationalRootCandidates()
        {
            // Zero polynomial has infinite roots; constant has no roots.
            if (IsZero || Degree == 0)
                yield break;

            int[] intCoeffs = ToIntegerCoefficients();
            int constantTerm = intCoeffs[0];
            int leadingTerm = intCoeffs[^1];

            // If constant term is 0, x=0 is a root, and we can reduce the polynomial.
            if (constantTerm == 0)
            {
                yield return Rational.Zero; // x = 0 is a rational root

                // We need to normalize the constant term so we can find the other roots
                int nextIndex = 0;
                while (nextIndex < intCoeffs.Length && intCoeffs[nextIndex] == 0)
                    nextIndex++;

                // Unreachable for a polynomial that passed the IsZero check, since the leading
                // coefficient is nonzero.
                if (nextIndex >= intCoeffs.Length) yield break;

                // Skipping the low zero coefficients acts like dividing out x^k, so the lowest
                // nonzero coefficient becomes the constant term.
                constantTerm = intCoeffs[nextIndex];
            }

            // Get divisors (factors) of the constant term and leading coefficient
            List<int> pDivisors = Integer.GetDivisors(constantTerm, true);
            List<int> qDivisors = Integer.GetDivisors(leadingTerm, false);

            // Different pairs can give the same value (1/1 and 2/2); the set makes each be yielded
            // once.
            HashSet<Rational> seen = new HashSet<Rational>();

            foreach (int p in pDivisors)
            {
                foreach (int q in qDivisors)
                {
                    Rational candidate = new Rational(p, q);

                    if (seen.Add(candidate))
                        yield return candidate;
                }
            }
        }
        /// <summary>
        /// Returns each distinct rational root with its multiplicity, in the order the roots are
        /// found. A constant or zero polynomial gives an empty list.
        /// </summary>
        public List<(Rational Root, int Multiplicity)> FindAllRationalRoots()
        {
            List<(Rational Root, int Multiplicity)> roots = new List<(Rational Root, int Multiplicity)>();

            OneVariablePolynomial p = this;
            // Linear case solved directly: 2x + 3 gives -3/2.
            if (Degree == 1)
            {
                Rational root = -Coefficients[0] / Coefficients[1];
                roots.Add((root, 1));
                return roots;
            }
            // Each pass finds one root, removes every copy of it, and continues on the quotient.
            // For x^3 - 3x + 2 = (x - 1)^2 (x + 2), root 1 is removed twice and -2 once, in
            // whichever order the candidates produce them.
            while (p.Degree > 0)
            {
                Rational foundRoot = null;

                // Find the first valid rational root
                foreach (Rational candidate in p.GenerateRationalRootCandidates())
                {
                    if (p.Evaluate(candidate).IsZero)
                    {
                        foundRoot = candidate;
                        break;
                    }
                }

                // If no root is found, the remaining polynomial has only irrational/complex roots.
                if (foundRoot == null)
                    break;

                Rational r = foundRoot;
                // Setup divisor (x - r)
                // The divisor's coefficients are [-r, 1] (since x - r = 1*x + (-r))
                OneVariablePolynomial divisor = new OneVariablePolynomial(-r, Rational.One);

                int multiplicity = 0;

                // Synthetic/Polynomial Division
                while (p.Degree > 0)
                {
                    var (quotient, remainder) = Divide(p, divisor);

                    if (!remainder.IsZero)
                        break; // Root no longer divides evenly

                    p = quotient;
                    multiplicity++;
                }

                roots.Add((r, multiplicity));
            }

            return roots;
        }

        // Helper method to just get the roots without multiplicities
        public List<Rational> FindRationalRootsOnly()
        {
            // Each distinct root appears once, in discovery order, without repeats for
            // multiplicity.
            return FindAllRationalRoots().Select(r => r.Root).ToList();
        }
        /// <summary>
        /// Compares only the trimmed coefficient arrays, so Variable and Name are ignored and y^2
        /// equals x^2.
        /// </summary>
        public bool Equals(OneVariablePolynomial other)
        {
            if (other is null) return false;

            if (Coefficients.Length != other.Coefficients.Length)
                return false;

            for (int i = 0; i < Coefficients.Length; i++)
            {
                if (!Coefficients[i].Equals(other.Coefficients[i]))
                    return false;
            }

            return true;
        }

        public override bool Equals(object obj)
            => Equals(obj as OneVariablePolynomial);

        public static bool operator ==(OneVariablePolynomial a, OneVariablePolynomial b)
        {
            // The reference check first also makes two nulls equal.
            if (ReferenceEquals(a, b))
                return true;

            if (a is null || b is null)
                return false;

            return a.Equals(b);
        }

        public static bool operator !=(OneVariablePolynomial a, OneVariablePolynomial b)
            => !(a == b);

        /// <summary>
        /// Built only from the coefficients, so polynomials that are equal also hash equally.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 17;
            foreach (Rational coefficient in Coefficients)
                hash = hash * 31 + coefficient.GetHashCode();
            return hash;
        }

        /// <summary>
        /// Writes terms from highest power down and skips zero coefficients. A coefficient of 1 is
        /// omitted on non-constant terms, and "*" joins coefficient and variable. [2, -3, 1] named
        /// "f(x)" prints "f(x)=x^2 - 3*x + 2".
        /// </summary>
        public override string ToString()
        {
            if (IsZero)
                return Name is null ? "0" : Name + "=0";

            StringBuilder sb = new StringBuilder();
            bool started = false;

            for (int i = Degree; i >= 0; i--)
            {
                Rational coefficient = Coefficients[i];
                if (coefficient.IsZero)
                    continue;


                bool negative = coefficient.Sign < 0;
                Rational abs = coefficient.Abs();

                // Only the first printed term shows its sign directly; later terms turn it into a
                // spaced operator and print the absolute value.
                if (!started)
                {
                    if (negative)
                        sb.Append("-");
                }
                else
                {
                    sb.Append(negative ? " - " : " + ");
                }

                if (i == 0)
                {
                    sb.Append(abs);
                }
                else
                {
                    if (abs != Rational.One)
                        sb.Append(abs).Append("*");

                    sb.Append(Variable);

                    if (i > 1)
                        sb.Append("^").Append(i);
                }

                started = true;
            }

            String result = sb.ToString();
            // Name을 형태의 타입 힌트로 사용하는 편이므로 이렇게 하자
            return Name is null ? result : Name + "=" + result;
        }

        /// <summary>
        /// Same term rules as ToString for LaTeX: no spaces or "*", coefficients written with their
        /// own ToLaTeX, and exponents braced as ^{2}.
        /// </summary>
        public string ToLaTeX()
        {
            if (IsZero)
                return Name is null ? "0" : Name + "=0";

            StringBuilder sb = new StringBuilder();
            bool started = false;

            for (int i = Degree; i >= 0; i--)
            {
                Rational coefficient = Coefficients[i];
                if (coefficient.IsZero)
                    continue;

                bool negative = coefficient.Sign < 0;
                Rational abs = coefficient.Abs();

                if (!started)
                {
                    if (negative)
                        sb.Append("-");
                }
                else
                {
                    sb.Append(negative ? "-" : "+");
                }

                if (i == 0)
                {
                    sb.Append(abs.ToLaTeX());
                }
                else
                {
                    if (abs != Rational.One)
                        sb.Append(abs.ToLaTeX());

                    sb.Append(Variable);

                    if (i > 1)
                        sb.Append("^{" + i.ToString() + "}");
                }

                started = true;
            }
            string result = sb.ToString();

            // Name을 형태의 타입 힌트로 사용하는 편이므로 이렇게 하자
            return Name is null ? result : Name + "=" + result;
        }

        /// <summary>
        /// Renders the ToLaTeX text, including any Name prefix, through LaTexRenderer with the
        /// given font size and padding.
        /// </summary>
        public Canvas ToCanvas(double fontSize = 24.0, double padding = 4.0)
            => LaTexRenderer.Render(ToLaTeX(), fontSize, padding);
    }
}
