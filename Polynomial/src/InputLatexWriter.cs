using System;

namespace Polynomial
{
    /// <summary>
    /// 일반식 입력창에서 확인/수식화한 결과를 LaTeX 문자열로 출력합니다.
    /// </summary>
    public static class InputLatexWriter
    {
        /// <summary>
        /// The trailing space keeps a following letter from merging into the command name, which
        /// would otherwise give "\cdotx".
        /// </summary>
        private const string MultiplyLatex = "\\cdot ";

        public static string ToLatex(ExprNode node) => Write(node);

        private static string Write(ExprNode node) => node switch
        {
            NumberNode n => n.Text.StartsWith('.') ? "0" + n.Text : n.Text,
            VariableNode v => v.Name.ToString(),
            NegateNode neg => "-" + Write(neg.Operand),
            SumNode sum => Write(sum.Left) + (sum.IsSubtraction ? "-" : "+") + Write(sum.Right),
            ProductNode prod => WriteProduct(prod),
            QuotientNode q => $"\\frac{{{WriteBare(q.Numerator)}}}{{{WriteBare(q.Denominator)}}}",
            PowerNode pow => WritePower(pow),
            GroupNode group => WriteGroup(group),
            _ => throw new NotSupportedException($"지원하지 않는 노드: {node.GetType().Name}")
        };

        // 분수(\frac)의 분자/분모 안에서는 (바깥 괄호) 노드를 벗겨 써도 됩니다.
        private static string WriteBare(ExprNode node) => Write(node.Unwrap());

        private static string WriteGroup(GroupNode g)
        {
            ExprNode inner = g.Unwrap();
            // These render as one visual unit, so the parentheses can be dropped.
            bool bareOk = inner is NumberNode or VariableNode or QuotientNode or PowerNode;
            return bareOk ? Write(inner) : "(" + Write(inner) + ")";
        }

        private static string WritePower(PowerNode p)
        {
            ExprNode @base = p.Base.Unwrap();
            // Any other base keeps its parentheses, e.g. (x+1)^{2} or (-x)^{2}.
            bool bareOk = @base is NumberNode or VariableNode;
            string baseText = bareOk ? Write(@base) : "(" + Write(@base) + ")";
            // Braces keep multi-character exponents such as 12 or -2 fully raised.
            return baseText + "^{" + WriteBare(p.Exponent) + "}";
        }

        private static string WriteProduct(ProductNode p)
        {
            string left = Write(p.Left);
            string right = Write(p.Right);
            // 두 번째 항이 음수(-3x^2 등)일 때 y-3x^2 처럼 붙어 보이지 않게 괄호로 감쌉니다.
            if (p.Right is NegateNode) right = "(" + right + ")";
            // The dot is used only for an explicit '*' or a numeric-looking left factor before a
            // numeric-looking factor, because "2*3" or "2(3)" printed as "23" would read as one
            // number. "2*x" still prints as "2x".
            string op = (p.IsExplicit || LooksNumeric(p.Left)) && LooksNumeric(p.Right) ? MultiplyLatex : string.Empty;
            return left + op + right;
        }

        /// <summary>
        /// A power counts as numeric when its base does, so "2*3^2" gives 2\cdot 3^{2}.
        /// </summary>
        private static bool LooksNumeric(ExprNode node) => node.Unwrap() switch
        {
            NumberNode => true,
            QuotientNode => true,
            PowerNode pow => LooksNumeric(pow.Base),
            _ => false
        };
    }
}
