/*
 * Common result of helper and HTTP calls: a success flag, message text and an optional payload.
 */
namespace CommonUtils
{
    /// <summary>
    /// 执行结果
    /// </summary>
    public class ExecuteResult
    {
        public bool IsOk { get; set; }
        public string Message { get; set; }
        public object Value { get; set; }
    }
}
