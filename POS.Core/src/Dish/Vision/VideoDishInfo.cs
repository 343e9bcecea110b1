/*
 * Wraps one recognition result for a video frame. It copies the location, nutrition and price, and
 * keeps the candidate matches sorted by similarity, highest first. The top match then decides the
 * kind of result: Dish if it has a dish_id, else Pan if it has a pan_id, else Unknown. SetActive()
 * accepts that top match only when it clears the configured threshold for its kind.
 * SetActive(match) lets a caller override the pick, and IsCorrection records which path set
 * Active.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fenlavio.Entity;
using POS.Core.Dish.Vision;
using POS.Data.Cache;

namespace POS.Core.Dish.Vision
{
    /// <summary>
    /// 图片帧识别
    /// </summary>
    public class VideoDishInfo : DishInformation
    {
        public VideoDishInfo(DishInformation information)
        {
            this.Location = information.Location;
            this.Nutrition = information.Nutrition;
            this.Price = information.Price;
            this.Match_Information_Array = information.Match_Information_Array.OrderByDescending(x => x.similarity).ToList();

            // SetMatchType must run before SetActive, because SetActive switches on ActiveType; in
            // the other order the type is still Unknown and Active stays null.
            SetMatchType();
            SetActive();
        }

        /// <summary>
        /// 范围id类型
        /// </summary>
        public VisionDishType ActiveType { get; private set; } = VisionDishType.Unknown;
        /// <summary>
        /// 范围id
        /// </summary>
        public MatchInformation Active { get; private set; }
        /// <summary>
        /// 是否为修正
        /// </summary>
        public bool IsCorrection { get; private set; } = false;

        /// <summary>
        /// 是否需要进行估值
        /// </summary>
        public bool IsValuation { get; set; } = true;

        /// <summary>
        /// 组合图形
        /// </summary>
        public List<VideoDishInfo> Childes { get; set; } = new List<VideoDishInfo>();


        /// <summary>
        /// 是否为高相识度
        /// </summary>
        /// <param name="threshold"></param>
        /// <returns></returns>
        public bool IsHighSimilarity(float threshold)
        {
            List<MatchInformation> matches = Match_Information_Array.ToList().OrderByDescending(x => x.similarity).ToList();

            // With zero or one candidate there is no runner-up to be confused with, so the result
            // is false.
            if (matches.Count() <= 1) return false;
            // Similarities and threshold share one scale; e.g. 0.82 and 0.80 with threshold 0.05
            // differ by 0.02, so true (ambiguous).
            if (Math.Abs(matches[0].similarity - matches[1].similarity) > threshold) return false;
            return true;
        }

        /// <summary>
        /// 设置激活匹配性
        /// </summary>
        public void SetActive()
        {
            var match = GetFirstMatch();

            // For Unknown no case matches and Active keeps its earlier value, which is null right
            // after construction.
            switch (ActiveType)
            {
                case VisionDishType.Pan:
                    // Similarity is a fraction and the threshold a percent, e.g. 0.87*100=87 ≥ 85
                    // accepts; a null match makes the comparison false, giving null.
                    Active = match?.similarity * 100 >= DataCache.ConfigCould.PanSimilarity ? match : null;
                    break;
                case VisionDishType.Dish:
                    Active = match?.similarity * 100 >= DataCache.ConfigCould.DishSimilarity ? match : null;
                    break;
            }
            IsCorrection = false;
        }

        /// <summary>
        /// 设置激活匹配性
        /// </summary>
        public void SetActive(MatchInformation match)
        {
            Active = match;
            // A manual choice is taken as given, with no threshold check.
            IsCorrection = true;
        }

        /// <summary>
        /// 设置菜品范围及Id类型
        /// </summary>
        private void SetMatchType() => SetMatchType(GetFirstMatch());

        /// <summary>
        /// 设置菜品范围及Id类型
        /// </summary>
        private void SetMatchType(MatchInformation match)
        {
            if (match == null)
            {
                ActiveType = VisionDishType.Unknown;
                return;
            }

            // dish_id wins when both ids are set.
            if (!string.IsNullOrWhiteSpace(match.dish_id))
            {
                ActiveType = VisionDishType.Dish;
            }
            else if (!string.IsNullOrWhiteSpace(match.pan_id))
            {
                ActiveType = VisionDishType.Pan;
            }
            else
            {
                ActiveType = VisionDishType.Unknown;
            }
        }

        /// <summary>
        /// 获取置信度最高的一个匹配结果
        /// </summary>
        /// <returns></returns>
        private MatchInformation GetFirstMatch()
        {
            // Re-sorts on each call so the answer holds even if the list was reordered; an empty
            // list yields null.
            return Match_Information_Array.ToList().OrderByDescending(x => x.similarity).ToList().FirstOrDefault();
        }
    }
}
