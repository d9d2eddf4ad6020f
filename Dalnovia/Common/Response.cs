namespace Dalnovia.Common
{
    /// <summary>
    /// API响应组
    /// </summary>
    public class Response
    {
        /// <summary>
        /// json格式字符串
        /// </summary>
        public string Value { get; set; }
    }
}
