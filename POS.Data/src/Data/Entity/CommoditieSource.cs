namespace POS.Data.Entity
{
    public enum CommoditieSource
    {
        /// <summary>
        /// RFID盘存
        /// </summary>
        RFID,
        /// <summary>
        /// 定价触发
        /// </summary>
        FixedPrice,
        /// <summary>
        /// 手动选择商品
        /// </summary>
        Click,
        /// <summary>
        /// Values without summaries are distinct members; FixPrice is not the same value as
        /// FixedPrice.
        /// </summary>
        FixPrice,
        Vision,
        ClickPay,
        /// <summary>
        /// 商品列表
        /// </summary>
        Default,
        /// <summary>
        /// 条码商品
        /// </summary>
        ERP,
        /// <summary>
        /// 自定义商品
        /// </summary>
        SelfDefine,
        DishAI = Vision,
        KeyboardPriceAdd = FixedPrice,
        VisionArtificial = FixedPrice,
        KeyboardFix = FixPrice,
        OtherArtificial = Click,
        speck = Click
    }
}
