using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace MathCalc
{
    /// <summary>수식 입력 상자. 글자 영역(TextBox)과 그 사이의 분수·지수 컨트롤을 가로로 늘어놓는다.
    /// 글자 영역의 Tag는 그 영역을 가진 가장 안쪽 MathBox이다.</summary>
    public class MathBox : Border
    {
        // Items alternate segment, control, segment, ...; the first and the last are segments.
        private readonly StackPanel items = new() { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
        private readonly IMathControl? host;

        // Cross selection: the fixed end (anchor) and the moving end (active) as segment and offset.
        private TextBox? anchorSeg, activeSeg;
        private int anchorPos, activePos;

        /// <summary>영역을 넘는 선택을 가진 상자. 없으면 null.</summary>
        public static MathBox? SelectionOwner { get; private set; }

        /// <summary>빈 글자 영역 하나를 가진 최상위 입력 상자를 만든다.</summary>
        public MathBox() : this(null) => TextElement.SetFontSize(this, 22);

        internal MathBox(IMathControl? host)
        {
            this.host = host;
            BorderBrush = host is null ? Brushes.Gray : Brushes.LightGray;
            BorderThickness = new Thickness(1);
            Padding = new Thickness(2);
            Child = items;
            items.Children.Add(NewSegment(""));
        }

        /// <summary>이 상자에 영역을 넘는 선택(글자 영역과 컨트롤에 걸친 선택)이 있는지 여부.</summary>
        [MemberNotNullWhen(true, nameof(anchorSeg), nameof(activeSeg))]
        public bool HasCrossSelection => anchorSeg is not null && activeSeg is not null && anchorSeg != activeSeg;

        internal TextBox FirstSegment => (TextBox)items.Children[0];

        /// <summary>마지막 글자 영역.</summary>
        public TextBox LastSegment() => (TextBox)items.Children[items.Children.Count - 1];

        /// <summary>첫 글자 영역의 처음에 캐럿을 두고 초점을 준다.</summary>
        public void FocusFirst() => Place(FirstSegment, 0);

        /// <summary>영역을 넘는 선택을 지우고 캐럿이 있는 글자 영역을 돌려준다. 선택이 없으면 null.</summary>
        public TextBox? DeleteCrossSelection()
        {
            if (!HasCrossSelection)
                return null;
            int ia = items.Children.IndexOf(anchorSeg), ib = items.Children.IndexOf(activeSeg);
            var (first, firstPos, i1, last, lastPos, i2) = ia < ib
                ? (anchorSeg, anchorPos, ia, activeSeg, activePos, ib)
                : (activeSeg, activePos, ib, anchorSeg, anchorPos, ia);
            string rest = last.Text[lastPos..];
            ClearCrossSelection();
            items.Children.RemoveRange(i1 + 1, i2 - i1);
            first.Text = first.Text[..firstPos] + rest;
            Place(first, firstPos);
            return first;
        }

        /// <summary>글자 영역의 캐럿 자리에 글자를 넣는다(선택한 글자는 바뀐다). 캐럿은 넣은 글자 뒤로 간다.</summary>
        public void InsertTextAt(TextBox seg, string text)
        {
            int start = seg.SelectionStart;
            seg.Text = seg.Text.Remove(start, seg.SelectionLength).Insert(start, text);
            Place(seg, start + text.Length);
        }

        /// <summary>글자 영역을 캐럿 자리에서 나누어 그 사이에 컨트롤을 넣고, 캐럿을 컨트롤의 첫 상자로 옮긴다.</summary>
        public void InsertControlAt(TextBox seg, UIElement control)
        {
            string text = seg.Text;
            int start = seg.SelectionStart, end = start + seg.SelectionLength;
            seg.Text = text[..start];
            int index = items.Children.IndexOf(seg);
            items.Children.Insert(index + 1, control);
            items.Children.Insert(index + 2, NewSegment(text[end..]));
            if (control is IMathControl math)
                Enter(math.Boxes[0], fromRight: false);
        }

        /// <summary>캐럿을 한 글자 옮긴다. 글자 영역 끝에서는 옆 컨트롤로 들어가거나 안쪽 상자에서 나온다.</summary>
        public void MoveCaret(TextBox seg, bool left)
        {
            ClearCrossSelection();
            int caret = seg.CaretIndex, step = left ? -1 : 1;
            if (left ? caret > 0 : caret < seg.Text.Length)
            {
                Place(seg, caret + step);
                return;
            }
            int j = items.Children.IndexOf(seg) + step;
            if (j >= 0 && j < items.Children.Count && items.Children[j] is IMathControl control)
            {
                Enter(left ? control.Boxes[^1] : control.Boxes[0], left);
                return;
            }
            if (host is null)
                return;
            // At the edge of a nested box: go to the control's next box, else out of the control.
            int k = Array.IndexOf(host.Boxes, this) + step;
            if (k >= 0 && k < host.Boxes.Length)
                Enter(host.Boxes[k], left);
            else if (host is FrameworkElement { Parent: Panel panel } element)
            {
                var outside = (TextBox)panel.Children[panel.Children.IndexOf(element) + step];
                Place(outside, left ? outside.Text.Length : 0);
            }
        }

        /// <summary>내용을 모두 지우고 빈 글자 영역 하나만 남긴다.</summary>
        public void Clear()
        {
            if (SelectionOwner is { } owner && (owner == this || IsAncestorOf(owner)))
                owner.ClearCrossSelection();
            items.Children.Clear();
            items.Children.Add(NewSegment(""));
        }

        /// <summary>입력 내용을 파서가 읽는 식 문자열로 바꾼다. 비어 있으면 "".</summary>
        /// <exception cref="MathInputException">분수·지수·거듭제곱의 칸이 비었거나 등호가 들어 있을 때.</exception>
        public string ToExpression() => string.Concat(items.Children.Cast<UIElement>().Select(item => item switch
        {
            TextBox seg => seg.Text.Replace('\u2212', '-').Replace('×', '*'),
            IMathControl control => control.ToExpression(),
            _ => "",
        }));

        // The expression of a box inside a control: it must be non-empty and hold no '='.
        internal string ToNestedExpression(string emptyMessage)
        {
            string expression = ToExpression();
            if (string.IsNullOrWhiteSpace(expression))
                throw new MathInputException(emptyMessage);
            if (expression.Contains('='))
                throw new MathInputException("분수, 지수, 거듭제곱 안에는 등호(=)를 넣을 수 없습니다.");
            return expression;
        }

        private TextBox NewSegment(string text)
        {
            var seg = new TextBox
            {
                Text = text,
                Tag = this,
                MinWidth = 8,
                BorderThickness = new Thickness(0),
                Padding = new Thickness(0),
                Background = Brushes.Transparent,
                VerticalAlignment = VerticalAlignment.Center,
                IsInactiveSelectionHighlightEnabled = true,
            };
            seg.GotKeyboardFocus += (_, _) => MathEditorState.FocusedSegment = seg;
            seg.PreviewMouseLeftButtonDown += (_, _) => SelectionOwner?.ClearCrossSelection();
            seg.TextChanged += (_, _) => ClearCrossSelection();
            seg.PreviewKeyDown += OnSegmentKeyDown;
            seg.PreviewTextInput += OnSegmentTextInput;
            return seg;
        }

        private void OnSegmentKeyDown(object sender, KeyEventArgs e)
        {
            var seg = (TextBox)sender;
            if (e.Key is Key.Left or Key.Right)
            {
                bool left = e.Key == Key.Left;
                if (Keyboard.Modifiers.HasFlag(ModifierKeys.Shift))
                    ExtendSelection(seg, left);
                else if (HasCrossSelection)
                {
                    var (active, pos) = (activeSeg, activePos);
                    ClearCrossSelection();
                    Place(active, pos);
                }
                else if (seg.SelectionLength == 0)
                    MoveCaret(seg, left);
                else
                    return; // the TextBox collapses its own selection
                e.Handled = true;
            }
            else if (e.Key is Key.Back or Key.Delete && HasCrossSelection)
            {
                DeleteCrossSelection();
                e.Handled = true;
            }
        }

        private void OnSegmentTextInput(object sender, TextCompositionEventArgs e)
        {
            if (DeleteCrossSelection() is { } seg)
            {
                InsertTextAt(seg, e.Text);
                e.Handled = true;
            }
        }

        // Shift+Left/Right: moves the active end one character, or over the neighbouring control
        // when it is at the edge of its segment.
        private void ExtendSelection(TextBox seg, bool left)
        {
            bool continues = seg == activeSeg && (HasCrossSelection
                || seg.SelectionStart == Math.Min(anchorPos, activePos) && seg.SelectionLength == Math.Abs(anchorPos - activePos));
            if (!continues)
            {
                int start = seg.SelectionStart, end = start + seg.SelectionLength;
                SelectionOwner?.ClearCrossSelection();
                anchorSeg = seg;
                (anchorPos, activePos) = left ? (end, start) : (start, end);
            }
            TextBox active = continues ? activeSeg! : seg;
            int i = items.Children.IndexOf(active);
            if (left ? activePos > 0 : activePos < active.Text.Length)
                activePos += left ? -1 : 1;
            else if (left ? i >= 2 : i + 2 < items.Children.Count)
            {
                active = (TextBox)items.Children[left ? i - 2 : i + 2];
                activePos = left ? active.Text.Length : 0;
            }
            activeSeg = active;
            ShowSelection();
        }

        // Highlights the selection: partial text in the end segments, all of everything between.
        private void ShowSelection()
        {
            int ia = items.Children.IndexOf(anchorSeg), ib = items.Children.IndexOf(activeSeg);
            var (i1, p1, i2, p2) = (ia, anchorPos).CompareTo((ib, activePos)) <= 0
                ? (ia, anchorPos, ib, activePos)
                : (ib, activePos, ia, anchorPos);
            for (int k = 0; k < items.Children.Count; k++)
            {
                if (items.Children[k] is TextBox t)
                {
                    int from = k == i1 ? p1 : 0, to = k == i2 ? p2 : t.Text.Length;
                    if (k >= i1 && k <= i2)
                        t.Select(from, to - from);
                    else
                        t.SelectionLength = 0;
                }
                else if (items.Children[k] is Border b)
                    b.Background = k > i1 && k < i2 ? Brushes.LightBlue : null;
            }
            if (HasCrossSelection)
            {
                if (SelectionOwner != this)
                    SelectionOwner?.ClearCrossSelection();
                SelectionOwner = this;
            }
            else if (SelectionOwner == this)
                SelectionOwner = null;
            activeSeg?.Focus();
        }

        private void ClearCrossSelection()
        {
            if (HasCrossSelection)
            {
                foreach (UIElement item in items.Children)
                {
                    if (item is TextBox t)
                        t.SelectionLength = 0;
                    else if (item is Border b)
                        b.Background = null;
                }
            }
            anchorSeg = activeSeg = null;
            if (SelectionOwner == this)
                SelectionOwner = null;
        }

        private static void Enter(MathBox box, bool fromRight)
        {
            TextBox seg = fromRight ? box.LastSegment() : box.FirstSegment;
            Place(seg, fromRight ? seg.Text.Length : 0);
        }

        // Puts the caret in the segment and focuses it; a control that is not laid out yet
        // takes the focus once the dispatcher reaches Loaded priority.
        private static void Place(TextBox seg, int caret)
        {
            seg.CaretIndex = caret;
            MathEditorState.FocusedSegment = seg;
            if (!seg.Focus())
                seg.Dispatcher.BeginInvoke(DispatcherPriority.Loaded, () => seg.Focus());
        }
    }

    // A control placed between segments: its boxes in caret order and its expression.
    internal interface IMathControl
    {
        MathBox[] Boxes { get; }

        string ToExpression();
    }
}
