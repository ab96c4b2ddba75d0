/*
 * Turns typed equation text into a quadratic p(x) = 0 with exact rational coefficients, plus the
 * rearrangement steps to display. Parse splits the text at its single '=' and parses each side
 * into a tree. It folds every decimal and fraction denominator into one least common multiple,
 * then evaluates both sides through the recursive EvaluatePolynomial and EvaluateConstant. Both
 * sides are scaled by that multiple and the right is subtracted from the left. Only degree exactly
 * 2 is accepted, and a negative quadratic coefficient is flipped before returning.
 */
using NumberSystem;
using Polynomial;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using static Polynomial.InputExpressionParser;

namespace PolynomialEquation;

/// <summary>
/// One displayed line of working: LaTeX plus an optional note. Null arguments become empty strings,
/// so readers can test Note with string.IsNullOrEmpty and need no null check.
/// </summary>
public sealed class QuadraticEquationStep
{
    public string Latex { get; }
    public string Note { get; }

    public QuadraticEquationStep(string latex, string note = "")
    {
        Latex = latex ?? string.Empty;
        Note = note ?? string.Empty;
    }
}

/// <summary>
/// Output of Parse: StandardPolynomial leads with a positive quadratic coefficient, DenominatorLcm
/// is the factor both sides were multiplied by (1 if none), and Steps may be empty.
/// </summary>
public sealed class QuadraticEquationParseResult
{
    public OneVariablePolynomial StandardPolynomial { get; internal set; } = null!;
    public string Variable { get; internal set; } = "x";
    public string OriginalLatex { get; internal set; } = null!;
    public BigInteger DenominatorLcm { get; internal set; } = BigInteger.One;
    public List<QuadraticEquationStep> Steps { get; } = new();
}

