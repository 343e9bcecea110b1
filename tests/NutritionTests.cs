using POS.Core;
using POS.Core.Order;
using POS.Core.Pay;
using POS.Data.Entity;
using POS.Data.Request;
using POS.ViewModels;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xunit;

namespace POS.Tests
{
    /// <summary>
    /// The nutrition panel of the customer display (VisionAnnexeViewModel), through NutritionManager
    /// as the view model calls it.
    /// </summary>
    public class NutritionTests
    {
        [Fact]
        public void TheNutritionOfAnOrderIsTheSumOfItsDishes()
        {
            using (Stands.StartCloud())
            {
                // What the view model asks on a change of the order: 红烧肉 and 宫保鸡丁, one of each.
                var resp = NutritionManager.GetDishDetails(new DetailsDto
                {
                    commodity = new List<DetailCommodity>
                    {
                        new DetailCommodity { ciId = "1001", number = "1" },
                        new DetailCommodity { ciId = "1002", number = "1" },
                    }
                });

                var n = resp.nutritionInfo;
                Assert.Equal(341 + 242, n.heat);
                Assert.Equal(new[] { 252 + 126, 28 + 14, 56 + 72, 14 + 18, 1 + 4, 0.5 + 2, 32 + 40, 8 + 10 },
                    new[] { n.fat, n.fatGSM, n.protein, n.proteinGSM, n.df, n.dfGSM, n.carbohydrate, n.carbohydrateGSM });
                // Each part's share of the 94.5 g.
                Assert.Equal(new[] { "44.4%", "33.9%", "2.6%", "19.0%" }, new[] { n.fatPercent, n.proteinPercent, n.dfPercent, n.carbohydratePercent });
            }
        }

        [Fact]
        public void AfterAFacePaymentThePayersIntakeOfTheDayHasTheMeal()
        {
            using (Stands.StartCloudAndSync())
            {
                PaymentTests.Order("1001");
                // What the confirm button does after 张三's face matched.
                var paid = PaymentTests.PayTheOrder("Pay", new FacePay("M001"), null);
                Assert.True(paid.State, paid.Msg);

                // What the view model then loads for the payer.
                var resp = NutritionManager.GetNutritionDetails(paid.MI_ID).Result;

                Assert.Equal(341, resp.nutritionInfo.heat);
                Assert.Equal(341, resp.data.activeIngestion);
            }
        }
    }
}
