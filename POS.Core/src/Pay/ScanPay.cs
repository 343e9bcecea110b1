/*
 * Pays an order with a scanned customer code. It builds a consume order record through the PayBase
 * helpers and sends the code, the amount, the order id and the merged commodity lines to
 * OccService.QrScan. It then saves the record through SetAddSave as paid or failed and reports the
 * outcome through the PayResult event. The code and the PayType both come from the constructor.
 */
using NLog;
using POS.Data.Cache;
using POS.Data.Entity;
using POS.Data.Exceptions;
using POS.Data.Request;
using POS.Web.Contract;
using System;
using System.Collections.Generic;

namespace POS.Core.Pay
{
    public class ScanPay : PayBase, IPay
    {
        public event Action<PayResult> PayResult;

        /// <summary>
        /// The code scanned from the customer, sent to the server as authCode.
        /// </summary>
        private string Code { get; set; }

        public PayType PayType { get; }


        public ScanPay(string code, PayType mod)
        {
            Code = code;
            PayType = mod;
        }


        /// <summary>
        /// Sends a scanned-code payment for the order to the server and saves the consume record as
        /// paid or failed. The PayResult event always fires once.
        /// </summary>
        public void Pay(PayArgs args)
        {
            PayResult resp = null;

            List<Commoditie> commodities = args.Commodities;

            // The order record is built before the try block; outside a meal period the refusal is
            // the result.
            ConsumeOnline payment;
            try
            {
                payment = GetConsume(PayType, args.PayMoney.ToString("0.00"), commodities, null);
            }
            catch (PayException px)
            {
                PayResult?.Invoke(PayFail(PayType, string.Empty, px.Message));
                return;
            }

            try
            {
                // The request carries the store, client and machine from the cached configuration,
                // and corId ties the server payment to the local order record.
                var dto = new ScanNewDto
                {
                    storeCode = DataCache.ConfigCould.storeCode,
                    clientCode = DataCache.ConfigCould.clientCode,
                    machineNo = DataCache.ConfigCould.machineNo,
                    authCode = Code,
                    money = args.PayMoney.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture),
                    corId = payment.tf_consume_order_record.COR_ID,
                    commodityDetils = new List<ScanCommodityDetil>()
                };

                // Lines with the same CDR_NO are merged: two lines of 2 and 3 for one item become
                // one detail with ciNumber 5, keeping the unit price of the first line.
                foreach (var item in commodities)
                {
                    var detail = dto.commodityDetils.Find(x=>x.ciId == item.CDR_NO);
                    if (detail == null)
                    {
                        detail = new ScanCommodityDetil()
                        {
                            ciId = item.CDR_NO,
                            ciUnitPrice = item.UnitPrice,
                            ciNumber = item.Number,
                        };
                        dto.commodityDetils.Add(detail);
                    }
                    else
                    {
                        detail.ciNumber += item.Number;
                    }
                }
                // A true reply marks the record paid and puts the record's COR_ID in the success
                // result; false saves it as failed with a generic message.
                if (OccService.QrScan(dto))
                {
                    SetAddSave(payment, true, false);
                    resp = PaySucc(PayType, string.Empty, payment.tf_consume_order_record.COR_ID, args.PayMoney, IsOnline: true);
                }
                else
                {
                    SetAddSave(payment, false, false);
                    resp = PayFail(PayType, string.Empty, "支付失败");
                }
            }
            catch (PayException px)
            {
                // Each failure path after GetConsume first saves the record as failed. The message
                // shown is the exception's own text, while unexpected exceptions get a fixed
                // message and are logged.
                SetAddSave(payment, false, false);
                resp = PayFail(PayType, string.Empty, px.Message);
            }
            catch (ResultMsgException rex)
            {
                SetAddSave(payment, false, false);
                resp = PayFail(PayType, string.Empty, rex.Message);
                LogManager.GetCurrentClassLogger().Error(rex);
            }
            catch (Exception ex)
            {
                SetAddSave(payment, false, false);
                resp = PayFail(PayType, string.Empty, "支付失败.Ex");
                LogManager.GetCurrentClassLogger().Error(ex);
            }
            finally
            {
                PayResult?.Invoke(resp);
            }



        }
    }
}
