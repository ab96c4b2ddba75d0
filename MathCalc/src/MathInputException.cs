namespace MathCalc
{
    /// <summary>입력 상자의 내용을 식으로 바꿀 수 없을 때(빈 분자·분모·지수·밑, 안쪽 칸의 등호) 던지는 예외.</summary>
    public class MathInputException : Exception
    {
        /// <summary>사용자에게 보일 메시지로 예외를 만든다.</summary>
        public MathInputException(string message) : base(message)
        {
        }
    }
}
