using System.Windows.Controls;

namespace MathCalc
{
    /// <summary>여러 MathBox가 함께 쓰는 편집 상태.</summary>
    public static class MathEditorState
    {
        /// <summary>마지막으로 초점을 받은 글자 영역. 키패드 버튼이 초점을 가져가도 그대로 남는다.</summary>
        public static TextBox? FocusedSegment { get; internal set; }
    }
}
