/*
 * Immutable record of one additive term of an expression. It holds the term's position, its node,
 * its sign, its LaTeX text, the degree of each variable, its total degree and the parenthesized
 * groups inside it. The constructor is internal, so only code in this assembly can create one, and
 * ToString returns the stored LaTeX.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
namespace Polynomial
{
    /// <summary>
    /// One top-level polynomial product, i.e. an additive term in an expression.
    /// </summary>
    public sealed class ExpressionTerm
    {
        public int Index { get; }
        public ExprNode Node { get; }
        public int Sign { get; }
        public string Latex { get; }
        public IReadOnlyDictionary<string, int> VariableDegrees { get; }
        public int Degree { get; }
        public IReadOnlyList<GroupNode> ParenthesizedPolynomials { get; }
        /// <summary>
        /// True when at least one group was supplied; a null groups argument would make this throw
        /// instead of returning false.
        /// </summary>
        public bool HasParenthesizedPolynomial => ParenthesizedPolynomials.Count > 0;

        internal ExpressionTerm(
            int index,
            ExprNode node,
            int sign,
            string latex,
            IReadOnlyDictionary<string, int> variableDegrees,
            int degree,
            IReadOnlyList<GroupNode> groups)
        {
            Index = index;
            Node = node;
            Sign = sign;
            Latex = latex;
            VariableDegrees = variableDegrees;
            Degree = degree;
            ParenthesizedPolynomials = groups;
        }

        public override string ToString() => Latex;
    }
}
