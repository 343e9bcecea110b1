/*
 * Turns face recognition results into dietary-restriction information for the current order. A
 * positive face check collects the order's commodities and calls OccService.GetIngestionInfo on a
 * background task, then raises IngestionInfoChanged with the result. A negative check raises the
 * event with null. Requests read client, store and machine codes from DataCache.ConfigCould, which
 * must already be set.
 */
using POS.Core.Dish.Vision;
using POS.Core.EventArg;
using POS.Core.Order;
using POS.Core.Video;
using POS.Data.Cache;
using POS.Data.Entity;
using POS.Common.Write;
using POS.Data.Request;
using POS.Data.Response;
using POS.Web.Contract;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace POS.Core
{
    public class NutritionManager
    {
        static NutritionManager()
        {
            // The subscription is made only when the type is first used, so no face events are
            // handled before then.
            FaceVideo.Singleton.FaceChecked += Face_FaceChecked;
        }
        public static event Action<IngestionInfoArgs> IngestionInfoChanged;

        private static void Face_FaceChecked(object sender, FaceCheckedArgs args)
        {
            Task.Factory.StartNew(() =>
            {
                if (args.State)
                {
                    // With a recognised face but no dish list nothing is raised, so listeners keep
                    // their previous info.
                    if (VideoDish.Singleton.DishInfoList == null) return;
                    GetIngestionInfoAsync(args.MI_ID, OrderManager.GetCommoditie().ToList());
                }
                else
                {
                    // Null tells listeners to clear any info they show.
                    IngestionInfoChanged?.Invoke(null);
                }
            });
        }

        /// <summary>
        /// 异步获取禁忌信息
        /// </summary>
        /// <param name="miid"></param>
        /// <param name="commodities"></param>
        public static void GetIngestionInfoAsync(string miid, List<POS.Data.Entity.Commoditie> commodities)
        {
            // Fire-and-forget: the caller gets no task, so exceptions thrown inside, including
            // from a null ConfigCould, never reach it, and the handlers run on a worker thread.
            Task.Factory.StartNew(() =>
            {
                var data = new List<POS.Data.Request.CommoditieDto>();
                foreach (var item in commodities)
                {
                    // Only the commodity id and its quantity are sent for each commodity.
                    var comm = new POS.Data.Request.CommoditieDto()
                    {
                        ciId = item.CDR_NO,
                        ciNumber = item.Number
                    };
                    data.Add(comm);
                }

                var dto = new IngestionInfoDto()
                {
                    miId = miid,
                    clientCode = DataCache.ConfigCould.clientCode,
                    storeCode = DataCache.ConfigCould.storeCode,
                    machineNo = DataCache.ConfigCould.machineNo,
                    commodityInfo = data
                };
                var info = OccService.GetIngestionInfo(dto);

                NLog.LogManager.GetCurrentClassLogger().Trace("禁忌食物：" + string.Join("、", info.forbidFood.Select(x => x.NUTRITION_ID).ToList()));
                IngestionInfoChanged?.Invoke(new IngestionInfoArgs { IngestionInfo = info });
            });
        }


        /// <summary>
        /// 结转单
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        public static ZennedexDetailsResp GetDishDetails(DetailsDto dto)
        {
            return OccService.GetDishDetails(dto);
        }

        public static Task<ZennedexDetailsResp> GetNutritionDetails(string miid)
        {
            // Sends only the member id and the client and store codes, without commodities or
            // machine number.
            return Task.Factory.StartNew(() =>
            {
                var dto = new { miid = miid, clientCode = DataCache.ConfigCould.clientCode, storeCode = DataCache.ConfigCould.storeCode };
                return OccService.GetIngestionInfo(dto);
            });
        }
    }
}
