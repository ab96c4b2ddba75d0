namespace Polynomial
{
    public enum SymbolicsKind
    {
        Variable,
        Pi,
        E,
    }

    /// <summary>
    /// 변수·상수(π, e)를 나타내는 기호.
    /// 값이 연결되면 삼각함수 등 수치 계산에서 자동으로 대입됩니다.
    /// 연결되지 않았으면 기호 그대로 남아 symbolic 연산이 가능합니다.
    /// </summary>
    public class Symbolics : NumberSystem.INumberSystem, System.IEquatable<Symbolics>
    {
        public SymbolicsKind SymbolKind { get; }

        public string Name { get; }

        public NumberSystem.INumberSystem? Value { get; set; }

        // ── 일반 변수 생성자 ──
        public Symbolics(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
                throw new System.ArgumentException("변수 이름을 지정해야 합니다.", nameof(name));
            SymbolKind = SymbolicsKind.Variable;
            Name = name;
            Value = null;
        }

        public Symbolics(string name, NumberSystem.INumberSystem value)
            : this(name)
        {
            // Null is rejected here, so this constructor always starts with a bound value. Setting
            // Value to null later unbinds it.
            Value = value ?? throw new System.ArgumentNullException(nameof(value));
        }

        // ── 상수 심볼 (static 필드 초기화 전용) ──
        private Symbolics(SymbolicsKind kind)
        {
            // This guard stops a constant from being built with the Variable kind. The switch
            // default below then catches any other unlisted kind.
            if (kind == SymbolicsKind.Variable)
                throw new System.ArgumentException("변수는 이름을 지정해야 합니다.", nameof(kind));
            SymbolKind = kind;
            Name = kind switch
            {
                SymbolicsKind.Pi => "π",
                SymbolicsKind.E  => "e",
                _                => throw new System.ArgumentOutOfRangeException(nameof(kind)),
            };
            Value = null;
        }

        /// <summary>
        /// The kind constructor is private, so these two instances are the only symbols whose kind
        /// is Pi or E.
        /// </summary>
        public static Symbolics Pi { get; } = new(SymbolicsKind.Pi);
        public static Symbolics E  { get; } = new(SymbolicsKind.E);

        // ── INumberSystem 구현 ──

        public NumberSystem.TypeOfNumber Kind =>
            SymbolKind == SymbolicsKind.Variable ? NumberSystem.TypeOfNumber.Symbol : NumberSystem.TypeOfNumber.Statement;

        /// <summary>
        /// Constants always report Normal. A variable with no bound value also reports Normal.
        /// </summary>
        public NumberSystem.NumberState State =>
            SymbolKind == SymbolicsKind.Variable ? (Value?.State ?? NumberSystem.NumberState.Normal) : NumberSystem.NumberState.Normal;

        public bool IsExact => true;
        public bool IsInfinity => State == NumberSystem.NumberState.Infinity;
        public bool IsUndefined => State == NumberSystem.NumberState.Undefined;
        /// <summary>
        /// These tests are false for constants and for unbound variables. For example, new
        /// Symbolics("x").IsZero is false.
        /// </summary>
        public bool IsZero => SymbolKind == SymbolicsKind.Variable && Value != null && Value.IsZero;
        public bool IsOne => SymbolKind == SymbolicsKind.Variable && Value != null && Value.IsOne;
        public bool IsMinusOne => SymbolKind == SymbolicsKind.Variable && Value != null && Value.IsMinusOne;
        /// <summary>
        /// π and e count as positive whatever Value holds. An unbound variable is neither positive
        /// nor negative.
        /// </summary>
        public bool IsPositive => SymbolKind != SymbolicsKind.Variable || (Value != null && Value.IsPositive);
        public bool IsNegative => SymbolKind == SymbolicsKind.Variable && Value != null && Value.IsNegative;

        public double ToDouble()
        {
            switch (SymbolKind)
            {
                case SymbolicsKind.Pi:
                    return System.Math.PI;
                case SymbolicsKind.E:
                    return System.Math.E;
                case SymbolicsKind.Variable:
                    if (Value == null)
                        throw new System.InvalidOperationException($"변수 {Name}에 값이 지정되지 않았습니다.");
                    return Value.ToDouble();
                default:
                    throw new System.InvalidOperationException("알 수 없는 기호 종류입니다.");
            }
        }

        public override string ToString() => Name;

        public string ToLaTeX() =>
            SymbolKind switch
            {
                SymbolicsKind.Pi => @"\pi",
                SymbolicsKind.E  => "e",
                _                => Name,
            };

        public System.Windows.Controls.Canvas ToCanvas(double fontSize = 24, double padding = 4)
            => NumberSystem.LaTexRenderer.Render(ToLaTeX(), fontSize, padding);

        /// <summary>
        /// The result is wrapped as the product (-1)·this, so it stays symbolic instead of negating
        /// the bound value.
        /// </summary>
        public NumberSystem.INumberSystem Negate() => new NumberSystem.NumberProduct(new NumberSystem.Rational(-1), this);

        /// <summary>
        /// An unbound variable is never negative, so Abs returns this for it.
        /// </summary>
        public NumberSystem.INumberSystem Abs() => IsNegative ? Negate() : this;

        public NumberSystem.INumberSystem Simplify() => this;

        // ── IEquatable<Symbolics> 구현 ──
        public bool Equals(Symbolics? other)
        {
            if (other is null) return false;
            // A Variable named "π" is not equal to Pi, because the kinds differ.
            return SymbolKind == other.SymbolKind && Name == other.Name;
        }

        public override bool Equals(object? obj) => Equals(obj as Symbolics);

        public override int GetHashCode()
            => System.HashCode.Combine(SymbolKind, Name);

        public static bool operator ==(Symbolics? a, Symbolics? b)
            => ReferenceEquals(a, b) || (a is not null && b is not null && a.Equals(b));

        public static bool operator !=(Symbolics? a, Symbolics? b) => !(a == b);
    }
}
