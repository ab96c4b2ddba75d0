/*
 * Shows a fraction as a vertical stack: a numerator MathBox, a one-pixel black rule and a
 * denominator MathBox. It turns that into ((numerator)/(denominator)) for the parser. Both boxes
 * are built with this control as host, so MathBox caret movement can step between them and out to
 * the parent box.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MathCalc
{
    /// <summary>분자 상자와 분모 상자를 가로선 위아래에 둔 분수. 식은 ((분자)/(분모)).</summary>
    public class FractionControl : Border, IMathControl
    {
        private readonly MathBox numerator, denominator;

        /// <summary>빈 분자와 빈 분모를 가진 분수를 만든다.</summary>
        public FractionControl()
        {
            numerator = new MathBox(this) { HorizontalAlignment = HorizontalAlignment.Center };
            denominator = new MathBox(this) { HorizontalAlignment = HorizontalAlignment.Center };
            var panel = new StackPanel { Margin = new Thickness(2, 0, 2, 0) };
            panel.Children.Add(numerator);
            panel.Children.Add(new Border { Height = 1, Background = Brushes.Black, Margin = new Thickness(0, 2, 0, 2) });
            panel.Children.Add(denominator);
            Child = panel;
            VerticalAlignment = VerticalAlignment.Center;
        }

        /// <summary>
        /// MathBox walks the caret through this array in order, so Right at the numerator's end
        /// enters the denominator.
        /// </summary>
        MathBox[] IMathControl.Boxes => [numerator, denominator];

        /// <summary>
        /// Each part is bracketed, so 1+2 over 3 gives ((1+2)/(3)). An empty part, or one holding
        /// '=', throws MathInputException with the message given here.
        /// </summary>
        string IMathControl.ToExpression()
            => $"(({numerator.ToNestedExpression("분수의 분자를 입력해 주세요.")})/({denominator.ToNestedExpression("분수의 분모를 입력해 주세요.")}))";
    }
}
