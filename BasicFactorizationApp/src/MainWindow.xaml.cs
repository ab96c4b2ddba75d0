/*
 * Takes the expression built in the InputBox editor, parses it, factors it on a background task
 * and appends each result to ResultList as rendered LaTeX. Every editing button first resolves a
 * target through GetInsertionPoint, so text, deletes, caret moves, fractions and exponents act on
 * the same place: a selection inside InputBox, the focused segment inside it, or the end of its
 * last segment. While factoring runs, FactorButton stays disabled. Factored results with more than
 * one solution line get a collapsed step panel with a toggle button, and SetStatus drives the
 * single status line for both notices and errors.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Navigation;
using MathCalc;
using NumberSystem;
using Polynomial;
using PolynomialFactorization;

namespace BasicFactorizationApp
{
    /// <summary>MathBox 입력식을 인수분해하고
    /// 단계별 인수분해 풀이 과정을 표시하는 창.</summary>
    public partial class MainWindow : Window
    {
        private const double ResultFontSize = 28;
        private const double StepFontSize = 24;
        private const string ShowStepsText = "풀이과정 보기";
        private const string HideStepsText = "풀이과정 숨기기";

        public MainWindow()
        {
            InitializeComponent();
            // Focus is moved only after the window has loaded, so the user can type without first
            // clicking the editor.
            Loaded += (_, _) => InputBox.FocusFirst();
        }

        /// <summary>버튼으로 입력할 위치. 선택 영역 안이면 선택을 지우고 그 자리에,
        /// 초점이 이 창 안에 있으면 초점이 있는 영역에, 아니면 마지막 영역 끝에 삽입한다.</summary>
        private (MathBox Box, TextBox Segment) GetInsertionPoint()
        {
            // A selection counts only if its owner is InputBox or nested inside it and deleting it
            // returns a segment; otherwise the search falls through to the focused segment.
            MathBox? owner = MathBox.SelectionOwner;
            if (owner is not null && owner.HasCrossSelection
                && (owner == InputBox || InputBox.IsAncestorOf(owner))
                && owner.DeleteCrossSelection() is { } replaced)
                return (owner, replaced);

            // The focused segment's Tag must be the MathBox that holds it, and a focused segment
            // outside InputBox is ignored.
            if (MathEditorState.FocusedSegment is { Tag: MathBox focusedBox } focused
                && InputBox.IsAncestorOf(focused))
                return (focusedBox, focused);

            // In the fallback case the caret is forced to the end of the last segment, so button
            // input is appended rather than dropped at an old caret position.
            var segment = InputBox.LastSegment();
            segment.CaretIndex = segment.Text.Length;
            return (InputBox, segment);
        }

        private void InsertText(string text)
        {
            var (box, segment) = GetInsertionPoint();
            box.InsertTextAt(segment, text);
        }

        private void VariableButtonClick(object sender, RoutedEventArgs e)
        {
            if (sender is Button { Content: string text })
                InsertText(text);
        }

        private void OperatorButtonClick(object sender, RoutedEventArgs e)
        {
            if (sender is Button { Content: string text })
            {
                // The ASCII hyphen label is replaced by the Unicode minus sign before insertion;
                // every other operator label is inserted exactly as shown on the button.
                if (text == "-")
                {
                    InsertText("−");
                }
                else
                {
                    InsertText(text);
                }
            }
        }

        public void Delete_Click(object sender, RoutedEventArgs e)
        {
            var (_, segment) = GetInsertionPoint();
            int pos = segment.CaretIndex;
            // Deletion stays within the single segment that was resolved; with no selection and
            // the caret at 0, nothing is removed.
            if (segment.SelectionLength > 0)
            {
                segment.SelectedText = "";
            }
            else if (pos > 0)
            {
                // Removes the character left of the caret, e.g. text "x2" with caret 2 becomes "x"
                // with caret 1.
                segment.Text = segment.Text.Remove(pos - 1, 1);
                segment.CaretIndex = pos - 1;
            }
            // Focusing the segment again lets the next button press find it as the focused
            // segment.
            segment.Focus();
        }

        public void Left_Click(object sender, RoutedEventArgs e)
        {
            var (box, segment) = GetInsertionPoint();
            // true is passed here and false in Right_Click; that flag alone selects the direction
            // of the move.
            box.MoveCaret(segment, true);
        }

        public void Right_Click(object sender, RoutedEventArgs e)
        {
            var (box, segment) = GetInsertionPoint();
            box.MoveCaret(segment, false);
        }

        private void ClearInput_Click(object sender, RoutedEventArgs e)
        {
            InputBox.Clear();
            InputBox.FocusFirst();
        }

        // ---- 특수 도구 ----

        private void ClearResults_Click(object sender, RoutedEventArgs e)
        {
            ResultList.Children.Clear();
            SetStatus(null);
        }

        private void Fraction_Click(object sender, RoutedEventArgs e)
        {
            var (box, segment) = GetInsertionPoint();
            box.InsertControlAt(segment, new FractionControl());
        }

        private void Exponent_Click(object sender, RoutedEventArgs e)
        {
            var (box, segment) = GetInsertionPoint();
            int pos = segment.CaretIndex;
            // The caret counts as sitting after a base when the previous character is a letter,
            // digit or ')', e.g. "x|" or "(a+b)|" get an ExponentControl, while an empty position
            // or "+|" gets a PowerControl.
            bool atBase = pos > 0 && (char.IsLetterOrDigit(segment.Text[pos - 1]) || segment.Text[pos - 1] == ')');
            UIElement control = atBase ? new ExponentControl() : new PowerControl();
            box.InsertControlAt(segment, control);
        }

        // ---- 인수분해 실행 ----

        private async void Factor_Click(object sender, RoutedEventArgs e)
        {
            // The old status is cleared and the button is disabled; finally re-enables it on every
            // path, so a failed run cannot leave it locked.
            SetStatus(null);
            FactorButton.IsEnabled = false;

            try
            {
                // Building the string and parsing run on the UI thread, so their errors reach the
                // catches below; only Factor itself runs on the thread pool.
                string expression = InputBox.ToExpression();
                var original = Polynomial.OriginalExpression.Parse(expression);
                string inputLatex = original.Latex;
                var outcome = await Task.Run(() => Factorization.Factor(original));

                // A null Result is shown as the input set equal to 0, with no step panel.
                if (outcome.Result is null)
                {
                    AddResult(inputLatex + "=0");
                }
                else
                {
                    // Steps are attached only when IsFactored is true; an unfactored result is
                    // still shown, with a notice in the status line.
                    AddResult(inputLatex + "=" + outcome.Result.ToLaTeX(), outcome.IsFactored ? outcome : null);
                    if (!outcome.IsFactored)
                        SetStatus("더 이상 인수분해되지 않는 식입니다 (또는 지원하는 방법으로는 분해되지 않습니다).");
                }
            }
            catch (Exception ex) when (ex is FormatException or NotSupportedException or MathInputException)
            {
                SetStatus(ex.Message, isError: true);
            }
            catch (Exception ex)
            {
                SetStatus("처리 중 오류가 발생했습니다: " + ex.Message, isError: true);
            }
            finally
            {
                FactorButton.IsEnabled = true;
            }
        }

        private void AddResult(string latex, FactorizationOutcome? outcome = null)
        {
            // Each entry is a bordered vertical panel: a row with the rendered equation and an
            // optional toggle, then a hidden solution panel.
            Canvas resultCanvas = LaTexRenderer.Render(latex, ResultFontSize);
            resultCanvas.HorizontalAlignment = HorizontalAlignment.Left;

            var row = new StackPanel { Orientation = Orientation.Horizontal };
            row.Children.Add(resultCanvas);
            var entry = new StackPanel();
            entry.Children.Add(row);

            // A single line would only repeat the result row, so the toggle is added only when
            // there are at least two lines.
            if (outcome is not null && outcome.Lines.Count > 1)
            {
                var solution = BuildSolutionPanel(outcome.Lines);
                solution.Visibility = Visibility.Collapsed;

                var toggle = new Button
                {
                    Content = ShowStepsText,
                    Margin = new Thickness(20, 0, 0, 0),
                    Padding = new Thickness(12, 3, 12, 3),
                    VerticalAlignment = VerticalAlignment.Center
                };
                toggle.Click += (_, _) =>
                {
                    // Each click flips both the panel's visibility and the button label, keeping
                    // them in step.
                    bool show = solution.Visibility != Visibility.Visible;
                    solution.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
                    toggle.Content = show ? HideStepsText : ShowStepsText;
                };
                row.Children.Add(toggle);

                entry.Children.Add(solution);
            }

            var border = new Border
            {
                BorderBrush = Brushes.LightGray,
                BorderThickness = new Thickness(0, 0, 0, 1),
                Padding = new Thickness(0, 0, 0, 8),
                Margin = new Thickness(0, 0, 0, 8),
                Child = entry
            };
            ResultList.Children.Add(border);
            // Layout is updated first so the new entry's height is known and ScrollToEnd actually
            // reaches it.
            ResultScroll.UpdateLayout();
            ResultScroll.ScrollToEnd();
        }

        /// <summary>풀이 과정: 변형 수식 (+ 보충 수식, 설명) 한 줄씩.</summary>
        private static StackPanel BuildSolutionPanel(IReadOnlyList<SolutionLine> lines)
        {
            var panel = new StackPanel { Margin = new Thickness(0, 10, 0, 0) };

            foreach (var line in lines)
            {
                var row = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 2, 0, 2) };

                Canvas main = LaTexRenderer.Render(line.Latex, StepFontSize);
                main.VerticalAlignment = VerticalAlignment.Center;
                row.Children.Add(main);

                if (!string.IsNullOrEmpty(line.SideLatex))
                {
                    // Side LaTeX is drawn smaller, at size 18 with offset 2, and indented by
                    // ResultFontSize (28) from the main formula.
                    Canvas side = LaTexRenderer.Render(line.SideLatex, 18, offset: 2);
                    side.Margin = new Thickness(ResultFontSize, 0, 0, 0);
                    side.VerticalAlignment = VerticalAlignment.Center;
                    row.Children.Add(side);
                }

                if (!string.IsNullOrEmpty(line.Note))
                {
                    row.Children.Add(new TextBlock
                    {
                        Text = line.Note,
                        Foreground = Brushes.DimGray,
                        FontSize = 13,
                        Margin = new Thickness(string.IsNullOrEmpty(line.SideLatex) ? ResultFontSize : 8, 0, 0, 0),
                        VerticalAlignment = VerticalAlignment.Center
                    });
                }

                panel.Children.Add(row);
            }

            return panel;
        }

        private void SetStatus(string? message, bool isError = false)
        {
            // Passing null clears the status line.
            StatusText.Text = message ?? string.Empty;
            StatusText.Foreground = isError ? Brushes.Firebrick : Brushes.DimGray;
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // UseShellExecute is set so the URI opens in the system's default handler; Handled
            // stops the window itself from navigating.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
            e.Handled = true;
        }
    }
}
