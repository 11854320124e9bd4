namespace Beldevo.Year_2020_Rep.Configuration
{
    /// <summary>
    /// 当前登录用户（登录由宿主程序完成，未登录时 Instance 为 null）
    /// </summary>
    public class UserContext
    {
        public static UserContext Instance { get; set; }

        public AccountRegionInfo AccountRegionInfo { get; set; }

        public Account Account { get; set; }
    }

    /// <summary>
    /// 用户所在地区
    /// </summary>
    public class AccountRegionInfo
    {
        /// <summary>
        /// 地区代码
        /// </summary>
        public string DQDM { get; set; }
    }

    /// <summary>
    /// 用户账号
    /// </summary>
    public class Account
    {
        public int Type { get; set; }
    }
}
