using System.Collections.Generic;

namespace POS.Data.Response
{
    #region 营养
    /// <summary>
    /// 营养详情
    /// </summary>
    public class ZennedexDetailsResp : ZennedexResponseBase, IData
    {
        /// <summary>
        /// 营养成分信息
        /// </summary>
        public NutritionInfo nutritionInfo { get; set; }
        /// <summary>
        /// 摄入信息对象
        /// </summary>
        public IngestionInfoData data { get; set; }
    }
    /// <summary>
    /// 菜品营养信息
    /// </summary>
    public class CommodityInfo
    {
        /// <summary>
        /// 商品编码
        /// </summary>
        public long commodityNo { get; set; }
        /// <summary>
        /// 商品名称
        /// </summary>
        public string commodityName { get; set; }
        /// <summary>
        /// 商品标签
        /// </summary>
        public string commodityTag { get; set; }
        /// <summary>
        /// 重量/份
        /// </summary>
        public string CDR_WEIGHT { get; set; }
    }
    /// <summary>
    /// 营养数据
    /// </summary>
    public class NutritionInfo
    {
        /// <summary>
        /// 脂肪含热量
        /// </summary>
        public double fat { get; set; }
        /// <summary>
        /// 脂肪量
        /// </summary>
        public double fatGSM { get; set; }
        /// <summary>
        /// 脂肪重量百分比
        /// </summary>
        public string fatPercent { get; set; }
        /// <summary>
        /// 蛋白质含热量
        /// </summary>
        public double protein { get; set; }
        /// <summary>
        /// 蛋白质量
        /// </summary>
        public double proteinGSM { get; set; }
        /// <summary>
        /// 蛋白质重量百分比
        /// </summary>
        public string proteinPercent { get; set; }
        /// <summary>
        /// 膳食纤维
        /// </summary>
        public double df { get; set; }
        /// <summary>
        /// 膳食纤维量
        /// </summary>
        public double dfGSM { get; set; }
        /// <summary>
        /// 膳食纤维重量百分比
        /// </summary>
        public string dfPercent { get; set; }
        /// <summary>
        /// 碳水化合物
        /// </summary>
        public double carbohydrate { get; set; }
        /// <summary>
        /// 碳水化合物含量
        /// </summary>
        public double carbohydrateGSM { get; set; }
        /// <summary>
        /// 碳水化合物重量百分比
        /// </summary>
        public string carbohydratePercent { get; set; }
        /// <summary>
        /// 热量
        /// </summary>
        public double heat { get; set; }
    }
    /// <summary>  摄入详情记录（以餐）
    /// 
    /// </summary>
    public class IngestionInfoData
    {
        /// <summary>
        /// 当天摄入值
        /// </summary>
        public double activeIngestion { get; set; }
        /// <summary>
        /// 当天推荐值
        /// </summary>
        public double recommendIngestion { get; set; }
        /// <summary>
        /// 早餐摄入值
        /// </summary>
        public double breakfastActiveIngestion { get; set; }
        /// <summary>
        /// 早餐推荐值
        /// </summary>
        public double breakfastRecommendIngestion { get; set; }
        /// <summary>
        /// 午餐摄入值
        /// </summary>
        public double lunchActiveIngestion { get; set; }
        /// <summary>
        /// 午餐推荐值
        /// </summary>
        public double lunchRecommendIngestion { get; set; }
        /// <summary>
        /// 晚餐摄入值
        /// </summary>
        public double dinnerActiveIngestion { get; set; }
        /// <summary>
        /// 晚餐推荐值
        /// </summary>
        public double dinnerRecommendIngestion { get; set; }
        /// <summary>
        /// 当前就餐时段名称
        /// </summary>
        public string currentMtName { get; set; }
        /// <summary>
        /// 当前时段摄入值
        /// </summary>
        public double currentActiveIngestion { get; set; }
        /// <summary>
        /// 当前时段最大摄入值
        /// </summary>
        public double currentRecommendIngestion { get; set; }
        /// <summary>
        /// 禁忌食物id
        /// </summary>
        public List<Forbidfood> forbidFood { get; set; }
        /// <summary>
        /// 早餐偏差值
        /// </summary>
        public double breakfastEnergyDeviationValue { get; set; }
        /// <summary>
        /// 午餐偏差值
        /// </summary>
        public double lunchEnergyDeviationValue { get; set; }
        /// <summary>
        /// 晚餐偏差值
        /// </summary>
        public double dinnerEnergyDeviationValue { get; set; }
        /// <summary>
        /// 当前时段偏差值
        /// </summary>
        public double currentEnergyDeviationValue { get; set; }
        /// <summary>
        /// 总偏差值
        /// </summary>
        public double totalEnergyDeviationValue { get; set; }
    }
    /// <summary>
    /// 禁忌食物
    /// </summary>
    public class Forbidfood
    {
        /// <summary>
        /// 营养成分编码
        /// </summary>
        public string NUTRITION_ID { get; set; }
    }
    /// <summary>
    /// 前端判定盘子档次
    /// </summary>
    public class JudgeForeground
    {
    }
    #endregion
    /// <summary>
    /// AI返回对象
    /// </summary>
    public class AIResponse<T> : AIResponseBase, IResponse<T>
    {
        /// <summary>
        /// 返回数据
        /// </summary>
        public T result { get; set; }
    }

