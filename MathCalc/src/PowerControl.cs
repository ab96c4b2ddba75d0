/*
 * Shows a power as a base MathBox followed by a smaller, top-aligned exponent box, and writes it
 * as ((base)^(exponent)) for the parser. Both boxes name this control as host, so the caret moves
 * from base to exponent and then out to the parent's next segment.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace MathCalc
{
    /// <summary>밑 상자와 위첨자 지수 상자를 함께 가진 거듭제곱. 식은 ((밑)^(지수)).</summary>
    public class PowerControl : Border, IMathControl
    {
        private readonly MathBox baseBox, exponentBox;

        /// <summary>빈 밑과 빈 지수를 가진 거듭제곱을 만든다.</summary>
        public PowerControl()
        {
            baseBox = new MathBox(this) { VerticalAlignment = VerticalAlignment.Bottom };
            exponentBox = new MathBox(this) { VerticalAlignment = VerticalAlignment.Top };
            TextElement.SetFontSize(exponentBox, 14);
            var panel = new StackPanel { Orientation = Orientation.Horizontal };
            panel.Children.Add(baseBox);
            panel.Children.Add(exponentBox);
            Child = panel;
            VerticalAlignment = VerticalAlignment.Center;
        }

        MathBox[] IMathControl.Boxes => [baseBox, exponentBox];

        /// <summary>
        /// With base 2 and exponent n+1 this gives ((2)^(n+1)). Either box being empty throws
        /// MathInputException.
        /// </summary>
        string IMathControl.ToExpression()
            => $"(({baseBox.ToNestedExpression("거듭제곱의 밑을 입력해 주세요.")})^({exponentBox.ToNestedExpression("지수를 입력해 주세요.")}))";
    }
}
