// Stand-in for the cloud CRM/OCC service, written for this program's tests and tries.
// OCC sales (online and offline uploads) against the members, cards and accounts of the data
// folder, scan payments, image uploads and nutrition.
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CloudServer
{
    public sealed partial class Server
    {
        /// <summary>
        /// DataStore.Array creates each of these received/ files empty on first use. The
        /// data-folder tables are only read here, apart from the account balances that Deduct
        /// rewrites.
        /// </summary>
        private const string CardsFile = "received/tf_consume_card_record.json";
        private const string OrdersFile = "received/tf_consume_order_record.json";
        private const string DetailsFile = "received/tf_consume_details_record.json";
        private const string AccountLogFile = "received/account_log.json";

        #region members and accounts

        /// <summary>
        /// Matches the MI_ID text exactly and case-sensitively. An empty id or a missing
        /// tf_memberinfo file gives null, so each caller throws its own refusal.
        /// </summary>
        private JObject Member(string miId) =>
            J.Empty(miId) ? null : store.Table("tf_memberinfo")?.FirstOrDefault(x => J.S(x, "MI_ID") == miId);

        /// <summary>
        /// The member of a sale: by MI_ID; else by the card number (IC_ID or TEMPORARY3) through
        /// tf_cardinfo; else by that number as MI_NO (a face machine sends the person number).
        /// With strict checks, the card must be the member's and usable (IC_STATUS 0).
        /// </summary>
        private JObject FindPayer(string miId, string cardNo, bool strict)
        {
            // The card row is looked up in every case, because the strict checks below need it
            // even when the member was found by MI_ID.
            JObject card = J.Empty(cardNo) ? null : store.Table("tf_cardinfo")?.FirstOrDefault(x => J.S(x, "IC_ID") == cardNo);
            JObject member;
            // MI_ID wins over the card. For example, MI_ID "7" sent with a card of member "9"
            // finds member 7, and only the strict check then refuses it with 2006.
            if (!J.Empty(miId))
                member = Member(miId) ?? throw new Refusal("2001", "会员不存在");
            else if (card != null)
                member = Member(J.S(card, "MI_ID")) ?? throw new Refusal("2001", "会员不存在");
            else if (!J.Empty(cardNo))
                member = store.Table("tf_memberinfo")?.FirstOrDefault(x => J.S(x, "MI_NO") == cardNo)
                         ?? throw new Refusal("2001", "未识别卡");
            else
                throw new Refusal("2001", "缺少会员或卡号");
            // Offline uploads pass strict false: a lost, closed or foreign card and a stopped
            // member are still accepted as payer.
            if (!strict) return member;
            // A payer found by MI_NO, or by MI_ID with no card row, skips the card checks; only
            // the member status below applies.
            if (card != null)
            {
                if (J.S(card, "MI_ID") != J.S(member, "MI_ID")) throw new Refusal("2006", "卡与会员不符");
                // IC_STATUS must be exactly "0". An empty or missing status falls to the default
                // and is refused as 2007, unlike MI_STATUS below, where an empty value counts as
                // usable.
                switch (J.S(card, "IC_STATUS"))
                {
                    case "0": break;
                    case "1": throw new Refusal("2002", "挂失卡");
                    case "2": throw new Refusal("2003", "注销卡");
                    default: throw new Refusal("2007", "异常卡");
                }
            }
            var ms = J.S(member, "MI_STATUS");
            if (!J.Empty(ms) && ms != "0") throw new Refusal("2008", "会员已停用");
            return member;
        }

        /// <summary>The member's accounts, subsidy (ACCOUNT_TYPE 2) first, then the others (cash, 1).</summary>
        private List<JObject> Accounts(string miId) =>
            (store.Table("tf_member_account_record") ?? new List<JObject>())
                .Where(x => J.S(x, "MI_ID") == miId)
                .OrderBy(x => J.S(x, "ACCOUNT_TYPE") == "2" ? 0 : 1).ToList();

        /// <summary>
        /// Empty or "0" passes, "1" is refused as frozen (2005), and any other value as closed
        /// (2010). The first bad account in subsidy-first order decides the code.
        /// </summary>
        private static void CheckAccounts(List<JObject> accounts)
        {
            if (accounts.Count == 0) throw new Refusal("2009", "账户不存在");
            foreach (var a in accounts)
            {
                var st = J.S(a, "ACCOUNT_STATUS");
                if (J.Empty(st) || st == "0") continue;
                throw st == "1" ? new Refusal("2005", "账户被冻结") : new Refusal("2010", "账户被注销");
            }
        }

        /// <summary>
        /// A BALANCE that is not a number counts as 0, and negative balances left by offline sales
        /// lower the total.
        /// </summary>
        private static decimal Balance(List<JObject> accounts) => accounts.Sum(a => J.Number(J.S(a, "BALANCE")));

        /// <summary>
        /// Takes the money from the accounts in order (subsidy, then cash); what is left (an offline
        /// sale above the balance) goes on the last account, below zero. Bumps each changed row's
        /// UPDATETIME so the next sync brings it, logs, and writes the table. Fills the card
        /// record's split columns.
        /// </summary>
        private void Deduct(List<JObject> accounts, decimal money, JObject card, string corId)
        {
            // The total is read before the loop changes the rows; it ends up as CCR_BEFOREAMOUNT.
            var before = Balance(accounts);
            // One stamp is shared by every row this sale changes.
            var stamp = NextUpdateTime(store.Table("tf_member_account_record"));
            decimal left = money;
            // The loop stops as soon as nothing is left, so later accounts stay untouched.
            for (int i = 0; i < accounts.Count && left > 0; i++)
            {
                var a = accounts[i];
                var bal = J.Number(J.S(a, "BALANCE"));
                // An account that is not last gives at most its balance, and never less than zero;
                // the last one takes the whole rest. Example: 12.00 against subsidy 5.00 and cash
                // 3.00 takes 5.00 (7.00 left), then cash takes 7.00 and ends at -4.00. A negative
                // subsidy gives 0 and is skipped below.
                var take = i == accounts.Count - 1 ? left : Math.Min(left, Math.Max(0, bal));
                if (take <= 0) continue;
                left -= take;
                // Table returns a list holding the cached row objects, so these writes change the
                // cached table that SaveTable writes out below.
                a["BALANCE"] = J.Money(bal - take);
                a["UPDATETIME"] = stamp;
                var sub = J.S(a, "ACCOUNT_TYPE") == "2";
                // The amount is added to what the card row already holds in that column, so
                // several accounts of one type add up. The id and before-balance written are those
                // of the last such account.
                card[sub ? "SUBSIDY_MONEY" : "CASH_MONEY"] = J.Money(J.Number(J.S(card, sub ? "SUBSIDY_MONEY" : "CASH_MONEY")) + take);
                card[sub ? "SUBSIDY_ACCOUNT_ID" : "CASH_ACCOUNT_ID"] = J.S(a, "ACCOUNT_ID");
                card[sub ? "SUBSIDY_BEFOREAMOUNT" : "CASH_BEFOREAMOUNT"] = J.Money(bal);
                // One log row is written per changed account: CHANGE is the negative amount taken,
                // and BALANCE is the new balance.
                store.Array(AccountLogFile).Add(new JObject
                {
                    ["TIME"] = J.Now(),
                    ["ACCOUNT_ID"] = J.S(a, "ACCOUNT_ID"),
                    ["MI_ID"] = J.S(a, "MI_ID"),
                    ["COR_ID"] = corId,
                    ["CHANGE"] = J.Money(-take),
                    ["BALANCE"] = J.S(a, "BALANCE"),
                });
            }
            card["CCR_BEFOREAMOUNT"] = J.Money(before);
            store.SaveTable("tf_member_account_record");
            store.Save(AccountLogFile);
        }

        #endregion

        #region consume

        /// <summary>
        /// Finds the first kept order with this COR_ID. Because it reads the same cached array that
        /// ConsumeInline adds to, it also sees orders added earlier in the same upload.
        /// </summary>
        private JObject KeptOrder(string corId) =>
            store.Array(OrdersFile).OfType<JObject>().FirstOrDefault(x => J.S(x, "COR_ID") == corId);

        private JObject KeptCardOf(string corId) =>
            store.Array(CardsFile).OfType<JObject>().FirstOrDefault(x => J.S(x, "COR_ID") == corId);

        /// <summary>The answer to a paid online sale: data.member, plus the records echoed as kept.</summary>
        private JObject PaidAnswer(JObject member, decimal paid, JObject card, JObject order)
        {
            // BALANCE is read again from the accounts. After Deduct it is what is left; on a
            // repeated COR_ID it is the current balance, not the one right after the first charge.
            var o = Ok(new JObject
            {
                ["member"] = new JObject
                {
                    ["MI_ID"] = J.S(member, "MI_ID"),
                    ["MI_NO"] = J.S(member, "MI_NO"),
                    ["MI_NAME"] = J.S(member, "MI_NAME"),
                    ["BALANCE"] = J.Money(Balance(Accounts(J.S(member, "MI_ID")))),
                    ["realFee"] = (double)paid,
                },
            }, "支付成功");
            // The kept card and order rows go at the top level, next to what Ok builds.
            o["CardJson"] = card;
            o["OrderJson"] = order;
            return o;
        }

        /// <summary>
        /// /k-occ/consume/online: data={tf_consume_card_record, tf_consume_order_record,
        /// tf_consume_details_record[]}. Finds the member, checks card, accounts and balance,
        /// deducts CCR_MONEY and keeps the sale. A COR_ID already kept is answered again without a
        /// second charge.
        /// </summary>
        private JObject ConsumeOnline(Req r)
        {
            // Keys inside data are found without regard to case. The details array is optional and
            // defaults to empty.
            var d = DataObject(r.Body);
            var card = d.GetValue("tf_consume_card_record", StringComparison.OrdinalIgnoreCase) as JObject
                       ?? throw new Refusal("4001", "缺少卡消费记录");
            var order = d.GetValue("tf_consume_order_record", StringComparison.OrdinalIgnoreCase) as JObject
                        ?? throw new Refusal("4001", "缺少订单记录");
            var details = d.GetValue("tf_consume_details_record", StringComparison.OrdinalIgnoreCase) as JArray ?? new JArray();
            // The order's COR_ID wins over the card's. It ties the card, order and details
            // together and is the key that stops a second charge.
            var corId = J.S(order, "COR_ID") ?? J.S(card, "COR_ID");
            if (J.Empty(corId)) throw new Refusal("4001", "缺少订单号");

            // A repeat is answered from the kept card, using its member and CCR_MONEY, with no
            // checks. If no card row was kept or its member is gone, J.S and Member give null and
            // the request is refused as a duplicate order.
            var keptOrder = KeptOrder(corId);
            if (keptOrder != null)
            {
                var keptCard = KeptCardOf(corId);
                var m = Member(J.S(keptCard, "MI_ID")) ?? throw new Refusal("4002", "订单号重复");
                return PaidAnswer(m, J.Number(J.S(keptCard, "CCR_MONEY")), keptCard, keptOrder);
            }

            // IC_ID wins and TEMPORARY3 is the fallback; FindPayer may also match that number as
            // an MI_NO.
            var cardNo = !J.Empty(J.S(card, "IC_ID")) ? J.S(card, "IC_ID") : J.S(card, "TEMPORARY3");
            // Every refusal from the checks and the charge is logged to consume_refused.json and
            // thrown again. An amount of 0 passes, charges nothing, and the sale is still kept.
            try
            {
                if (!J.TryNumber(J.S(card, "CCR_MONEY"), out var money) || money < 0)
                    throw new Refusal("4003", "消费金额无效");
                var member = FindPayer(J.S(card, "MI_ID"), cardNo, true);
                var miId = J.S(member, "MI_ID");
                var accounts = Accounts(miId);
                CheckAccounts(accounts);
                var balance = Balance(accounts);
                // The sum of all accounts must cover the amount. With that, the greedy split in
                // Deduct never takes an account below zero: if the last account is negative, the
                // others alone cover it. Example: subsidy 5.00 plus cash 3.00 allows up to 8.00.
                if (balance < money) throw new Refusal("2004", "余额不足，当前余额：" + J.Money(balance));

                // The kept card is a text-only copy of what was sent, overwritten with the
                // server's values: the resolved payer, the money in 0.00 form and status 1.
                var kc = J.AsStrings(card);
                kc["MI_ID"] = miId;
                // IC_ID is set only when tf_cardinfo knows the number, so a TEMPORARY3 that
                // matched as an MI_NO is not written as a card.
                if (!J.Empty(cardNo) && store.Table("tf_cardinfo")?.Any(x => J.S(x, "IC_ID") == cardNo) == true) kc["IC_ID"] = cardNo;
                kc["CCR_MONEY"] = J.Money(money);
                kc["CCR_STATUS"] = "1";
                kc["ISM_STATUS"] = "1";
                // Deduct saves the balances itself, before the card, order and details are kept.
                Deduct(accounts, money, kc, corId);
                kc["SOURCE"] = "online";
                kc["RECEIVED_TIME"] = J.Now();
                var ko = J.AsStrings(order);
                ko["MI_ID"] = miId;
                ko["IS_MEMBER"] = "1";
                ko["ISM_STATUS"] = "1";
                ko["SOURCE"] = "online";
                ko["RECEIVED_TIME"] = J.Now();
                Keep(CardsFile, kc);
                Keep(OrdersFile, ko);
                // Details are not checked for duplicate CDR_ID here. Each one is copied with
                // ISM_STATUS 1 into the cached array, with one save after the loop.
                foreach (var x in details.OfType<JObject>())
                {
                    var kd = J.AsStrings(x);
                    kd["ISM_STATUS"] = "1";
                    store.Array(DetailsFile).Add(kd);
                }
                store.Save(DetailsFile);
                return PaidAnswer(member, money, kc, ko);
            }
            catch (Refusal f)
            {
                // The log records the values as sent (the card's MI_ID and the CCR_MONEY text),
                // not the resolved payer.
                Keep("received/consume_refused.json", new JObject
                {
                    ["TIME"] = J.Now(),
                    ["COR_ID"] = corId,
                    ["CCR_ID"] = J.S(card, "CCR_ID"),
                    ["MI_ID"] = J.S(card, "MI_ID"),
                    ["CARD_NO"] = cardNo,
                    ["CCR_MONEY"] = J.S(card, "CCR_MONEY"),
                    ["code"] = f.Code,
                    ["msg"] = f.Message,
                });
                throw;
            }
        }

        /// <summary>
        /// /k-occ/consume/inline: data={card:[…], details:[…], order:[…]}, sales booked offline.
        /// Keeps what it has not kept yet (by CCR_ID, COR_ID, CDR_ID) and charges the members of
        /// the paid member sales (CCR_STATUS 1, CCR_PAY_TYPE 1 card or 6 face machine); the sale has
        /// already happened, so the balance may go below zero.
        /// </summary>
        private JObject ConsumeInline(Req r)
        {
            var d = DataObject(r.Body);
            // A missing part or one that is not an array counts as empty, so any of the three may
            // be left out.
            JArray Arr(string name) => d.GetValue(name, StringComparison.OrdinalIgnoreCase) as JArray ?? new JArray();
            var cards = store.Array(CardsFile);
            var orders = store.Array(OrdersFile);
            var details = store.Array(DetailsFile);
            // dup also counts items dropped for having no id.
            int newOrders = 0, newCards = 0, newDetails = 0, charged = 0, dup = 0;
            var unresolved = new JArray();

            // Orders are taken first, so the KeptOrder lookup in the card loop can find an order
            // sent in the same upload and mark it as a member order.
            foreach (var o in Arr("order").OfType<JObject>())
            {
                var id = J.S(o, "COR_ID");
                // Each new order goes into the cached array that KeptOrder reads, so a COR_ID
                // repeated within one upload is caught as well.
                if (J.Empty(id) || KeptOrder(id) != null) { dup++; continue; }
                var ko = J.AsStrings(o);
                ko["SOURCE"] = "inline";
                ko["RECEIVED_TIME"] = J.Now();
                orders.Add(ko);
                newOrders++;
            }
            foreach (var c in Arr("card").OfType<JObject>())
            {
                var id = J.S(c, "CCR_ID");
                // Cards are matched by CCR_ID against the cached array, which also holds cards
                // added earlier in this loop.
                if (J.Empty(id) || cards.OfType<JObject>().Any(x => J.S(x, "CCR_ID") == id)) { dup++; continue; }
                var kc = J.AsStrings(c);
                var pay = J.S(c, "CCR_PAY_TYPE");
                // A card is charged only when CCR_STATUS is "1", CCR_PAY_TYPE is "1" or "6", and
                // the amount is above zero. A card with pay type "2", or one of 0.00, is kept
                // without a charge.
                if (J.S(c, "CCR_STATUS") == "1" && (pay == "1" || pay == "6") && J.TryNumber(J.S(c, "CCR_MONEY"), out var money) && money > 0)
                {
                    var cardNo = !J.Empty(J.S(c, "IC_ID")) ? J.S(c, "IC_ID") : J.S(c, "TEMPORARY3");
                    try
                    {
                        // With strict false, FindPayer refuses only when no member can be found.
                        var member = FindPayer(J.S(c, "MI_ID"), cardNo, false);
                        var miId = J.S(member, "MI_ID");
                        var accounts = Accounts(miId);
                        // Only a missing account is refused. Frozen or closed accounts are
                        // charged, and there is no balance check, so Deduct puts any shortfall on
                        // the last account below zero.
                        if (accounts.Count == 0) throw new Refusal("2009", "账户不存在");
                        kc["MI_ID"] = miId;
                        Deduct(accounts, money, kc, J.S(c, "COR_ID"));
                        // The card's order, whether kept now or before, is marked as a member
                        // order.
                        var ko = KeptOrder(J.S(c, "COR_ID"));
                        if (ko != null) { ko["MI_ID"] = miId; ko["IS_MEMBER"] = "1"; }
                        charged++;
                    }
                    catch (Refusal f)
                    {
                        // A refused charge still keeps the card row, with the reason in
                        // CHARGE_ERROR, and lists it under unresolved; the upload as a whole still
                        // succeeds. Both refusals come before Deduct, so no balance has changed.
                        kc["CHARGE_ERROR"] = f.Message;
                        unresolved.Add(new JObject { ["CCR_ID"] = id, ["msg"] = f.Message });
                    }
                }
                kc["SOURCE"] = "inline";
                kc["RECEIVED_TIME"] = J.Now();
                cards.Add(kc);
                newCards++;
            }
            foreach (var x in Arr("details").OfType<JObject>())
            {
                var id = J.S(x, "CDR_ID");
                if (J.Empty(id) || details.OfType<JObject>().Any(k => J.S(k, "CDR_ID") == id)) { dup++; continue; }
                details.Add(J.AsStrings(x));
                newDetails++;
            }
            // All three files are written at the end, even when nothing new came.
            store.Save(OrdersFile);
            store.Save(CardsFile);
            store.Save(DetailsFile);
            return Ok(new JObject
            {
                ["orders"] = newOrders,
                ["cards"] = newCards,
                ["details"] = newDetails,
                ["charged"] = charged,
                ["duplicates"] = dup,
                ["unresolved"] = unresolved,
            });
        }

        #endregion

        #region scan payments

        /// <summary>
        /// Keeps a charge by payment code. The code must be 10–32 digits and the amount positive;
        /// an order number paid before is answered again when the code is the same, refused otherwise.
        /// </summary>
        private JObject ScanCharge(string kind, string corId, string authCode, string money, JObject sent)
        {
            if (J.Empty(corId)) throw new Refusal("4001", "缺少订单号");
            // The length is checked before the digits. For example, a 9-digit code, a 33-digit
            // code, or one with a space gives 3001.
            if (J.Empty(authCode) || authCode.Length < 10 || authCode.Length > 32 || !authCode.All(char.IsDigit))
                throw new Refusal("3001", "付款码无效");
            // The amount must parse and be above zero. J.TryNumber reads "12,5" as 12.5.
            if (!J.TryNumber(money, out var amount) || amount <= 0) throw new Refusal("3002", "支付金额无效");
            var pays = store.Array("received/scan_pay.json");
            // The order number is matched across both kinds of scan, device and pay.
            var old = pays.OfType<JObject>().FirstOrDefault(x => J.S(x, "corId") == corId);
            if (old != null)
            {
                // A retry with the same code gets a copy of the first row, with its first amount
                // and request, even if the money sent now differs.
                if (J.S(old, "authCode") == authCode) return Ok(old.DeepClone(), "支付成功");
                throw new Refusal("3003", "订单号重复");
            }
            var row = new JObject
            {
                ["TIME"] = J.Now(),
                ["kind"] = kind,
                ["corId"] = corId,
                ["authCode"] = authCode,
                ["money"] = J.Money(amount),
                ["request"] = sent,
            };
            // The row keeps the whole request object under "request".
            Keep("received/scan_pay.json", row);
            // A copy goes out, so the answer is a separate object from the row in the cached
            // array.
            return Ok(row.DeepClone(), "支付成功");
        }

        /// <summary>/k-occ/device/reverse/scan: data=ScanNewDto {clientCode, storeCode, machineNo, authCode, corId, money, commodityDetils}.</summary>
        private JObject DeviceScan(Req r)
        {
            var d = DataObject(r.Body);
            // The whole data object is kept as the request.
            return ScanCharge("device", J.S(d, "corId"), J.S(d, "authCode"), J.S(d, "money"), d);
        }

        /// <summary>/k-occ/pay/reverse/scan?data=ScanDto {clientCode, storeCode, authCode, requestNum, transamt} (the JSON in the query).</summary>
        private JObject PayScan(Req r)
        {
            // When r.Q gives a data value, it is parsed in place of the body. Anything that is not
            // a JSON object is refused with 4000.
            var d = (r.Q("data") != null ? ParseData(r.Q("data")) : ParseData(r.Body)) as JObject
                    ?? throw new Refusal("4000", "请求数据为空或不是JSON对象");
            return ScanCharge("pay", J.S(d, "requestNum"), J.S(d, "authCode"), J.S(d, "transamt"), d);
        }

        #endregion

        #region uploads

        /// <summary>Image bytes from base64 text, with or without a "data:image/…;base64," head.</summary>
        private static byte[] ImageBytes(string text)
        {
            if (J.Empty(text)) throw new Refusal("4004", "图片为空");
            // The head is cut only when the text starts with "data:", and everything up to the
            // first comma goes. For example, "data:image/png;base64,AAAA" leaves "AAAA".
            int comma = text.StartsWith("data:", StringComparison.OrdinalIgnoreCase) ? text.IndexOf(',') : -1;
            // Spaces are turned back into '+', the base64 character that form and URL encoding
            // turn into a space.
            var b64 = (comma >= 0 ? text.Substring(comma + 1) : text).Trim().Replace(' ', '+');
            try
            {
                var bytes = Convert.FromBase64String(b64);
                // Text that decodes to no bytes is refused the same way as invalid base64.
                if (bytes.Length == 0) throw new FormatException();
                return bytes;
            }
            catch (FormatException) { throw new Refusal("4004", "图片不是有效的base64"); }
        }

        /// <summary>
        /// Checks the well-known leading bytes of JPEG, PNG and BMP files; anything else is saved
        /// as .bin.
        /// </summary>
        private static string Ext(byte[] b)
        {
            if (b.Length > 3 && b[0] == 0xFF && b[1] == 0xD8) return ".jpg";
            if (b.Length > 8 && b[0] == 0x89 && b[1] == 'P' && b[2] == 'N' && b[3] == 'G') return ".png";
            if (b.Length > 2 && b[0] == 'B' && b[1] == 'M') return ".bmp";
            return ".bin";
        }

        /// <summary>
        /// Every character other than a letter, digit, '_' or '-' becomes '_', including dots and
        /// path separators, so the name stays a single file in its folder. Null gives an empty
        /// name.
        /// </summary>
        private static string SafeName(string s) =>
            new string((s ?? "").Select(c => char.IsLetterOrDigit(c) || c == '_' || c == '-' ? c : '_').ToArray());

        /// <summary>/k-occ/dish/identification/upload/photo: data={orderId, photoType, baseImg}; the image is decoded to received/photos/.</summary>
        private JObject UploadPhoto(Req r)
        {
            var d = DataObject(r.Body);
            var orderId = J.S(d, "orderId");
            if (J.Empty(orderId)) throw new Refusal("4001", "缺少订单号");
            var bytes = ImageBytes(J.S(d, "baseImg"));
            var list = store.Array("received/photos.json");
            // The number is the row count of photos.json plus one. For example, order A1 with
            // photo type 2 as the fourth kept photo gives A1_2_4.jpg, so a repeated order and type
            // still get a new name.
            var name = SafeName(orderId) + "_" + SafeName(J.S(d, "photoType")) + "_" + (list.Count + 1) + Ext(bytes);
            // The file is written before its row is kept.
            var rel = store.SaveBytes("photos", name, bytes);
            var row = new JObject
            {
                ["TIME"] = J.Now(),
                ["orderId"] = orderId,
                ["photoType"] = J.S(d, "photoType"),
                ["file"] = rel,
                ["bytes"] = bytes.Length.ToString(J.Inv),
            };
            Keep("received/photos.json", row);
            return Ok(row.DeepClone());
        }

        /// <summary>
        /// /k-occ/commodity/ai/img/upload/base: raw JSON {client_code, store_code, ci_id,
        /// imgs:[{sort, base64}]}; the commodity must exist; images go to received/ai_img/.
        /// </summary>
        private JObject AiImgUpload(Req r)
        {
            var d = DataObject(r.Body);
            var ciId = J.S(d, "ci_id");
            if (J.Empty(ciId)) throw new Refusal("4001", "缺少商品编号");
            // A missing tf_erp_commodity table also refuses the upload, since the comparison is
            // then not true.
            if (store.Table("tf_erp_commodity")?.Any(x => J.S(x, "CI_ID") == ciId) != true)
                throw new Refusal("4005", "商品不存在：" + ciId);
            var imgs = (d.GetValue("imgs", StringComparison.OrdinalIgnoreCase) as JArray)?.OfType<JObject>().ToList();
            if (imgs == null || imgs.Count == 0) throw new Refusal("4004", "图片为空");
            // All images are decoded before any is saved, so one bad base64 refuses the upload
            // with nothing written.
            var decoded = imgs.Select(i => new { sort = J.S(i, "sort"), bytes = ImageBytes(J.S(i, "base64")) }).ToList();
            var list = store.Array("received/ai_img.json");
            var files = new JArray();
            foreach (var i in decoded)
            {
                // list.Count grows with each row added below, so images in one upload get
                // different numbers. For example, with 5 rows kept, sorts 1 and 2 of commodity C7
                // become C7_6_1 and C7_7_2.
                var name = SafeName(ciId) + "_" + (list.Count + 1) + "_" + SafeName(i.sort) + Ext(i.bytes);
                var rel = store.SaveBytes("ai_img", name, i.bytes);
                list.Add(new JObject
                {
                    ["TIME"] = J.Now(),
                    ["client_code"] = J.S(d, "client_code"),
                    ["store_code"] = J.S(d, "store_code"),
                    ["ci_id"] = ciId,
                    ["sort"] = i.sort,
                    ["file"] = rel,
                    ["bytes"] = i.bytes.Length.ToString(J.Inv),
                });
                files.Add(rel);
            }
            // The list is saved once, after all files are written.
            store.Save("received/ai_img.json");
            return Ok(new JObject { ["ci_id"] = ciId, ["files"] = files });
        }

        #endregion

        #region nutrition

        /// <summary>
        /// Nine fields are summed; the four *GSM fields are the weights that the percentages
        /// divide.
        /// </summary>
        private static readonly string[] NutritionFields =
            { "fat", "fatGSM", "protein", "proteinGSM", "df", "dfGSM", "carbohydrate", "carbohydrateGSM", "heat" };

        /// <summary>
        /// NutritionInfo of some dishes: the per-portion values of commodity_nutrition.json times the
        /// count, summed; each *Percent is that part's share of the four weights (e.g. "23.5%").
        /// </summary>
        private JObject NutritionOf(IEnumerable<KeyValuePair<string, decimal>> dishes)
        {
            // A missing table gives all zeros.
            var table = store.Table("commodity_nutrition") ?? new List<JObject>();
            var sum = NutritionFields.ToDictionary(f => f, f => 0m);
            foreach (var dish in dishes)
            {
                // A dish with no nutrition row adds nothing; the first row for a CI_ID is used.
                var row = table.FirstOrDefault(x => J.S(x, "CI_ID") == dish.Key);
                if (row == null) continue;
                // Each field adds value times count. For example, protein 8 for a dish counted 1.5
                // adds 12.
                foreach (var f in NutritionFields) sum[f] += J.Number(J.S(row, f)) * dish.Value;
            }
            // Example: fatGSM 10 out of 40 grams in all gives "25.0%". When the four weights are
            // all zero, every percent is "0.0%".
            var grams = sum["fatGSM"] + sum["proteinGSM"] + sum["dfGSM"] + sum["carbohydrateGSM"];
            string Pct(string f) => (grams == 0 ? 0m : Math.Round(sum[f] * 100 / grams, 1)).ToString("0.0", J.Inv) + "%";
            var o = new JObject();
            // Totals are rounded to two places and sent as JSON numbers.
            foreach (var f in NutritionFields) o[f] = (double)Math.Round(sum[f], 2);
            o["fatPercent"] = Pct("fatGSM");
            o["proteinPercent"] = Pct("proteinGSM");
            o["dfPercent"] = Pct("dfGSM");
            o["carbohydratePercent"] = Pct("carbohydrateGSM");
            return o;
        }

        /// <summary>/k-occ/device/dish/details: data={"commodity":[{ciId, number}]}; answers a top-level nutritionInfo.</summary>
        private JObject DishDetails(Req r)
        {
            var d = DataObject(r.Body);
            // A missing number counts as 1, and a missing commodity list gives all zeros.
            var items = (d.GetValue("commodity", StringComparison.OrdinalIgnoreCase) as JArray)?.OfType<JObject>()
                .Select(x => new KeyValuePair<string, decimal>(J.S(x, "ciId"), J.Number(J.S(x, "number"), 1))).ToList()
                ?? new List<KeyValuePair<string, decimal>>();
            // nutritionInfo goes at the top level, next to what Ok(null) builds.
            var o = Ok(null);
            o["nutritionInfo"] = NutritionOf(items);
            return o;
        }

        /// <summary>The meal periods by start time, and the one covering the given time.</summary>
        private List<JObject> MealPeriods() =>
            (store.Table("tf_mealtimes") ?? new List<JObject>())
                .OrderBy(x => J.TryTime(J.S(x, "STARTTIME"), out var t) ? t.TimeOfDay : TimeSpan.Zero).ToList();

        /// <summary>
        /// Only the time of day counts: the start is inclusive and the end exclusive. For example,
        /// 11:00–13:00 covers 11:00 but not 13:00. A period whose end is not after its start, or
        /// whose times do not parse, never covers.
        /// </summary>
        private static bool Covers(JObject period, DateTime at) =>
            J.TryTime(J.S(period, "STARTTIME"), out var s) && J.TryTime(J.S(period, "ENDTIME"), out var e)
            && s.TimeOfDay <= at.TimeOfDay && e.TimeOfDay > at.TimeOfDay;

        /// <summary>
        /// The dishes a member has eaten today, from the kept paid sales: (MT_ID, CI_ID, count).
        /// </summary>
        private List<Tuple<string, string, decimal>> EatenToday(string miId)
        {
            var today = DateTime.Today;
            // These are the member's paid card rows dated today by CREATETIME, or by RECEIVED_TIME
            // when CREATETIME does not parse. They are grouped by COR_ID, a null COR_ID becomes
            // "", and each order maps to the MT_ID of its first row.
            var cards = store.Array(CardsFile).OfType<JObject>()
                .Where(c => J.S(c, "MI_ID") == miId && J.S(c, "CCR_STATUS") == "1"
                            && (J.TryTime(J.S(c, "CREATETIME"), out var t) || J.TryTime(J.S(c, "RECEIVED_TIME"), out t))
                            && t.Date == today)
                .GroupBy(c => J.S(c, "COR_ID")).ToDictionary(g => g.Key ?? "", g => J.S(g.First(), "MT_ID"));
            // A detail with no COR_ID is looked up as "\0", so it cannot match the "" key. CDR_NO
            // is used as the dish's CI_ID, and a missing CDR_NUMBER counts as 1.
            return store.Array(DetailsFile).OfType<JObject>()
                .Where(x => cards.ContainsKey(J.S(x, "COR_ID") ?? "\0"))
                .Select(x => Tuple.Create(cards[J.S(x, "COR_ID")], J.S(x, "CDR_NO"), J.Number(J.S(x, "CDR_NUMBER"), 1)))
                .ToList();
        }

        /// <summary>
        /// /k-occ/device/dish/nutrition/details, both ways: (a) data={miId, clientCode, storeCode,
        /// machineNo, commodityInfo:[{ciId, ciNumber}]} and (b) data={miid, clientCode, storeCode}.
        /// Answers data = IngestionInfoData (today's intake of the member plus the dishes sent,
        /// targets from member_diet.json, forbidFood from member_forbid_food.json) and a top-level
        /// nutritionInfo of that same intake.
        /// </summary>
        private JObject NutritionDetails(Req r)
        {
            var d = DataObject(r.Body);
            // J.S ignores case, so the "miid" of form (b) is found as well.
            var miId = J.S(d, "miId");
            var tray = (d.GetValue("commodityInfo", StringComparison.OrdinalIgnoreCase) as JArray)?.OfType<JObject>()
                .Select(x => new KeyValuePair<string, decimal>(J.S(x, "ciId"), J.Number(J.S(x, "ciNumber"), 1))).ToList()
                ?? new List<KeyValuePair<string, decimal>>();
            var member = Member(miId);
            if (member == null)
            {
                // An empty or unknown member still gets a full answer carrying the failure code.
                // Ingestion has the tray only, with default targets, and nutritionInfo is all
                // zeros.
                var f = Fail("2001", J.Empty(miId) ? "会员编号为空" : "会员不存在");
                f["data"] = Ingestion(null, new List<Tuple<string, string, decimal>>(), tray);
                f["nutritionInfo"] = NutritionOf(Enumerable.Empty<KeyValuePair<string, decimal>>());
                return f;
            }
            var eaten = EatenToday(miId);
            var o = Ok(Ingestion(miId, eaten, tray));
            // Today's dishes and the tray are summed here, the same intake as activeIngestion in
            // data.
            o["nutritionInfo"] = NutritionOf(eaten.Select(e => new KeyValuePair<string, decimal>(e.Item2, e.Item3)).Concat(tray));
            return o;
        }

        private JObject Ingestion(string miId, List<Tuple<string, string, decimal>> eaten, List<KeyValuePair<string, decimal>> tray)
        {
            var diet = miId == null ? null : store.Table("member_diet")?.FirstOrDefault(x => J.S(x, "MI_ID") == miId);
            // J.S on a null row gives null, so without a member_diet row the day's target is 2000
            // and the deviation rate 0.1.
            var daily = J.Number(J.S(diet, "RECOMMEND_KCAL"), 2000);
            var rate = J.Number(J.S(diet, "DEVIATION_RATE"), 0.1m);
            // Heat goes through the double that NutritionOf rounds to two places, so each sum is
            // already rounded.
            decimal Heat(IEnumerable<KeyValuePair<string, decimal>> dishes) => (decimal)(double)NutritionOf(dishes)["heat"];
            var trayHeat = Heat(tray);
            var periods = MealPeriods();
            // The current period is the one covering the time now; it is none when no period
            // covers now.
            var current = periods.FirstOrDefault(p => Covers(p, DateTime.Now));
            // Three periods split the target 30/40/30; any other count splits it evenly. For
            // example, 2000 kcal over three periods gives lunch 800, with a deviation of 80 at
            // rate 0.1, while four periods get 500 each.
            decimal[] shares = periods.Count == 3 ? new[] { 0.3m, 0.4m, 0.3m } : periods.Select(_ => periods.Count == 0 ? 0m : 1m / periods.Count).ToArray();

            // A period's intake is the heat of today's dishes with its MT_ID, plus the tray when
            // it is the current period.
            decimal PeriodHeat(JObject p) =>
                Heat(eaten.Where(e => e.Item1 == J.S(p, "MT_ID")).Select(e => new KeyValuePair<string, decimal>(e.Item2, e.Item3)))
                + (p == current ? trayHeat : 0);
            double R(decimal v) => (double)Math.Round(v, 2);

            var o = new JObject
            {
                ["activeIngestion"] = R(Heat(eaten.Select(e => new KeyValuePair<string, decimal>(e.Item2, e.Item3))) + trayHeat),
                ["recommendIngestion"] = R(daily),
            };
            string[] names = { "breakfast", "lunch", "dinner" };
            for (int i = 0; i < names.Length; i++)
            {
                // Periods are named in start-time order, first to breakfast, second to lunch and
                // third to dinner. A missing one reports zeros, and any period beyond the third
                // gets no named fields.
                var p = i < periods.Count ? periods[i] : null;
                var rec = p == null ? 0 : daily * shares[i];
                o[names[i] + "ActiveIngestion"] = R(p == null ? 0 : PeriodHeat(p));
                o[names[i] + "RecommendIngestion"] = R(rec);
                o[names[i] + "EnergyDeviationValue"] = R(rec * rate);
            }
            // With no current period, the tray alone is the current intake and the current target
            // is 0.
            var ci = current == null ? -1 : periods.IndexOf(current);
            var curRec = ci < 0 ? 0 : daily * shares[ci];
            o["currentMtName"] = J.S(current, "MT_NAME") ?? "";
            o["currentActiveIngestion"] = R(current == null ? trayHeat : PeriodHeat(current));
            o["currentRecommendIngestion"] = R(curRec);
            o["currentEnergyDeviationValue"] = R(curRec * rate);
            o["totalEnergyDeviationValue"] = R(daily * rate);
            // Rows are the member_forbid_food rows with the member's MI_ID; with no member the
            // list is empty.
            o["forbidFood"] = new JArray((miId == null ? new List<JObject>() : store.Table("member_forbid_food") ?? new List<JObject>())
                .Where(x => J.S(x, "MI_ID") == miId)
                .Select(x => new JObject { ["NUTRITION_ID"] = J.S(x, "NUTRITION_ID") }));
            return o;
        }

        #endregion
    }
}
