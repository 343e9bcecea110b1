using System;

namespace POS.ViewModels
{
	/// <summary>
	/// 命名器
	/// 用于生成页面类的名称
	/// </summary>
	public static class NameLocator
	{
		#region Region

		/// <summary>
		/// 主容器区
		/// </summary>
		public static string MainRegion { get; } = Guid.NewGuid().ToString();

		/// <summary>
		/// 统计容器区
		/// </summary>
		public static string StatisticsRegion { get; } = Guid.NewGuid().ToString();

		/// <summary>
		/// 交易容器区
		/// </summary>
		public static string TradeRegion { get; } = Guid.NewGuid().ToString();

		#endregion

		#region Page

		/// <summary>
		/// 登录页
		/// </summary>
		public static string LoginPage { get; } = Guid.NewGuid().ToString();

        /// <summary>
        /// 首页
        /// </summary>
        public static string HomePage { get; } = Guid.NewGuid().ToString();

		/// <summary>
		/// 代理认证页
		/// </summary>
		public static string AuthPage { get; } = Guid.NewGuid().ToString();

		/// <summary>
		/// 设置页
		/// </summary>
		public static string SetPage { get; } = Guid.NewGuid().ToString();

		/// <summary>
		/// 统计页
		/// </summary>
		public static string StatisticsPage { get; } = Guid.NewGuid().ToString();

		/// <summary>
		/// 统计总览页名称
		/// </summary>
		public static string OverviewSubPage { get; } = Guid.NewGuid().ToString();

		/// <summary>
		/// 明细页
		/// </summary>
		public static string DetailSubPage { get; } = Guid.NewGuid().ToString();

		/// <summary>
		/// 零售统计页
		/// </summary>
		public static string RetailSubPage { get; } = Guid.NewGuid().ToString();

        /// <summary>
        /// 统计子页
        /// </summary>
        public static string StatisticsSubPage { get; } = Guid.NewGuid().ToString();

        /// <summary>
        /// 同步页
        /// </summary>
        public static string SyncPage { get; } = Guid.NewGuid().ToString();

		/// <summary>
		/// 收银录入页
		/// </summary>
		public static string CashRegisterPage { get; } = Guid.NewGuid().ToString();

        /// <summary>
        /// 视觉识别页
        /// </summary>
        public static string VisionSubPage { get; } = Guid.NewGuid().ToString();

        /// <summary>
        /// 视觉识别计量增加页
        /// </summary>
        public static string VisionArtificialSubPage { get; } = Guid.NewGuid().ToString();

        /// <summary>
        /// 收银识别页
        /// </summary>
        public static string PosSubPage { get; } = Guid.NewGuid().ToString();

        #endregion

        #region dialog

        /// <summary>
        /// FoodEditBoxDialog窗体
        /// </summary>
        public static string FoodEditBoxDialog { get; } = Guid.NewGuid().ToString();

        /// <summary>
        /// 消息提示
        /// </summary>
        public static string MsgBoxDialog { get; } = Guid.NewGuid().ToString();

        #endregion
    }
}
