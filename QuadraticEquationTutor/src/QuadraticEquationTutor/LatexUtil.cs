using System.Numerics;
using System.Text.RegularExpressions;

namespace QuadraticEquationTutor;

public static class LatexUtil
{
    private static string NumLead(BigInteger n) => n.IsZero ? string.Empty : n.ToString();

    public static string FormatResultInteger(BigInteger n)
    {
        // Negatives get sized parentheses so a substituted -3 reads as a single value.
        return n.Sign < 0 ? "\\left(" + n + "\\right)" : n.ToString();
    }

    public static string ImaginaryUnitLatex(BigInteger n)
    {
        if (n == 0) return string.Empty;
        if (n == 1) return "i";
        if (n == -1) return "-i";
        return n + "i";
    }

    public static string FormatCoefficient(BigInteger n)
    {
        string s = n.ToString();
        return n < 0 ? "(" + s + ")" : s;
    }

    public static string ConvertToPlusMinus(string latexStr)
    {
        // Every sign between two terms becomes \pm, e.g. "b-\sqrt{d}" gives "b \pm \sqrt{d}"; a
        // leading sign is kept.
        // The terms on either side are only looked at, so "a+b-c" gives "a \pm b \pm c".
        string signBetweenTerms = @"(?<=[\w\}\]])\s*[\+\-]\s*(?=[\w\{\\\[])";
        return Regex.Replace(latexStr, signBetweenTerms, " \\pm ");
    }
}
