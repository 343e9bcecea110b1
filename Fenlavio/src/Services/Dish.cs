/*
 * Dish-library client that posts each dto as JSON to a fixed path and returns the unwrapped
 * result, letting FenlavioAIException surface on failure.
 */
using Fenlavio.Entity;
using System;

namespace Fenlavio.Services
{
    public class Dish : BaseService
    {
        public Dish(string baseUri) : base(new Uri(baseUri)) { }

        /// <summary>
        /// 查询当前菜品库全部信息
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        public QueryAllRes QueryAll(QueryAllDto dto)
        {
            return GetResult<QueryAllRes>("/dish/query_all", dto);
        }

        /// <summary>
        /// 菜品品质数量查询
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        public object Quality(QualityDto dto)
        {
            // The result stays an untyped object, whatever Json.NET builds from the result field.
            return GetResult<object>("/dish_image/quality", dto);
        }
    }
}
