/*
 * Summarizes the shape of a polynomial: how many terms, which variables occur, the highest power
 * of each variable and the spread of term degrees. FromPolynomial copies each term's powers and
 * degree into tuples and hands them to the internal constructor, which computes every stored
 * figure once. IsHomogeneous and HasUniformVariableDegrees are recomputed on each read, and
 * ToString renders the figures as labelled lines.
 */
using System.Text;

namespace Polynomial;

/// <summary>
/// 다항식에 대한 입력된 수식의 구조적 특성(variables, degrees, etc.)을 나타냅니다.
/// </summary>
public sealed class ExpressionProfile
{
    public int TermCount { get; }
    public IReadOnlyList<string> Variables { get; }
    public int VariableCount => Variables.Count;
    public IReadOnlyDictionary<string, int> VariableDegrees { get; }
    public int TotalDegree { get; }
    public int MaxVariableDegree { get; }
    public int MinVariableDegree { get; }
    public int MinTermDegree { get; }
    public IReadOnlyList<int> TermDegrees { get; }
    /// <summary>
    /// An empty polynomial counts as not homogeneous because of the TermCount check.
    /// </summary>
    public bool IsHomogeneous =>
        TermCount > 0 && TermDegrees.All(d => d == TermDegrees[0]);
    /// <summary>
    /// With no variables the distinct count is 0, so this is true.
    /// </summary>
    public bool HasUniformVariableDegrees =>
        VariableDegrees.Values.Distinct().Count() <= 1;

    internal ExpressionProfile(IReadOnlyList<(IReadOnlyDictionary<string, int> Powers, int Degree)> terms)
    {
        TermCount = terms.Count;
        TermDegrees = terms.Select(t => t.Degree).ToList();

        // Ordinal ordering gives Variables and the ToString output a fixed, culture-independent
        // order.
        var varDict = new SortedDictionary<string, int>(StringComparer.Ordinal);
        foreach (var (powers, _) in terms)
        {
            foreach (var kv in powers)
            {
                // Keeps the largest power seen for each variable across all terms; terms x^2y and
                // xy^3 give x:2 and y:3.
                if (!varDict.TryGetValue(kv.Key, out int current) || kv.Value > current)
                    varDict[kv.Key] = kv.Value;
            }
        }

        VariableDegrees = varDict;
        Variables = varDict.Keys.ToList();

        // TotalDegree is the highest term degree, not a sum. With no terms or variables each
        // figure falls back to 0 instead of calling Max or Min on an empty sequence.
        TotalDegree = TermDegrees.Count == 0 ? 0 : TermDegrees.Max();
        MinTermDegree = TermDegrees.Count == 0 ? 0 : TermDegrees.Min();
        // For x:2 and y:3 this gives a maximum of 3 and a minimum of 2.
        MaxVariableDegree = varDict.Count == 0 ? 0 : varDict.Values.Max();
        MinVariableDegree = varDict.Count == 0 ? 0 : varDict.Values.Min();
    }

    /// <summary>
    /// 다항식으로부터 프로필을 추출합니다.
    /// </summary>
    public static ExpressionProfile FromPolynomial(MultiVariablePolynomial polynomial)
    {
        if (polynomial == null) throw new ArgumentNullException(nameof(polynomial));

        // 각 항의 정보를 추출 (MultiVariablePolynomial.Terms → Monomial)
        var termInfo = new List<(IReadOnlyDictionary<string, int> Powers, int Degree)>();
        foreach (var term in polynomial.Terms)
        {
            // ToDictionary builds a new dictionary, so the profile keeps its own snapshot of each
            // term's powers.
            var dict = term.Powers.ToDictionary(p => p.Key, p => p.Value);
            termInfo.Add((dict, term.Degree));
        }
        return new ExpressionProfile(termInfo);
    }

    public override string ToString()
    {
        var sb = new StringBuilder();
        sb.AppendLine($"항의 개수: {TermCount}");
        sb.AppendLine($"변수의 개수: {VariableCount}" + (VariableCount > 0 ? $" ({string.Join(", ", Variables)})" : ""));
        sb.AppendLine("변수별 차수: " + (VariableCount > 0
            ? string.Join(", ", VariableDegrees.Select(p => $"{p.Key}:{p.Value}"))
            : "없음"));
        sb.AppendLine($"전체 차수: {TotalDegree}");
        sb.AppendLine($"최대 변수 차수: {MaxVariableDegree}, 최소 변수 차수: {MinVariableDegree}");
        sb.AppendLine($"가장 낮은 항의 차수: {MinTermDegree}");
        // Only homogeneity is printed; HasUniformVariableDegrees does not appear in this text.
        sb.Append($"동차식: {(IsHomogeneous ? "예" : "아니오")}");
        return sb.ToString();
    }
}
