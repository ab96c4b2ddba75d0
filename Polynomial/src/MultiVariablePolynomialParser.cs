/*
 * Parses a polynomial in several variables from text. It strips all whitespace, splits the text
 * into signed term strings, and parses each one with MonomialParser.ParseExtended. Terms with a
 * negative exponent are rejected. Like terms are then merged, terms that cancel to zero are
 * dropped, and the rest are ordered by descending degree into a MultiVariablePolynomial. TryParse
 * wraps Parse and turns any exception into a false result with a null output.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Polynomial;

public static class MultiVariablePolynomialParser
{
    public static MultiVariablePolynomial Parse(string text)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            throw new FormatException("다항식 문자열이 비어 있습니다.");
        }

        // Remove all whitespace first.
        string compact = new string(text.Where(c => !char.IsWhiteSpace(c)).ToArray());
        List<string> rawTerms = new();
        int start = 0;

        // Split on + / - signs, except a sign directly after ^ (exponent sign)
        // or directly after * (negative factor such as 2*-3 or x*-1).
        for (int i = 1; i < compact.Length; i++)
        {
            char ch = compact[i];
            char previous = compact[i - 1];
            bool inExponent = previous == '^';
            bool afterMultiply = previous == '*';
            if ((ch == '+' || ch == '-') && !inExponent && !afterMultiply)
            {
                rawTerms.Add(compact.Substring(start, i - start));
                start = i;
            }
        }
        // The loop only records a term when it meets the next sign, so the final segment is added
        // here.
        rawTerms.Add(compact.Substring(start));

        List<Monomial> monomials = new();
        foreach (string raw in rawTerms)
        {
            Monomial monomial;
            try
            {
                monomial = MonomialParser.ParseExtended(raw);
            }
            catch (FormatException ex)
            {
                throw new FormatException($"항 '{raw}'을(를) 해석할 수 없습니다: {ex.Message}", ex);
            }
            // Checked after parsing because ParseExtended can accept negative exponents such as
            // x^-2, which this parser does not allow.
            if (monomial.Powers.Values.Any(p => p < 0))
            {
                throw new FormatException($"항 '{raw}': 다항식의 변수 지수는 음수가 될 수 없습니다.");
            }
            monomials.Add(monomial);
        }

        // LINQ ordering is stable, so terms of equal degree keep their order of first appearance.
        List<Monomial> combined = CombineLikeTerms(monomials)
            .OrderByDescending(t => t.Degree)
            .ToList();

        return new MultiVariablePolynomial(combined);
    }

    public static bool TryParse(string text, out MultiVariablePolynomial polynomial)
    {
        try
        {
            polynomial = Parse(text);
            return true;
        }
        catch
        {
            polynomial = null;
            return false;
        }
    }

    private static List<Monomial> CombineLikeTerms(IEnumerable<Monomial> monomials)
    {
        List<Monomial> result = new();

        foreach (Monomial monomial in monomials)
        {
            // Linear search for an earlier term with the same variable part; a merged term keeps
            // the position where that part first appeared.
            int index = result.FindIndex(existing => existing.SameVariablePart(monomial));
            if (index < 0)
            {
                result.Add(monomial);
            }
            else
            {
                Monomial existing = result[index];
                result[index] = existing.WithCoefficient(existing.Coefficient + monomial.Coefficient);
            }
        }

        // Removing zeros after all merging drops terms that cancel, so "x-x" yields an empty term
        // list.
        result.RemoveAll(t => t.IsZero);

        return result;
    }
}