public static class QuadraticEquationInputInterpreter
{
    public static QuadraticEquationParseResult Parse(string input)
    {
        // The typographic minus that the keypad inserts becomes an ASCII hyphen and all spaces are
        // dropped, so the parser sees one compact form.
        string normalized = input.Replace('−', '-').Replace(" ", string.Empty);
        int equalIndex = normalized.IndexOf('=');
        // The second search starts after the first '=', so "x=1=2" is rejected while a single '='
        // passes.
        if (equalIndex >= 0 && normalized.IndexOf('=', equalIndex + 1) >= 0)
            throw new FormatException("등호는 한 개만 입력해 주세요.");

        // Without '=' the whole input is the left side and the right side is "0", so "x^2-1" means
        // x^2-1=0; "=3" or "x^2=" leaves one side empty and is rejected.
        string leftText = equalIndex < 0 ? normalized : normalized[..equalIndex];
        string rightText = equalIndex < 0 ? "0" : normalized[(equalIndex + 1)..];
        if (leftText.Length == 0 || rightText.Length == 0)
            throw new FormatException("등호의 양쪽에 식을 모두 입력해 주세요.");

        ExprNode leftRoot = InputExpressionParser.Parse(leftText);
        ExprNode rightRoot = InputExpressionParser.Parse(rightText);

        // Checked first so a variable in a denominator gets its own message, instead of failing
        // inside EvaluateConstant during the LCM loop below.
        foreach (ExprNode root in new[] { leftRoot, rightRoot })
            foreach (QuotientNode quotient in root.SelfAndDescendants().OfType<QuotientNode>())
                if (quotient.Denominator.SelfAndDescendants().Any(n => n is VariableNode))
                    throw new NotSupportedException("분모에 미지수가 포함되어 있습니다. 이 계산기는 유리계수 이차방정식만 처리할 수 있습니다.");

        bool hadQuotient = new[] { leftRoot, rightRoot }
            .SelectMany(root => root.SelfAndDescendants())
            .Any(node => node is QuotientNode);

        // Starts at 1 and absorbs the denominator of each decimal literal and the absolute signed
        // numerator of each fraction's constant denominator. For x^2/6+x/4=1, the fraction
        // denominators 6 and then 4 take it 1 → 6 → 12; a literal 0.3 would add 10.
        BigInteger denominatorLcm = BigInteger.One;
        foreach (ExprNode root in new[] { leftRoot, rightRoot })
        {
            foreach (NumberNode number in root.SelfAndDescendants().OfType<NumberNode>())
            {
                BigInteger denominator = ParseRational(number.Text).Denominator;
                denominatorLcm = LeastCommonMultiple(denominatorLcm, denominator);
            }

            foreach (QuotientNode quotient in root.SelfAndDescendants().OfType<QuotientNode>())
            {
                Rational d = EvaluateConstant(quotient.Denominator);
                if (d.IsZero) throw new DivideByZeroException("분모가 0인 분수가 있습니다.");
                BigInteger denominator = BigInteger.Abs(d.SignedNumerator);
                if (denominator.IsZero) throw new DivideByZeroException("분모가 0인 분수가 있습니다.");
                denominatorLcm = LeastCommonMultiple(denominatorLcm, denominator);
            }
        }

        // Evaluated exactly, then scaled by the LCM, so x^2/6+x/4=1 becomes 2x^2+3x = 12 before
        // the subtraction.
        OneVariablePolynomial left = EvaluatePolynomial(leftRoot);
        OneVariablePolynomial right = EvaluatePolynomial(rightRoot);

        left = OneVariablePolynomial.MultiplyScalar(left, new Rational(denominatorLcm, BigInteger.One));
        right = OneVariablePolynomial.MultiplyScalar(right, new Rational(denominatorLcm, BigInteger.One));

        string variable = FindVariable(leftRoot, rightRoot);

        left.Variable = variable;
        right.Variable = variable;
        left.Name = null;
        right.Name = null;

        OneVariablePolynomial standard = OneVariablePolynomial.Subtract(left, right);
        standard.Variable = variable;
        standard.Name = null;

        // Only degree 2 passes. x^3=x+1 fails here, and x^2=x^2+1, whose squares cancel to degree
        // 0, fails on the next check, as does input with no letter, since FindVariable then falls
        // back to x.
        if (standard.Degree > 2)
            throw new NotSupportedException($"정리한 식의 차수가 {standard.Degree}차입니다. 이 계산기는 이차방정식까지만 처리합니다.");

        if (standard.Degree < 2)
            throw new NotSupportedException("정리한 식이 이차방정식이 아닙니다. 이차항의 계수가 0인지 확인해 주세요.");

        var result = new QuadraticEquationParseResult
        {
            Variable = variable,
            StandardPolynomial = standard,
            DenominatorLcm = denominatorLcm,
            OriginalLatex = SolutionProcessStringCall.Equation(InputLatexWriter.ToLatex(leftRoot), InputLatexWriter.ToLatex(rightRoot))
        };

        // True only when the input already has standard shape: no fractions or decimal
        // denominators, right side zero, and no grouped sums or powers of compound bases on the
        // left, e.g. 2x^2-3x+1=0. Then no rearrangement step is recorded.
        bool standardInput = !hadQuotient && denominatorLcm == BigInteger.One && right.IsZero && IsStandardFormShape(leftRoot);

        // Fraction input yields three steps: the original with the LCM note, both sides scaled,
        // then standard form. Other non-standard input, including decimals without fractions or a
        // fraction whose LCM is 1, gets only the standard-form step.
        if (hadQuotient && denominatorLcm != BigInteger.One)
        {
            result.Steps.Add(new QuadraticEquationStep(result.OriginalLatex, SolutionProcessStringCall.MultiplyBothSidesByLcm(denominatorLcm)));
            string multiplied = SolutionProcessStringCall.Equation(left.ToLaTeX(), right.ToLaTeX());
            result.Steps.Add(new QuadraticEquationStep(multiplied, ""));
            result.Steps.Add(new QuadraticEquationStep(SolutionProcessStringCall.Equation(standard.ToLaTeX(), "0"), ""));
        }
        else if (!standardInput)
        {
            result.Steps.Add(new QuadraticEquationStep(SolutionProcessStringCall.Equation(standard.ToLaTeX(), "0"), ""));
        }

        // A negative quadratic coefficient is flipped by multiplying by −1. The reason is attached
        // to the last step, or to a new standard-form step when none exists, so -x^2+1=0 typed
        // directly shows that equation with the note, then x^2-1=0.
        if (standard.Coefficients[2].Sign < 0)
        {
            if (result.Steps.Count > 0)
            {
                var last = result.Steps[^1];
                string note = string.IsNullOrEmpty(last.Note) ? "양변에 −1을 곱하여 이차항의 계수를 양수로 만든다" : last.Note + " / 양변에 −1을 곱하여 이차항의 계수를 양수로 만든다";
                result.Steps[^1] = new QuadraticEquationStep(last.Latex, note);
            }
            else
            {
                result.Steps.Add(new QuadraticEquationStep(SolutionProcessStringCall.Equation(standard.ToLaTeX(), "0"), "양변에 −1을 곱하여 이차항의 계수를 양수로 만든다"));
            }

            standard = OneVariablePolynomial.MultiplyScalar(standard, new Rational(-1));
            standard.Variable = variable;
            standard.Name = null;
            result.StandardPolynomial = standard;
            result.Steps.Add(new QuadraticEquationStep(SolutionProcessStringCall.Equation(standard.ToLaTeX(), "0"), ""));
        }
        return result;
    }

