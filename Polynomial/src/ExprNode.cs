/*
 * Defines an immutable expression tree for parsed polynomial input. Leaves hold number text or a
 * single-character variable, and interior records model negation, sums, products, quotients,
 * powers and parentheses. Each node reports its direct children, and the base record uses them to
 * walk the whole tree and to strip parenthesis layers.
 */
using System.Collections;

namespace Polynomial;

// 기본 추상 노드
public abstract record ExprNode {

    /// <summary>
    /// Peels off any number of nested GroupNode layers, so ((x)) returns the VariableNode x, and a
    /// node that is not a group comes back unchanged.
    /// </summary>
    public ExprNode Unwrap() {
        var node = this;
        while(node is GroupNode g)
            node = g.Inner;
        return node;
    }
    public abstract IEnumerable<ExprNode> Children { get; }
    /// <summary>
    /// Lazy pre-order walk that yields a node before its subtrees, left child before right; for x +
    /// 2 it yields the SumNode, then x, then 2. Recursion depth grows with tree depth.
    /// </summary>
    public IEnumerable<ExprNode> SelfAndDescendants() {
        yield return this;
        foreach(var child in Children)
            foreach(var descendant in child.SelfAndDescendants())
                yield return descendant;
    }
}
// 숫자
public sealed record NumberNode(string Text) : ExprNode {
    /// <summary>
    /// Leaves report no children, which is where SelfAndDescendants stops recursing.
    /// </summary>
    public override IEnumerable<ExprNode> Children => [];
}
// 변수 x
public sealed record VariableNode(char Name) : ExprNode {
    public override IEnumerable<ExprNode> Children => [];
}
// 단항 부정 -T
public sealed record NegateNode(ExprNode Operand) : ExprNode {
    public override IEnumerable<ExprNode> Children => [Operand];
}
// 이항 합 a + b (또는 a - b)
public sealed record SumNode(ExprNode Left, ExprNode Right, bool IsSubtraction) : ExprNode {
    public override IEnumerable<ExprNode> Children => [Left, Right];
}
// 이항 곱 a * b (또는 ab 등 명시적 표기)
public sealed record ProductNode(ExprNode Left, ExprNode Right, bool IsExplicit) : ExprNode {
    public override IEnumerable<ExprNode> Children => [Left, Right];
}
// 몫 a / b
public sealed record QuotientNode(ExprNode Numerator, ExprNode Denominator) : ExprNode {
    public override IEnumerable<ExprNode> Children => [Numerator, Denominator];
}
// 거듭제곱 a^b
public sealed record PowerNode(ExprNode Base, ExprNode Exponent) : ExprNode {
    public override IEnumerable<ExprNode> Children => [Base, Exponent];
}
// 괄호 (x)
public sealed record GroupNode(ExprNode Inner) : ExprNode {
    public override IEnumerable<ExprNode> Children => [Inner];
}
