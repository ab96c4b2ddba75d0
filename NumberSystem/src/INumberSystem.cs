using System.Windows.Controls;

namespace NumberSystem
{
    /// <summary>
    /// 수의 종류.
    /// </summary>
    public enum TypeOfNumber
    {
        Constant,
        Symbol,
        Statement,
        Auxiliary,
    }

    /// <summary>
    /// 수의 상태.
    /// </summary>
    public enum NumberState
    {
        Normal,
        Infinity,
        Undefined,
        Representation,
        Plus,
    }

    /// <summary>
    /// 유리수, 무리수, 복소수, 기호와 그 합·곱·거듭제곱이 함께 쓰는 정확한 수의 공통 형식.
    /// </summary>
    public interface INumberSystem
    {
        TypeOfNumber Kind { get; }
        NumberState State { get; }
        bool IsExact { get; }
        bool IsInfinity { get; }
        bool IsUndefined { get; }
        bool IsZero { get; }
        bool IsOne { get; }
        bool IsMinusOne { get; }
        bool IsPositive { get; }
        bool IsNegative { get; }

        double ToDouble();

        string ToLaTeX();

        Canvas ToCanvas(double fontSize = 24, double padding = 4);

        INumberSystem Negate();

        INumberSystem Abs();

        /// <summary>
        /// Gives the value in the form a student would write: like terms merged, radicals
        /// reduced, products of numbers folded into one number.
        /// </summary>
        INumberSystem Simplify();
    }
}
