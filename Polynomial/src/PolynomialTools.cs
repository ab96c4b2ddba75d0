using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using NumberSystem;

namespace Polynomial
{
    public static class PolynomialTools
    {
        /// <summary>
        /// Determines whether the multivariable polynomial uses a single variable.
        /// If it does, returns the variable in question and the highest degree term's exponent.
        /// If it doesn't, returns false.
        /// </summary>
        public static bool TryGetSingleVariable(MultiVariablePolynomial p, out Symbolics variable, out int degree)
        {
            // With no terms, or only constant terms, this returns false with variable null and
            // degree -1.
            variable = null;
            degree = -1;
            foreach (var term in p.Terms)
            {
                foreach (var kv in term.Powers)
                {
                    if (variable == null) variable = term.Variables[kv.Key];
                    else if (variable.Name != kv.Key) return false;
                    // The degree is the largest exponent over all terms, not a sum of exponents
                    // within one term.
                    degree = Math.Max(degree, kv.Value);
                }
            }
            return variable != null;
        }
        /// <summary>
        /// 정수계수로 만들기: 분모들의 최소공배수를 곱해 정수항으로 만들고(원시다항식), 공약수를 나누어줍니다.<br></br>
        /// 예: (1/2x^2 + 3/4x + 5/6) -> 12를 곱하면 6x^2 + 9x + 10, scale = 1/12
        /// </summary>
        public static OneVariablePolynomial MakePrimitive(OneVariablePolynomial f, out NumberSystem.Rational scale)
        {
            // 1) 계수 분모의 LCM(양수)
            BigInteger l = BigInteger.One;
            // Running LCM: denominators 2, 4 and 6 take l from 1 to 2, then 4, then 12.
            for (int i = 0; i <= f.Degree; i++)
            {
                var den = f[i].Denominator;
                l = (l / BigInteger.GreatestCommonDivisor(l, den)) * den;
            }

            // 2) 정수 계수 벡터
            var ints = new BigInteger[f.Degree + 1];
            BigInteger content = BigInteger.Zero; // 0..n의 GCD
            for (int i = 0; i <= f.Degree; i++)
            {
                // f[i] = n_i / d_i, LCM(l) * f[i] = n_i * (l / d_i) (정수)
                ints[i] = f[i].SignedNumerator * (l / f[i].Denominator);
                // The GCD starts from 0, since gcd(0, n) = n.
                content = BigInteger.GreatestCommonDivisor(content, BigInteger.Abs(ints[i]));
            }

            // With every coefficient zero there is nothing to divide by, so f itself is returned
            // with scale 1.
            if (content.IsZero)
            {
                // 모두 0
                scale = NumberSystem.Rational.One;
                return f;
            }

            // 3) 원시화 결과 (정수계수)
            var coeffs = ints.Select(n => new NumberSystem.Rational(n / content)).ToArray();

            // 원본 = ( content / l ) × 원시
            scale = new NumberSystem.Rational(content, l);
            return new OneVariablePolynomial(coeffs);
        }

        public static MultiVariablePolynomial ToMultiVariablePolynomial(OneVariablePolynomial p, string variableName)
        {
            Symbolics x = new Symbolics(variableName);
            var terms = new List<Monomial>();
            // Zero coefficients are dropped, so a zero polynomial yields a polynomial with no
            // terms.
            for (int i = p.Degree; i >= 0; i--)
            {
                var coeff = p[i];
                if (coeff.IsZero) continue;
                terms.Add(i == 0 ? new Monomial(coeff)://상수항
                    new Monomial(coeff, (x, i)));//일반항
            }
            return new MultiVariablePolynomial(terms);
        }
        public static bool TryToOneVariable(MultiVariablePolynomial p, Symbolics x, out OneVariablePolynomial result)
        {
            result = null;
            var coeffMap = new Dictionary<int, Rational>();
            foreach (var t in p.Terms)
            {
                if (t.Powers.Keys.Any(name => name != x.Name)) return false;//x 이외의 변수가 있으면 실패
                // A constant term has no powers and lands at exponent 0.
                int k = t.Powers.TryGetValue(x.Name, out int pw) ? pw : 0;
                if (k < 0) return false; //Symbolics는 음수 지수를 허용하지 않으므로 방어적 체크
                // Terms with the same exponent are summed into one coefficient.
                coeffMap[k] = coeffMap.TryGetValue(k, out var cur) ? cur + t.Coefficient : t.Coefficient;
            }
            // With no terms there is no degree to size the array from, so the conversion fails.
            if (coeffMap.Count == 0) return false;
            int degree = coeffMap.Keys.Max();
            var coeffs = new Rational[degree + 1];
            for (int i = 0; i <= degree; i++)
            {
                coeffs[i] = coeffMap.TryGetValue(i, out var coefficient) ? coefficient : Rational.Zero;
            }
            result = new OneVariablePolynomial(x.Name, null, coeffs);
            return true;
        }

        public static MultiVariablePolynomial MakeBinomial(Monomial a, Monomial b)
        {
            return new MultiVariablePolynomial(new[]{ a, b });
        }

        public static MultiVariablePolynomial MakeQuadratic(Monomial a, Monomial b, Monomial c)
        {
            return new MultiVariablePolynomial(new[] { a, b, c });
        }

        /// <summary>
        /// 기본 원소(Monomial)만으로 구성된 내부 생성자 호출
        /// </summary>
        internal static MultiVariablePolynomial FromTerms(params Monomial[] terms)
        {
            return new MultiVariablePolynomial(terms);
        }

        /// <summary>
        /// 단항식 하나로 다항식을 만드는 팩토리
        /// </summary>
        internal static MultiVariablePolynomial PolynomialOf(Monomial m)
        {
            return new MultiVariablePolynomial(m);
        }

        /// <summary>
        /// 두 다항식의 항 개수가 같고, a의 모든 단항식(계수, 변수, 지수)이 b에도 있는지 비교합니다.
        /// </summary>
        public static bool Equivalent(MultiVariablePolynomial a, MultiVariablePolynomial b)
        {
            // A null on either side compares unequal, even when both are null.
            if (a == null || b == null) return false;
            if (a.Terms.Count != b.Terms.Count) return false;

            foreach (var outerMono in a.Terms)
            {
                // b 단항식 집합에서 a의 단항 항목과 동일한 속성을 가진 상대가 반드시 존재해야 함
                bool foundMatch = b.Terms.Any(innerMono => outerMono.Equals(innerMono));

                if (!foundMatch)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
