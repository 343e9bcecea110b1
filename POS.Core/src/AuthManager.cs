/*
 * Decides whether this device may run by fetching its licence config online through CrmManager,
 * falling back to an encrypted local file when that request fails, and grading the result. Bind
 * and Checked both call CheckedOnline and store any config they get in the shared
 * DataCache.ConfigCould. ConfigVerify then reads that cache to pick the AuthState and message, and
 * it persists usable configs through DataManager.SaveConfig. Both entry points catch every
 * exception and report it as Error with the exception text.
 */
using POS.Common;
using POS.Common.Extensions;
using POS.Common.Security;
using POS.Common.Security.Cryptography;
using POS.Common.Write;
using POS.Data;
using POS.Data.Cache;
using POS.Data.Entity;
using POS.Data.Exceptions;
using System;

namespace POS.Core
{
    public class AuthManager
    {
        /// <summary>
        /// 绑定设备
        /// </summary>
        /// <param name="dto"></param>
        /// <param name="Msg"></param>
        /// <returns></returns>
        public static AuthState Bind(ConfigDto dto, out string Msg)
        {
            Msg = null;
            AuthState authState = AuthState.ToAuth;
            try
            {
                // CheckedOnline returns true both for a fetched config and for a business
                // rejection (ResultMsgException), and only the rejection leaves config null.
                if (CheckedOnline(dto, ref Msg, out var config))
                {
                    // A null config here means the server rejected the device; Msg already holds
                    // its message, so the result becomes Error with that text.
                    if (config != null)
                    {
                        //绑定成功，写入本地
                        DataCache.ConfigCould = config;
                        ConfigVerify(ref authState, ref Msg);
                    }
                    else
                    {
                        //本地再次获取，前面已赋值
                        authState = AuthState.Error;
                    }
                }
                else
                {
                    // Only exceptions other than ResultMsgException land here; Bind does not fall
                    // back to the local file, so the state stays ToAuth.
                    Msg = "授权失败，请重试";
                }
            }
            catch (Exception ex)
            {
                Msg = ex.Message;
                authState = AuthState.Error;
            }
            return authState;
        }

        /// <summary>
        /// 设备检测
        /// </summary>
        /// <param name="Msg"></param>
        /// <returns></returns>
        public static AuthState Checked(string mac, out string Msg)
        {
            Msg = null;
            AuthState authState = AuthState.ToAuth;

            try
            {
                if (CheckedOnline(new ConfigDto() { mac = mac }, ref Msg, out var config))
                {
                    //主动覆盖
                    if (config != null)
                    {
                        DataCache.ConfigCould = config;
                    }
                    else
                    {
                        // A rejected device returns ToAuth with the server's message, leaving
                        // whatever config was cached before untouched and skipping verification.
                        return authState;
                    }
                }
                else
                {
                    //无法获取 -> 加载本地授权码
                    DataCache.ConfigCould = CheckedOffline();
                }

                // After an online failure the cache holds the local file's config or null, and a
                // null config verifies as ToAuth.
                ConfigVerify(ref authState, ref Msg);
            }
            catch (Exception ex)
            {
                Msg = ex.Message;
                authState = AuthState.Error;
            }

            return authState;
        }

        /// <summary>
        /// 本地检测
        /// </summary>
        /// <returns></returns>
        private static ConfigCould CheckedOffline()
        {
            if (ReadLocalDat(out var could))
            {
                return could;
            }
            return null;
        }

        /// <summary>
        /// 在线检测
        /// </summary>
        /// <param name="dto"></param>
        /// <param name="Msg"></param>
        private static bool CheckedOnline(ConfigDto dto, ref string Msg, out ConfigCould outConfig)
        {
            // Returns true when the server answered, even with a rejection, and false only when
            // the call itself threw, which lets Checked tell a rejection from an unreachable
            // service.
            outConfig = null;
            try
            {
                var config = CrmManager.GetConfig(dto);


                logger.Debug("在线授权结果：" + config.ToJson());

                outConfig = config;
                return true;
            }
            catch (ResultMsgException ex)
            {
                //设备不存在.... 请求业务异常，主动清空
                logger.Debug(ex.Message);
                Msg = ex.Message;
                return true;
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Err：GetConfig");
                Msg = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 加载本地授权文件
        /// </summary>
        /// <param name="could">授权信息</param>
        /// <returns>是否成功</returns>
        private static bool ReadLocalDat(out ConfigCould could)
        {
            could = null;

            if (System.IO.File.Exists(AppCache.DatPath))
            {
                var enData = System.IO.File.ReadAllText(AppCache.DatPath);
                var data = Des.Decrypt(enData, AppCache.DesKey);
                // A decrypt result identical to the file text is treated as a failed decrypt, so
                // the file counts as no licence.
                if (data == enData) return false;
                // Malformed JSON also gives false, so callers see the same outcome as a missing
                // file.
                if (data.TryFromJson(out could))
                {
                    return true;
                }
                return false;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 授权到期提示  15天内提醒
        /// </summary>
        /// <param name="Msg">消息</param>
        /// <returns></returns>
        static void ConfigVerify(ref AuthState authState, ref string Msg)
        {
            // Checks run in this order, so a config that is both disabled and expired reports the
            // disabled message.
            if (DataCache.ConfigCould == null)
            {
                authState = AuthState.ToAuth;
            }
            else if (DataCache.ConfigCould.isCanUse == false)
            {
                Msg = "软件被禁止使用！";
                authState = AuthState.Error;
            }
            else if (DataCache.ConfigCould.vaildTime < DateTime.Now)
            {
                Msg = "该设备已超过有效期，已停止使用！";
                authState = AuthState.Error;
            }
            else if (DataCache.ConfigCould.vaildTime.AddDays(-15) < DateTime.Now)
            {
                Msg = "为保障系统正常使用，请及时激活，截止日期：" + DataCache.ConfigCould.vaildTime.ToString("yyyy年MM月dd日 HH时mm分");
                authState = AuthState.Warn;
                // Only the Warn and Normal branches persist the config; missing, disabled or
                // expired configs are not saved.
                DataManager.SaveConfig();
            }
            else
            {
                authState = AuthState.Normal;
                DataManager.SaveConfig();
            }
        }

        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
    }
}
