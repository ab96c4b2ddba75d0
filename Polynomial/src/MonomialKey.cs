/*
 * Models a monomial as an immutable, sorted map from variable name to positive exponent, used as
 * the key for polynomial terms. The constructor validates input, merges repeated names and drops
 * zero exponents, and Multiply and Differentiate both build their results through it, so every
 * instance keeps that normal form. Because of that form, Equals, GetHashCode and ToString can walk
 * the entries directly: x^2*y built from any input order gives equal keys, equal hashes and the
 * same text.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Polynomial;

/// <summary>
/// 변수 이름과 각 지수로 구성된 다항식의 항 하나를 표현합니다.
/// </summary>
public sealed class MonomialKey : IEquatable<MonomialKey>
{
    /// <summary>
    /// Ordinal sorting fixes the enumeration order, which GetHashCode and ToString depend on for
    /// consistent results.
    /// </summary>
    private readonly SortedDictionary<string, int> _powers;

    /// <summary>
    /// 각 변수와 지수짝입니다.
    /// </summary>
    public IReadOnlyDictionary<string, int> Powers => _powers;

    // 변수와 지수 한쌍짜리 배열이 들어왔을 때 만드는 생성자
    public MonomialKey(IEnumerable<KeyValuePair<string, int>> powers)
    {
        if (powers == null)
            throw new ArgumentNullException(nameof(powers));

        _powers = new SortedDictionary<string, int>(StringComparer.Ordinal);

        // powers에 들어있는 값들을 하나씩 꺼내서 _powers 딕셔너리에 넣는 과정임
        foreach (KeyValuePair<string, int> power in powers)
        {
            if (string.IsNullOrWhiteSpace(power.Key))
                throw new ArgumentException("변수 이름이 비어 있습니다.");

            if (power.Value < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(powers), "다항식의 지수는 음수일 수 없습니다.");
            }

            // Zero exponents are never stored, so x^0*y equals y and an empty map is the constant
            // monomial.
            if (power.Value == 0)
                continue;

            // Repeated names add up: input (x,2),(x,3) stores x^5, and an absent key leaves
            // currentPower at 0.
            _powers.TryGetValue(power.Key, out int currentPower);
            _powers[power.Key] = currentPower + power.Value;
        }
    }
    
    /// <summary>
    /// Passing no powers gives the constant monomial, which prints as "1".
    /// </summary>
    public MonomialKey() : this(Array.Empty<KeyValuePair<string, int>>()) { }

    /// <summary>
    /// 지정된 변수의 지수를 가져옵니다. 등장하지 않은 변수의 지수는 0입니다.
    /// </summary>
    public int GetExponent(string variable)
    {
        return _powers.TryGetValue(variable, out int power) ? power : 0;
    }

    /// <summary>
    /// 항의 전체 차수를 계산합니다.
    /// </summary>
    public int TotalDegree => _powers.Values.Sum();

    /// <summary>
    /// 두 항의 곱셈 결과를 반환합니다.
    /// </summary>
    public MonomialKey Multiply(MonomialKey other)
    {
        if (other == null)
            throw new ArgumentNullException(nameof(other));

        // Copies with the ordinal comparer and then adds the other key's exponents, so x^2*y times
        // x*z gives x^3*y*z.
        Dictionary<string, int> result = _powers.ToDictionary(
            pair => pair.Key,
            pair => pair.Value,
            StringComparer.Ordinal);

        foreach (KeyValuePair<string, int> power in other._powers)
        {
            result.TryGetValue(power.Key, out int currentPower);
            result[power.Key] = currentPower + power.Value;
        }

        return new MonomialKey(result);
    }

    /// <summary>
    /// 지정된 변수에 대해 편미분한 항을 반환합니다. multiplier에는 앞으로 곱해질 지수값이 저장됩니다.
    /// </summary>
    public MonomialKey Differentiate(string variable, out int multiplier)
    {
        // An absent variable gives multiplier 0 and the constant key, so callers skip the term
        // when multiplier is 0, as RealMultiVariablePolynomial.Differentiate does.
        int power = GetExponent(variable);
        multiplier = power;

        if (power == 0)
            return new MonomialKey();

        Dictionary<string, int> differentiated = _powers.ToDictionary(
            pair => pair.Key,
            pair => pair.Value,
            StringComparer.Ordinal);

        // For x^3*y and variable x this gives multiplier 3 and x^2*y; an exponent of 1 drops the
        // variable, so x*y gives y.
        if (power == 1)
            differentiated.Remove(variable);
        else
            differentiated[variable] = power - 1;

        return new MonomialKey(differentiated);
    }

    public bool Equals(MonomialKey? other)
    {
        if (ReferenceEquals(this, other))
            return true;

        // The counts are checked first, and then every entry must match; with equal counts, this
        // means the maps are identical.
        if (other == null || _powers.Count != other._powers.Count)
            return false;

        foreach (KeyValuePair<string, int> power in _powers)
        {
            if (!other._powers.TryGetValue(power.Key, out int otherPower) || otherPower != power.Value)
            {
                return false;
            }
        }

        return true;
    }

    public override bool Equals(object? obj)
    {
        return obj is MonomialKey other && Equals(other);
    }

    public override int GetHashCode()
    {
        HashCode hash = new HashCode();
        foreach (KeyValuePair<string, int> pair in _powers)
        {
            hash.Add(pair.Key, StringComparer.Ordinal);
            hash.Add(pair.Value);
        }
        return hash.ToHashCode();
    }

    public override string ToString()
    {
        if (_powers.Count == 0)
            return "1";

        // Entries come out in ordinal order, with an exponent of 1 left implicit, e.g. "x^2*y".
        return string.Join("*", _powers.Select(
            pair => pair.Value == 1 ? pair.Key : $"{pair.Key}^{pair.Value}"));
    }
}
