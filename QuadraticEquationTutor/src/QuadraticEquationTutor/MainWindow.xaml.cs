/*
 * Main window of a WPF quadratic-equation tutor: keypad buttons edit the InputBox equation editor,
 * and the solve button turns its contents into a result card. Every keypad action first asks
 * GetInsertionPoint which MathBox and text segment to edit, so inserts, deletes and caret moves
 * all target the same place. Solve_Click converts the editor to expression text and has
 * QuadraticEquationInputInterpreter produce the standard form and its steps. It then runs the
 * method chosen by the radio buttons and hands the equation, roots and combined steps to
 * AddQuadraticResult. Failures and hints go to StatusText, with errors in Firebrick.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Polynomial;
using PolynomialFactorization;
using PolynomialEquation;
using MathCalc;
using NumberSystem;

namespace QuadraticEquationTutor
{
    public partial class MainWindow : Window
    {
        private enum SolveMethod
        {
            Factorization,
            CompleteSquare,
            QuadraticFormula
        }

        /// <summary>
        /// ResultFontSize also serves as the left indent of side LaTeX and notes in
        /// BuildSolutionPanel.
        /// </summary>
        private const double ResultFontSize = 28;
        private const double StepFontSize = 24;
        private const string ShowStepsText = "풀이과정 보기";
        private const string HideStepsText = "풀이과정 숨기기";

        public MainWindow()
        {
            InitializeComponent();
            // Focus moves to the editor's first segment only once the window has loaded.
            Loaded += (s, e) => InputBox.FocusFirst();
        }

        // ---------------------------------------------------------
        // 입력/삽입 도우미
        // ---------------------------------------------------------
        private (MathBox box, TextBox target) GetInsertionPoint()
        {
            // Edit targets are tried in order. First, a selection spanning several segments inside
            // InputBox is deleted and editing continues where it collapsed. Next comes the focused
            // segment if it lies in InputBox, and last the end of InputBox's last segment. The
            // ancestry checks keep keypad input out of any MathBox outside the input editor.
            if (MathBox.SelectionOwner is { HasCrossSelection: true } selectionBox
                && (selectionBox == InputBox || InputBox.IsAncestorOf(selectionBox)))
            {
                TextBox? crossTarget = selectionBox.DeleteCrossSelection();
                if (crossTarget is not null)
                {
                    return (selectionBox, crossTarget);
                }
            }

            TextBox? focused = MathEditorState.FocusedSegment;
            // A segment's Tag holds its owning MathBox, which may sit inside an exponent or
            // fraction, so inserts land in that inner box.
            if (focused?.Tag is MathBox { } focusedBox && InputBox.IsAncestorOf(focused))
            {
                return (focusedBox, focused);
            }

            TextBox target = InputBox.LastSegment();
            // With no usable focus the caret is parked at the end, so keypad input appends.
            target.CaretIndex = target.Text.Length;
            return (InputBox, target);
        }

        private void InsertText(string text)
        {
            (MathBox box, TextBox target) = GetInsertionPoint();
            box.InsertTextAt(target, text);
        }

        private void VariableButtonClick(object sender, RoutedEventArgs e)
        {
            // The button's text content is inserted verbatim; buttons whose content is not a
            // string do nothing.
            if (sender is Button { Content: string text })
            {
                InsertText(text);
            }
        }

        // ---------------------------------------------------------
        // 풀이 도우미 (가이드 단계 출력부)
        // ---------------------------------------------------------
        private void AddResult(string latex, FactorizationOutcome outcome)
        {
            // Builds one result card: the rendered result and, when the outcome has more than one
            // line, a collapsed step panel with a toggle button beside the result.
            Canvas resultCanvas = LaTexRenderer.Render(latex, ResultFontSize, 4);
            resultCanvas.HorizontalAlignment = HorizontalAlignment.Left;

            StackPanel resultLine = new StackPanel
            {
                Orientation = Orientation.Horizontal,
            };

            resultLine.Children.Add(resultCanvas);

            StackPanel resultOutput = new StackPanel();
            resultOutput.Children.Add(resultLine);

            if (outcome is not null && outcome.Lines.Count > 1)
            {
                StackPanel solution = BuildSolutionPanel(outcome.Lines);
                solution.Visibility = Visibility.Collapsed;

                Button toggle = new Button
                {
                    Content = ShowStepsText,
                    Margin = new Thickness(20, 0, 0, 0),
                    Padding = new Thickness(12, 3, 12, 3),
                    VerticalAlignment = VerticalAlignment.Center,
                };
                // Each click flips visibility and the label together, so the label always names
                // the next action.
                toggle.Click += (_, _) =>
                {
                    bool show = solution.Visibility != Visibility.Visible;
                    solution.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
                    toggle.Content = show ? HideStepsText : ShowStepsText;
                };

                resultLine.Children.Add(toggle);
                resultOutput.Children.Add(solution);
            }

            Border border = new Border
            {
                BorderBrush = Brushes.LightGray,
                BorderThickness = new Thickness(0, 0, 0, 1),
                Padding = new Thickness(0, 0, 0, 8),
                Margin = new Thickness(0, 0, 0, 8),
                Child = resultOutput,
            };

            ResultList.Children.Add(border);
            // Layout is updated first so ScrollToEnd sees the new card's height and brings it into
            // view.
            ResultScroll.UpdateLayout();
            ResultScroll.ScrollToEnd();
        }

        /// <summary>
        /// One row per line: the main LaTeX at step size, optional smaller side LaTeX, then an
        /// optional gray note, indented less when side LaTeX precedes it.
        /// </summary>
        private static StackPanel BuildSolutionPanel(IReadOnlyList<SolutionLine> lines)
        {
            StackPanel panel = new StackPanel
            {
                Margin = new Thickness(0, 10, 0, 0),
            };

            foreach (SolutionLine line in lines)
            {
                StackPanel row = new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                    Margin = new Thickness(0, 2, 0, 2),
                };

                Canvas main = LaTexRenderer.Render(line.Latex, StepFontSize, 4);
                main.VerticalAlignment = VerticalAlignment.Center;
                row.Children.Add(main);

                if (!string.IsNullOrEmpty(line.SideLatex))
                {
                    Canvas side = LaTexRenderer.Render(line.SideLatex, 18, 2);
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
                        VerticalAlignment = VerticalAlignment.Center,
                    });
                }

                panel.Children.Add(row);
            }

            return panel;
        }

        private void SetStatus(string message, bool isError)
        {
            StatusText.Text = message ?? string.Empty;
            StatusText.Foreground = isError ? Brushes.Firebrick : Brushes.DimGray;
        }
        /// <summary>
        /// IsChecked is a nullable bool, so a null state counts as unchecked.
        /// </summary>
        internal bool IncludeComplexRoots => ComplexRootsRadio.IsChecked == true;

        /// <summary>
        /// Complete-square wins if checked, then the formula; with neither checked the method is
        /// factorization.
        /// </summary>
        private SolveMethod CurrentMethod
            => CompleteSquareMethodRadio.IsChecked == true
                ? SolveMethod.CompleteSquare
                : QuadraticFormulaMethodRadio.IsChecked == true
                    ? SolveMethod.QuadraticFormula
                    : SolveMethod.Factorization;

        // ---------------------------------------------------------
        // 기호 키패드 액션
        // ---------------------------------------------------------
        private void Square_Click(object sender, RoutedEventArgs e)
        {
            // Inserts a base followed by an exponent control holding 2, e.g. x squared; the base
            // comes from the button's Tag, defaulting to x.
            string variable = (sender as Button)?.Tag as string ?? "x";

            (MathBox box, TextBox target) = GetInsertionPoint();
            int baseCaret = target.CaretIndex;
            box.InsertTextAt(target, variable);
            // The caret is moved past the base text, clamped to the text length, so the exponent
            // control goes after the base rather than before it.
            target.CaretIndex = Math.Min(baseCaret + variable.Length, target.Text.Length);

            ExponentControl exponent = new ExponentControl();
            box.InsertControlAt(target, exponent);

            // Filling the exponent is deferred to Loaded dispatcher priority so it runs after the
            // new control has been laid out; the final MoveCaret(false) steps right, as
            // Right_Click does.
            exponent.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Loaded, () =>
            {
                MathBox exponentBox = exponent.ExponentBox;
                TextBox expSeg = exponentBox.LastSegment();
                exponentBox.InsertTextAt(expSeg, "2");
                expSeg.CaretIndex = expSeg.Text.Length;
                exponentBox.MoveCaret(expSeg, false);
            });
        }

        private void OperatorButtonClick(object sender, RoutedEventArgs e)
        {
            if (sender is Button { Content: string text })
            {
                // An ASCII hyphen is inserted as U+2212; Parse maps it back before parsing.
                InsertText(text == "-" ? "−" : text);
            }
        }

        public void Delete_Click(object sender, RoutedEventArgs e)
        {
            (MathBox box, TextBox target) = GetInsertionPoint();
            // Removes the selected text within this segment, or else the one character before the
            // caret. At caret 0 nothing is removed, so the method never reaches into a
            // neighbouring segment or control.
            int index = target.CaretIndex;
            if (target.SelectionLength > 0)
            {
                target.SelectedText = "";
            }
            else if (index > 0)
            {
                target.Text = target.Text.Remove(index - 1, 1);
                target.CaretIndex = index - 1;
            }
            target.Focus();
        }

        public void Left_Click(object sender, RoutedEventArgs e)
        {
            (MathBox box, TextBox target) = GetInsertionPoint();
            box.MoveCaret(target, true);
        }

        public void Right_Click(object sender, RoutedEventArgs e)
        {
            (MathBox box, TextBox target) = GetInsertionPoint();
            box.MoveCaret(target, false);
        }

        private void ClearInput_Click(object sender, RoutedEventArgs e)
        {
            InputBox.Clear();
            InputBox.FocusFirst();
        }

        private void ClearResults_Click(object sender, RoutedEventArgs e)
        {
            ResultList.Children.Clear();
            SetStatus(string.Empty, false);
        }

        private void Fraction_Click(object sender, RoutedEventArgs e)
        {
            (MathBox box, TextBox target) = GetInsertionPoint();
            box.InsertControlAt(target, new FractionControl());
        }

        // ---------------------------------------------------------
        // 방정식 풀이 핵심 연동
        // ---------------------------------------------------------
        private void Solve_Click(object sender, RoutedEventArgs e)
        {
            // The button stays disabled while solving and is re-enabled in finally, which also
            // covers each early return.
            SetStatus(string.Empty, false);
            SolveButton.IsEnabled = false;

            try
            {
                // Parse failures surface as exceptions caught below: each listed type shows its
                // own message, and anything else gets a generic prefix.
                string expression = InputBox.ToExpression();
                QuadraticEquationParseResult parsed = QuadraticEquationInputInterpreter.Parse(expression);

                Polynomial.OneVariablePolynomial polynomial = parsed.StandardPolynomial;
                // Built after Parse's possible sign flip, so the displayed equation has a positive
                // leading coefficient.
                string standardLatex = polynomial.ToLaTeX() + "=0";
                // A copy, so steps added by a solver leave parsed.Steps unchanged.
                List<QuadraticEquationStep> allSteps = new List<QuadraticEquationStep>(parsed.Steps);

                if (CurrentMethod == SolveMethod.Factorization)
                {
                    // When TryFactor fails, the card shows only the standard form and parse steps
                    // without roots, and the hint appears in normal status color.
                    if (!PolynomialFactorization.OneVariableFactorization.TryFactor(polynomial, out FactorProduct factorization))
                    {
                        AddQuadraticResult(standardLatex, null, allSteps);
                        SetStatus("인수분해 불가, 다른 방법으로 시도해 보세요.", false);
                        return;
                    }

                    string factorizedLatex = factorization.ToLaTeX() + "=0";
                    allSteps.Add(new QuadraticEquationStep(factorizedLatex, SolutionProcessStringCall.AfterFactorize()));

                    // Only each root's value is displayed; the int in each tuple is not shown.
                    List<(NumberSystem.Rational, int)> allRoots = polynomial.FindAllRationalRoots();
                    string therefore = $"\\therefore {parsed.Variable}=" + string.Join(",\\;", allRoots.Select(r => r.Item1.ToLaTeX()));
                    // The note is a single space; AddQuadraticResult skips whitespace-only notes,
                    // so this line renders without one.
                    allSteps.Add(new QuadraticEquationStep(therefore, " "));

                    // Same list as the conclusion step but without \therefore, for the card's
                    // headline.
                    string rootsText = $"{parsed.Variable}=" + string.Join(",\\;", allRoots.Select(r => r.Item1.ToLaTeX()));
                    AddQuadraticResult(standardLatex, rootsText, allSteps);
                    return;
                }

                if (CurrentMethod == SolveMethod.CompleteSquare)
                {
                    // This choice shows an information message box and returns without adding a
                    // card.
                    MessageBox.Show("회원 전용 기능입니다.", "기능 제한", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                if (CurrentMethod == SolveMethod.QuadraticFormula)
                {
                    SolveByQuadraticFormula(polynomial, standardLatex, allSteps);
                    return;
                }
            }
            catch (FormatException ex)
            {
                SetStatus(ex.Message, true);
            }
            catch (NotSupportedException ex)
            {
                SetStatus(ex.Message, true);
            }
            catch (MathInputException ex)
            {
                SetStatus(ex.Message, true);
            }
            catch (DivideByZeroException ex)
            {
                SetStatus(ex.Message, true);
            }
            catch (Exception ex)
            {
                SetStatus("처리 중 오류가 발생했습니다: " + ex.Message, true);
            }
            finally
            {
                SolveButton.IsEnabled = true;
            }
        }

        /// <summary>
        /// Guards on degree 2, then appends CompleteSquareSolver's steps and shows its roots; any
        /// solver message goes to status in normal color.
        /// </summary>
        private void SolveByCompletingSquare(Polynomial.OneVariablePolynomial polynomial, string standardLatex, List<QuadraticEquationStep> steps)
        {
            if (polynomial.Degree != 2)
            {
                AddQuadraticResult(standardLatex, null, steps);
                SetStatus("이차방정식이 아니어서 완전제곱식으로 풀 수 없습니다.", true);
                return;
            }

            CompleteSquareSolution result = CompleteSquareSolver.Solve(polynomial, standardLatex, IncludeComplexRoots);
            steps.AddRange(result.Steps);
            AddQuadraticResult(standardLatex, result.RootsLatex, steps);
            if (result.Message is not null)
            {
                SetStatus(result.Message, false);
            }
        }

        private void SolveByQuadraticFormula(Polynomial.OneVariablePolynomial polynomial, string standardLatex, List<QuadraticEquationStep> steps)
        {
            if (polynomial.Degree != 2)
            {
                AddQuadraticResult(standardLatex, null, steps);
                SetStatus("이차방정식이 아니어서 근의 공식으로 풀 수 없습니다.", true);
                return;
            }

            // QuadraticFormulaSolver returns the same CompleteSquareSolution type, so the handling
            // matches SolveByCompletingSquare.
            CompleteSquareSolution result = QuadraticFormulaSolver.Solve(polynomial, standardLatex, IncludeComplexRoots);
            steps.AddRange(result.Steps);
            AddQuadraticResult(standardLatex, result.RootsLatex, steps);
            if (result.Message is not null)
            {
                SetStatus(result.Message, false);
            }
        }

        /// <summary>
        /// Yields only the leading-coefficient prefix: empty for 1, "-" for −1, otherwise its
        /// LaTeX, e.g. "3" for 3.
        /// </summary>
        private static string BuildFactorizedLatex(Polynomial.OneVariablePolynomial polynomial, IReadOnlyList<(NumberSystem.Rational Value, int Multiplicity)> roots)
        {
            NumberSystem.Rational leadingCoefficient = polynomial.LeadingCoefficient;
            string text = leadingCoefficient == NumberSystem.Rational.One ? string.Empty : leadingCoefficient == new NumberSystem.Rational(-1) ? "-" : leadingCoefficient.ToLaTeX();
            return text;
        }

        /// <summary>
        /// Result card: the standard form, then the roots line if rootsLatex is non-empty, then a
        /// toggle and a collapsed step list if there are steps. A null rootsLatex, as after a
        /// failed factorization, leaves only the equation and steps.
        /// </summary>
        private void AddQuadraticResult(string standardLatex, string? rootsLatex, IReadOnlyList<QuadraticEquationStep> steps)
        {
            StackPanel output = new StackPanel
            {
                Orientation = Orientation.Vertical,
            };

            Canvas standardCanvas = LaTexRenderer.Render(standardLatex, ResultFontSize, 6);
            standardCanvas.HorizontalAlignment = HorizontalAlignment.Left;
            standardCanvas.Margin = new Thickness(0, 2, 0, 4);
            output.Children.Add(standardCanvas);

            if (!string.IsNullOrEmpty(rootsLatex))
            {
                Canvas rootsCanvas = LaTexRenderer.Render(rootsLatex, ResultFontSize, 6);
                rootsCanvas.HorizontalAlignment = HorizontalAlignment.Left;
                rootsCanvas.Margin = new Thickness(0, 2, 0, 6);
                output.Children.Add(rootsCanvas);
            }

            if (steps is not null && steps.Count > 0)
            {
                StackPanel solution = new StackPanel
                {
                    Margin = new Thickness(0, 8, 0, 0),
                };
                solution.Visibility = Visibility.Collapsed;

                foreach (QuadraticEquationStep step in steps)
                {
                    StackPanel row = new StackPanel
                    {
                        Orientation = Orientation.Vertical,
                        Margin = new Thickness(0, 4, 0, 6),
                    };

                    Canvas main = LaTexRenderer.Render(step.Latex, StepFontSize, 5);
                    main.HorizontalAlignment = HorizontalAlignment.Left;
                    // Notes share a WrapPanel with the LaTeX, so a long note, capped at 360 wide,
                    // drops onto its own line when space is short; whitespace-only notes are
                    // omitted.
                    if (!string.IsNullOrWhiteSpace(step.Note))
                    {
                        WrapPanel rowWithNote = new WrapPanel
                        {
                            Orientation = Orientation.Horizontal,
                            VerticalAlignment = VerticalAlignment.Center,
                        };
                        rowWithNote.Children.Add(main);
                        rowWithNote.Children.Add(new TextBlock
                        {
                            Text = step.Note,
                            FontSize = 13,
                            Foreground = Brushes.DimGray,
                            VerticalAlignment = VerticalAlignment.Center,
                            TextWrapping = TextWrapping.Wrap,
                            Margin = new Thickness(14, 0, 0, 0),
                            MaxWidth = 360,
                        });
                        row.Children.Add(rowWithNote);
                    }
                    else
                    {
                        row.Children.Add(main);
                    }

                    solution.Children.Add(row);
                }

                Button toggle = new Button
                {
                    Content = ShowStepsText,
                    HorizontalAlignment = HorizontalAlignment.Left,
                    Margin = new Thickness(0, 4, 0, 2),
                    Padding = new Thickness(12, 3, 12, 3),
                };
                // Same toggle behavior as in AddResult: visibility and label flip together.
                toggle.Click += (_, _) =>
                {
                    bool show = solution.Visibility != Visibility.Visible;
                    solution.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
                    toggle.Content = show ? HideStepsText : ShowStepsText;
                };

                output.Children.Add(toggle);
                output.Children.Add(solution);
            }

            Border border = new Border
            {
                BorderBrush = Brushes.LightGray,
                BorderThickness = new Thickness(0, 0, 0, 1),
                Padding = new Thickness(0, 4, 0, 10),
                Margin = new Thickness(0, 0, 0, 8),
                Child = output,
            };

            ResultList.Children.Add(border);
            // Layout is updated before scrolling, as in AddResult, so the new card is reached.
            ResultScroll.UpdateLayout();
            ResultScroll.ScrollToEnd();
        }

        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            // UseShellExecute is needed for a URL to open in the default browser on .NET Core and
            // later, where it defaults to false; Handled stops further navigation handling.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
            e.Handled = true;
        }
    }
}
