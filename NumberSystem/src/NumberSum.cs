using System.Windows.Controls;

namespace NumberSystem
{
    /// <summary>
    /// 여러 수의 합. Simplify는 동류항을 모으고, ToLaTeX는 정리된 식을 씁니다.
    /// </summary>
    public class NumberSum : INumberSystem
    {
        private readonly List<INumberSystem> _terms;

        public NumberSum(params INumberSystem[] terms)
        {
            // The params array is copied into a new list, so the caller's array is unaffected by
            // later calls to Add. Entries are not checked for null here, while Add throws on one.
            _terms = new List<INumberSystem>(terms);
        }

        public IEnumerable<INumberSystem> Terms => _terms;

        public void Add(INumberSystem term) => _terms.Add(term ?? throw new ArgumentNullException(nameof(term)));

        /// <summary>
        /// The one term of a sum that holds one; any other sum comes back unchanged.
        /// </summary>
        public INumberSystem GetSingleTerm() => _terms.Count == 1 ? _terms[0] : this;

        public TypeOfNumber Kind => TypeOfNumber.Statement;
        public NumberState State => NumberState.Normal;
        public bool IsExact => _terms.All(t => t.IsExact);
        public bool IsInfinity => false;
        public bool IsUndefined => false;
        public bool IsZero => Simplify() is Rational { IsZero: true };
        public bool IsOne => Simplify() is Rational { IsOne: true };
        public bool IsMinusOne => Simplify() is Rational { IsMinusOne: true };
        public bool IsPositive => Expansion.SignOf(this) > 0;
        public bool IsNegative => Expansion.SignOf(this) < 0;

        public double ToDouble() => _terms.Sum(t => t.ToDouble());

        public string ToLaTeX() => Expansion.Of(this).ToLaTeX();

        public override string ToString() => ToLaTeX();

        public Canvas ToCanvas(double fontSize = 24, double padding = 4)
            => LaTexRenderer.Render(ToLaTeX(), fontSize, padding);

        /// <summary>
        /// Negation builds a product with -1 instead of negating each term, and Simplify then
        /// decides the final form; the result may therefore not be a NumberSum.
        /// </summary>
        public INumberSystem Negate() => new NumberProduct(new Rational(-1), this).Simplify();

        public INumberSystem Abs() => IsNegative ? Negate() : this;

        public INumberSystem Simplify() => Expansion.Of(this).ToNumber();
    }
}
