/*
 * Factors polynomials by trying an ordered list of named methods one step at a time and factoring
 * each multi-term factor again, then writes the work as LaTeX solution lines.
 * Factor(OriginalExpression) uses AnalyzeBlocks to decide whether repeated or mixed parenthesized
 * blocks are replaced by placeholder letters before expansion; otherwise it expands, builds a
 * TraceNode tree with TraceFactorTree, and flattens that tree with ExpandOnce into both the lines
 * and the final product. Each tree node records the first method that PlanMethods ordered and that
 * changed the polynomial. Most Try* methods multiply their candidate factors back and compare the
 * result with the input before reporting success. The thread-static fields let a method leave one
 * intermediate LaTeX form through SetStepNote; TryPlannedStep keeps only a note left at its own
 * call depth.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using NumberSystem;
using Polynomial;

namespace PolynomialFactorization
{
    public static class Factorization
    {
        // 전략별 시도 범위(작은 식만 시도하고, 넘으면 그 방법을 건너뛰거나 원래 식을 돌려줌).
        private const int MaxSquareGroupingTerms = 10;
        /// <summary>
        /// Caps the flattened sum length for the subset search in ReplaceInSum, which walks all 2^n
        /// masks; with 10 terms that is 1024 masks for each subset size.
        /// </summary>
        private const int MaxSumSubsetTerms = 10;
        /// <summary>
        /// Shared depth cap for FactorRecursive and TraceFactorTree; at this depth the polynomial
        /// is returned or traced as one unsplit factor.
        /// </summary>
        private const int MaxRecursionDepth = 16;
        /// <summary>
        /// Caps the number of terms TryPolynomialSquareRoot adds after the first one; if the
        /// remainder is still nonzero after this many steps, the root is rejected.
        /// </summary>
        private const int MaxSquareRootSteps = 200;
        /// <summary>
        /// TryPerfectPowerBinomial reads the exponent as term count minus one, so with this cap it
        /// only accepts exponents 3 to 8, that is 4 to 9 terms.
        /// </summary>
        private const int MaxBinomialPower = 8;

        // 방법이 중간 요약을 남기기 위한 쓰레드 내부 상태(TrySquareDifferenceByGrouping 등이 남김).
        [ThreadStatic]
        private static int _methodDepth;
        /// <summary>
        /// LaTeX from the last SetStepNote call; TryPlannedStep resets it to null before and after
        /// every method it runs.
        /// </summary>
        [ThreadStatic]
        private static string _pendingNote;
        /// <summary>
        /// The value _methodDepth had when the note was set; TryPlannedStep accepts the note only
        /// when this equals its own depth plus one, so notes from nested planned steps are dropped.
        /// </summary>
        [ThreadStatic]
        private static int _pendingNoteDepth;
        /// <summary>
        /// Multiplication dot used in the perfect-square trinomial note, for example 4x^{2}-2\cdot
        /// (2x)\cdot (3y)+... style lines.
        /// </summary>
        private const string DotLatex = "\\cdot ";

        // ---------------- 단일 방법: 완전제곱식(포괄 시도) ----------------

        /// <summary>
        /// 다항식 전체가 완전제곱(다항식)의 제곱인지 본다. 2항식은 제외.
        /// 항이 3개 이상일 때만 시도한다(그래야 이항 공식과 겹치지 않음).
        /// </summary>
        public static bool TryPerfectSquarePolynomial(
            MultiVariablePolynomial polynomial, out FactorProduct result)
        {
            if (polynomial == null) throw new ArgumentNullException(nameof(polynomial));

            result = null;
            // One- and two-term inputs are left to the binomial methods (difference of squares,
            // cubes, completing a square).
            if (polynomial.Terms.Count < 3) return false;

            MultiVariablePolynomial root;
            // The root is built term by term from the leading term, so a polynomial whose leading
            // coefficient is negative is rejected here.
            if (!TryPolynomialSquareRoot(polynomial, out root)) return false;
            // A one-term root would make the result a monomial squared, which these lines do not
            // report as a factorization.
            if (root.Terms.Count < 2) return false; // 단항식의 제곱은 다루지 않는다
            // Checks the candidate again by squaring it and comparing with the input before it is
            // accepted; for x²+2xy+y²+2x+2y+1 the root x+y+1 squares back to the input and yields
            // (x+y+1)².
            if (!PolynomialTools.Equivalent(MultiVariablePolynomial.Multiply(root, root), polynomial))
                return false;

            // The root is stored once with exponent 2, so FactorRecursive factors the root and
            // doubles each inner exponent.
            result = new FactorProduct(new AlgebraicFactor(root, 2));
            return true;
        }

        // ---------------- 단일 방법: (완전제곱)-(완전제곱) 묶기 ----------------

        /// <summary>
        /// 항들을 둘로 나눠 한쪽이 다항식의 제곱이고
        /// 다른 쪽의 부호를 바꾼 것도 다항식의 제곱이면 다음처럼 분해한다.
        ///   W₁²-W₂² = (W₁+W₂)(W₁-W₂)
        /// 항 수는 10개 이하일 때만(나눔 개수 2^항수).
        /// </summary>
        public static bool TrySquareDifferenceByGrouping(
            MultiVariablePolynomial polynomial, out FactorProduct result)
        {
            if (polynomial == null) throw new ArgumentNullException(nameof(polynomial));

            result = null;
            // Term order fixes which bit of the mask picks which term; the search returns the
            // first mask that works in this order.
            List<Monomial> terms = polynomial.Terms.ToList();
            int termCount = terms.Count;
            if (termCount < 3 || termCount > MaxSquareGroupingTerms) return false;

            // full has every term's bit set; the loop runs from 1 to full-1, so both groups are
            // always non-empty. For 4 terms that is masks 1 to 14.
            int full = (1 << termCount) - 1;
            for (int mask = 1; mask < full; mask++)
            {
                List<Monomial> positiveTerms = new List<Monomial>();
                List<Monomial> negativeTerms = new List<Monomial>();
                for (int i = 0; i < termCount; i++)
                {
                    // Bit i set puts term i in the group that must be a square; the other terms
                    // form the group that is subtracted.
                    if (((mask >> i) & 1) == 1) positiveTerms.Add(terms[i]);
                    else negativeTerms.Add(terms[i]);
                }

                MultiVariablePolynomial positiveRoot;
                // The selected group must have a polynomial square root with at least one term,
                // for example x²+2x+1 gives x+1.
                if (!TryPolynomialSquareRoot(new MultiVariablePolynomial(positiveTerms), out positiveRoot)
                    || positiveRoot.Terms.Count == 0) continue;

                // 빼는 쪽 항을 양수로 보아 제곱근을 구한다.
                MultiVariablePolynomial negativeMagnitude =
                    MultiVariablePolynomial.Negate(new MultiVariablePolynomial(negativeTerms));
                MultiVariablePolynomial negativeRoot;
                if (!TryPolynomialSquareRoot(negativeMagnitude, out negativeRoot)
                    || negativeRoot.Terms.Count == 0) continue;

                // With W₁ = positiveRoot and W₂ = negativeRoot the factors are W₁-W₂ and W₁+W₂; if
                // either cancels to zero this split gives nothing and the next mask is tried.
                MultiVariablePolynomial difference =
                    MultiVariablePolynomial.Subtract(positiveRoot, negativeRoot);
                MultiVariablePolynomial sum =
                    MultiVariablePolynomial.Add(positiveRoot, negativeRoot);
                if (difference.Terms.Count == 0 || sum.Terms.Count == 0) continue;
                // The two factors are multiplied back and compared with the input. For x²+2x+1-y²
                // the mask picking x², 2x and 1 gives roots x+1 and y, so the factors are x+1-y
                // and x+1+y.
                if (!PolynomialTools.Equivalent(
                        MultiVariablePolynomial.Multiply(difference, sum), polynomial)) continue;

                // Leaves the W₁²-W₂² form as the intermediate line, for example (x+1)^{2}-y^{2}.
                SetStepNote(SquareLatex(positiveRoot, 2) + "-" + SquareLatex(negativeRoot, 2));
                // FactorOf stores a one-term side as a monomial factor, which FactorRecursive and
                // TraceFactorTree do not try to split.
                result = new FactorProduct(FactorOf(difference), FactorOf(sum));
                return true;
            }

            return false;
        }

        /// <summary>
        /// 제곱을 만들어 빼기: 양수인 제곱항 둘(p², q²)을 골라 (p±q)² 를 만들고,
        /// 남는 부분이 -d² 꼴이면 (p±q)²-d² = (p±q-d)(p±q+d) 로 분해한다(예: x⁴+4, x⁴+x²+1).
        /// 항이 2개나 3개일 때만 시도한다.
        /// </summary>
        public static bool TryCompleteSquareDifference(
            MultiVariablePolynomial polynomial, out FactorProduct result)
        {
            if (polynomial == null) throw new ArgumentNullException(nameof(polynomial));

            result = null;
            List<Monomial> terms = polynomial.Terms.ToList();
            // A three-term input leaves one term as rest; a two-term input uses an empty rest, as
            // in x⁴+4.
            if (terms.Count < 2 || terms.Count > 3) return false;

            for (int i = 0; i < terms.Count; i++)
            {
                for (int j = i + 1; j < terms.Count; j++)
                {
                    // Both chosen terms must be positive so they can be the squares p² and q² of
                    // the built square.
                    if (terms[i].Coefficient <= Rational.Zero || terms[j].Coefficient <= Rational.Zero)
                        continue;

                    Monomial bRoot;
                    Monomial aRoot;
                    // bRoot comes from the i-th term and aRoot from the j-th term; each must be a
                    // perfect square monomial with a rational coefficient root.
                    if (!TryMonomialRoot(terms[i], 2, out bRoot) ||
                        !TryMonomialRoot(terms[j], 2, out aRoot)) continue;

                    MultiVariablePolynomial rest = new MultiVariablePolynomial();
                    if (terms.Count == 3)
                    {
                        // For indexes 0, 1 and 2 the sum is 3, so 3-i-j is the one index not
                        // picked.
                        rest = new MultiVariablePolynomial(terms[3 - i - j]);
                    }

                    Monomial cross = bRoot.Multiply(aRoot);
                    // doubleCross is 2pq, the middle term the built square adds or subtracts.
                    Monomial doubleCross = cross.WithCoefficient(cross.Coefficient * new Rational(2));
                    // sign 1 builds (p+q)² and leaves rest-2pq; sign -1 builds (p-q)² and leaves
                    // rest+2pq. That leftover must be -d².
                    foreach (int sign in new[] { 1, -1 })
                    {
                        MultiVariablePolynomial adjusted = sign > 0
                            ? MultiVariablePolynomial.Subtract(
                                rest, new MultiVariablePolynomial(doubleCross))
                            : MultiVariablePolynomial.Add(
                                rest, new MultiVariablePolynomial(doubleCross));
                        MultiVariablePolynomial d;
                        // The leftover is negated and must have a polynomial root d. For x⁴+4,
                        // p=x² and q=2, the leftover is -4x², so d=2x; for x⁴+x²+1 the rest x²
                        // minus 2x² is -x², so d=x.
                        if (!TryPolynomialSquareRoot(MultiVariablePolynomial.Negate(adjusted), out d) ||
                            d.Terms.Count == 0) continue;

                        // 만든 제곱의 밑과 d 로 두 인수를 만든다.
                        MultiVariablePolynomial baseSquare = sign > 0
                            ? new MultiVariablePolynomial(new[] { bRoot, aRoot })
                            : new MultiVariablePolynomial(new[] { bRoot, aRoot.Negate() });
                        // The factors are (p±q)-d and (p±q)+d; for x⁴+4 they are x²+2-2x and
                        // x²+2+2x, which the product check below confirms.
                        MultiVariablePolynomial difference =
                            MultiVariablePolynomial.Subtract(baseSquare, d);
                        MultiVariablePolynomial sum =
                            MultiVariablePolynomial.Add(baseSquare, d);
                        if (difference.Terms.Count == 0 || sum.Terms.Count == 0) continue;
                        if (!PolynomialTools.Equivalent(
                                MultiVariablePolynomial.Multiply(difference, sum), polynomial)) continue;

                        // Leaves the (p±q)²-d² form as the intermediate line.
                        SetStepNote(SquareLatex(baseSquare, 2) + "-" + SquareLatex(d, 2));
                        result = new FactorProduct(FactorOf(difference), FactorOf(sum));
                        return true;
                    }
                }
            }

            return false;
        }

        // ---------------- 단일 방법: 세제곱의 합-차-3abc ----------------

        /// <summary>
        /// a³+b³+c³-3abc 꼴을
        ///   (a+b+c)(a²+b²+c²-ab-bc-ca)
        /// 로 인수분해한다. 항이 정확히 넷일 때만 시도한다.
        /// </summary>
        public static bool TryCubeSumMinusThreeProduct(
            MultiVariablePolynomial polynomial, out FactorProduct result)
        {
            if (polynomial == null) throw new ArgumentNullException(nameof(polynomial));

            result = null;
            List<Monomial> terms = polynomial.Terms.ToList();
            // Exactly four terms: three cubes plus the -3abc term, which is not looked up directly
            // but is covered by the product check.
            if (terms.Count != 4) return false;

            // 네 항 가운데 세 항을 a³, b³, c³ 으로 잡아 보고, 나머지 항은 펼쳐서 확인한다.
            for (int x = 0; x < 4; x++)
            {
                for (int y = x + 1; y < 4; y++)
                {
                    for (int z = y + 1; z < 4; z++)
                    {
                        Monomial a;
                        Monomial b;
                        Monomial c;
                        // TrySignedRoot lets a negative term give a negative cube root, so -c³
                        // gives -c and a³-b³-c³... forms are also tried.
                        if (!TrySignedRoot(terms[x], 3, out a) ||
                            !TrySignedRoot(terms[y], 3, out b) ||
                            !TrySignedRoot(terms[z], 3, out c))
                            continue;

                        // The first factor a+b+c; like terms merge here, which is why a one-term
                        // sum is rejected below.
                        MultiVariablePolynomial sum =
                            new MultiVariablePolynomial(new[] { a, b, c });
                        // Second factor a²+b²+c²-ab-bc-ca, built from the same three roots.
                        MultiVariablePolynomial quadratic = new MultiVariablePolynomial(new[]
                        {
                            a.Multiply(a),
                            b.Multiply(b),
                            c.Multiply(c),
                            a.Multiply(b).Negate(),
                            b.Multiply(c).Negate(),
                            c.Multiply(a).Negate()
                        });
                        // If either factor collapses below two terms the choice of cubes is not a
                        // real split, so the next triple is tried.
                        if (sum.Terms.Count < 2 || quadratic.Terms.Count < 2) continue;
                        // The product is compared with the whole input, which also checks the
                        // fourth term is exactly -3abc.
                        if (!PolynomialTools.Equivalent(
                                MultiVariablePolynomial.Multiply(sum, quadratic), polynomial))
                            continue;

                        result = new FactorProduct(FactorOf(sum), FactorOf(quadratic));
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// A one-term factor becomes a monomial factor, which FactorRecursive and TraceFactorTree
        /// treat as not worth splitting.
        /// </summary>
        private static AlgebraicFactor FactorOf(MultiVariablePolynomial polynomial)
        {
            return polynomial.Terms.Count == 1
                ? new AlgebraicFactor(polynomial.Terms[0], 1)
                : new AlgebraicFactor(polynomial, 1);
        }

        // ---------------- 단계별 해설 ----------------

        /// <summary>식의 단계별 해설을 만든다(예: x^{2}+2 \cdot xy+y^{2}).</summary>
        public static FactorizationOutcome Factor(string expression)
        {
            // Parses the text into an OriginalExpression and runs the full solution path below.
            return Factor(OriginalExpression.Parse(expression));
        }

        /// <summary>
        /// 손으로 푸는 순서대로 해설한다.
        ///   1. 적힌 식
        ///   2. 전개한 식(필요할 때)
        ///   3. 방법별로 묶어 가는 줄
        /// 전개한 식이 없으면(식이 0) "=0" 줄만 준다.
        /// 같은 괄호 묶음이 있으면 치환 경로를 먼저, 또는 전개로 풀리지 않을 때 시도한다.
        /// </summary>
        public static FactorizationOutcome Factor(OriginalExpression original)
        {
            if (original == null) throw new ArgumentNullException(nameof(original));

            // A null expansion is how a zero expression arrives; it gets only the written line and
            // "=0" and no product.
            MultiVariablePolynomial expanded = original.Expanded;
            if (expanded == null)
            {
                var zeroLines = new List<SolutionLine>
                {
                    new SolutionLine(original.Latex, "", ""),
                    new SolutionLine("=0", "", ""),
                };
                return new FactorizationOutcome(original, zeroLines, null, false,
                    Array.Empty<string>(), "식이 0입니다.");
            }

            // 괄호 묶음을 살펴 치환을 먼저 시도할지 정한다.
            SubstitutionAnalysis analysis = AnalyzeBlocks(original);
            // Method names reported by whichever substitution attempt succeeds; the expansion path
            // reports names from its trace tree instead.
            var attempts = new List<string>();
            // Remembers that substitution already ran, so it is not tried a second time after
            // expansion fails.
            bool substitutionFirst = false;
            // 괄호 묶음 치환을 먼저 시도할 때는 전개 전에 시도한다
            if (analysis.PreferSubstitution)
            {
                substitutionFirst = true;
                var subLines = new List<SolutionLine>
                {
                    new SolutionLine(original.Latex, "", ""),
                };
                FactorProduct subProduct;
                // On success the substitution lines replace the expansion path entirely, and the
                // outcome is flagged as a substitution result.
                if (TrySubstitutionPath(original, analysis, subLines, attempts, out subProduct))
                    return new FactorizationOutcome(original, subLines, subProduct, true,
                        attempts, analysis.Reason);

                // Drops anything recorded by the failed substitution attempt before the expansion
                // path runs.
                attempts.Clear();
            }

            var lines = new List<SolutionLine>
            {
                new SolutionLine(original.Latex, "", ""),
            };
            // Adds the term-by-term and expanded lines only when they differ from what is already
            // shown.
            AppendExpansionLines(original, expanded, lines);

            // 전개한 식을 어떤 방법으로 어떻게 묶었는지 줄로 보인다
            TraceNode root = TraceFactorTree(expanded, 0);
            // FinalProduct and AppendFactorChain both walk the same tree, so the last solution
            // line and the returned product match.
            FactorProduct finalProduct = FinalProduct(root);
            AppendFactorChain(root, lines);
            string shapeNote = DescribeShape(original.ExpandedProfile);
            // A result that is just the expanded polynomial with exponent 1 counts as no
            // factorization.
            if (!IsUnchanged(finalProduct, expanded))
            {
                // The analysis reason is kept as a sentence before the shape summary when there is
                // one.
                string note = (analysis.Reason.Length > 0 ? analysis.Reason + ". " : string.Empty)
                    + shapeNote;
                return new FactorizationOutcome(original, lines, finalProduct, false,
                    CollectMethodNames(root), note);
            }

            // 전개해서 인수분해되지 않으면 아직 시도하지 않은 괄호 묶음 치환으로 푼다.
            if (!substitutionFirst)
            {
                // Fresh lines are started from the written expression, so the unused expansion
                // lines do not appear in the retry output.
                var retryLines = new List<SolutionLine>
                {
                    new SolutionLine(original.Latex, "", ""),
                };
                FactorProduct retryProduct;
                if (TrySubstitutionPath(original, analysis, retryLines, attempts, out retryProduct))
                    return new FactorizationOutcome(original, retryLines, retryProduct, true, attempts,
                        "전개 후에는 분해되지 않아 괄호 묶음 치환으로 풀었습니다. " + shapeNote);
            }

            // Neither path split the polynomial; the lines still show the expansion and the
            // product is the polynomial itself.
            return new FactorizationOutcome(original, lines, finalProduct, false,
                Array.Empty<string>(), "분해되지 않았습니다. " + shapeNote);
        }

        private static string DescribeShape(ExpressionProfile profile)
        {
            // For x²+2xy+y² this reads 3 terms, 2 variables, total degree 2, homogeneous;
            // homogeneity is mentioned only when there are at least two variables.
            return profile == null ? string.Empty
                : $"전개한 식: 항 {profile.TermCount}개, 변수 {profile.VariableCount}개, "
                  + $"전체 차수 {profile.TotalDegree}"
                  + (profile.VariableCount >= 2
                      ? (profile.IsHomogeneous ? ", 동차식" : ", 동차식 아님")
                      : string.Empty);
        }

        // ---------------- 단일 방법: (범위가 좁은) 치환 인수분해 ----------------

        private static SubstitutionAnalysis AnalyzeBlocks(OriginalExpression original)
        {
            var analysis = new SubstitutionAnalysis();
            // Without parenthesized polynomials there are no candidates and PreferSubstitution
            // stays false, so Factor goes straight to expansion.
            if (!original.HasParenthesizedPolynomial)
            {
                analysis.Reason = "괄호 다항식이 없어 바로 인수분해합니다";
                return analysis;
            }

            var blocks = new List<BlockCandidate>();
            foreach (ExpressionTerm term in original.Terms)
            {
                foreach (GroupNode group in term.ParenthesizedPolynomials)
                {
                    // Each group's inside is turned into a polynomial once and cached;
                    // non-polynomial and single-term groups are not candidates.
                    MultiVariablePolynomial poly = GetBlockPolynomial(group.Unwrap(), analysis.Cache);
                    if (poly == null || poly.Terms.Count < 2) continue;
                    // Blocks equal up to sign are counted together, so (x-1) and (1-x) count as
                    // two uses of the first block seen.
                    BlockCandidate same = blocks.FirstOrDefault(c => SameUpToSign(c.Block, poly));
                    if (same != null) same.Count++;
                    else blocks.Add(new BlockCandidate(poly, 1));
                }
            }

            // Most-used blocks come first, then fewer terms, then lower degree;
            // TrySubstitutionPath pairs placeholder i with candidate i and tries single blocks in
            // this order.
            analysis.Candidates = blocks
                .OrderByDescending(c => c.Count)
                .ThenBy(c => c.Block.Terms.Count)
                .ThenBy(c => c.Block.Degree)
                .ToList();
            if (analysis.Candidates.Count == 0)
            {
                analysis.Reason = "치환할 괄호 묶음이 없어 전개 후 인수분해합니다";
                return analysis;
            }

            // Terms with no parenthesized polynomial at all; two or more of them beside a
            // parenthesized term count as mixed.
            int nakedTerms = original.Terms.Count(t => !t.HasParenthesizedPolynomial);
            bool hasRepeat = analysis.Candidates.Any(c => c.Count >= 2);
            bool manyBlocks = analysis.Candidates.Count >= 2;
            bool mixedTerms = nakedTerms >= 2 && original.ParenthesizedTermIndexes.Count > 0;
            // The checks are ordered: a repeated block wins over several different blocks, which
            // wins over mixed terms. For (x+y)(x+y+1)-12 the two blocks differ, so the second
            // branch applies.
            if (hasRepeat)
            {
                analysis.PreferSubstitution = true;
                analysis.Reason = "같은 괄호가 반복되어 전개하지 않고 치환을 먼저 시도합니다";
            }
            else if (manyBlocks)
            {
                analysis.PreferSubstitution = true;
                analysis.Reason = "서로 다른 괄호가 여럿이라 모두 치환해 먼저 시도합니다";
            }
            else if (mixedTerms)
            {
                analysis.PreferSubstitution = true;
                analysis.Reason = "괄호 없는 항과 괄호 항이 섞여 있어 부분 인수분해 후 치환을 먼저 시도합니다";
            }
            else
            {
                // A single unrepeated block with no mixing is expanded first; Factor still falls
                // back to substitution if expansion does not factor.
                analysis.Reason = "괄호 묶음이 하나뿐이라 전개 후 인수분해합니다(안 되면 치환)";
            }

            return analysis;
        }

        /// <summary>
        /// 괄호 안 식을 치환하여 인수분해한다. 후보가 여럿이면 모두 새 문자로 치환해
        /// 한 번에 시도하고, 안 되면 하나씩 시도한다. 식에 없는 문자가 모자라면 포기한다.
        /// </summary>
        private static bool TrySubstitutionPath(
            OriginalExpression original, SubstitutionAnalysis analysis,
            List<SolutionLine> lines, List<string> methods, out FactorProduct result)
        {
            result = null;
            List<BlockCandidate> blocks = analysis.Candidates;
            // No candidates means nothing to substitute, as when AnalyzeBlocks returned early.
            if (blocks.Count == 0) return false;

            // One unused letter per candidate; if the expression uses too many letters the whole
            // path gives up.
            List<char> placeholders = PickPlaceholders(original.Root, blocks.Count);
            if (placeholders == null) return false;

            // With two or more candidates all of them are replaced at once first, for example X
            // and Y for two different blocks.
            if (blocks.Count >= 2 && TryWithBlocks(
                    original, blocks, placeholders, analysis.Cache, lines, methods, out result))
                return true;

            // Otherwise each candidate is tried alone with its own placeholder, in the candidate
            // order, and the first success ends the search.
            for (int i = 0; i < blocks.Count; i++)
            {
                if (TryWithBlocks(original, new List<BlockCandidate> { blocks[i] },
                        new List<char> { placeholders[i] }, analysis.Cache, lines, methods, out result))
                    return true;
            }

            result = null;
            return false;
        }

        /// <summary>
        /// 괄호 묶음을 치환 문자로 바꿔 치환-분해-되돌리기를 한 번 시도한다.
        /// 괄호 없는 부분을 먼저 인수분해해 치환 문자가 드러나는 모습도 후보로 두고,
        /// 성공하면 치환·분해·되돌리기 줄을 붙인다.
        /// </summary>
        private static bool TryWithBlocks(
            OriginalExpression original, List<BlockCandidate> blocks, List<char> placeholders,
            Dictionary<ExprNode, MultiVariablePolynomial> cache,
            List<SolutionLine> lines, List<string> methods, out FactorProduct result)
        {
            result = null;
            // Blocks are replaced one after another on the new tree, so a later block is matched
            // in a tree where earlier blocks are already letters.
            ExprNode substitutedRoot = original.Root;
            for (int i = 0; i < blocks.Count; i++)
                substitutedRoot = ReplaceBlock(substitutedRoot, blocks[i].Block, placeholders[i], cache);

            // The substituted tree as a polynomial in the placeholders; null when it is not a
            // polynomial or is zero.
            MultiVariablePolynomial outer = GetBlockPolynomial(substitutedRoot, cache);
            if (outer == null) return false;

            var subBlocks = new List<SubstitutionBlock>();
            for (int i = 0; i < blocks.Count; i++)
                subBlocks.Add(new SubstitutionBlock(new Symbolics(placeholders[i].ToString()), blocks[i].Block));

            // Candidates are tried in order: first the form where the plain part was factored to
            // expose a placeholder, then the substituted polynomial as it is.
            var candidates = new List<(MultiVariablePolynomial Outer, PartialBlockRewriteResult Rewrite)>();
            PartialBlockRewriteResult rewrite;
            // For x²+2x+1+3(x+1) with X=x+1, the plain part factors to (x+1)², giving the
            // candidate X²+3X.
            if (TryRewritePlainPartWithBlocks(outer, subBlocks, out rewrite))
                candidates.Add((rewrite.Rewritten, rewrite));
            candidates.Add((outer, null));

            foreach (var candidate in candidates)
            {
                MultiBlockSubstitutionResult substitution;
                // Factors the candidate in the placeholders and puts each block back; failure
                // moves on to the next candidate.
                if (!TryMultiBlockSubstitutionFactor(candidate.Outer, subBlocks, out substitution))
                    continue;

                // This extra comparison with the expanded original runs only when the static
                // switch is on, and it is off by default.
                if (VerifySubstitutionByExpansion)
                {
                    MultiVariablePolynomial expanded = original.Expanded;
                    if (expanded == null ||
                        !PolynomialTools.Equivalent(ExpandFactors(substitution.Result), expanded))
                        continue;
                }

                var newLines = new List<SolutionLine>();
                if (candidate.Rewrite != null)
                {
                    // The partial-factoring line is shown only when the plain terms of the written
                    // expression add up to the factored plain part.
                    string plainLatex = RewrittenPlainPartLatex(
                        original, blocks, placeholders, cache, candidate.Rewrite);
                    if (plainLatex != null)
                        AddLineIfNew(newLines, plainLatex, "괄호 없는 부분을 먼저 인수분해", "");
                }

                // Side note such as X=x+1 listing every placeholder that the substitution actually
                // used.
                string assignment = string.Join(
                    ",", substitution.Blocks.Select(b => b.Placeholder.Name + "=" + b.Inner.ToLaTeX()));
                AddLineIfNew(newLines, substitution.Outer.ToLaTeX(), "로 치환", assignment);
                // The outer polynomial gets its own trace tree, so its factoring steps appear in
                // the placeholder letters.
                TraceNode node = TraceFactorTree(substitution.Outer, 0);
                AppendFactorChain(node, newLines);
                // Replaces placeholders in the factored outer LaTeX with the block text before the
                // final restored product line.
                AddLineIfNew(newLines,
                    SubstituteBackLatex(substitution.OuterFactors.ToLaTeX(), substitution.Blocks),
                    "원래 식으로 되돌리기");
                AddLineIfNew(newLines, substitution.Result.ToLaTeX(), string.Empty);

                // Lines and method names are added to the caller's lists only on success, so a
                // failed try leaves them untouched.
                lines.AddRange(newLines);
                if (candidate.Rewrite != null)
                    methods.Add("괄호 없는 부분을 부분 인수분해");
                methods.Add("공통부분 치환");
                result = substitution.Result;
                return true;
            }

            return false;
        }

        /// <summary>
        /// 부분 인수분해한 괄호 없는 항의 모습 뒤에 괄호 항을 원래 부호·순서 그대로 붙인다.
        /// 괄호 없는 항들의 합이 부분 인수분해한 식과 다항식으로 같지 않으면 null 을 준다.
        /// </summary>
        private static string RewrittenPlainPartLatex(
            OriginalExpression original, List<BlockCandidate> blocks, List<char> placeholders,
            Dictionary<ExprNode, MultiVariablePolynomial> cache, PartialBlockRewriteResult rewrite)
        {
            // A term counts as a block term when any placeholder appears after replacement; such
            // terms are kept in their written LaTeX.
            var placeholderSet = new HashSet<char>(placeholders);
            MultiVariablePolynomial sum = new MultiVariablePolynomial();
            var others = new List<string>();
            foreach (ExpressionTerm term in original.Terms)
            {
                ExprNode node = term.Node;
                for (int i = 0; i < blocks.Count; i++)
                    node = ReplaceBlock(node, blocks[i].Block, placeholders[i], cache);
                if (node.SelfAndDescendants().OfType<VariableNode>().Any(v => placeholderSet.Contains(v.Name)))
                {
                    others.Add(term.Latex);
                    continue;
                }

                // Plain terms are converted from the unreplaced node and added with their sign to
                // rebuild the plain part.
                MultiVariablePolynomial poly = GetBlockPolynomial(term.Node, cache);
                if (poly == null) return null;
                sum = MultiVariablePolynomial.Add(
                    sum, term.Sign < 0 ? MultiVariablePolynomial.Negate(poly) : poly);
            }

            // Null when there are no block terms or the plain terms do not add up to the part that
            // was factored.
            if (others.Count == 0 || !PolynomialTools.Equivalent(sum, rewrite.Plain))
                return null;

            var buffer = new System.Text.StringBuilder(rewrite.PlainFactors.ToLaTeX());
            foreach (string latex in others)
                buffer.Append(latex.StartsWith("-") ? latex : "+" + latex);
            return buffer.ToString();
        }

        /// <summary>
        /// 치환 줄에서 치환 문자를 원래 괄호 안 식으로 되돌린다.
        /// 앞뒤가 괄호나 부호라 따로 서 있으면 그대로, 아니면 괄호로 싸서 넣는다.
        /// </summary>
        private static string SubstituteBackLatex(string latex, IEnumerable<SubstitutionBlock> blocks)
        {
            foreach (SubstitutionBlock block in blocks)
            {
                // Placeholders are single letters, so each character of the LaTeX is compared with
                // the name one at a time.
                string token = block.Placeholder.Name;
                string content = block.Inner.ToLaTeX();
                var buffer = new System.Text.StringBuilder();
                int i = 0;
                while (i < latex.Length)
                {
                    if (latex[i].ToString() != token)
                    {
                        buffer.Append(latex[i]);
                        i++;
                        continue;
                    }

                    // At either end of the string the missing neighbour is treated as a bracket,
                    // so a placeholder at the very start or end can stand alone.
                    char before = i > 0 ? latex[i - 1] : '(';
                    char after = i + 1 < latex.Length ? latex[i + 1] : ')';
                    // The block is inserted bare only between '(' or '+' and ')', '+' or '-'. For
                    // X(X+3) with X=x+1, the first X is followed by '(' and becomes (x+1); the
                    // second sits between '(' and '+' and becomes x+1, giving (x+1)(x+1+3).
                    bool alone = (before == '(' || before == '+')
                        && (after == ')' || after == '+' || after == '-');
                    buffer.Append(alone ? content : "(" + content + ")");
                    i++;
                }

                latex = buffer.ToString();
            }

            return latex;
        }

        /// <summary>괄호 안 식과 같은(부호만 다른 것 포함) 부분식을 치환 문자로 바꾼다.</summary>
        private static ExprNode ReplaceBlock(
            ExprNode node, MultiVariablePolynomial block, char placeholder,
            Dictionary<ExprNode, MultiVariablePolynomial> cache)
        {
            switch (node)
            {
                case GroupNode group:
                    // A group whose inside equals the block becomes (X), and one equal to its
                    // negation becomes (-X), which keeps the value of the term.
                    MultiVariablePolynomial poly = GetBlockPolynomial(group.Unwrap(), cache);
                    if (poly != null && PolynomialTools.Equivalent(poly, block))
                        return new GroupNode(new VariableNode(placeholder));
                    if (poly != null && PolynomialTools.Equivalent(poly, MultiVariablePolynomial.Negate(block)))
                        return new GroupNode(new NegateNode(new VariableNode(placeholder)));
                    // A group that does not match keeps its brackets and is searched inside.
                    return new GroupNode(ReplaceBlock(group.Inner, block, placeholder, cache));
                case NegateNode negate:
                    return new NegateNode(ReplaceBlock(negate.Operand, block, placeholder, cache));
                case SumNode sum:
                    // Sums are handled term by term so that part of a sum can match the block even
                    // without brackets.
                    return ReplaceInSum(sum, block, placeholder, cache);
                case ProductNode product:
                    return new ProductNode(
                        ReplaceBlock(product.Left, block, placeholder, cache),
                        ReplaceBlock(product.Right, block, placeholder, cache),
                        product.IsExplicit);
                case QuotientNode quotient:
                    return new QuotientNode(
                        ReplaceBlock(quotient.Numerator, block, placeholder, cache),
                        ReplaceBlock(quotient.Denominator, block, placeholder, cache));
                case PowerNode power:
                    // Only the base is searched; the exponent is kept, so ((x+1))^2 becomes (X)^2.
                    return new PowerNode(ReplaceBlock(power.Base, block, placeholder, cache), power.Exponent);
                default:
                    // Variables, numbers and other leaves are returned as they are.
                    return node;
            }
        }

        /// <summary>
        /// 덧셈 트리는 펼친 항 단위로 처리한다. 항마다 치환을 먼저 해 보고,
        /// 항이 3~10개이면 바뀌지 않은 항들 가운데 두 개 이상의 부분합이 괄호 안 식(또는 그 부호 반대)과
        /// 같은지 찾아 그 부분합을 치환 문자 하나로 바꾼다.
        /// </summary>
        private static ExprNode ReplaceInSum(
            SumNode sum, MultiVariablePolynomial block, char placeholder,
            Dictionary<ExprNode, MultiVariablePolynomial> cache)
        {
            var flat = new List<(ExprNode Node, int Sign)>();
            // Turns nested sums into a flat list of (term, sign), for example a-b+c into a with
            // +1, b with -1 and c with +1.
            FlattenSum(sum, 1, flat);
            int n = flat.Count;
            var replaced = new List<(ExprNode Node, int Sign)>();
            var changed = new bool[n];
            for (int i = 0; i < n; i++)
            {
                ExprNode child = ReplaceBlock(flat[i].Node, block, placeholder, cache);
                // changed marks terms where a bracketed block was already replaced; those are left
                // out of the subset search.
                changed[i] = !child.Equals(flat[i].Node);
                replaced.Add((child, flat[i].Sign));
            }

            // The subset search runs only for 3 to 10 flat terms; outside that range only per-term
            // replacement happens.
            if (n >= 3 && n <= MaxSumSubsetTerms)
            {
                MultiVariablePolynomial[] signedPolys = new MultiVariablePolynomial[n];
                for (int i = 0; i < n; i++)
                {
                    // Terms already changed or not convertible to a polynomial stay null and block
                    // any subset that includes them.
                    if (changed[i]) continue;
                    MultiVariablePolynomial poly = GetBlockPolynomial(flat[i].Node, cache);
                    if (poly != null)
                        signedPolys[i] = flat[i].Sign < 0
                            ? MultiVariablePolynomial.Negate(poly)
                            : poly;
                }

                // Subset sizes grow from 2 up to n-1, so the smallest matching subset is found
                // first and the whole sum is never replaced here.
                for (int x = 2; x < n; x++)
                {
                    // Every mask is visited for each size and filtered by bit count, so the work
                    // is about n·2^n polynomial checks.
                    for (int mask = 1; mask < (1 << n); mask++)
                    {
                        if (CountBits(mask) != x) continue;

                        MultiVariablePolynomial subsetSum = new MultiVariablePolynomial();
                        bool allAvailable = true;
                        for (int i = 0; i < n && allAvailable; i++)
                        {
                            if (((mask >> i) & 1) == 0) continue;
                            if (signedPolys[i] == null) allAvailable = false;
                            else
                                subsetSum = MultiVariablePolynomial.Add(subsetSum, signedPolys[i]);
                        }
                        if (!allAvailable || subsetSum.Terms.Count == 0) continue;

                        // The subset sum must equal the block (sign 1) or its negation (sign -1).
                        // For x²+x+y+1 with block x+y, mask 6 picks x and y and gives sign 1.
                        int sign = PolynomialTools.Equivalent(subsetSum, block) ? 1
                            : PolynomialTools.Equivalent(
                                subsetSum, MultiVariablePolynomial.Negate(block)) ? -1 : 0;
                        if (sign == 0) continue;

                        // The placeholder takes the position of the first chosen term and the
                        // other chosen terms are dropped; for the example above the result is
                        // x²+X+1.
                        var newRest = new List<(ExprNode, int)>();
                        bool placed = false;
                        for (int i = 0; i < n; i++)
                        {
                            if (((mask >> i) & 1) == 1)
                            {
                                if (!placed)
                                {
                                    newRest.Add((new VariableNode(placeholder), sign));
                                    placed = true;
                                }
                            }
                            else newRest.Add(replaced[i]);
                        }
                        // Only the first matching subset is replaced; the method returns at once.
                        return BuildSum(newRest);
                    }
                }
            }

            // When nothing changed the original node is returned, which lets the caller's Equals
            // check report no change.
            return changed.Any(c => c) ? BuildSum(replaced) : sum;
        }

        private static void FlattenSum(
            ExprNode node, int sign, List<(ExprNode Node, int Sign)> output)
        {
            switch (node)
            {
                case SumNode sum:
                    FlattenSum(sum.Left, sign, output);
                    FlattenSum(
                        sum.Right, sum.IsSubtraction ? -sign : sign, output);
                    return;
                case NegateNode negate:
                    // A negation flips the sign of everything beneath it, so -(a-b) flattens to a
                    // with -1 and b with +1.
                    FlattenSum(negate.Operand, -sign, output);
                    return;
                // Groups are not flattened; a bracketed sum stays one term here.
                default:
                    output.Add((node, sign));
                    return;
            }
        }

        /// <summary>
        /// Needs at least one term; a leading negative term becomes a negation and later ones
        /// become subtractions.
        /// </summary>
        private static ExprNode BuildSum(List<(ExprNode Node, int Sign)> terms)
        {
            ExprNode result = terms[0].Sign < 0
                ? new NegateNode(terms[0].Node)
                : terms[0].Node;
            for (int i = 1; i < terms.Count; i++)
                result = new SumNode(result, terms[i].Node, terms[i].Sign < 0);
            return result;
        }

        private static int CountBits(int value)
        {
            // Counts set bits by shifting; for 6 (binary 110) the result is 2.
            int count = 0;
            while (value != 0)
            {
                count += value & 1;
                value >>= 1;
            }
            return count;
        }

        private static MultiVariablePolynomial GetBlockPolynomial(
            ExprNode node, Dictionary<ExprNode, MultiVariablePolynomial> cache)
        {
            MultiVariablePolynomial cached;
            // Failed conversions are cached as null too, so a non-polynomial node is only tried
            // once per cache.
            if (cache.TryGetValue(node, out cached)) return cached;

            MultiVariablePolynomial value = null;
            try
            {
                MultiVariablePolynomial built = MultiVariablePolynomial.FromExpression(node);
                // A zero polynomial is stored as null, so callers treat it the same as a
                // non-polynomial block.
                if (!built.IsZero) value = built;
            }
            catch (Exception ex) when (ex is NotSupportedException || ex is FormatException
                                       || ex is OverflowException)
            {
                // 다항식으로 볼 수 없는 괄호 묶음은 후보에서 뺀다.
                value = null;
            }

            cache[node] = value;
            return value;
        }

        private static bool SameUpToSign(MultiVariablePolynomial a, MultiVariablePolynomial b)
        {
            // Two polynomials match when they are equal or when one is the other with every sign
            // flipped, such as x-1 and 1-x.
            return PolynomialTools.Equivalent(a, b)
                   || PolynomialTools.Equivalent(a, MultiVariablePolynomial.Negate(b));
        }

        /// <summary>식 어디에도 없는 문자를 count개 고른다(대문자 먼저, 다음 소문자). 모자라면 null.</summary>
        private static List<char> PickPlaceholders(ExprNode root, int count)
        {
            // Every variable name in the whole tree is excluded, not only the ones in the chosen
            // blocks.
            var used = new HashSet<char>(
                root.SelfAndDescendants().OfType<VariableNode>().Select(v => v.Name));
            var picks = new List<char>();
            // Capitals are taken first, starting with X, Y, Z; an expression in x and y that needs
            // two letters gets X and Y.
            const string order = "XYZTUVWSRQPONMLKJIHGFEDCBAabcdefghijklmnopqrstuvwxyz";
            foreach (char candidate in order)
            {
                if (used.Contains(candidate)) continue;
                picks.Add(candidate);
                if (picks.Count == count) return picks;
            }
            // Fewer free letters than requested gives null, and TrySubstitutionPath then gives up.
            return null;
        }

        public static FactorProduct Factor(MultiVariablePolynomial polynomial)
        {
            if (polynomial == null) throw new ArgumentNullException(nameof(polynomial));
            // Starts the recursion at depth 0; a polynomial that cannot be split comes back as one
            // factor with exponent 1.
            return FactorRecursive(polynomial, 0);
        }

        /// <summary>
        /// 계획한 순서대로 한 단계를 시도하고, 나온 다항식 인수마다 다시 인수분해한다.
        /// 못 쪼개거나 깊이 한도에 닿으면 원래 식을 인수 하나로 돌려준다(예외 없음).
        /// </summary>
        private static FactorProduct FactorRecursive(MultiVariablePolynomial polynomial, int depth)
        {
            if (polynomial == null) throw new ArgumentNullException(nameof(polynomial));

            // Zero and depth-capped polynomials are returned as one unsplit factor.
            if (polynomial.Terms.Count == 0 || depth >= MaxRecursionDepth)
                return Unfactorized(polynomial);

            FactorProduct oneStep = null;
            bool found = TryPlannedStep(polynomial, out oneStep);

            // No method changed the polynomial, so it is its own only factor.
            if (!found || oneStep == null || oneStep.Factors.Count == 0)
                return Unfactorized(polynomial);

            var product = new FactorProduct();
            foreach (AlgebraicFactor factor in oneStep.Factors)
            {
                if (factor == null)
                {
                    continue;
                }

                // Monomial factors and one-term polynomial factors are kept as they are; only
                // factors with two or more terms are factored again.
                bool worthSplitting = !factor.IsMonomial && factor.PolynomialBase != null
                                                         && factor.PolynomialBase.Terms.Count > 1;
                if (!worthSplitting)
                {
                    product.Add(factor);
                    continue;
                }

                FactorProduct inner = FactorRecursive(factor.PolynomialBase, depth + 1);
                // If the factor does not split further, the original factor is kept with its
                // exponent.
                if (IsUnchanged(inner, factor.PolynomialBase))
                {
                    product.Add(factor);
                    continue;
                }

                // Inner exponents are multiplied by the outer one: a step giving (x²-1)² whose
                // inner result is (x-1)(x+1) yields (x-1)²(x+1)².
                foreach (AlgebraicFactor innerFactor in inner.Factors)
                {
                    product.Add(innerFactor.IsMonomial
                        ? new AlgebraicFactor(innerFactor.MonomialBase, innerFactor.Exponent * factor.Exponent)
                        : new AlgebraicFactor(innerFactor.PolynomialBase, innerFactor.Exponent * factor.Exponent));
                }
            }

            // A final product that is only the input again counts as unfactored.
            if (IsUnchanged(product, polynomial)) return Unfactorized(polynomial);

            return product;
        }

        private static bool IsUnchanged(FactorProduct product, MultiVariablePolynomial original)
        {
            // True only for one polynomial factor with exponent 1 equal to the original; a product
            // with a coefficient or a squared factor counts as changed, and null counts as changed
            // too.
            return product != null && product.Factors.Count == 1
                && product.Factors[0].IsPolynomial && product.Factors[0].Exponent == 1
                && PolynomialTools.Equivalent(product.Factors[0].PolynomialBase, original);
        }

        private static FactorProduct Unfactorized(MultiVariablePolynomial polynomial)
        {
            return new FactorProduct(new AlgebraicFactor(polynomial, 1));
        }

        public static bool TryWithCommonFactor(
            MultiVariablePolynomial polynomial, out FactorProduct result)
        {
            if (polynomial == null) throw new ArgumentNullException(nameof(polynomial));

            result = null;
            // Zero terms are dropped before counting; at least two nonzero terms are needed to
            // share a factor.
            var terms = polynomial.Terms.Where(t => t != null && !t.IsZero).ToList();
            if (terms.Count < 2)
                return false;

            Monomial common;
            MultiVariablePolynomial quotient;
            if (!TryCommonFactor(terms, out common, out quotient))
                return false;

            // A common factor of 1 gives nothing to pull out. For 6x²y+9xy² the common part is 3xy
            // and the quotient 2x+3y.
            if (common == null || common.IsOne || quotient == null || quotient.Terms.Count == 0)
                return false;

            // The product of the common monomial and the quotient is compared with the input once
            // more.
            MultiVariablePolynomial rebuilt = MultiVariablePolynomial.Multiply(
                new MultiVariablePolynomial(common), quotient);
            if (!PolynomialTools.Equivalent(rebuilt, polynomial)) return false;

            result = new FactorProduct(
                new AlgebraicFactor(common, 1),
                new AlgebraicFactor(quotient, 1));
            return true;
        }

        /// <summary>유리수 계수 최대공약수와 공통 문자의 낮은 거듭제곱을 묶은 쌍을 만든다.</summary>
        public static bool TryCommonFactor(
            IEnumerable<Monomial> source, out Monomial common, out MultiVariablePolynomial quotient)
        {
            common = null;
            quotient = null;
            if (source == null) throw new ArgumentNullException(nameof(source));

            var terms = source.Where(t => t != null && !t.IsZero).ToList();
            if (terms.Count < 2)
                return false;

            // Starting at 0 works because the gcd of 0 and n is n, so the first numerator seeds
            // the gcd.
            BigInteger numerator = 0;
            BigInteger denominator = 1;
            foreach (Monomial term in terms)
            {
                BigInteger tn = BigInteger.Abs(term.Coefficient.Numerator);
                BigInteger td = term.Coefficient.Denominator;
                numerator = BigInteger.GreatestCommonDivisor(numerator, tn);
                // The coefficient is gcd of numerators over lcm of denominators: 6 and 9 give 3;
                // 1/2 and 3/4 give 1/4.
                denominator = Integer.LCM(denominator, td);
            }
            // A zero gcd means every numerator was zero, so there is no coefficient to divide out.
            if (numerator.IsZero)
                return false;

            // Absolute numerators make the common coefficient positive, so a group like -bx+by
            // keeps its minus sign in the quotient.
            var coefficient = new Rational(numerator, denominator);
            Monomial first = terms[0];
            var picked = new List<(Symbolics Var, int Count)>();
            // Only the first term's variables can be shared; each keeps its lowest exponent across
            // terms, and one missing from any term drops to 0. For x²y and xy³ this gives xy.
            foreach (KeyValuePair<string, int> power in first.Powers)
            {
                string name = power.Key;
                int minExponent = power.Value;
                foreach (Monomial term in terms.Skip(1))
                {
                    int termExponent = term.Powers.TryGetValue(name, out int value) ? value : 0;
                    minExponent = Math.Min(minExponent, termExponent);
                }

                // The Symbolics object is taken from the first term's variable map, so the common
                // factor uses that term's symbol.
                Symbolics variable = first.Variables.TryGetValue(name, out Symbolics v) ? v : null;
                if (minExponent > 0 && variable != null)
                {
                    picked.Add((variable, minExponent));
                }
            }

            common = new Monomial(coefficient, picked.ToArray());
            // Coefficient 1 with no shared variable means there is nothing to pull out.
            if (common.IsOne)
            {
                common = null;
                return false;
            }

            var expanded = new MultiVariablePolynomial(terms);
            // Division must succeed term by term; a failed division clears both outputs.
            if (!MultiVariablePolynomial.TryDivide(expanded, common, out quotient))
            {
                common = null;
                quotient = null;
                return false;
            }

            // The product of the common factor and the quotient must give back the input terms.
            MultiVariablePolynomial rebuilt = MultiVariablePolynomial.Multiply(
                new MultiVariablePolynomial(common), quotient);
            if (!PolynomialTools.Equivalent(rebuilt, expanded))
            {
                common = null;
                quotient = null;
                return false;
            }

            return true;
        }

        public static bool CommonFactor(
            MultiVariablePolynomial polynomial, out FactorProduct result)
        {
            // Same behavior as TryWithCommonFactor under another name.
            return TryWithCommonFactor(polynomial, out result);
        }

        /// <summary>
        /// 단항식의 rootDegree 제곱근을 유리수 계수 단항식으로 찾는다
        /// (계수의 유리 거듭제곱근이 있고 문자 지수가 모두 rootDegree 의 배수일 때).
        /// </summary>
        public static bool TryMonomialRoot(Monomial monomial, int rootDegree, out Monomial root)
        {
            root = null;
            // Zero monomials and degrees below 2 have no root here.
            if (monomial == null || rootDegree < 2 || monomial.IsZero)
                return false;

            Rational coefficientRoot = default;
            // The coefficient must have an exact rational root of this degree; 8 with degree 3
            // gives 2.
            if (!Rational.TryRationalNthRoot(monomial.Coefficient, rootDegree, out coefficientRoot))
                return false;

            var rootPowers = new List<(Symbolics, int)>();
            foreach (KeyValuePair<string, int> power in monomial.Powers)
            {
                // Every exponent must divide by the degree; for 8x³y⁶ with degree 3 the root is
                // 2xy².
                if (power.Value % rootDegree != 0) return false;

                Symbolics variable;
                if (!monomial.Variables.TryGetValue(power.Key, out variable)) return false;

                int rootExponent = power.Value / rootDegree;
                // Exponents that become 0 are left out of the root.
                if (rootExponent != 0) rootPowers.Add((variable, rootExponent));
            }

            root = new Monomial(coefficientRoot, rootPowers.ToArray());
            return true;
        }

        public static bool TryDifferenceOfSquares(
            MultiVariablePolynomial polynomial, out FactorProduct result)
        {
            if (polynomial == null) throw new ArgumentNullException(nameof(polynomial));

            result = null;
            // Exactly two terms, one positive and one negative; x²+y² and -x²-y² are rejected
            // below.
            if (polynomial.Terms.Count != 2) return false;

            Monomial positive = polynomial.Terms.FirstOrDefault(t => t.Coefficient > Rational.Zero);
            Monomial negative = polynomial.Terms.FirstOrDefault(t => t.Coefficient < Rational.Zero);
            if (positive == null || negative == null) return false;

            Monomial left;
            Monomial right;
            // The negative term is negated before taking its root, so right is the positive root
            // of the subtracted square.
            if (!TryMonomialRoot(positive, 2, out left) ||
                !TryMonomialRoot(negative.Negate(), 2, out right))
            {
                return false;
            }

            // The product of sum and difference is left² - right². For 9x² - 4 the result is
            // (3x + 2)(3x - 2).
            var sum = new MultiVariablePolynomial(left, right);
            var difference = new MultiVariablePolynomial(left, right.Negate());
            if (!PolynomialTools.Equivalent(
                MultiVariablePolynomial.Multiply(sum, difference), polynomial))
            {
                return false;
            }

            // Leaves the left²-right² form as the intermediate line, with non-bare bases in
            // parentheses such as (3x)^{2}-2^{2}.
            SetStepNote(PowerLatex(left, 2) + "-" + PowerLatex(right, 2));
            result = new FactorProduct(
                new AlgebraicFactor(sum, 1),
                new AlgebraicFactor(difference, 1));
            return true;
        }

        public static bool TryPerfectSquareTrinomial(
            MultiVariablePolynomial polynomial, out FactorProduct result)
        {
            if (polynomial == null) throw new ArgumentNullException(nameof(polynomial));

            result = null;
            // Exactly three terms: two squares and a cross term.
            if (polynomial.Terms.Count != 3) return false;

            List<Monomial> terms = polynomial.Terms.ToList();
            // Each pair of indexes is tried as the two squares, with the remaining index as the
            // cross term.
            for (int firstIndex = 0; firstIndex < 3; firstIndex++)
            {
                for (int secondIndex = firstIndex + 1; secondIndex < 3; secondIndex++)
                {
                    int crossIndex = 3 - firstIndex - secondIndex;
                    if (crossIndex < 0 || crossIndex > 2 ||
                        crossIndex == firstIndex || crossIndex == secondIndex)
                    {
                        continue;
                    }

                    Monomial left;
                    Monomial right;
                    // Both square terms need a positive-coefficient root, so a trinomial whose
                    // squares are negative does not match here.
                    if (!TryMonomialRoot(terms[firstIndex], 2, out left) ||
                        !TryMonomialRoot(terms[secondIndex], 2, out right))
                    {
                        continue;
                    }

                    // cross is 2·left·right, the middle term of (left+right)².
                    Monomial cross = left.Multiply(right).WithCoefficient(
                        left.Multiply(right).Coefficient * new Rational(2));
                    var positiveBase = new MultiVariablePolynomial(left, right);
                    // The cross term must equal +2·left·right for (left+right)², and the full
                    // square is compared with the input.
                    if (terms[crossIndex].Equals(cross) &&
                        PolynomialTools.Equivalent(
                            MultiVariablePolynomial.Multiply(positiveBase, positiveBase), polynomial))
                    {
                        SetStepNote(PowerLatex(left, 2) + "+2\\cdot " + AtomLatex(left) + DotLatex
                                     + AtomLatex(right) + "+" + PowerLatex(right, 2));
                        result = new FactorProduct(new AlgebraicFactor(positiveBase, 2));
                        return true;
                    }

                    var negativeBase = new MultiVariablePolynomial(left, right.Negate());
                    // Otherwise a cross term of -2·left·right gives (left-right)². For
                    // 4x²-12xy+9y², left 2x and right 3y give (2x-3y)².
                    if (terms[crossIndex].Equals(cross.Negate()) &&
                        PolynomialTools.Equivalent(
                            MultiVariablePolynomial.Multiply(negativeBase, negativeBase), polynomial))
                    {
                        SetStepNote(PowerLatex(left, 2) + "-2\\cdot " + AtomLatex(left) + DotLatex
                                     + AtomLatex(right) + "+" + PowerLatex(right, 2));
                        result = new FactorProduct(new AlgebraicFactor(negativeBase, 2));
                        return true;
                    }
                }
            }

            return false;
        }

        public static bool TryGroupingFactor(
            MultiVariablePolynomial polynomial, out FactorProduct result)
        {
            if (polynomial == null) throw new ArgumentNullException(nameof(polynomial));

            result = null;
            // Uses OrderedTerms, so the groups depend on that order rather than on insertion
            // order.
            List<Monomial> terms = polynomial.OrderedTerms().ToList();
            if (terms.Count != 4) return false;

            // Two pairings are tried: first with second and third with fourth, then first with
            // third and second with fourth.
            for (int pairing = 0; pairing < 2; pairing++)
            {
                List<Monomial> firstGroup = pairing == 0
                    ? new List<Monomial> { terms[0], terms[1] }
                    : new List<Monomial> { terms[0], terms[2] };
                List<Monomial> secondGroup = pairing == 0
                    ? new List<Monomial> { terms[2], terms[3] }
                    : new List<Monomial> { terms[1], terms[3] };

                Monomial firstCommon;
                MultiVariablePolynomial firstQuotient;
                Monomial secondCommon;
                MultiVariablePolynomial secondQuotient;
                // Each group of two must have a common factor other than 1; a pair like x and 1
                // fails here.
                if (!TryCommonFactor(firstGroup, out firstCommon, out firstQuotient) ||
                    !TryCommonFactor(secondGroup, out secondCommon, out secondQuotient))
                {
                    continue;
                }

                // Equal quotients give (q)(g1+g2); with groups ax+ay and bx+by this is (x+y)(a+b).
                if (PolynomialTools.Equivalent(firstQuotient, secondQuotient))
                {
                    SetStepNote(GroupedLatex(firstCommon, firstQuotient, secondCommon, secondQuotient));
                    result = new FactorProduct(
                        new AlgebraicFactor(firstQuotient, 1),
                        new AlgebraicFactor(
                            new MultiVariablePolynomial(firstCommon, secondCommon), 1));
                    return true;
                }

                // Opposite quotients flip the second common factor: ax-ay and -bx+by give a(x-y)
                // and b(-x+y), so the result is (x-y)(a-b).
                if (PolynomialTools.Equivalent(
                    firstQuotient, MultiVariablePolynomial.Negate(secondQuotient)))
                {
                    // The note shows the second group rewritten with the first quotient and a
                    // negated common factor.
                    SetStepNote(GroupedLatex(
                        firstCommon, firstQuotient, secondCommon.Negate(), firstQuotient));
                    result = new FactorProduct(
                        new AlgebraicFactor(firstQuotient, 1),
                        new AlgebraicFactor(
                            new MultiVariablePolynomial(firstCommon, secondCommon.Negate()), 1));
                    return true;
                }
            }

            return false;
        }

        public static bool TryOneVariableFactor(
            MultiVariablePolynomial polynomial, out FactorProduct result)
        {
            if (polynomial == null) throw new ArgumentNullException(nameof(polynomial));

            result = null;
            int degree;
            Symbolics variable;
            // Only a single-variable polynomial of degree at least 2 is handed on.
            if (!PolynomialTools.TryGetSingleVariable(polynomial, out variable, out degree) || degree < 2)
                return false;

            // 인수정리·이차식 인수분해는 OneVariableFactorization 에 맡긴다.
            return OneVariableFactorization.TryFactor(polynomial, out result);
        }

        public static bool TryTrinomialFactor(
            MultiVariablePolynomial polynomial, out FactorProduct result)
        {
            if (polynomial == null) throw new ArgumentNullException(nameof(polynomial));

            result = null;
            int degree;
            Symbolics variable;
            // Same hand-off as TryOneVariableFactor but limited to degree exactly 2.
            if (!PolynomialTools.TryGetSingleVariable(polynomial, out variable, out degree)
                || degree != 2)
                return false;

            return OneVariableFactorization.TryFactor(polynomial, out result);
        }

        public static bool TryQuarticFactor(
            MultiVariablePolynomial polynomial, out FactorProduct result)
        {
            if (polynomial == null) throw new ArgumentNullException(nameof(polynomial));

            result = null;
            int degree;
            Symbolics x;
            // Single variable and degree exactly 4.
            if (!PolynomialTools.TryGetSingleVariable(polynomial, out x, out degree) || degree != 4)
                return false;
            // Any odd power rejects the input, so only x⁴, x² and constant terms remain.
            if (polynomial.Terms.Any(t =>
            {
                int p;
                return t.Powers.TryGetValue(x.Name, out p) && p % 2 != 0;
            })) return false;

            Rational a = Rational.Zero;
            Rational b = Rational.Zero;
            Rational constantTerm = Rational.Zero;
            foreach (Monomial term in polynomial.Terms)
            {
                int p = term.Powers.TryGetValue(x.Name, out int v) ? v : 0;
                // Coefficients are summed by power, giving a·x⁴ + b·x² + c.
                if (p == 4) a += term.Coefficient;
                else if (p == 2) b += term.Coefficient;
                else if (p == 0) constantTerm += term.Coefficient;
                else return false;
            }
            if (a.IsZero) return false;

            // Dividing by a makes the polynomial monic: x⁴ + b2·x² + c2, factored as (x²+p)(x²+q)
            // with p+q=b2 and pq=c2.
            Rational b2 = b / a;
            Rational c2 = constantTerm / a;
            Rational discriminant = b2 * b2 - new Rational(4) * c2;
            // A negative discriminant has no real p and q, and an irrational square root has no
            // rational ones.
            if (discriminant < Rational.Zero) return false;

            Rational s = default;
            if (!Rational.TryRationalSquareRoot(discriminant, out s))
                return false;

            Rational two = new Rational(2);
            // p and q are (b2±s)/2. For x⁴-5x²+4: b2=-5, c2=4, discriminant 9, s=3, p=-1, q=-4, so
            // (x²-1)(x²-4).
            Rational firstConstant = (b2 + s) / two;
            Rational secondConstant = (b2 - s) / two;

            var firstBase = new MultiVariablePolynomial(
                new Monomial(Rational.One, (x, 2)),
                new Monomial(firstConstant));
            var secondBase = new MultiVariablePolynomial(
                new Monomial(Rational.One, (x, 2)),
                new Monomial(secondConstant));
            // a times both quadratic factors is compared with the input.
            MultiVariablePolynomial rebuilt = MultiVariablePolynomial.Multiply(
                new MultiVariablePolynomial(new Monomial(a)),
                MultiVariablePolynomial.Multiply(firstBase, secondBase));
            if (!PolynomialTools.Equivalent(rebuilt, polynomial)) return false;

            result = new FactorProduct(
                new AlgebraicFactor(firstBase, 1),
                new AlgebraicFactor(secondBase, 1));
            // A leading coefficient other than 1 is appended as a constant factor after the two
            // quadratics.
            if (!a.IsOne) result.Add(new AlgebraicFactor(new Monomial(a), 1));
            return true;
        }

        public static bool TrySubstitutionFactor(
            MultiVariablePolynomial polynomial, out FactorProduct result)
        {
            if (polynomial == null) throw new ArgumentNullException(nameof(polynomial));

            result = null;
            int degree;
            Symbolics x;
            // Needs one variable of even degree at least 4.
            if (!PolynomialTools.TryGetSingleVariable(polynomial, out x, out degree)
                || degree < 4 || degree % 2 != 0)
                return false;

            var coefficientByHalfDegree = new Dictionary<int, Rational>();
            foreach (Monomial term in polynomial.Terms)
            {
                int power = term.Powers.TryGetValue(x.Name, out int v) ? v : 0;
                // Every power must be even, so the polynomial can be read in t = x².
                if (power % 2 != 0 || term.Powers.Keys.Any(k => k != x.Name))
                    return false;
                int half = power / 2;

                Rational current;
                // Coefficients are grouped by half of the power, which is the power of t.
                coefficientByHalfDegree[half] = coefficientByHalfDegree.TryGetValue(half, out current)
                    ? current + term.Coefficient
                    : term.Coefficient;
            }
            // The highest power of t must be 2 and all of t², t and the constant must be present,
            // so only degree-4 inputs with all three terms pass.
            if (coefficientByHalfDegree.Count == 0 || coefficientByHalfDegree.Keys.Max() != 2
                || !coefficientByHalfDegree.ContainsKey(0)
                || !coefficientByHalfDegree.ContainsKey(1)
                || !coefficientByHalfDegree.ContainsKey(2))
                return false;

            Rational a = coefficientByHalfDegree[2];
            Rational b = coefficientByHalfDegree[1];
            Rational c = coefficientByHalfDegree[0];
            if (a.IsZero) return false;

            // Discriminant of a·t²+b·t+c; it must be a rational square.
            Rational discriminant = b * b - new Rational(4) * a * c;
            if (discriminant < Rational.Zero) return false;

            Rational root = default;
            if (!Rational.TryRationalSquareRoot(discriminant, out root)) return false;

            // q1 and q2 are the roots of a·t²+b·t+c. For x⁴-5x²+4: discriminant 9, root 3, q1=4
            // and q2=1, giving (x²-4)(x²-1).
            Rational q1 = (b.Negate() + root) / (new Rational(2) * a);
            Rational q2 = (b.Negate() - root) / (new Rational(2) * a);

            var factorOne = new MultiVariablePolynomial(
                new Monomial(Rational.One, (x, 2)),
                new Monomial(q1.Negate()));
            var factorTwo = new MultiVariablePolynomial(
                new Monomial(Rational.One, (x, 2)),
                new Monomial(q2.Negate()));
            // a·(x²-q1)(x²-q2) is compared with the input.
            MultiVariablePolynomial rebuilt = MultiVariablePolynomial.Multiply(
                MultiVariablePolynomial.Multiply(
                    new MultiVariablePolynomial(new Monomial(a)),
                    factorOne),
                factorTwo);
            if (!PolynomialTools.Equivalent(rebuilt, polynomial)) return false;

            result = new FactorProduct(
                new AlgebraicFactor(factorOne, 1),
                new AlgebraicFactor(factorTwo, 1));

            // A leading coefficient other than 1 goes last as a constant factor.
            if (!a.IsOne) result.Add(new AlgebraicFactor(new Monomial(a), 1));
            return true;
        }

        /// <summary>
        /// 세제곱의 합·차(2항식만). a^{3}±b^{3}를 a±b와 a^{2}∓ab+b^{2}로 쪼갠다(펼쳐 확인).
        /// 2항식이 아니면 넘어간다.
        /// </summary>
        public static bool TryCubicIdentity(
            MultiVariablePolynomial polynomial, out FactorProduct result)
        {
            if (polynomial == null) throw new ArgumentNullException(nameof(polynomial));

            result = null;
            // Only binomials; the two sign patterns are handled separately below.
            if (polynomial.Terms.Count != 2) return false;

            Monomial positive = polynomial.Terms.FirstOrDefault(t => t.Coefficient > Rational.Zero);
            Monomial negative = polynomial.Terms.FirstOrDefault(t => t.Coefficient < Rational.Zero);
            // Both terms positive is the sum case a³+b³; other is whichever term is not the first
            // positive one.
            if (positive != null && negative == null)
            {
                Monomial other = polynomial.Terms.FirstOrDefault(t => !ReferenceEquals(t, positive));
                Monomial a, b;
                if (other == null || !TryMonomialRoot(positive, 3, out a) ||
                    !TryMonomialRoot(other, 3, out b))
                    return false;
                return TryBuildCubicIdentity(polynomial, a, b, true, out result);
            }
            // One positive and one negative is the difference case; the negative term is negated
            // so b is its positive cube root. Two negative terms are rejected.
            if (positive != null && negative != null)
            {
                Monomial a, b;
                if (!TryMonomialRoot(positive, 3, out a) || !TryMonomialRoot(negative.Negate(), 3, out b))
                    return false;
                return TryBuildCubicIdentity(polynomial, a, b, false, out result);
            }
            return false;
        }

        private static bool TryBuildCubicIdentity(
            MultiVariablePolynomial original, Monomial a, Monomial b, bool sum,
            out FactorProduct result)
        {
            result = null;
            // The sum case gives a+b with a²-ab+b², and the difference case gives a-b with
            // a²+ab+b². For 8x³-27 this is (2x-3)(4x²+6x+9).
            MultiVariablePolynomial first = sum
                ? new MultiVariablePolynomial(a, b)
                : new MultiVariablePolynomial(a, b.Negate());
            Monomial aSquare = a.Multiply(a);
            Monomial cross = a.Multiply(b);
            Monomial bSquare = b.Multiply(b);
            MultiVariablePolynomial second = sum
                ? new MultiVariablePolynomial(aSquare, cross.Negate(), bSquare)
                : new MultiVariablePolynomial(aSquare, cross, bSquare);
            // The product of the two factors must equal the original binomial.
            if (!PolynomialTools.Equivalent(MultiVariablePolynomial.Multiply(first, second), original))
                return false;

            SetStepNote(PowerLatex(a, 3) + (sum ? "+" : "-") + PowerLatex(b, 3));
            result = new FactorProduct(
                new AlgebraicFactor(first, 1),
                new AlgebraicFactor(second, 1));
            return true;
        }

        // 시도 순서는 전개한 식의 항 수·변수 수·차수·동차 여부로 고른다.
        private static List<FactorMethod> PlanMethods(ExpressionProfile profile)
        {
            var plan = new List<FactorMethod>();
            // Add skips methods already in the plan, so the first placement decides each method's
            // position.
            void Add(params FactorMethod[] methods)
            {
                foreach (FactorMethod method in methods)
                    if (!plan.Contains(method)) plan.Add(method);
            }

            int termCount = profile.TermCount;
            int variableCount = profile.VariableCount;
            int degree = profile.TotalDegree;

            // 공통인수로 묶기를 맨 먼저 시도한다
            Add(MCommon);

            // Polynomials in one variable or none are ordered by term count.
            if (variableCount <= 1)
            {
                switch (termCount)
                {
                    case 2:
                        Add(MDiffSquares, MCubic, MCompleteSquareDiff, MOneVariable);
                        break;
                    case 3:
                        // A degree-2 trinomial only needs the perfect square and the one-variable
                        // methods early; higher trinomials try the quartic and t = x² methods
                        // first. For x⁴-5x²+4 the quartic method comes right after the perfect
                        // square.
                        if (degree == 2)
                            Add(MPerfectSquare, MOneVariable);
                        else
                            Add(MPerfectSquare, MQuartic, MSubstitutionT, MCompleteSquareDiff, MOneVariable);
                        break;
                    case 4:
                        Add(MGrouping, MPerfectPower, MOneVariable, MSquareDiffGrouping);
                        break;
                    default: // 다항식(항이 5개 이상)
                        Add(MPerfectSquarePoly, MPerfectPower, MOneVariable,
                            MSquareDiffGrouping, MSubstitutionT, MQuartic);
                        break;
                }
            }
            else
            {
                // Polynomials with several variables are ordered by term count too, with extra
                // methods added below.
                switch (termCount)
                {
                    case 2:
                        Add(MDiffSquares, MCubic, MCompleteSquareDiff);
                        break;
                    case 3:
                        Add(MPerfectSquare, MMultiQuadratic, MCompleteSquareDiff);
                        break;
                    case 4:
                        Add(MGrouping, MPerfectPower, MCubeSum3, MSquareDiffGrouping);
                        break;
                    default: // 다항식(항이 5개 이상)
                        Add(MPerfectSquarePoly, MPerfectPower, MSquareDiffGrouping);
                        break;
                }
                // The homogeneous and min-degree methods go ahead of the generic tail only when
                // the profile says they apply.
                if (profile.IsHomogeneous) Add(MHomogeneous);
                if (!profile.HasUniformVariableDegrees) Add(MMinDegree);
                Add(MMultiQuadratic); // 한 문자에 대한 이차식으로 보기
            }

            // 나머지 방법을 모두 뒤에 붙인다 — 이미 들어간 항목은 Add 가 건너뛴다.
            Add(MGrouping, MPerfectSquare, MPerfectSquarePoly, MDiffSquares, MPerfectPower,
                MCubic, MCubeSum3, MCompleteSquareDiff, MSquareDiffGrouping, MQuartic,
                MSubstitutionT, MOneVariable, MMultiQuadratic, MHomogeneous, MMinDegree,
                MCollectSubstitution);

            return plan;
        }

        /// <summary>
        /// 계획한 순서대로 방법을 시도해, 원래 식과 다른 결과를 처음 낸 방법의 한 단계를 쓴다.
        /// </summary>
        private static bool TryPlannedStep(
            MultiVariablePolynomial polynomial, out FactorProduct oneStep)
        {
            string methodName;
            string intermediate;
            // Same search, with the method name and intermediate note discarded.
            return TryPlannedStep(polynomial, out oneStep, out methodName, out intermediate);
        }

        private static bool TryPlannedStep(
            MultiVariablePolynomial polynomial, out FactorProduct oneStep,
            out string methodName, out string intermediate)
        {
            oneStep = null;
            methodName = null;
            intermediate = null;
            // The plan is rebuilt for each polynomial, so inner factors get an order suited to
            // their own shape.
            ExpressionProfile profile = ExpressionProfile.FromPolynomial(polynomial);
            var methods = PlanMethods(profile);
            foreach (FactorMethod method in methods)
            {
                // 중간 식은 이 방법 자신이 남긴 것(안쪽 재귀가 남긴 것 말고)만 받는다.
                _pendingNote = null;
                _pendingNoteDepth = 0;
                // The depth goes up around the call and comes back down in finally, so an
                // exception inside a method still restores it.
                _methodDepth++;
                FactorProduct product;
                bool found;
                try
                {
                    found = method.Try(polynomial, out product);
                }
                finally
                {
                    _methodDepth--;
                }
                // Keeps the note only if the method set it at exactly one level below; nested
                // TryPlannedStep calls clear the note and run at deeper levels.
                string note = _pendingNoteDepth == _methodDepth + 1 ? _pendingNote : null;
                _pendingNote = null;
                _pendingNoteDepth = 0;

                // The first method whose result is non-empty and differs from the input wins;
                // later methods are not tried.
                if (found && product != null && product.Factors.Count > 0
                    && !IsUnchanged(product, polynomial))
                {
                    oneStep = product;
                    methodName = method.Name;
                    intermediate = note;
                    return true;
                }
            }

            return false;
        }

        // ---------------- 동차식(Homogenization) ----------------

        /// <summary>
        /// 동차 다항식에서 문자 하나를 1이라 두고 인수분해한 뒤
        /// 그 문자를 채워 넣어 원래 차수의 인수로 되돌린다(예: a³+a²b+ab²+b³ → (a+b)(a²+b²)).
        /// </summary>
        public static bool TryHomogeneousFactor(
            MultiVariablePolynomial polynomial, out FactorProduct result)
        {
            if (polynomial == null) throw new ArgumentNullException(nameof(polynomial));

            result = null;
            // Needs at least two terms in at least two variables.
            if (polynomial.Terms.Count < 2 || polynomial.VariableCount < 2) return false;

            int totalDegree = polynomial.Degree;
            // Every term must have the same total degree.
            if (polynomial.Terms.Any(t => t.Degree != totalDegree)) return false; // 동차식만

            // Variables are tried in VariableNames order and the first one that works is used.
            foreach (string name in polynomial.VariableNames)
            {
                if (TryHomogeneousBy(polynomial, name, totalDegree, out result))
                    return true;
            }

            result = null;
            return false;
        }

        private static bool TryHomogeneousBy(
            MultiVariablePolynomial polynomial, string name, int totalDegree,
            out FactorProduct result)
        {
            result = null;
            // The variable's Symbolics object is taken from the first term that contains it, for
            // use when the power is put back.
            Symbolics variable = polynomial.Terms.First(t => t.Variables.ContainsKey(name))
                                          .Variables[name];

            // 그 문자를 1로 본 식
            var substituted = new MultiVariablePolynomial();
            foreach (Monomial term in polynomial.Terms)
            {
                // Each term loses that variable, which is the same as setting it to 1; adding term
                // by term merges like terms.
                var monomial = new Monomial(term.Coefficient, WithoutVariable(term, name));
                substituted = MultiVariablePolynomial.Add(substituted,
                    new MultiVariablePolynomial(monomial));
            }
            // If the reduced form collapses below two terms there is nothing to factor.
            if (substituted.Terms.Count < 2) return false;

            // The reduced form is factored with the full planned search, starting at depth 1.
            FactorProduct inner = FactorRecursive(substituted, 1);
            if (IsUnchanged(inner, substituted)) return false;

            var restored = new FactorProduct();
            int innerDegree = substituted.Degree;
            // Lost degree comes back as a power of the variable. For a²b+ab² with a set to 1, b+b²
            // has degree 2 against 3, so a factor a is added, and 1+b becomes a+b, giving
            // a·b·(a+b).
            if (totalDegree > innerDegree)
                restored.Add(new AlgebraicFactor(new Monomial(Rational.One,
                    (variable, totalDegree - innerDegree)), 1));
            foreach (AlgebraicFactor factor in inner.Factors)
            {
                if (factor == null)
                {
                    continue;
                }

                // Multi-term factors are made homogeneous again; monomial factors are kept as they
                // are.
                restored.Add(!factor.IsMonomial && factor.PolynomialBase.Terms.Count > 1
                    ? new AlgebraicFactor(Homogenize(factor.PolynomialBase, variable), factor.Exponent)
                    : factor);
            }

            // 식이 맞지 않거나 원래 식과 같으면 쓰지 않는다.
            if (!PolynomialTools.Equivalent(ExpandFactors(restored), polynomial)) return false;
            // Rejects a result that is only the input again.
            if (IsUnchanged(restored, polynomial)) return false;

            result = restored;
            return true;
        }

        private static MultiVariablePolynomial Homogenize(
            MultiVariablePolynomial polynomial, Symbolics h)
        {
            int totalDegree = polynomial.Degree;
            var result = new MultiVariablePolynomial();
            foreach (Monomial term in polynomial.Terms)
            {
                // Each term is raised to the polynomial's degree with powers of h; 1+b with h=a
                // becomes a+b.
                int fill = totalDegree - term.Degree;
                Monomial filled = fill > 0
                    ? term.Multiply(new Monomial(Rational.One, (h, fill)))
                    : term;
                result = MultiVariablePolynomial.Add(result, new MultiVariablePolynomial(filled));
            }
            return result;
        }

        // ---------------- 차수가 가장 낮은 문자로 정리한 뒤 공통부분 ----------------

        /// <summary>
        /// 차수가 가장 낮은 문자로 정리해 계수들에 공통으로 든 다항식 블록을 묶고,
        /// 안 되면 그 문자로 정리한 뒤 공통부분 치환을 시도한다.
        /// 항이 3개 미만이거나 문자가 하나뿐이거나 문자별 차수가 모두 같으면 시도하지 않는다.
        /// </summary>
        public static bool TryMinDegreeCollectFactor(
            MultiVariablePolynomial polynomial, out FactorProduct result)
        {
            if (polynomial == null) throw new ArgumentNullException(nameof(polynomial));

            result = null;
            // Needs at least three terms in at least two variables.
            if (polynomial.Terms.Count < 3 || polynomial.VariableCount < 2) return false;

            IReadOnlyDictionary<string, int> degrees = polynomial.GetVariableDegrees();
            // All variables having the same degree leaves no lowest one to choose.
            if (degrees.Values.Distinct().Count() < 2) return false;

            Symbolics variable = polynomial.GetMinDegreeVariable();
            if (variable == null) return false;

            List<CoefficientInfo> infos = BuildCoefficientInfos(polynomial, variable.Name);
            // First tries pulling blocks shared by every coefficient; if that fails, tries
            // collecting by the same variable with block substitution.
            if (TryExtractCommonBlocks(polynomial, variable, infos, out result)) return true;

            return TryCollectSubstitutionBy(polynomial, variable.Name, out result);
        }

        /// <summary>한 문자로 정리한 식의 계수마다 단항식 부분과 다항식 블록으로 나눈다.</summary>
        private static List<CoefficientInfo> BuildCoefficientInfos(
            MultiVariablePolynomial polynomial, string name)
        {
            var infos = new List<CoefficientInfo>();
            // CollectByVariable gives power → coefficient polynomial; zero coefficients are
            // skipped.
            foreach (KeyValuePair<int, MultiVariablePolynomial> pair in polynomial.CollectByVariable(name))
            {
                if (pair.Value.Terms.Count == 0) continue;

                // Each coefficient is split into a monomial part and normalized polynomial blocks
                // with exponents.
                CoefficientInfo info = DescribeCoefficient(pair.Value);
                info.Power = pair.Key;
                infos.Add(info);
            }
            return infos;
        }

        /// <summary>
        /// 모든 계수에 공통으로 든 블록(같은 다항식)을 찾아 가장 낮은 지수만큼 바깥으로 묶고,
        /// 남은 부분에 정리한 문자의 거듭제곱을 다시 곱해 나머지 인수를 만든다.
        /// </summary>
        private static bool TryExtractCommonBlocks(
            MultiVariablePolynomial polynomial, Symbolics v,
            List<CoefficientInfo> infos, out FactorProduct result)
        {
            result = null;
            if (infos.Count == 0) return false;

            // Distinct blocks across all coefficients, compared with PolynomialTools.Equivalent.
            var blocks = new List<MultiVariablePolynomial>();
            foreach (CoefficientInfo info in infos)
            {
                foreach ((MultiVariablePolynomial block, int _) in info.Blocks)
                {
                    if (!blocks.Any(b => PolynomialTools.Equivalent(b, block)))
                        blocks.Add(block);
                }
            }
            if (blocks.Count == 0) return false;

            // counts[계수, 블록] = 그 계수에 든 블록의 지수 합
            var counts = new int[infos.Count, blocks.Count];
            // Exponents of the same block inside one coefficient add up.
            for (int i = 0; i < infos.Count; i++)
            {
                foreach ((MultiVariablePolynomial block, int power) in infos[i].Blocks)
                {
                    for (int j = 0; j < blocks.Count; j++)
                    {
                        if (!PolynomialTools.Equivalent(blocks[j], block)) continue;

                        counts[i, j] += power;
                    }
                }
            }

            // The lowest exponent of each block over all coefficients is how often it divides
            // every coefficient; a coefficient without the block makes it 0.
            var minimums = new int[blocks.Count];
            bool anyPositive = false;
            for (int j = 0; j < blocks.Count; j++)
            {
                int minimum = int.MaxValue;
                for (int i = 0; i < infos.Count; i++) minimum = Math.Min(minimum, counts[i, j]);
                minimums[j] = minimum;
                if (minimum > 0) anyPositive = true;
            }
            if (!anyPositive) return false; // 모든 계수에 공통인 블록이 없으면 포기

            // Each coefficient is rebuilt as Mono times the block powers left over, times the
            // collected variable to its power. For (y+1)x²+(y+1)²x by x, the minimum for y+1 is 1
            // and the rest is x²+(y+1)x.
            var rebuilt = new MultiVariablePolynomial();
            for (int i = 0; i < infos.Count; i++)
            {
                var part = new MultiVariablePolynomial(infos[i].Mono);
                for (int j = 0; j < blocks.Count; j++)
                {
                    int remaining = counts[i, j] - minimums[j];
                    if (remaining > 0) part = MultiVariablePolynomial.Multiply(part, Power(blocks[j], remaining));
                }
                part = MultiVariablePolynomial.Multiply(
                    part,
                    new MultiVariablePolynomial(new Monomial(Rational.One, (v, infos[i].Power))));
                rebuilt = MultiVariablePolynomial.Add(rebuilt, part);
            }
            if (rebuilt.Terms.Count == 0) return false;

            // Multiplies the extracted block powers back and compares with the input.
            MultiVariablePolynomial check = rebuilt;
            for (int j = 0; j < blocks.Count; j++)
                if (minimums[j] > 0) check = MultiVariablePolynomial.Multiply(check, Power(blocks[j], minimums[j]));
            if (!PolynomialTools.Equivalent(check, polynomial)) return false;

            var product = new FactorProduct();
            for (int j = 0; j < blocks.Count; j++)
                if (minimums[j] > 0) product.Add(new AlgebraicFactor(blocks[j], minimums[j]));
            // The extracted blocks come first, then the rebuilt remainder, stored as a monomial
            // factor if it has one term.
            product.Add(rebuilt.Terms.Count == 1
                ? new AlgebraicFactor(rebuilt.Terms[0], 1)
                : new AlgebraicFactor(rebuilt, 1));
            result = product;
            return true;
        }

        /// <summary>
        /// 치환한 식에서 치환 문자가 없는 항들만 모아 인수분해하고, 그 인수 가운데
        /// 괄호 안 식(또는 그 부호 반대)과 같은 것을 치환 문자로 바꾼 모습을 만든다.
        /// 그런 인수가 없으면 false.
        /// </summary>
        public static bool TryRewritePlainPartWithBlocks(
            MultiVariablePolynomial outer, IReadOnlyList<SubstitutionBlock> blocks,
            out PartialBlockRewriteResult result)
        {
            if (outer == null) throw new ArgumentNullException(nameof(outer));
            if (blocks == null) throw new ArgumentNullException(nameof(blocks));

            result = null;
            var placeholderNames = new HashSet<string>(
                blocks.Select(b => b.Placeholder.Name), StringComparer.Ordinal);
            var plain = new MultiVariablePolynomial();
            var withBlocks = new MultiVariablePolynomial();
            foreach (Monomial term in outer.Terms)
            {
                var single = new MultiVariablePolynomial(term);
                // A term with any placeholder variable goes to the block part; the rest is the
                // plain part.
                if (term.Powers.Keys.Any(placeholderNames.Contains))
                    withBlocks = MultiVariablePolynomial.Add(withBlocks, single);
                else
                    plain = MultiVariablePolynomial.Add(plain, single);
            }
            // The plain part needs at least two terms, and there must be block terms to combine it
            // with.
            if (plain.Terms.Count < 2 || withBlocks.Terms.Count == 0) return false;

            // The plain part is factored with the full planned search, starting at depth 1.
            FactorProduct plainFactors = FactorRecursive(plain, 1);
            if (IsUnchanged(plainFactors, plain)) return false;
            if (!PolynomialTools.Equivalent(ExpandFactors(plainFactors), plain)) return false;

            // Starts from 1 and multiplies in each factor, replacing matched blocks by their
            // placeholder.
            MultiVariablePolynomial rewritten = MultiVariablePolynomial.FromConstant(Rational.One);
            bool usedBlock = false;
            foreach (AlgebraicFactor factor in plainFactors.Factors)
            {
                if (factor == null)
                {
                    continue;
                }

                MultiVariablePolynomial piece;
                if (factor.IsMonomial)
                {
                    piece = MultiVariablePolynomial.Pow(
                        new MultiVariablePolynomial(factor.MonomialBase), factor.Exponent);
                }
                else
                {
                    SubstitutionBlock matched;
                    bool negated;
                    if (TryMatchBlock(factor.PolynomialBase, blocks, out matched, out negated))
                    {
                        usedBlock = true;
                        piece = MultiVariablePolynomial.Pow(
                            new MultiVariablePolynomial(new Monomial(Rational.One, (matched.Placeholder, 1))),
                            factor.Exponent);
                        // A factor that matched the negated block becomes -placeholder, so an odd
                        // power keeps a minus and an even power loses it.
                        if (negated && factor.Exponent % 2 != 0)
                            piece = MultiVariablePolynomial.Negate(piece);
                    }
                    else
                    {
                        piece = MultiVariablePolynomial.Pow(factor.PolynomialBase, factor.Exponent);
                    }
                }
                rewritten = MultiVariablePolynomial.Multiply(rewritten, piece);
            }
            // If no factor matched a block the rewrite exposes nothing, so it is not offered.
            if (!usedBlock) return false;

            // Rewritten holds the plain factors in placeholder form plus the block terms, for
            // example X²+3X from (x+1)²+3X.
            result = new PartialBlockRewriteResult(
                plain, plainFactors, MultiVariablePolynomial.Add(rewritten, withBlocks));
            return true;
        }

        private static bool TryMatchBlock(
            MultiVariablePolynomial candidate, IReadOnlyList<SubstitutionBlock> blocks,
            out SubstitutionBlock matched, out bool negated)
        {
            // Blocks are checked in list order, each first as is and then negated; the first hit
            // is returned.
            foreach (SubstitutionBlock block in blocks)
            {
                if (PolynomialTools.Equivalent(candidate, block.Inner))
                {
                    matched = block;
                    negated = false;
                    return true;
                }
                if (PolynomialTools.Equivalent(candidate, MultiVariablePolynomial.Negate(block.Inner)))
                {
                    matched = block;
                    negated = true;
                    return true;
                }
            }

            matched = null;
            negated = false;
            return false;
        }

        /// <summary>문자가 여럿인 식을 어느 한 문자에 대한 이차식으로 보고 근의 공식 모양으로 쪼갠다.</summary>
        public static bool TryMultiVariableQuadraticFactor(
            MultiVariablePolynomial polynomial, out FactorProduct result)
        {
            if (polynomial == null) throw new ArgumentNullException(nameof(polynomial));

            result = null;
            if (polynomial.Terms.Count < 2 || polynomial.VariableCount < 2) return false;

            // Each variable of degree exactly 2 is tried in VariableNames order; the first success
            // is returned.
            foreach (string name in polynomial.VariableNames)
            {
                if (polynomial.DegreeIn(name) != 2) continue;
                if (TryQuadraticInVariable(polynomial, name, out result)) return true;
            }

            result = null;
            return false;
        }

        /// <summary>
        /// A·x²+B·x+C 에서 B²-4AC 가 다항식의 제곱 D² 이면
        /// 2Ax+B±D 의 원시 부분끼리 곱하고 최고차항으로 맞춘 계수를 붙인다.
        /// </summary>
        private static bool TryQuadraticInVariable(
            MultiVariablePolynomial polynomial, string name, out FactorProduct result)
        {
            result = null;
            // A, B and C are the polynomial coefficients of x², x¹ and x⁰; missing B or C become
            // zero.
            var coefficients = polynomial.CollectByVariable(name);
            MultiVariablePolynomial quadratic;
            if (!coefficients.TryGetValue(2, out quadratic)) return false;

            MultiVariablePolynomial found;
            MultiVariablePolynomial linear = coefficients.TryGetValue(1, out found)
                ? found
                : new MultiVariablePolynomial();
            MultiVariablePolynomial constant = coefficients.TryGetValue(0, out found)
                ? found
                : new MultiVariablePolynomial();

            // The discriminant B²-4AC must be the square of a polynomial D; a zero discriminant
            // gives an empty D.
            MultiVariablePolynomial discriminant = MultiVariablePolynomial.Subtract(
                MultiVariablePolynomial.Multiply(linear, linear),
                MultiVariablePolynomial.Multiply(
                    MultiVariablePolynomial.Multiply(quadratic, constant), new Rational(4)));
            MultiVariablePolynomial root;
            if (!TryPolynomialSquareRoot(discriminant, out root)) return false;

            Symbolics variable = polynomial.Terms.First(t => t.Variables.ContainsKey(name))
                                          .Variables[name];
            // The two candidate factors are 2Ax+B+D and 2Ax+B-D, whose product is 4A times the
            // input.
            MultiVariablePolynomial twiceQuadraticX = MultiVariablePolynomial.Multiply(
                MultiVariablePolynomial.Multiply(quadratic, new Rational(2)),
                new MultiVariablePolynomial(new Monomial(variable)));
            MultiVariablePolynomial plusRoot = MultiVariablePolynomial.Add(
                MultiVariablePolynomial.Add(twiceQuadraticX, linear), root);
            MultiVariablePolynomial minusRoot = MultiVariablePolynomial.Subtract(
                MultiVariablePolynomial.Add(twiceQuadraticX, linear), root);

            MultiVariablePolynomial firstPart;
            MultiVariablePolynomial secondPart;
            // Each candidate is reduced to its primitive part, which removes the 4A scale. For
            // x²+xy-2y² in x: A=1, B=y, C=-2y², D=3y, and 2x+4y and 2x-2y reduce to x+2y and x-y.
            if (!TryPrimitivePart(plusRoot, out firstPart) || !TryPrimitivePart(minusRoot, out secondPart))
                return false;

            MultiVariablePolynomial product = MultiVariablePolynomial.Multiply(firstPart, secondPart);
            if (product.Terms.Count == 0) return false;

            Monomial scale;
            // The scale is the input's leading term divided by the product's leading term; in the
            // example it is 1.
            if (!TryDivideMonomial(LeadingTerm(polynomial), LeadingTerm(product), out scale)) return false;

            MultiVariablePolynomial rebuilt = MultiVariablePolynomial.Multiply(
                new MultiVariablePolynomial(scale), product);
            if (!PolynomialTools.Equivalent(rebuilt, polynomial)) return false;

            // One-term parts are folded into the monomial factor.
            Monomial monomialPart = scale;
            var polynomialParts = new List<MultiVariablePolynomial>();
            foreach (MultiVariablePolynomial part in new[] { firstPart, secondPart })
            {
                if (part.Terms.Count == 1) monomialPart = monomialPart.Multiply(part.Terms[0]);
                else polynomialParts.Add(part);
            }
            if (polynomialParts.Count == 0) return false;
            // A single polynomial part with no monomial factor is the input again, so it is
            // rejected.
            if (polynomialParts.Count == 1 && monomialPart.IsOne) return false;

            result = new FactorProduct();
            if (!monomialPart.IsOne) result.Add(new AlgebraicFactor(monomialPart, 1));
            foreach (MultiVariablePolynomial part in polynomialParts)
                result.Add(new AlgebraicFactor(part, 1));
            return true;
        }

        /// <summary>공통인수를 덜어 내고 최고차항 계수가 양수가 되게 한 모습을 준다.</summary>
        private static bool TryPrimitivePart(
            MultiVariablePolynomial polynomial, out MultiVariablePolynomial primitive)
        {
            primitive = null;
            // An empty polynomial has no primitive part.
            if (polynomial.Terms.Count == 0) return false;

            MultiVariablePolynomial reduced = polynomial;
            Monomial common;
            MultiVariablePolynomial quotient;
            // Dividing out the common factor leaves a positive gcd, so only the sign still needs
            // fixing below.
            if (polynomial.Terms.Count >= 2 && TryCommonFactor(polynomial.Terms, out common, out quotient))
                reduced = quotient;
            // The sign is flipped so the leading term is positive; -3x+6 becomes -x+2 and then
            // x-2.
            if (LeadingTerm(reduced).Coefficient <= Rational.Zero)
                reduced = MultiVariablePolynomial.Negate(reduced);

            primitive = reduced;
            return true;
        }

        /// <summary>
        /// 최고차항부터 한 항씩 정해 가는 방식으로 다항식의 제곱근을 찾는다.
        /// 빈 식의 제곱근은 빈 식이다.
        /// </summary>
        public static bool TryPolynomialSquareRoot(
            MultiVariablePolynomial polynomial, out MultiVariablePolynomial root)
        {
            if (polynomial == null) throw new ArgumentNullException(nameof(polynomial));

            root = null;
            // The zero polynomial has the empty polynomial as its root.
            if (polynomial.Terms.Count == 0)
            {
                root = new MultiVariablePolynomial();
                return true;
            }

            Monomial leading = LeadingTerm(polynomial);
            // A negative leading coefficient cannot be the leading term of a square in this term
            // order.
            if (leading.Coefficient <= Rational.Zero) return false;

            Monomial firstTerm;
            if (!TryMonomialRoot(leading, 2, out firstTerm)) return false;

            // Each new root term is the remainder's leading term divided by twice the first root
            // term.
            Monomial twiceFirst = firstTerm.WithCoefficient(firstTerm.Coefficient * new Rational(2));
            var candidate = new MultiVariablePolynomial(firstTerm);
            MultiVariablePolynomial remainder = MultiVariablePolynomial.Subtract(
                polynomial, MultiVariablePolynomial.Multiply(candidate, candidate));
            // Each step recomputes the remainder from scratch as the input minus candidate². For
            // x²+2x+1: first x, remainder 2x+1, next 2x/(2x)=1, candidate x+1, remainder 0.
            for (int step = 0; step < MaxSquareRootSteps && remainder.Terms.Count > 0; step++)
            {
                Monomial next;
                // A remainder whose leading term's variables cannot be divided by twice the first
                // term ends the search.
                if (!TryDivideMonomial(LeadingTerm(remainder), twiceFirst, out next)) return false;
                candidate = MultiVariablePolynomial.Add(candidate, new MultiVariablePolynomial(next));
                remainder = MultiVariablePolynomial.Subtract(
                    polynomial, MultiVariablePolynomial.Multiply(candidate, candidate));
            }

            if (remainder.Terms.Count != 0) return false;

            root = candidate;
            return true;
        }

        /// <summary>전체 차수, 같으면 문자 이름 순으로 지수를 비교한다.</summary>
        private static int CompareMonomialOrder(Monomial a, Monomial b)
        {
            // Total degree first; equal degrees compare exponents by variable name in ordinal
            // order, with a missing variable counting as 0. x²y beats xy² because x has 2 against
            // 1.
            int byDegree = a.Degree.CompareTo(b.Degree);
            if (byDegree != 0) return byDegree;

            foreach (string name in a.Powers.Keys.Union(b.Powers.Keys).OrderBy(k => k, StringComparer.Ordinal))
            {
                int left;
                a.Powers.TryGetValue(name, out left);
                int right;
                b.Powers.TryGetValue(name, out right);
                if (left != right) return left.CompareTo(right);
            }

            return 0;
        }

        private static Monomial LeadingTerm(MultiVariablePolynomial polynomial)
        {
            // The largest nonzero term in that order; LINQ Aggregate throws when there is no
            // nonzero term.
            return polynomial.Terms.Where(t => !t.IsZero)
                .Aggregate((best, t) => CompareMonomialOrder(t, best) > 0 ? t : best);
        }

        private static bool TryDivideMonomial(Monomial dividend, Monomial divisor, out Monomial quotient)
        {
            quotient = null;
            if (dividend == null || divisor == null || divisor.IsZero) return false;

            // Only variable exponents are checked; the coefficients are rational, so only a zero
            // divisor stops the division.
            foreach (KeyValuePair<string, int> power in divisor.Powers)
            {
                int available;
                if (!dividend.Powers.TryGetValue(power.Key, out available) || available < power.Value)
                    return false;
            }

            quotient = dividend.Divide(divisor);
            return true;
        }

        /// <summary>항이 n+1개(3≤n≤8)인 식이 이항식 (a±b)ⁿ 인지 본다.</summary>
        public static bool TryPerfectPowerBinomial(
            MultiVariablePolynomial polynomial, out FactorProduct result)
        {
            if (polynomial == null) throw new ArgumentNullException(nameof(polynomial));

            result = null;
            int termCount = polynomial.Terms.Count;
            // An n-th power of a binomial has n+1 terms here, so n is the term count minus one.
            int power = termCount - 1;
            if (power < 3 || power > MaxBinomialPower) return false;

            List<Monomial> terms = polynomial.Terms.ToList();
            for (int i = 0; i < termCount; i++)
            {
                Monomial first;
                // Each term is tried as first^n, with negative terms allowed only for odd n.
                if (!TrySignedRoot(terms[i], power, out first)) continue;

                for (int j = i + 1; j < termCount; j++)
                {
                    Monomial second;
                    if (!TrySignedRoot(terms[j], power, out second)) continue;

                    // For even n the term b^n is positive whether b is positive or negative, so
                    // both signs of the second root are tried.
                    foreach (Monomial other in new[] { second, second.Negate() })
                    {
                        var binomial = new MultiVariablePolynomial(first, other);
                        // If the two roots merge into fewer than two terms they are not a
                        // binomial.
                        if (binomial.Terms.Count != 2) continue;
                        // The full n-th power is compared with the input. For x³-3x²y+3xy²-y³, x
                        // and -y give (x-y)³.
                        if (!PolynomialTools.Equivalent(Power(binomial, power), polynomial)) continue;

                        result = new FactorProduct(new AlgebraicFactor(binomial, power));
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>음수 계수는 n 이 홀수일 때만 음의 거듭제곱근으로 찾는다.</summary>
        private static bool TrySignedRoot(Monomial monomial, int n, out Monomial root)
        {
            root = null;
            // Positive coefficients use the ordinary root.
            if (monomial.Coefficient > Rational.Zero) return TryMonomialRoot(monomial, n, out root);
            // A negative term has no real even root.
            if (n % 2 == 0) return false;

            Monomial positiveRoot;
            if (!TryMonomialRoot(monomial.Negate(), n, out positiveRoot)) return false;

            // For an odd degree the root of the negated term is negated again; -8x³ with n=3 gives
            // -2x.
            root = positiveRoot.Negate();
            return true;
        }

        /// <summary>
        /// 문자 name 으로 정리한 식에서 block 과 같은 다항식을 치환 문자로 바꿔 다시 쓴다.
        /// 모든 계수의 블록이 block 과 같아야 하고, 항 수가 줄어야 한다.
        /// 치환한 식을 인수분해하고 되돌린 결과가 원래 식과 같을 때만 쓴다.
        /// </summary>
        private static bool TryFactorWithBlock(
            MultiVariablePolynomial polynomial, string name,
            List<CoefficientInfo> infos, MultiVariablePolynomial block, out FactorProduct result)
        {
            result = null;
            // The placeholder name is chosen to avoid every variable of the polynomial.
            var w = new Symbolics(PickPlaceholderName(polynomial));
            Symbolics collectedVariable = polynomial.Terms.First(t => t.Variables.ContainsKey(name))
                                         .Variables[name];

            var rebuilt = new MultiVariablePolynomial();
            bool hasBlock = false;
            foreach (CoefficientInfo info in infos)
            {
                int blockExponent = 0;
                foreach ((MultiVariablePolynomial candidate, int count) in info.Blocks)
                {
                    // Every block in every coefficient must be this block; any other block rejects
                    // the rewrite.
                    if (!PolynomialTools.Equivalent(candidate, block)) return false;
                    blockExponent += count;
                }
                if (blockExponent > 0) hasBlock = true;

                // Each coefficient becomes Mono times variable^power times W^(block exponent). For
                // x²y+x²+2xy+2x by x with block y+1, this gives x²W+2xW.
                rebuilt.AddTerm(info.Mono.Multiply(new Monomial(
                    Rational.One, (collectedVariable, info.Power), (w, blockExponent))));
            }
            // The rewrite needs at least one W and fewer terms than the input.
            if (!hasBlock || rebuilt.Terms.Count >= polynomial.Terms.Count) return false;

            BlockSubstitutionResult substitution;
            if (!TrySubstitutionBlockFactor(rebuilt, w, block, out substitution))
                return false;
            // The restored product is expanded and compared with the input.
            if (!PolynomialTools.Equivalent(ExpandFactors(substitution.Result), polynomial))
                return false;

            result = substitution.Result;
            return true;
        }

        private static string PickPlaceholderName(MultiVariablePolynomial polynomial)
        {
            var used = new HashSet<string>(polynomial.VariableNames, StringComparer.Ordinal);
            // Tries single capitals first, then T1, T2 and so on until a free name appears.
            foreach (string candidate in new[] { "Y", "Z", "W", "T", "U", "V", "S", "R" })
                if (!used.Contains(candidate)) return candidate;
            int n = 1;
            while (used.Contains("T" + n)) n++;
            return "T" + n;
        }

        /// <summary>
        /// 치환 문자 placeholder 가 든 식 outer 를 인수분해한 뒤, 치환 문자를 inner 로 되돌려
        /// 되돌린 인수들도 다시 인수분해한다.
        /// </summary>
        public static bool TrySubstitutionBlockFactor(
            MultiVariablePolynomial outer, Symbolics placeholder, MultiVariablePolynomial inner,
            out BlockSubstitutionResult result)
        {
            if (outer == null) throw new ArgumentNullException(nameof(outer));
            if (placeholder == null) throw new ArgumentNullException(nameof(placeholder));
            if (inner == null) throw new ArgumentNullException(nameof(inner));

            result = null;
            // Only a variable symbol can act as a placeholder.
            if (placeholder.SymbolKind != SymbolicsKind.Variable) return false;

            string name = placeholder.Name;
            // The inner polynomial must have at least two terms, must not contain the placeholder,
            // and the outer one must contain it.
            if (inner.Terms.Count < 2) return false;
            if (inner.VariableNames.Contains(name)) return false;
            if (!outer.VariableNames.Contains(name)) return false;

            // The outer polynomial is factored from depth 0 with the full planned search.
            FactorProduct outerFactors = FactorRecursive(outer, 0);
            if (IsUnchanged(outerFactors, outer)) return false;
            // The outer factors are expanded and compared with the outer polynomial.
            if (!PolynomialTools.Equivalent(ExpandFactors(outerFactors), outer)) return false;

            var restored = new FactorProduct();
            foreach (AlgebraicFactor factor in outerFactors.Factors)
            {
                if (factor == null)
                {
                    continue;
                }

                if (factor.IsMonomial)
                {
                    Monomial monomial = factor.MonomialBase;
                    int power;
                    // A monomial factor without the placeholder is kept as it is.
                    if (!monomial.Powers.TryGetValue(name, out power))
                    {
                        restored.Add(factor);
                        continue;
                    }

                    // A monomial such as xW is split: the rest x is kept and W^k becomes
                    // inner^(k·exponent), which AddRestored factors again.
                    var rest = new Monomial(monomial.Coefficient, WithoutVariable(monomial, name));
                    if (!rest.IsOne) restored.Add(new AlgebraicFactor(rest, factor.Exponent));
                    AddRestored(restored, inner, power * factor.Exponent);
                    continue;
                }

                // Polynomial factors get the inner polynomial put in and are then factored again.
                AddRestored(restored, Substitute(factor.PolynomialBase, name, inner), factor.Exponent);
            }

            if (restored.Factors.Count == 0) return false;

            // The result keeps the outer polynomial, its factors and the restored product so
            // callers can show each line.
            result = new BlockSubstitutionResult(placeholder, inner, outer, outerFactors, restored);
            return true;
        }

        /// <summary>
        /// 치환 문자 여러 개가 든 식을 인수분해한 뒤 각 치환 문자를 괄호 안 식으로 되돌린다.
        /// outer 에 나오지 않는 블록은 뺀다.
        /// </summary>
        public static bool TryMultiBlockSubstitutionFactor(
            MultiVariablePolynomial outer, IReadOnlyList<SubstitutionBlock> blocks,
            out MultiBlockSubstitutionResult result)
        {
            if (outer == null) throw new ArgumentNullException(nameof(outer));
            if (blocks == null) throw new ArgumentNullException(nameof(blocks));

            result = null;
            // Blocks whose placeholder does not appear in the outer polynomial are left out.
            List<SubstitutionBlock> used = blocks
                .Where(b => outer.VariableNames.Contains(b.Placeholder.Name))
                .ToList();
            if (used.Count == 0) return false;

            var names = new HashSet<string>(used.Select(b => b.Placeholder.Name), StringComparer.Ordinal);
            // Two blocks sharing a placeholder name are rejected.
            if (names.Count != used.Count) return false;

            foreach (SubstitutionBlock block in used)
            {
                if (block.Placeholder.SymbolKind != SymbolicsKind.Variable) return false;
                if (block.Inner.Terms.Count < 2) return false;
                // No inner polynomial may mention any used placeholder, so putting blocks back in
                // any order gives the same result.
                if (block.Inner.VariableNames.Any(names.Contains)) return false;
            }

            FactorProduct outerFactors = FactorRecursive(outer, 0);
            if (IsUnchanged(outerFactors, outer)) return false;
            if (!PolynomialTools.Equivalent(ExpandFactors(outerFactors), outer)) return false;

            var restored = new FactorProduct();
            foreach (AlgebraicFactor factor in outerFactors.Factors)
            {
                if (factor == null)
                {
                    continue;
                }

                if (factor.IsMonomial)
                {
                    Monomial monomial = factor.MonomialBase;
                    if (!used.Any(b => monomial.Powers.ContainsKey(b.Placeholder.Name)))
                    {
                        restored.Add(factor);
                        continue;
                    }

                    // A monomial factor loses every placeholder at once; each placeholder's power
                    // then becomes a power of its block.
                    var rest = new Monomial(monomial.Coefficient, WithoutVariables(monomial, names));
                    if (!rest.IsOne) restored.Add(new AlgebraicFactor(rest, factor.Exponent));
                    foreach (SubstitutionBlock block in used)
                    {
                        int power;
                        if (monomial.Powers.TryGetValue(block.Placeholder.Name, out power))
                            AddRestored(restored, block.Inner, power * factor.Exponent);
                    }
                    continue;
                }

                MultiVariablePolynomial composed = factor.PolynomialBase;
                // Polynomial factors get every block put in, one block after another, before being
                // factored again.
                foreach (SubstitutionBlock block in used)
                    composed = Substitute(composed, block.Placeholder.Name, block.Inner);
                AddRestored(restored, composed, factor.Exponent);
            }

            if (restored.Factors.Count == 0) return false;

            // Only the blocks actually used are stored in the result.
            result = new MultiBlockSubstitutionResult(used, outer, outerFactors, restored);
            return true;
        }

        private static (Symbolics, int)[] WithoutVariables(Monomial monomial, HashSet<string> names)
        {
            return monomial.Powers
                .Where(p => !names.Contains(p.Key))
                .Select(p => (monomial.Variables[p.Key], p.Value))
                .ToArray();
        }

        public static bool TrySubstitutionBlockFactor(
            MultiVariablePolynomial outer, Symbolics placeholder, MultiVariablePolynomial inner,
            out FactorProduct product)
        {
            BlockSubstitutionResult substitution;
            bool found = TrySubstitutionBlockFactor(outer, placeholder, inner, out substitution);
            // Returns only the restored product, or null when it fails.
            product = found ? substitution.Result : null;
            return found;
        }

        /// <summary>되돌린 식을 다시 인수분해해 지수를 곱한 인수들로 붙인다.</summary>
        private static void AddRestored(FactorProduct target, MultiVariablePolynomial composed, int exponent)
        {
            // A zero polynomial adds nothing, and one term is added as a monomial factor with the
            // given exponent.
            if (composed.Terms.Count <= 1)
            {
                if (composed.Terms.Count == 1)
                    target.Add(new AlgebraicFactor(composed.Terms[0], exponent));
                return;
            }

            // A multi-term polynomial is factored again and its exponents multiplied: x²-1 with
            // exponent 2 gives (x-1)²(x+1)².
            FactorProduct inner = FactorRecursive(composed, 1);
            if (IsUnchanged(inner, composed))
            {
                // If it does not split, it is added whole with the exponent.
                target.Add(new AlgebraicFactor(composed, exponent));
                return;
            }

            foreach (AlgebraicFactor factor in inner.Factors)
            {
                target.Add(factor.IsMonomial
                    ? new AlgebraicFactor(factor.MonomialBase, factor.Exponent * exponent)
                    : new AlgebraicFactor(factor.PolynomialBase, factor.Exponent * exponent));
            }
        }

        /// <summary>다항식의 한 문자를 다른 다항식으로 바꿔 넣어 펼친다.</summary>
        public static MultiVariablePolynomial Substitute(
            MultiVariablePolynomial polynomial, string variableName, MultiVariablePolynomial replacement)
        {
            if (polynomial == null) throw new ArgumentNullException(nameof(polynomial));
            // A blank name is rejected with an ArgumentException rather than matching nothing.
            if (string.IsNullOrWhiteSpace(variableName))
                throw new ArgumentException("변수 이름이 비어 있습니다.", nameof(variableName));
            if (replacement == null) throw new ArgumentNullException(nameof(replacement));

            var result = new MultiVariablePolynomial();
            var powers = new Dictionary<int, MultiVariablePolynomial>();
            foreach (Monomial term in polynomial.Terms)
            {
                int exponent;
                if (!term.Powers.TryGetValue(variableName, out exponent))
                {
                    result = MultiVariablePolynomial.Add(result, new MultiVariablePolynomial(term));
                    continue;
                }

                MultiVariablePolynomial replaced;
                // Powers of the replacement are computed once per exponent and reused for later
                // terms.
                if (!powers.TryGetValue(exponent, out replaced))
                {
                    replaced = Power(replacement, exponent);
                    powers[exponent] = replaced;
                }

                // Each term becomes its other part times replacement^exponent. For W²+W with W=x+1
                // this gives x²+2x+1+x+1 = x²+3x+2.
                var rest = new Monomial(term.Coefficient, WithoutVariable(term, variableName));
                result = MultiVariablePolynomial.Add(result,
                    MultiVariablePolynomial.Multiply(new MultiVariablePolynomial(rest), replaced));
            }

            return result;
        }

        private static MultiVariablePolynomial Power(MultiVariablePolynomial polynomial, int exponent)
        {
            // Repeated multiplication; exponent 0 gives the constant 1.
            if (exponent < 0) throw new ArgumentOutOfRangeException(nameof(exponent));

            var result = new MultiVariablePolynomial(new Monomial(Rational.One));
            for (int i = 0; i < exponent; i++)
                result = MultiVariablePolynomial.Multiply(result, polynomial);
            return result;
        }

        private static (Symbolics, int)[] WithoutVariable(Monomial monomial, string variableName)
        {
            // Keeps every variable except the named one, with its exponent.
            return monomial.Powers
                .Where(p => p.Key != variableName)
                .Select(p => (monomial.Variables[p.Key], p.Value))
                .ToArray();
        }

        /// <summary>인수 곱을 다항식으로 펼친다(검증용).</summary>
        private static MultiVariablePolynomial ExpandFactors(FactorProduct product)
        {
            // Starts from 1, so an empty product expands to 1.
            var expanded = new MultiVariablePolynomial(new Monomial(Rational.One));
            foreach (AlgebraicFactor factor in product.Factors)
            {
                MultiVariablePolynomial basePolynomial = factor.IsMonomial
                    ? new MultiVariablePolynomial(factor.MonomialBase)
                    : factor.PolynomialBase;
                expanded = MultiVariablePolynomial.Multiply(
                    expanded, Power(basePolynomial, factor.Exponent));
            }
            return expanded;
        }

        /// <summary>방법이 중간 식(LaTeX)을 남긴다. TryPlannedStep 이 그 방법의 것만 받는다.</summary>
        private static void SetStepNote(string latex)
        {
            // Stores the current depth; TryPlannedStep raises the depth before calling a method,
            // so a method's own note carries its caller's depth plus one.
            _pendingNote = latex;
            _pendingNoteDepth = _methodDepth;
        }

        /// <summary>식을 단계마다 어떤 방법으로 쪼갰는지 트리로 만든다.</summary>
        private static TraceNode TraceFactorTree(MultiVariablePolynomial polynomial, int depth)
        {
            var node = new TraceNode(polynomial);
            // One-term polynomials and the depth cap give a leaf with no step.
            if (polynomial.Terms.Count < 2 || depth >= MaxRecursionDepth)
                return node;

            FactorProduct product;
            string methodName;
            string intermediate;
            // Uses the same planned search as FactorRecursive but also keeps the method name and
            // the intermediate note for display.
            if (!TryPlannedStep(polynomial, out product, out methodName, out intermediate))
                return node;

            node.Step = product;
            node.MethodName = methodName;
            node.Intermediate = intermediate;
            foreach (AlgebraicFactor factor in product.Factors)
            {
                bool splits = factor != null && !factor.IsMonomial
                              && factor.PolynomialBase != null
                              && factor.PolynomialBase.Terms.Count > 1;
                // Children[i] belongs to Step.Factors[i]; a null child marks a factor that is not
                // split further, and ExpandOnce relies on this pairing.
                node.Children.Add(splits
                    ? TraceFactorTree(factor.PolynomialBase, depth + 1)
                    : null);
            }
            return node;
        }

        /// <summary>식 전체를 인수 하나로 둔 시작 목록을 만든다.</summary>
        private static List<TraceTerm> StartTerms(TraceNode root)
        {
            // The whole polynomial with exponent 1, paired with the root node.
            return new List<TraceTerm> { new TraceTerm(new AlgebraicFactor(root.Polynomial, 1), root) };
        }

        private static List<TraceTerm> ExpandOnce(List<TraceTerm> terms, List<string> methodNames)
        {
            var next = new List<TraceTerm>();
            foreach (TraceTerm item in terms)
            {
                // Factors with no step, or with a null node, pass through unchanged.
                if (!item.CanExpand)
                {
                    next.Add(item);
                    continue;
                }

                // Each method is listed once per round.
                if (!methodNames.Contains(item.Node.MethodName))
                    methodNames.Add(item.Node.MethodName);

                // A split factor's exponent multiplies into each of its step's factors, so
                // expanding (x²-1)² with step (x-1)(x+1) gives (x-1)² and (x+1)².
                int exponent = item.Factor.Exponent;
                for (int i = 0; i < item.Node.Step.Factors.Count; i++)
                {
                    AlgebraicFactor factor = item.Node.Step.Factors[i];
                    AlgebraicFactor scaled = factor.IsMonomial
                        ? new AlgebraicFactor(factor.MonomialBase, factor.Exponent * exponent)
                        : new AlgebraicFactor(factor.PolynomialBase, factor.Exponent * exponent);
                    // A bare -1 renders as a sign only, so it goes to the front, where it prefixes
                    // the other factors: 2(-x⁴ + 5x² - 4) opens to -2(x² - 1)(x² - 4).
                    next.Insert(scaled.ToLaTeX() == "-" ? 0 : next.Count, new TraceTerm(scaled, item.Node.Children[i]));
                }
            }
            return next;
        }

        private static string ProductLatex(List<TraceTerm> terms)
        {
            var product = new FactorProduct();
            foreach (TraceTerm item in terms)
                product.Add(item.Factor);
            return product.ToLaTeX();
        }

        private static string IntermediateLatex(List<TraceTerm> terms)
        {
            var buffer = new System.Text.StringBuilder();
            // Parentheses are needed when the note sits beside other factors or carries an
            // exponent.
            bool multipleTerms = terms.Count > 1;
            foreach (TraceTerm item in terms)
            {
                // A term about to be expanded shows its method's intermediate form; the others
                // show their current factor.
                if (item.CanExpand && item.Node.Intermediate != null)
                {
                    int exponent = item.Factor.Exponent;
                    bool grouped = multipleTerms || exponent > 1;
                    buffer.Append(grouped
                        ? "(" + item.Node.Intermediate + ")"
                        : item.Node.Intermediate);
                    if (exponent > 1) buffer.Append("^{" + exponent + "}");
                    continue;
                }

                buffer.Append(new FactorProduct(item.Factor).ToLaTeX());
            }
            return buffer.ToString();
        }

        private static FactorProduct FinalProduct(TraceNode root)
        {
            List<TraceTerm> terms = StartTerms(root);
            var unused = new List<string>();
            // Expands one level per round until no term can be expanded, with a cap of 32 rounds.
            for (int safety = 0; safety < 32 && terms.Any(t => t.CanExpand); safety++)
                terms = ExpandOnce(terms, unused);

            var result = new FactorProduct();
            foreach (TraceTerm item in terms)
                result.Add(item.Factor);
            // If nothing is left the polynomial itself is returned as the only factor.
            return result.Factors.Count == 0 ? Unfactorized(root.Polynomial) : result;
        }

        private static List<string> CollectMethodNames(TraceNode root)
        {
            var names = new List<string>();
            Traverse(root);
            return names;

            // Pre-order walk; each name appears once, in first-seen order.
            void Traverse(TraceNode n)
            {
                if (n == null || n.Step == null) return;
                if (!names.Contains(n.MethodName)) names.Add(n.MethodName);
                foreach (TraceNode child in n.Children) Traverse(child);
            }
        }

        /// <summary>묶음식에서 최종 인수까지의 단계를 풀어 식 줄로 이어 붙인다.</summary>
        private static void AppendFactorChain(TraceNode root, List<SolutionLine> lines)
        {
            List<TraceTerm> terms = StartTerms(root);
            for (int safety = 0; safety < 32 && terms.Any(t => t.CanExpand); safety++)
            {
                // The intermediate line is built before expanding, since it shows the terms that
                // are about to split.
                string intermediateLatex = terms.Any(t =>
                        t.CanExpand && t.Node.Intermediate != null)
                    ? IntermediateLatex(terms)
                    : null;
                var usedMethods = new List<string>();
                List<TraceTerm> expanded = ExpandOnce(terms, usedMethods);
                string note = string.Join(", ", usedMethods);
                // With an intermediate form the note goes on that line and the factored line that
                // follows carries no note; otherwise the factored line carries the method names.
                if (intermediateLatex != null)
                {
                    AddLineIfNew(lines, intermediateLatex, note);
                    AddLineIfNew(lines, ProductLatex(expanded), string.Empty);
                }
                else
                {
                    AddLineIfNew(lines, ProductLatex(expanded), note);
                }
                terms = expanded;
            }
        }

        private static void AddLineIfNew(List<SolutionLine> lines, string latex, string note,
                                            string sideLatex = "")
        {
            string line = "=" + latex;
            // A line equal to the previous one is skipped, so repeated rounds add no duplicate
            // lines.
            if (lines.Count > 0 && lines[lines.Count - 1].Latex == line) return;
            lines.Add(new SolutionLine(line, note ?? string.Empty, sideLatex ?? string.Empty));
        }

        /// <summary>
        /// 괄호 다항식이 있으면 항마다 전개한 줄(전개식과 다를 때)과 전개식을 보인다
        /// (예: 1+2(x-1)-3(x-1)^{2} 로 적힌 식은 1+2x-2-3x^{2}+6x-3 을 거쳐 -3x^{2}+8x-4 가 된다).
        /// 괄호가 없고 항 수가 같으며 차수가 내림차순으로 적혀 있으면 전개 줄을 생략한다.
        /// </summary>
        private static void AppendExpansionLines(
            OriginalExpression original, MultiVariablePolynomial expanded, List<SolutionLine> lines)
        {
            string polynomialLatex = expanded.ToLaTeX();
            // Parenthesized input shows the term-by-term expansion when it differs from the
            // collected form, then the collected form.
            if (original.HasParenthesizedPolynomial)
            {
                string termByTerm = ExpandTermByTerm(original);
                if (termByTerm != null && termByTerm != polynomialLatex)
                    AddLineIfNew(lines, termByTerm, string.Empty);
                AddLineIfNew(lines, polynomialLatex, string.Empty);
                return;
            }

            // Without parentheses, the expanded line is skipped when the written form has the same
            // term count with degrees already non-increasing; written 2x+x^{2} has degrees 1 then
            // 2, so the line is shown.
            bool alreadyInOrder = original.AsWritten.TermCount == expanded.Terms.Count
                              && IsNonIncreasing(original.AsWritten.TermDegrees);
            if (!alreadyInOrder)
                AddLineIfNew(lines, polynomialLatex, string.Empty);
        }

        private static bool IsNonIncreasing(IReadOnlyList<int> values)
        {
            // Empty and single-value lists count as non-increasing.
            for (int i = 1; i < values.Count; i++)
                if (values[i] > values[i - 1]) return false;
            return true;
        }

        /// <summary>
        /// 항마다 따로 전개하고 서로 묶지 않은 줄을 만든다.
        /// 다항식으로 볼 수 없는 항이 있거나 남는 항이 없으면 null 을 준다.
        /// </summary>
        private static string ExpandTermByTerm(OriginalExpression original)
        {
            var buffer = new System.Text.StringBuilder();
            foreach (ExpressionTerm term in original.Terms)
            {
                MultiVariablePolynomial poly;
                try
                {
                    poly = MultiVariablePolynomial.FromExpression(term.Node);
                }
                catch (Exception ex) when (ex is NotSupportedException || ex is FormatException
                                           || ex is OverflowException)
                {
                    return null;
                }

                // Terms that expand to zero are left out of the line.
                if (poly.IsZero) continue;
                if (term.Sign < 0) poly = MultiVariablePolynomial.Negate(poly);
                string piece = poly.ToLaTeX();
                // Pieces are joined with '+' unless they already start with '-'.
                if (buffer.Length > 0 && !piece.StartsWith("-")) buffer.Append('+');
                buffer.Append(piece);
            }
            return buffer.Length == 0 ? null : buffer.ToString();
        }

        private static string AtomLatex(Monomial monomial)
        {
            string latex = monomial.ToLaTeX();
            // A lone variable with exponent 1 and coefficient 1, such as x, is printed bare.
            bool bare = monomial.Powers.Count == 1
                        && monomial.Powers.Values.First() == 1
                        && monomial.Coefficient == Rational.One;
            // A constant whose LaTeX has no backslash and no minus, such as 3, is also bare;
            // everything else, such as 3x or -1, gets parentheses.
            bool plainSymbol = monomial.Powers.Count == 0 && !latex.Contains('\\')
                               && !latex.StartsWith("-");
            return bare || plainSymbol ? latex : "(" + latex + ")";
        }

        private static string PowerLatex(Monomial monomial, int exponent)
        {
            // For 3x and exponent 2 this gives (3x)^{2}.
            return AtomLatex(monomial) + "^{" + exponent + "}";
        }

        private static string SquareLatex(MultiVariablePolynomial polynomial, int exponent)
        {
            // One term goes through PowerLatex; more terms get parentheses, as in (x+1)^{2}.
            return polynomial.Terms.Count == 1
                ? PowerLatex(polynomial.Terms[0], exponent)
                : "(" + polynomial.ToLaTeX() + ")^{" + exponent + "}";
        }

        private static string MultiplyLatex(Monomial common, MultiVariablePolynomial quotient)
        {
            string inParen = "(" + quotient.ToLaTeX() + ")";
            // A common factor of 1 shows only the bracket, and -1 only its sign.
            if (common.IsOne) return inParen;
            if (common.Negate().IsOne) return "-" + inParen;
            return common.ToLaTeX() + inParen;
        }

        private static string GroupedLatex(
            Monomial g1, MultiVariablePolynomial q1, Monomial g2, MultiVariablePolynomial q2)
        {
            string first = MultiplyLatex(g1, q1);
            string second = MultiplyLatex(g2, q2);
            // The two groups are joined with '+' unless the second already starts with '-'.
            return first + (second.StartsWith("-") ? second : "+" + second);
        }

        /// <summary>
        /// 문자 하나로 정리한 뒤 계수들의 공통부분(다항식 블록)을 치환 문자로 바꿔 줄이고,
        /// 치환한 식을 인수분해한 뒤 되돌린다. 문자마다 차례로 시도한다.
        /// </summary>
        public static bool TryCollectSubstitutionFactor(
            MultiVariablePolynomial polynomial, out FactorProduct result)
        {
            if (polynomial == null) throw new ArgumentNullException(nameof(polynomial));

            result = null;
            // Needs at least three terms in at least two variables.
            if (polynomial.Terms.Count < 3 || polynomial.VariableCount < 2) return false;

            // Variables are tried in VariableNames order; the first variable that works is used.
            foreach (string name in polynomial.VariableNames)
            {
                if (TryCollectSubstitutionBy(polynomial, name, out result)) return true;
            }

            result = null;
            return false;
        }

        private static bool TryCollectSubstitutionBy(
            MultiVariablePolynomial polynomial, string name, out FactorProduct result)
        {
            result = null;
            var infos = new List<CoefficientInfo>();
            // Same split of coefficients as BuildCoefficientInfos.
            foreach (KeyValuePair<int, MultiVariablePolynomial> pair in polynomial.CollectByVariable(name))
            {
                if (pair.Value.Terms.Count == 0) continue;

                CoefficientInfo info = DescribeCoefficient(pair.Value);
                info.Power = pair.Key;
                infos.Add(info);
            }

            // 계수에서 등장한 블록(다항식 기준의 동일 판정) 목록을 만든다
            var blocks = new List<MultiVariablePolynomial>();
            // Each distinct block is collected once, compared with PolynomialTools.Equivalent.
            foreach (CoefficientInfo info in infos)
                foreach ((MultiVariablePolynomial block, int _) in info.Blocks)
                    if (!blocks.Any(c => PolynomialTools.Equivalent(c, block)))
                        blocks.Add(block);

            // Each block is tried as the one shared by all coefficients; TryFactorWithBlock
            // rejects any coefficient with another block.
            foreach (MultiVariablePolynomial block in blocks)
            {
                if (TryFactorWithBlock(polynomial, name, infos, block, out result))
                    return true;
            }

            result = null;
            return false;
        }

        private static CoefficientInfo DescribeCoefficient(MultiVariablePolynomial coefficient)
        {
            // 계수를 인수분해해 단항식 부분(Mono)과 다항식 블록으로 나눈다.
            // 블록은 최고차항 계수가 양수가 되도록 부호를 바꾸고, 바뀐 부호는 Mono 에 옮긴다.
            var info = new CoefficientInfo();
            // A one-term coefficient is all monomial part and has no blocks.
            if (coefficient.Terms.Count == 1)
            {
                info.Mono = coefficient.Terms[0];
                return info;
            }
            MultiVariablePolynomial forCommon = coefficient;
            // A negative leading term is removed by negation, and the -1 moves into Mono.
            if (LeadingTerm(coefficient).Coefficient <= Rational.Zero)
            {
                forCommon = MultiVariablePolynomial.Negate(coefficient);
                info.Mono = info.Mono.Negate();
            }
            // The coefficient is factored with the full planned search, starting at depth 1.
            FactorProduct inner = FactorRecursive(forCommon, 1);
            // If it does not split, the whole coefficient is one block with exponent 1.
            if (IsUnchanged(inner, forCommon))
            {
                info.Blocks.Add((forCommon, 1));
                return info;
            }

            foreach (AlgebraicFactor factor in inner.Factors)
            {
                if (factor == null)
                {
                    continue;
                }

                // Monomial factors are folded into Mono, raised to their exponent.
                if (factor.IsMonomial)
                {
                    info.Mono = info.Mono.Multiply(factor.MonomialBase.Pow(factor.Exponent));
                    continue;
                }

                MultiVariablePolynomial piece = factor.PolynomialBase;
                if (piece.Terms.Count == 1)
                {
                    info.Mono = info.Mono.Multiply(piece.Terms[0].Pow(factor.Exponent));
                    continue;
                }
                // Blocks are made positive-leading; an odd exponent moves the sign into Mono. For
                // -2y-2: negated 2y+2, Mono -1, factored 2(y+1), so Mono -2 and block (y+1, 1).
                if (LeadingTerm(piece).Coefficient <= Rational.Zero)
                {
                    piece = MultiVariablePolynomial.Negate(piece);
                    if (factor.Exponent % 2 != 0) info.Mono = info.Mono.Negate();
                }
                info.Blocks.Add((piece, factor.Exponent));
            }
            return info;
        }

        /// <summary>치환 경로에서 결과를 원래 전개식과 다시 맞춰 볼지 정한다.</summary>
        public static bool VerifySubstitutionByExpansion { get; set; } = false;

        /// <summary>
        /// Each FactorMethod pairs a display name with its Try method; TryPlannedStep returns the
        /// name and AppendFactorChain prints it as the note of the line its step produces.
        /// </summary>
        private static readonly FactorMethod MCommon =
            new FactorMethod("공통인수로 묶기", TryWithCommonFactor);
        private static readonly FactorMethod MGrouping =
            new FactorMethod("항을 묶어 공통인수 찾기", TryGroupingFactor);
        private static readonly FactorMethod MPerfectSquare =
            new FactorMethod("완전제곱식 a²±2ab+b²", TryPerfectSquareTrinomial);
        private static readonly FactorMethod MPerfectSquarePoly =
            new FactorMethod("다항식의 완전제곱 (a+b+c)²", TryPerfectSquarePolynomial);
        private static readonly FactorMethod MPerfectPower =
            new FactorMethod("이항식의 거듭제곱 (a±b)ⁿ", TryPerfectPowerBinomial);
        private static readonly FactorMethod MDiffSquares =
            new FactorMethod("제곱의 차 a²-b²", TryDifferenceOfSquares);
        private static readonly FactorMethod MSquareDiffGrouping =
            new FactorMethod("(완전제곱식)-(완전제곱식)으로 묶기", TrySquareDifferenceByGrouping);
        private static readonly FactorMethod MCubic =
            new FactorMethod("세제곱의 합·차 a³±b³", TryCubicIdentity);
        private static readonly FactorMethod MCubeSum3 =
            new FactorMethod("a³+b³+c³-3abc 공식", TryCubeSumMinusThreeProduct);
        private static readonly FactorMethod MCompleteSquareDiff =
            new FactorMethod("제곱을 만들어 A²-B²로", TryCompleteSquareDifference);
        private static readonly FactorMethod MQuartic =
            new FactorMethod("복이차식", TryQuarticFactor);
        private static readonly FactorMethod MSubstitutionT =
            new FactorMethod("x²=t 로 치환", TrySubstitutionFactor);
        private static readonly FactorMethod MOneVariable =
            new FactorMethod("인수정리·이차식 인수분해", TryOneVariableFactor);
        private static readonly FactorMethod MMultiQuadratic =
            new FactorMethod("한 문자에 대한 이차식으로 보기", TryMultiVariableQuadraticFactor);
        private static readonly FactorMethod MHomogeneous =
            new FactorMethod("동차식(한 문자를 1로 두기)", TryHomogeneousFactor);
        private static readonly FactorMethod MMinDegree =
            new FactorMethod("차수가 낮은 문자로 내림차순 정리", TryMinDegreeCollectFactor);
        private static readonly FactorMethod MCollectSubstitution =
            new FactorMethod("정리 후 공통부분 치환", TryCollectSubstitutionFactor);

        /// <summary>
        /// One distinct block found by AnalyzeBlocks, and how many parenthesized groups matched it
        /// up to sign.
        /// </summary>
        private sealed class BlockCandidate
        {
            public MultiVariablePolynomial Block { get; }
            public int Count { get; set; }

            public BlockCandidate(MultiVariablePolynomial block, int count)
            {
                Block = block;
                Count = count;
            }
        }

        /// <summary>
        /// Result of AnalyzeBlocks; its cache is reused by the whole substitution path, so each
        /// node is converted to a polynomial at most once per Factor call.
        /// </summary>
        private sealed class SubstitutionAnalysis
        {
            public bool PreferSubstitution { get; set; }
            public List<BlockCandidate> Candidates { get; set; } = new List<BlockCandidate>();
            public Dictionary<ExprNode, MultiVariablePolynomial> Cache { get; }
                = new Dictionary<ExprNode, MultiVariablePolynomial>();
            public string Reason { get; set; } = string.Empty;
        }

        /// <summary>
        /// A named method in the plan; PlanMethods keeps out duplicates by comparing these
        /// instances.
        /// </summary>
        private sealed class FactorMethod
        {
            public string Name { get; }
            public FactorMethodDelegate Try { get; }

            public FactorMethod(string name, FactorMethodDelegate tryMethod)
            {
                Name = name;
                Try = tryMethod;
            }
        }

        /// <summary>
        /// One polynomial in the trace; a null Step means it was not split.
        /// </summary>
        private sealed class TraceNode
        {
            public MultiVariablePolynomial Polynomial { get; }
            public FactorProduct Step { get; set; }
            public string MethodName { get; set; }
            public string Intermediate { get; set; }
            public List<TraceNode> Children { get; } = new List<TraceNode>();

            public TraceNode(MultiVariablePolynomial polynomial)
            {
                Polynomial = polynomial;
            }
        }

        /// <summary>
        /// One factor in the current line with the trace node that can split it further.
        /// </summary>
        private sealed class TraceTerm
        {
            public AlgebraicFactor Factor { get; }
            public TraceNode Node { get; }

            public TraceTerm(AlgebraicFactor factor, TraceNode node)
            {
                Factor = factor;
                Node = node;
            }

            /// <summary>
            /// Expandable only when the node exists and recorded a step.
            /// </summary>
            public bool CanExpand => Node != null && Node.Step != null;
        }

        /// <summary>
        /// One coefficient of a polynomial collected by a variable: the power it belongs to, its
        /// monomial part starting at 1, and its blocks with exponents.
        /// </summary>
        private sealed class CoefficientInfo
        {
            public int Power;
            public Monomial Mono = new Monomial(Rational.One);
            public List<(MultiVariablePolynomial, int)> Blocks = new List<(MultiVariablePolynomial, int)>();
        }

        /// <summary>
        /// Shared signature of every Try* method a FactorMethod can hold.
        /// </summary>
        private delegate bool FactorMethodDelegate(MultiVariablePolynomial polynomial, out FactorProduct result);
    }
}
