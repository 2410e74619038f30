/*
 * Keeps gift-card types and their region types in static in-memory lists loaded from the local
 * database, and pulls new or changed records from the mobile API into that database. The fetch
 * methods only write to the database. The lists change only when a _Cache method runs again (with
 * force, to reload) or when GiftCardType_CacheUpdate swaps in one record. Query settings take a
 * separate path: GiftCardTypeQuery_Get reads the database, refetches records older than 48 hours
 * through GiftCardTypeQuery_FetchFromApi, and wraps the result in a GiftCardQuery. Each network
 * method returns false when the response's RequestSuccess is false.
 */
using giftcardbal.Model;
using lib.Http;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using velrelor.lib.mob.Controller;
using Newtonsoft.Json;

namespace giftcardbal.Controller
{
    public class GiftCardTypeController
    {
        /// <summary>
        /// 卡种地区
        /// </summary>
        public static List<RegionType> RegionTypeList { get; set; }
        /// <summary>
        /// 卡种地区缓存
        /// </summary>
        /// <returns></returns>
        public static async Task<bool> RegionType_Cache(bool force = false)
        {
            // The list is loaded once and then reused. Pass force to reread it from the database,
            // for example after RegionType_FetchFromApi has saved new rows. Both paths return
            // true.
            if (RegionTypeList == null || force)
            {
                RegionTypeList = await App.Database.RegionType_GetAll();
            }
            return true;
        }
        /// <summary>
        /// 卡种地区更新
        /// </summary>
        /// <returns></returns>
        public static async Task<bool> RegionType_FetchFromApi()
        {
            // Writes to the database only; RegionTypeList stays as it was until
            // RegionType_Cache(true) runs.
            var result = await HttpController.HttpGet(AppController.app_apiurl + "/Mobile/RegionTypeListSync");
            if (result.RequestSuccess == false)
            {
                return false;
            }
            var regionTypeList = JsonConvert.DeserializeObject<List<RegionType>>(result.Payload);

            await App.Database.RegionType_Save(regionTypeList);
            return true;
        }



        /// <summary>
        /// 使用缓存
        /// </summary>
        public static List<GiftCardType> GiftCardTypeList { get; set; }
        /// <summary>
        /// 缓存卡种
        /// </summary>
        /// <returns></returns>
        public static async Task<bool> GiftCardType_Cache(bool force = false)
        {
            // A null list means not loaded yet, and GiftCardType_Get relies on this having run
            // first.
            if (GiftCardTypeList == null || force)
            {
                GiftCardTypeList = await App.Database.GiftCardType_GetList();
            }
            return true;
        }

        public static async Task<bool> GiftCardType_CacheUpdate(int gcTypeId)
        {
            // When the cache was never loaded there is nothing to patch, and the next
            // GiftCardType_Cache reads the record from the database anyway.
            if (GiftCardTypeList != null)
            {
                var updatedTemplate = await App.Database.GiftCardType_Get(gcTypeId);
                // Removing every entry with this id before adding keeps one entry per id. The
                // refreshed record lands at the end, so list order is not kept across updates.
                GiftCardTypeList.RemoveAll(g => g.GiftCardTypeId == gcTypeId);
                GiftCardTypeList.Add(updatedTemplate);
            }
            return true;
        }

        /// <summary>
        /// 为编辑界面
        /// </summary>
        /// <param name="gcTypeId"></param>
        /// <returns></returns>
        public static GiftCardType GiftCardType_Get(int gcTypeId)
        {
            // Reads only the in-memory list, so GiftCardType_Cache must have run first; returns
            // null when no entry has this id.
            var gcType = GiftCardTypeList.FirstOrDefault(g => g.GiftCardTypeId == gcTypeId);
            return gcType;
        }


        /// <summary>
        /// 下载卡片，增量或者全量
        /// </summary>
        /// <param name="lastSyncTime"></param>
        /// <returns></returns>
        public static async Task<bool> GiftCardType_FetchFromApi(string mode, DateTime lastSyncTime)
        {
            // lastSyncTime is formatted as yyyy-MM-dd, so only the calendar day reaches the server
            // and the time of day is dropped. mode is appended as given, without URL encoding.
            var result = await HttpController.HttpGet(AppController.app_apiurl + "/Mobile/GiftCardTypeListSync?mode=" + mode + "&lastSyncTime=" + lastSyncTime.ToString("yyyy-MM-dd"));
            if (result.RequestSuccess == false)
            {
                return false;
            }
            var cardList = JsonConvert.DeserializeObject<List<GiftCardType>>(result.Payload);

           // Only the exact, case-sensitive mode "Full" passes true as the second argument; any
           // other mode passes false.
           await App.Database.GiftCardType_Add(cardList, mode == "Full");
           return true;
        }

