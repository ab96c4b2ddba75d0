using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace MathCalc
{
    /// <summary>앞의 밑에 붙는 위첨자 지수. 식은 ^(지수).</summary>
    public class ExponentControl : Border, IMathControl
    {
        /// <summary>빈 지수 상자를 가진 지수를 만든다.</summary>
        public ExponentControl()
        {
            ExponentBox = new MathBox(this);
            TextElement.SetFontSize(ExponentBox, 14);
            Child = ExponentBox;
            VerticalAlignment = VerticalAlignment.Top;
        }

        /// <summary>지수 입력 상자.</summary>
        public MathBox ExponentBox { get; }

        MathBox[] IMathControl.Boxes => [ExponentBox];

        string IMathControl.ToExpression() => $"^({ExponentBox.ToNestedExpression("지수를 입력해 주세요.")})";
    }
}
