using System.Windows.Controls;

namespace NumberSystem
{
    /// <summary>
    /// 여러 수의 곱. Simplify는 곱을 전개해 정리하므로 두 유리수의 곱은 하나의 수가 됩니다.
    /// </summary>
    public class NumberProduct : INumberSystem
    {
        private readonly List<INumberSystem> _factors;

        public NumberProduct(INumberSystem left, INumberSystem right)
            : this(new[] { left, right }) { }

        public NumberProduct(IEnumerable<INumberSystem> factors)
        {
            // ToList copies the sequence, so later changes to the caller's collection do not reach
            // this product; the null check runs on the copy.
            _factors = factors.ToList();
            if (_factors.Any(f => f == null))
                throw new ArgumentNullException(nameof(factors));
        }

        public IEnumerable<INumberSystem> Factors => _factors;

        public TypeOfNumber Kind => TypeOfNumber.Statement;
        public NumberState State => NumberState.Normal;
        public bool IsExact => _factors.All(f => f.IsExact);
        public bool IsInfinity => false;
        public bool IsUndefined => false;
        /// <summary>
        /// IsZero, IsOne and IsMinusOne are true only when Simplify yields a Rational with that
        /// value; a simplified result of any other type reads as false.
        /// </summary>
        public bool IsZero => Simplify() is Rational { IsZero: true };
        public bool IsOne => Simplify() is Rational { IsOne: true };
        public bool IsMinusOne => Simplify() is Rational { IsMinusOne: true };
        public bool IsPositive => Expansion.SignOf(this) > 0;
        public bool IsNegative => Expansion.SignOf(this) < 0;

        public double ToDouble() => _factors.Aggregate(1.0, (product, f) => product * f.ToDouble());

        public string ToLaTeX() => Expansion.Of(this).ToLaTeX();

        public override string ToString() => ToLaTeX();

        public Canvas ToCanvas(double fontSize = 24, double padding = 4)
            => LaTexRenderer.Render(ToLaTeX(), fontSize, padding);

        public INumberSystem Negate() => new NumberProduct(new Rational(-1), this).Simplify();

        public INumberSystem Abs() => IsNegative ? Negate() : this;

        public INumberSystem Simplify() => Expansion.Of(this).ToNumber();
    }
}