        /// <summary>
        /// Guest手动下载卡片更新
        /// </summary>
        /// <param name="queryIdList"></param>
        /// <returns></returns>
        public static async Task<bool> GiftCardType_FetchFromApi(List<int> queryIdList)
        {
            // Distinct drops repeated ids before serialising, so the ids 3, 3, 7 are sent as the
            // JSON text [3,7] in the query string.
            var queryIds = JsonConvert.SerializeObject(queryIdList.Distinct());
            var result = await HttpController.HttpGet(AppController.app_apiurl + "/Mobile/GiftCardTypeSync?queryIdList=" + queryIds);
            if (result.RequestSuccess == false)
            {
                return false;
            }
            var newCardTypeList = JsonConvert.DeserializeObject<List<GiftCardType>>(result.Payload);
            foreach (var newCardType in newCardTypeList)
            {
                // Each record is stamped with the device's UTC time on arrival, not with a server
                // value.
                newCardType.SyncTime = DateTime.UtcNow;
                await App.Database.GiftCardType_Add(newCardType);
            }
            return true;
        }

        //本地数据设置
        public static async Task<bool> GiftCardType_GiftCardTypeSetting(List<int> queryIdList)
        {
            var queryIds = JsonConvert.SerializeObject(queryIdList.Distinct());
            var result = await HttpController.HttpGet(AppController.app_apiurl + "/Mobile/GiftCardTypeSetting?queryIdList=" + queryIds);
            if (result.RequestSuccess == false)
            {
                return false;
            }
            var setList = JsonConvert.DeserializeObject<List<GiftCardTypeSetting>>(result.Payload);
            foreach (var set in setList)
            {
                // An id of 0 or less marks that part of the setting as absent. Only parts with a
                // positive id are stamped and saved, so an entry may update the type, the query,
                // both or neither.
                if (set.GiftCardType.GiftCardTypeId > 0)
                {
                    set.GiftCardType.SyncTime = DateTime.UtcNow;
                    await App.Database.GiftCardType_Add(set.GiftCardType);
                }

                if (set.GiftCardTypeQuery.GiftCardTypeQueryId > 0)
                {
                    set.GiftCardTypeQuery.SyncTime = DateTime.UtcNow;
                    await App.Database.GiftCardTypeQuery_Save(set.GiftCardTypeQuery);
                }
            }
            return true;
        }

        /// <summary>
        /// 判断是否需要更新卡状态
        /// </summary>
        /// <param name="queryId"></param>
        /// <returns></returns>
        public static async Task<bool> GiftCardTypeQuery_NeedSync(int queryId)
        {
            var giftCardTypeQuery = await App.Database.GiftCardTypeQuery_Get(queryId);
            // A record needs a refresh when it is missing or its SyncTime is more than 24 hours
            // old. That is half the 48-hour limit at which GiftCardTypeQuery_Get refetches, so a
            // record 30 hours old reports a sync as needed but is still served from the database.
            return (giftCardTypeQuery == null || (DateTime.UtcNow - giftCardTypeQuery.SyncTime).TotalHours > 24);
        }

        public static async Task<GiftCardQuery> GiftCardTypeQuery_Get(int queryId)
        {
            var query = await App.Database.GiftCardTypeQuery_Get(queryId);
            // Missing, or older than 48 hours, triggers a fetch and a reread; a record 30 hours
            // old is used as it is.
            if (query == null || (DateTime.UtcNow - query.SyncTime).TotalHours > 48)
            {
                try
                {
                    // The return value is ignored. After an unsuccessful response the reread still
                    // yields the old record or null.
                    await GiftCardTypeQuery_FetchFromApi(new List<int>() { queryId });
                    query = await App.Database.GiftCardTypeQuery_Get(queryId);
                }
                catch (Exception ex)
                {
                    // Failures are reported with the query id and swallowed, so the caller gets
                    // whatever was read before the fetch.
                    Dictionary<string, string> messageDic = new Dictionary<string, string>();
                    messageDic.Add("GiftCardTypeQueryId", queryId.ToString());
                    ExceptionController.AzureCrash(ex, messageDic);
                }
            }
            // The wrapper is returned even when query is null, so callers must check QuerySetting,
            // as NavController does.
            GiftCardQuery giftCardQuery = new GiftCardQuery
            {
                QuerySetting = query
            };
            return giftCardQuery;
        }

        //增量或者全量
        public static async Task<bool> GiftCardTypeQuery_FetchFromApi(List<int> queryIdList)
        {
            var queryIds = JsonConvert.SerializeObject(queryIdList.Distinct());
            var result = await HttpController.HttpGet(AppController.app_apiurl + "/Mobile/GiftCardTypeQueryListSync?queryIdList=" + queryIds);
            if (result.RequestSuccess == false)
            {
                return false;
            }
            var gcqList = JsonConvert.DeserializeObject<List<GiftCardTypeQuery>>(result.Payload);
            foreach (var gcq in gcqList)
            {
                // Stamping here makes the 24- and 48-hour age checks above measure from this
                // download.
                gcq.SyncTime = DateTime.UtcNow;
                await App.Database.GiftCardTypeQuery_Save(gcq);
            }
            return true;
        }
    }
}
