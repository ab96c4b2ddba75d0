/*
 * Wraps one input expression: it keeps the text and parse tree, renders the tree as LaTeX, and
 * splits the top-level sum into signed terms with their as-written variable degrees and any
 * parenthesized sums. A profile is built from those terms. Expanding into a
 * MultiVariablePolynomial is put off until Expanded or ExpandedProfile is first read. Describe
 * formats the LaTeX, profile, parenthesis summary and term list into a multi-line Korean report.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using NumberSystem;

namespace Polynomial
{
    public sealed class OriginalExpression
    {
        public string Text { get; }
        public ExprNode Root { get; }
        public string Latex { get; }
        public IReadOnlyList<ExpressionTerm> Terms { get; }
        public ExpressionProfile AsWritten { get; }
        public bool HasParenthesizedPolynomial { get; }
        public IReadOnlyList<int> ParenthesizedTermIndexes { get; }
        public int ParenthesizedPolynomialCount { get; }
        public bool IsPlainPolynomial => !HasParenthesizedPolynomial;
        /// <summary>
        /// Holds the expansion, with a zero polynomial stored as null, so Expanded and
        /// ExpandedProfile are null when everything cancels.
        /// </summary>
        private readonly System.Lazy<MultiVariablePolynomial> _expanded;
        private readonly System.Lazy<ExpressionProfile> _expandedProfile;

        public MultiVariablePolynomial Expanded => _expanded.Value;
        public ExpressionProfile ExpandedProfile => _expandedProfile.Value;

        public OriginalExpression(string text, ExprNode root)
        {
            Text = text ?? throw new ArgumentNullException(nameof(text));
            Root = root ?? throw new ArgumentNullException(nameof(root));
            Latex = InputLatexWriter.ToLatex(root);
            Terms = BuildTerms(root);
            // Built from per-term degrees before any expansion, so (x+1)^2 counts as one term of
            // degree 2 here.
            AsWritten = new ExpressionProfile(Terms.Select(t => (t.VariableDegrees, t.Degree)).ToList());
            ParenthesizedTermIndexes = Terms.Where(t => t.HasParenthesizedPolynomial).Select(t => t.Index).ToList();
            ParenthesizedPolynomialCount = Terms.Sum(t => t.ParenthesizedPolynomials.Count);
            HasParenthesizedPolynomial = ParenthesizedPolynomialCount > 0;

            _expanded = new System.Lazy<MultiVariablePolynomial>(() =>
            {
                var p = MultiVariablePolynomial.FromExpression(Root);
                return p.IsZero ? null : p;
            });
            // Reads _expanded, so asking for the profile also triggers the expansion; a null
            // expansion gives a null profile.
            _expandedProfile = new System.Lazy<ExpressionProfile>(() => _expanded.Value == null ? null : ExpressionProfile.FromPolynomial(_expanded.Value));
        }

        public static OriginalExpression Parse(string text) => new OriginalExpression(text, InputExpressionParser.Parse(text));

        public string Describe()
        {
            var sb = new System.Text.StringBuilder();
            sb.AppendLine("입력: " + Latex);
            sb.AppendLine("[입력한 그대로]");
            sb.AppendLine(AsWritten.ToString());
            sb.AppendLine("괄호 다항식: " + (HasParenthesizedPolynomial ? "있음" : "없음") + (HasParenthesizedPolynomial ? $" (총 {ParenthesizedPolynomialCount}개, 항 번호 {string.Join(", ", ParenthesizedTermIndexes)})" : ""));
            sb.AppendLine("항: " + string.Join("  |  ", Terms.Select(t => $"[{t.Index}] {t.Latex} (차수 {t.Degree})")));
            // TrimEnd removes the newline left by the last AppendLine.
            return sb.ToString().TrimEnd();
        }

        /// <summary>
        /// Term indexes are positions in Flatten's output order. For x - (y+1)*z this gives term 0
        /// = x with sign +1, and term 1 = (y+1)*z with sign -1 and one parenthesized polynomial.
        /// </summary>
        private static IReadOnlyList<ExpressionTerm> BuildTerms(ExprNode root)
        {
            var flat = new List<(ExprNode node, int sign)>();
            Flatten(root, 1, flat);
            var output = new List<ExpressionTerm>();
            for (int i = 0; i < flat.Count; i++)
            {
                var (node, sign) = flat[i];
                var deg = ComputeDegree(node);
                var found = new List<GroupNode>();
                CollectParenthesizedPolynomials(node, found);
                // Flatten strips negations and subtraction from the node, so the sign is put back
                // in front of the LaTeX text.
                string latex = (sign < 0 ? "-" : string.Empty) + InputLatexWriter.ToLatex(node);
                // Copies the powers into an ordinal-sorted dictionary, so the variable degrees
                // come out ordered by name.
                output.Add(new ExpressionTerm(i, node, sign, latex, new SortedDictionary<string, int>(deg.Powers, StringComparer.Ordinal), deg.Total, found));
            }
            return output;
        }

        /// <summary>
        /// Signs multiply along the path: the right side of a subtraction and the operand of a
        /// negation flip the sign. Groups are leaves, so x-(y+z) yields two terms, not three.
        /// </summary>
        private static void Flatten(ExprNode node, int sign, List<(ExprNode, int)> output)
        {
            switch (node)
            {
                case SumNode sum:
                    Flatten(sum.Left, sign, output); Flatten(sum.Right, sum.IsSubtraction ? -sign : sign, output); return;
                case NegateNode n:
                    Flatten(n.Operand, -sign, output); return;
                default:
                    output.Add((node, sign)); return;
            }
        }

        /// <summary>
        /// A group is recorded only when its unwrapped content is a sum, so (x)*(y) records
        /// nothing. Recursion continues from that content, so parenthesized sums nested inside a
        /// recorded group are recorded too.
        /// </summary>
        private static void CollectParenthesizedPolynomials(ExprNode node, List<GroupNode> found)
        {
            if (node is GroupNode g)
            {
                var inner = g.Unwrap();
                if (inner is SumNode) found.Add(g);
                node = inner;
            }
            foreach (var child in node.Children) CollectParenthesizedPolynomials(child, found);
        }

        private sealed class DegreeInfo
        {
            public Dictionary<string, int> Powers { get; } = new Dictionary<string, int>(StringComparer.Ordinal);
            public int Total { get; set; }
        }

        /// <summary>
        /// Degrees follow the written form with no cancellation. For a sum, each variable's power
        /// and the total take their maxima separately. Example: x*y + x^3 gives {x:1,y:1} total 2
        /// and {x:3} total 3, merging to {x:3,y:1} with total 3.
        /// </summary>
        private static DegreeInfo ComputeDegree(ExprNode node)
        {
            switch (node)
            {
                case NumberNode:
                    return new DegreeInfo();
                case VariableNode v:
                    var single = new DegreeInfo { Total = 1 };
                    single.Powers[v.Name.ToString()] = 1;
                    return single;
                case NegateNode n:
                    return ComputeDegree(n.Operand);
                case GroupNode g:
                    return ComputeDegree(g.Inner);
                case SumNode s:
                    return MaxOf(ComputeDegree(s.Left), ComputeDegree(s.Right));
                case ProductNode p:
                    return Multiply(ComputeDegree(p.Left), ComputeDegree(p.Right));
                case QuotientNode q:
                    var den = ComputeDegree(q.Denominator);
                    // A denominator containing any variable is rejected; a purely numeric
                    // denominator adds no degree.
                    if (den.Powers.Count > 0) throw new System.NotSupportedException("분모에 문자를 포함하는 식은 다항식으로 인수분해할 수 없습니다.");
                    return ComputeDegree(q.Numerator);
                case PowerNode pow:
                    // Example: (x*y)^2 scales {x:1,y:1} with total 2 to {x:2,y:2} with total 4.
                    return Scale(ComputeDegree(pow.Base), ReadExponent(pow.Exponent));
                default:
                    throw new System.NotSupportedException("지원하지 않는 노드: " + node.GetType().Name);
            }
        }

        private static DegreeInfo Multiply(DegreeInfo a, DegreeInfo b)
        {
            var result = new DegreeInfo { Total = a.Total + b.Total };
            foreach (var kv in a.Powers) result.Powers[kv.Key] = kv.Value;
            foreach (var kv in b.Powers)
                result.Powers[kv.Key] = result.Powers.TryGetValue(kv.Key, out int existing) ? existing + kv.Value : kv.Value;
            return result;
        }

        private static DegreeInfo MaxOf(DegreeInfo a, DegreeInfo b)
        {
            var result = new DegreeInfo { Total = Math.Max(a.Total, b.Total) };
            foreach (var kv in a.Powers) result.Powers[kv.Key] = kv.Value;
            foreach (var kv in b.Powers)
                result.Powers[kv.Key] = result.Powers.TryGetValue(kv.Key, out int existing) ? Math.Max(existing, kv.Value) : kv.Value;
            return result;
        }

        private static DegreeInfo Scale(DegreeInfo a, int exponent)
        {
            var result = new DegreeInfo { Total = a.Total * exponent };
            // With exponent 0 the powers stay empty, so x^0 is treated as a constant of degree 0.
            if (exponent == 0) return result;
            foreach (var kv in a.Powers) result.Powers[kv.Key] = kv.Value * exponent;
            return result;
        }

        /// <summary>
        /// Only a plain integer literal is accepted, after unwrapping. NumberStyles.None rejects
        /// signs and whitespace, the '.' check rejects decimals, and a value too large for int
        /// fails TryParse. Each of these cases ends in the NotSupportedException, as does an
        /// exponent written as an expression such as 2+1.
        /// </summary>
        private static int ReadExponent(ExprNode node)
        {
            node = node.Unwrap();
            if (node is NumberNode n && !n.Text.Contains('.') && int.TryParse(n.Text, System.Globalization.NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture, out int value))
                return value;
            throw new System.NotSupportedException("지수는 0 이상의 정수만 지원합니다.");
        }
    }
}