    /// <summary>
    /// Payment reply that also carries the card and order payloads built for upload.
    /// </summary>
    public class PayResponse<T> : ZennedexResponse<T>
    {
        /// <summary>
        /// 卡片上传服务器数据接口字段
        /// </summary>
        public Request.ConsumeCard CardJson { get; set; }
        /// <summary>
        /// 消费单上传服务器数据接口字段
        /// </summary>
        public Request.ConsumeOrder OrderJson { get; set; }
    }
    /// <summary>
    /// Image recognition result for one photo, holding the full image, the cropped image and the
    /// detected dishes.
    /// </summary>
    public class Recognition
    {
        /// <summary>
        /// Base64编码的切割图片（page_result中坐标对应的图片，字段为 display_array.crop_image）
        /// </summary>
        public string cut_image_base64 { get; set; }

        /// <summary>
        /// 原图（Base64）
        /// </summary>
        public string image_base64 { get; set; }

        /// <summary>
        /// 检测的菜品列表
        /// </summary>
        public Dish_Information_Array[] dish_information_array { get; set; }
    }

    /// <summary>
    /// One detected dish with its price, nutrition, position and ranked candidate matches.
    /// </summary>
    public class Dish_Information_Array
    {
        /// <summary>
        /// 价格信息
        /// </summary>
        public Price price { get; set; }

        /// <summary>
        /// 营养信息
        /// </summary>
        public Nutrition nutrition { get; set; }

        /// <summary>
        /// 菜品位置
        /// </summary>
        public Location location { get; set; }

        /// <summary>
        /// 推荐菜品结果
        /// </summary>
        public MatchInformation[] match_information_array { get; set; }
    }

    /// <summary>
    /// 价格
    /// </summary>
    public class Price
    {
        /// <summary>
        /// Integer price tiers whose units and meaning are not set here.
        /// </summary>
        public int price1 { get; set; }
        public int price2 { get; set; }
        public int price3 { get; set; }
        public int price4 { get; set; }
    }

    public class Nutrition
    {
        /// <summary>
        /// 钠（mg/100g）
        /// </summary>
        public float sodium { get; set; }
        /// <summary>
        /// 碳水化合物（g/100g）
        /// </summary>
        public float carbohydrate { get; set; }
        /// <summary>
        /// 膳食纤维（mg/100g）
        /// </summary>
        public float fiber { get; set; }
        /// <summary>
        /// 脂肪（g/100g）
        /// </summary>
        public float fat { get; set; }
        /// <summary>
        /// 蛋白质（mg/100g）
        /// </summary>
        public float protein { get; set; }
        /// <summary>
        /// 热量
        /// </summary>
        public float calorie { get; set; }
    }

    /// <summary>
    /// 菜品的相对位置
    /// </summary>
    public class Location
    {
        /// <summary>
        /// 菜品左上角所在行
        /// </summary>
        public float left { get; set; }
        /// <summary>
        /// 菜品左上角所在列
        /// </summary>
        public float top { get; set; }
        /// <summary>
        /// 菜品宽度
        /// </summary>
        public float width { get; set; }
        /// <summary>
        /// 菜品长度
        /// </summary>
        public float height { get; set; }
    }

    /// <summary>
    /// Candidate dish match; the candidates are listed from highest similarity to lowest.
    /// </summary>
    public class MatchInformation
    {
        /// <summary>
        /// 推荐菜品相似度，相似度从大到小
        /// </summary>
        public float similarity { get; set; }
        /// <summary>
        /// 推荐菜品菜品ID
        /// </summary>
        public string dish_id { get; set; }
        /// <summary>
        /// 推荐菜品菜品名称
        /// </summary>
        public string dish_name { get; set; }
        /// <summary>
        /// 推荐菜品范围ID
        /// </summary>
        public string pan_id { get; set; }
        /// <summary>
        /// 推荐菜品范围名称
        /// </summary>
        public string pan_name { get; set; }
    }
    /// <summary>
    /// 包含数据的请求结果
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class ZennedexResponse<T> : ZennedexResponseBase, IResponse<T>
    {
        /// <summary>
        /// 响应数据
        /// </summary>
        public T data { get; set; }
    }
    /// <summary>
    /// Shared reply fields; data is virtual, and ZennedexResponse&lt;T&gt; hides it with a typed
    /// data property.
    /// </summary>
    public class ZennedexResponseBase : IResponseBase
    {
        /// <summary>
        /// 响应状态码
        /// </summary>
        public string code { get; set; }
        /// <summary>
        /// 消息
        /// </summary>
        public string msg { get; set; }
        /// <summary>
        /// 响应结果
        /// </summary>
        public bool result { get; set; }
        /// <summary>
        /// 已弃用
        /// </summary>
        public int status { get; set; }
        /// <summary>
        /// 已弃用
        /// </summary>
        public string type { get; set; }
        /// <summary>
        /// 已弃用
        /// </summary>
        public virtual object data { get; set; }
    }
}
