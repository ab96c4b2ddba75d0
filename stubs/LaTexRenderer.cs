// Stand-in for a LaTeX renderer: it does not typeset the LaTeX, it shows its source text as
// plain text, so that the windows have a Canvas to place where the rendered formula would be.
using System.Windows.Controls;
using System.Windows.Media;

namespace NumberSystem
{
    /// <summary>
    /// LaTeX 문자열을 화면에 표시할 Canvas로 만듭니다. (LaTeX 렌더러 대용)
    /// </summary>
    public static class LaTexRenderer
    {
        /// <summary>
        /// Returns a Canvas holding one TextBlock with the LaTeX text at the given font size,
        /// placed at the offset, in the brush when one is given.
        /// </summary>
        public static Canvas Render(string latex, double fontSize, double offset = 0, Brush? brush = null)
        {
            var text = new TextBlock { Text = latex, FontSize = fontSize };
            if (brush != null)
                text.Foreground = brush;
            Canvas.SetLeft(text, offset);
            Canvas.SetTop(text, offset);
            var canvas = new Canvas();
            canvas.Children.Add(text);
            text.Measure(new System.Windows.Size(double.PositiveInfinity, double.PositiveInfinity));
            canvas.Width = text.DesiredSize.Width + 2 * offset;
            canvas.Height = text.DesiredSize.Height + 2 * offset;
            return canvas;
        }
    }
}