    /// <summary>
    /// Rejects any power whose unwrapped base is neither the variable nor a number, and any
    /// parenthesised group holding a sum. So 2x^2-3x+1 passes while (x-1)^2 does not.
    /// </summary>
    private static bool IsStandardFormShape(ExprNode expression)
    {
        foreach (ExprNode node in expression.SelfAndDescendants())
        {
            if (node is PowerNode power)
            {
                ExprNode exponentBase = power.Base.Unwrap();
                if (!(exponentBase is VariableNode || exponentBase is NumberNode))
                    return false;
            }
            if (node is GroupNode group && group.Inner.Unwrap() is SumNode)
                return false;
        }
        return true;
    }

    /// <summary>
    /// Divides before multiplying to keep the intermediate small; the absolute value removes sign.
    /// For a=6, b=4: 6/2*4 = 12. A zero argument gives 0.
    /// </summary>
    private static BigInteger LeastCommonMultiple(BigInteger a, BigInteger b)
    {
        if (a.IsZero || b.IsZero) return BigInteger.Zero;
        return BigInteger.Abs(a / BigInteger.GreatestCommonDivisor(a, b) * b);
    }

    /// <summary>
    /// Distinct letters from both trees; two different letters are rejected, and an input with none
    /// defaults to x.
    /// </summary>
    private static string FindVariable(params ExprNode[] roots)
    {
        char[] variables = roots.SelectMany(r => r.SelfAndDescendants()).OfType<VariableNode>().Select(v => v.Name).Distinct().ToArray();
        if (variables.Length > 1) throw new NotSupportedException(" 미지수는 한 개만 입력 가능.");
        return variables.Length == 0 ? "x" : variables[0].ToString();
    }

    private static Rational EvaluateConstant(ExprNode node)
    {
        node = node.Unwrap();

        return node switch
        {
            NumberNode number => ParseRational(number.Text),
            NegateNode negate => EvaluateConstant(negate.Operand).Negate(),
            SumNode sum => sum.IsSubtraction
                ? EvaluateConstant(sum.Left) - EvaluateConstant(sum.Right)
                : EvaluateConstant(sum.Left) + EvaluateConstant(sum.Right),
            ProductNode product => EvaluateConstant(product.Left) * EvaluateConstant(product.Right),
            QuotientNode quotient => EvaluateConstant(quotient.Numerator) / EvaluateConstant(quotient.Denominator),
            PowerNode power => PowerConstant(power),
            _ => throw new NotSupportedException("분모에는 숫자만 사용할 수 있습니다.")
        };
    }

    /// <summary>
    /// Repeated multiplication from 1: exponent 0 gives 1, and 2^3 goes 1 → 2 → 4 → 8. A negative
    /// exponent is rejected.
    /// </summary>
    private static Rational PowerConstant(PowerNode power)
    {
        int exponent = GetIntegerExponent(power.Exponent);
        if (exponent < 0)
            throw new NotSupportedException("분모의 지수는 0 이상의 정수여야 합니다.");

        Rational value = EvaluateConstant(power.Base);
        Rational result = Rational.One;

        for (int i = 0; i < exponent; i++)
            result *= value;

        return result;
    }

