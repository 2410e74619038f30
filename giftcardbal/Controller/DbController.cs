/*
 * Wraps one SQLite async connection for the app's local store. The constructor ensures every table
 * exists before any query runs. Typed get, save and delete methods cover device settings,
 * upgrades, regions, card types, type queries, cards, card images and key-value app settings. Most
 * methods pass the sqlite-net task straight through; a few add logic. The device setting is kept
 * as one row with id 1, each card gets its type filled in, queries are decrypted on read, and card
 * types and queries are replaced in bulk. DB_Checkpoint and DB_CleanUp do maintenance through raw
 * SQL.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SQLite;
using Xamarin.Forms;
using giftcardbal.Model;
using lib.Http;
using System.Net.Http;

namespace giftcardbal.Controller
{
    public class DbController
    {
        public static readonly string DbFileName = "GcbSQLite.db3";
        /// <summary>
        /// Single connection shared by every method; it is created once in the constructor.
        /// </summary>
        public readonly SQLiteAsyncConnection database;

        public DbController(string dbPath)
        {
            // The second argument is sqlite-net's storeDateTimeAsTicks; false stores DateTime
            // values as text rather than ticks.
            database = new SQLiteAsyncConnection(dbPath, false);
            // Each Wait() blocks the constructing thread until that table exists, so later queries
            // find all eight tables; CreateTableAsync also adds new model columns to an existing
            // table.
            database.CreateTableAsync<lori.lib.mob.Model.DeviceSetting>().Wait();
            database.CreateTableAsync<velrelor.lib.mob.Model.DeviceUpgrade>().Wait();
            database.CreateTableAsync<RegionType>().Wait();
            database.CreateTableAsync<GiftCardType>().Wait();
            database.CreateTableAsync<GiftCardTypeQuery>().Wait();
            database.CreateTableAsync<GiftCard>().Wait();
            database.CreateTableAsync<GiftCardImage>().Wait();
            database.CreateTableAsync<lori.lib.mob.Model.AppSetting>().Wait();
        }
        

        public async Task<bool> DB_Checkpoint()
        {
            // A TRUNCATE checkpoint copies the write-ahead log into the main database file and
            // empties the log.
            await this.database.ExecuteScalarAsync<string>("PRAGMA wal_checkpoint(TRUNCATE)");
            return true;
        }

        public async Task<bool> DB_CardReset()
        {
            // Removes every card and card image, but keeps types, regions and settings.
            await database.DeleteAllAsync<GiftCard>();
            await database.DeleteAllAsync<GiftCardImage>();
            return true;
        }
        public async Task<bool> DB_CleanUp()
        {
            // Deletes images that no card references in any of its three photo columns (front,
            // back, receipt).
            await this.database.ExecuteScalarAsync<string>(@"
delete from giftcardimage
where giftcardimageid not in (
    select fk_giftcardimageid_photofront from giftcard
    union
    select fk_giftcardimageid_photoback from giftcard
    union
    select fk_giftcardimageid_photoreceipt from giftcard
)
                ");
            return true;
        }
        #region "DeviceSetting"
        public Task<lori.lib.mob.Model.DeviceSetting> DeviceSetting_Get()
        {
            // Returns null until a setting has been saved.
            return database.Table<lori.lib.mob.Model.DeviceSetting>().Where(i => i.DeviceSettingId == 1).FirstOrDefaultAsync();
        }

        public Task<int> DeviceSetting_Save(lori.lib.mob.Model.DeviceSetting item)
        {
            // Forces the key to 1, so every save replaces that single row instead of adding one.
            item.DeviceSettingId = 1;
            return database.InsertOrReplaceAsync(item);
        }

        #endregion
        #region "DeviceUpgrade"
        public Task<velrelor.lib.mob.Model.DeviceUpgrade> DeviceUpgrade_Get(int id)
        {
            return database.Table<velrelor.lib.mob.Model.DeviceUpgrade>().Where(i => i.DeviceUpgradeId == id).FirstOrDefaultAsync();
        }

        public Task<int> DeviceUpgrade_Save(velrelor.lib.mob.Model.DeviceUpgrade item)
        {
            return database.InsertOrReplaceAsync(item);
        }
        #endregion

        #region "RegionType"
        public Task<List<RegionType>> RegionType_GetAll()
        {
            return database.Table<RegionType>().ToListAsync();
        }

        public async Task<bool> RegionType_Save(IEnumerable<RegionType> itemList)
        {
            // Each item is inserted or replaced by its own statement, one after another.
            foreach (var item in itemList)
            {
                await database.InsertOrReplaceAsync(item);
            }
            return true;
        }
        #endregion

        #region "GiftCard"
        public async Task<List<GiftCard>> GiftCard_GetList()
        {
            var giftCardList = await database.Table<GiftCard>().ToListAsync();
            foreach (var gc in giftCardList)
            {
                // Each card's type is loaded with its own query; a missing type falls back to type
                // id 1, which is itself null when that row is absent.
                gc.GiftCardType = await GiftCardType_Get(gc.fk_GiftCardTypeId);
                if (gc.GiftCardType == null)
                {
                    gc.GiftCardType = await GiftCardType_Get(1);
                }
            }
            return giftCardList;
        }

        public Task<GiftCard> GiftCard_Get(int id)
        {
            return database.Table<GiftCard>().Where(i => i.GiftCardId == id).FirstOrDefaultAsync();
        }

        public Task<int> GiftCard_Save(GiftCard item)
        {
            // A zero id is treated as a new row and inserted; any other id updates that row, and
            // an update whose id matches no row changes nothing.
            if (item.GiftCardId != 0)
            {
                return database.UpdateAsync(item);
            }
            else
            {
                return database.InsertAsync(item);
            }
        }

        public Task<int> GiftCard_Delete(GiftCard item)
        {
            return database.DeleteAsync(item);
        }

        #endregion

        #region "GiftCardImage"
        public Task<GiftCardImage> GiftCardImage_Get(int id)
        {
            return database.Table<GiftCardImage>().Where(i => i.GiftCardImageId == id).FirstOrDefaultAsync();
        }

        public Task<int> GiftCardImage_Save(GiftCardImage item)
        {
            // Same insert-or-update rule as GiftCard_Save, keyed on the image id.
            if (item.GiftCardImageId != 0)
            {
                return database.UpdateAsync(item);
            }
            else
            {
                return database.InsertAsync(item);
            }
        }

        public Task<int> GiftCardImage_Delete(GiftCardImage item)
        {
            return database.DeleteAsync(item);
        }
        #endregion

        #region "GiftCardType"


        public async Task<List<GiftCardType>> GiftCardType_GetList()
        {
            return await database.Table<GiftCardType>().ToListAsync();
        }

        public async Task<GiftCardType> GiftCardType_Get(int id)
        {
            return await database.Table<GiftCardType>().Where(i => i.GiftCardTypeId == id).FirstOrDefaultAsync();
        }

        /// <summary>
        /// partial update
        /// </summary>
        public Task<int> GiftCardType_Update(GiftCardType item)
        {
            return database.UpdateAsync(item);
        }

        public Task<int> GiftCardType_Add(GiftCardType item)
        {
            // Adds the type, or replaces the existing row that has the same primary key.
            return database.InsertOrReplaceAsync(item);
        }

        /// <summary>
        /// full update
        /// </summary>
        public async Task<int> GiftCardType_Add(IEnumerable<GiftCardType> itemList, bool isAll = false)
        {
            // Without isAll, only rows whose keys match the incoming items are deleted before the
            // insert; with isAll the whole table is emptied, so any type absent from itemList
            // disappears.
            if (!isAll)
            {
                foreach (var item in itemList)
                {
                    await database.DeleteAsync(item);
                }
            }
            else
            {
                await database.DeleteAllAsync<GiftCardType>();
            }
            // Returns the number of rows inserted.
            return await database.InsertAllAsync(itemList);
        }

        public Task<int> GiftCardType_Delete(GiftCardType item)
        {
            return database.DeleteAsync(item);
        }

        public Task<List<lori.lib.mob.Model.SqliteInt>> GiftCardType_GetUpdate()
        {
            // Returns each query id used by a saved card's type once; AppController.SyncSetting
            // fetches only these queries from the API.
            return database.QueryAsync<lori.lib.mob.Model.SqliteInt>("SELECT distinct fk_GiftCardTypeQueryId as Id FROM GiftCard join GiftCardType on GiftCardTypeId = fk_GiftCardTypeId");
        }


        #endregion

        #region "GiftCardTypeQuery"
        public async Task<GiftCardTypeQuery> GiftCardTypeQuery_Get(int id)
        {
            var query = await database.Table<GiftCardTypeQuery>().Where(i => i.GiftCardTypeQueryId == id).FirstOrDefaultAsync();
            if (query != null)
            {
                // The query is decrypted in place after it is read; GiftCardTypeQuery_Save writes
                // whatever object it is given.
                EncryptionModelController.DecryptGiftCardTypeQuery(new List<GiftCardTypeQuery>() { query });
            }
            return query;
        }

        public Task<int> GiftCardTypeQuery_Save(GiftCardTypeQuery item)
        {
            return database.InsertOrReplaceAsync(item);
        }

        /// <summary>
        /// full update
        /// </summary>
        public async Task<int> GiftCardTypeQuery_Add(IEnumerable<GiftCardTypeQuery> itemList, bool isAll = false)
        {
            // Same delete-then-insert rule as the bulk GiftCardType_Add, applied to queries.
            if (!isAll)
            {
                foreach (var item in itemList)
                {
                    await database.DeleteAsync(item);
                }
            }
            else
            {
                await database.DeleteAllAsync<GiftCardTypeQuery>();
            }
            return await database.InsertAllAsync(itemList);
        }

        public Task<int> GiftCardTypeQuery_Delete(GiftCardTypeQuery item)
        {
            return database.DeleteAsync(item);
        }

        #endregion


        #region "AppSetting"

        public async Task<string> AppSetting_GetValue(lori.lib.mob.Model.AppSettingKey key)
        {
            // A missing key yields an empty string rather than null.
            var item = await database.Table<lori.lib.mob.Model.AppSetting>().FirstOrDefaultAsync(a => a.SettingKey == key);
            string value = "";
            if (item != null)
                value = item.SettingValue;
            return value;
        }

        public async Task<lori.lib.mob.Model.AppSetting> AppSetting_Get(lori.lib.mob.Model.AppSettingKey key)
        {
            var item = await database.Table<lori.lib.mob.Model.AppSetting>().FirstOrDefaultAsync(a => a.SettingKey == key);
            // Unlike AppSetting_GetValue, a missing key creates and saves an empty row for that
            // key.
            if (item == null)
            {
                item = new lori.lib.mob.Model.AppSetting();
                item.SettingKey = key;
                await AppSetting_Save(item);
            }
            return item;
        }

        public async Task AppSetting_Set(lori.lib.mob.Model.AppSettingKey key, string value)
        {
            // Reuses any existing row for the key, so the save below replaces it in place.
            var setting = await database.Table<lori.lib.mob.Model.AppSetting>().FirstOrDefaultAsync(a => a.SettingKey == key);
            if (setting == null)
            {
                setting = new lori.lib.mob.Model.AppSetting();
            }
            setting.SettingKey = key;
            setting.SettingValue = value;
            await AppSetting_Save(setting);
        }

        public async Task<int> AppSetting_Save(lori.lib.mob.Model.AppSetting appSetting)
        {
            return await database.InsertOrReplaceAsync(appSetting);
        }
        #endregion
    }
}
