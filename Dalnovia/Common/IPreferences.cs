using Xamarin.Forms;
using Xamarin.Essentials;

namespace Dalnovia.Common
{
    /// <summary>
    /// 用户首选项
    /// </summary>
    public interface IPreferences
    {
        /// <summary>
        /// 添加用户首选项
        /// </summary>
        /// <param name="key">键</param>
        /// <param name="value">值</param>
        void Set(string key, string value);
        /// <summary>
        /// 获取用户首选项
        /// </summary>
        /// <param name="key">键</param>
        /// <returns>返回首选项</returns>
        string Get(string key);
        /// <summary>
        /// 删除用户首选项
        /// </summary>
        /// <param name="key">键</param>
        void Delete(string key);
    }
}