    /// <summary>
    /// Builds the polynomial bottom-up. The variable becomes coefficients 0 and 1, i.e. x, and each
    /// operator node combines its children's polynomials.
    /// </summary>
    private static OneVariablePolynomial EvaluatePolynomial(ExprNode node)
    {
        node = node.Unwrap();

        return node switch
        {
            NumberNode number => new OneVariablePolynomial(ParseRational(number.Text)),
            VariableNode => new OneVariablePolynomial(Rational.Zero, Rational.One),
            NegateNode negate => OneVariablePolynomial.MultiplyScalar(EvaluatePolynomial(negate.Operand), new Rational(-1)),
            SumNode sum => sum.IsSubtraction
                ? OneVariablePolynomial.Subtract(EvaluatePolynomial(sum.Left), EvaluatePolynomial(sum.Right))
                : OneVariablePolynomial.Add(EvaluatePolynomial(sum.Left), EvaluatePolynomial(sum.Right)),
            ProductNode product => OneVariablePolynomial.Multiply(EvaluatePolynomial(product.Left), EvaluatePolynomial(product.Right)),
            QuotientNode quotient => EvaluateQuotient(quotient),
            PowerNode power => EvaluatePower(power),
            _ => throw new NotSupportedException("지원하지 않는 수식 구조입니다.")
        };
    }

    /// <summary>
    /// The numerator may contain the variable but the denominator must be constant, so (x+1)/2
    /// becomes ½x+½ via the reciprocal.
    /// </summary>
    private static OneVariablePolynomial EvaluateQuotient(QuotientNode quotient)
    {
        Rational denominator = EvaluateConstant(quotient.Denominator);
        if (denominator.IsZero) throw new DivideByZeroException("분모가 0입니다.");
        return OneVariablePolynomial.MultiplyScalar(EvaluatePolynomial(quotient.Numerator), denominator.Reciprocal());
    }

    /// <summary>
    /// Each power node is limited to exponent 0, 1 or 2, but nesting such as (x^2)^2 still passes
    /// here and is then rejected by Parse's degree check.
    /// </summary>
    private static OneVariablePolynomial EvaluatePower(PowerNode power)
    {
        int exponent = GetIntegerExponent(power.Exponent);
        if (exponent < 0 || exponent > 2)
            throw new NotSupportedException("이차방정식 입력에서는 0, 1, 2의 정수 지수만 사용할 수 있습니다.");

        OneVariablePolynomial value = EvaluatePolynomial(power.Base);
        OneVariablePolynomial result = new OneVariablePolynomial(Rational.One);

        for (int i = 0; i < exponent; i++)
            result = OneVariablePolynomial.Multiply(result, value);

        return result;
    }

    /// <summary>
    /// The exponent must evaluate to an integer within int range; x^(1/2) is rejected because its
    /// denominator is 2.
    /// </summary>
    private static int GetIntegerExponent(ExprNode node)
    {
        Rational exponent = EvaluateConstant(node);
        if (exponent.Denominator != BigInteger.One || exponent.SignedNumerator < int.MinValue || exponent.SignedNumerator > int.MaxValue)
            throw new NotSupportedException("지수는 정수여야 합니다.");
        return (int)exponent.SignedNumerator;
    }

    /// <summary>
    /// Exact conversion of a decimal literal. decimal.GetBits gives the 96-bit integer in the first
    /// three ints, and the scale (bits 16–23) and sign (bit 31) in the fourth, so the value is
    /// mantissa / 10^scale. "2.50" keeps scale 2 and becomes 250/100.
    /// </summary>
    private static Rational ParseRational(string text)
    {
        if (!decimal.TryParse(text, System.Globalization.NumberStyles.Number,
            System.Globalization.CultureInfo.InvariantCulture, out decimal decimalValue))
            throw new FormatException($"숫자 '{text}'를 해석할 수 없습니다.");

        int[] bits = decimal.GetBits(decimalValue);
        int scale = (bits[3] >> 16) & 0xFF;
        bool negative = (bits[3] & unchecked((int)0x80000000)) != 0;
        BigInteger mantissa = (BigInteger)(uint)bits[2] << 64;
        mantissa += (BigInteger)(uint)bits[1] << 32;
        mantissa += (uint)bits[0];
        if (negative) mantissa = -mantissa;
        BigInteger denominator = BigInteger.Pow(10, scale);
        return new Rational(mantissa, denominator);
    }
}
