/*
 * Runs one-time, numbered data migrations at startup, after cleaning up and checkpointing the
 * database. Each step is a subclass that sets its id in its constructor and overrides
 * RunUpgradeInternal. RunUpgrade skips a step whose stored record is already complete. Otherwise
 * it records the old and new app versions, runs the step, then marks it complete. Steps run in
 * ascending id order, so later steps see data moved by earlier ones, and the first exception stops
 * the chain.
 */
using giftcardbal.Controller;
using giftcardbal.Model;

using lori.lib.mob.Model;
using velrelor.lib.mob.Model;

using Newtonsoft.Json;

using PCLStorage;

using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Xamarin.Forms;

namespace giftcardbal.Upgrade
{
	public class DeviceUpgradeLogicBase
	{
		/// <summary>
		/// Returns false if any step throws; that step is not marked complete, so it and every step
		/// after it run again on the next call.
		/// </summary>
		public async static Task<bool> Upgrade()
		{
			try
			{
				await App.Database.DB_CleanUp();
				await App.Database.DB_Checkpoint();

				await new DeviceUpgradeLogic_v0080().RunUpgrade();
				await new DeviceUpgradeLogic_v0092().RunUpgrade();
				await new DeviceUpgradeLogic_v0098().RunUpgrade();

			}
			catch (Exception ex)
			{ //we don't really care if this doesn't work
				velrelor.lib.mob.Controller.ExceptionController.AzureCrash (ex, new Dictionary<string, string>());
				return false;
			}
			return true;
		}

		/// <summary>
		/// Key of the DeviceUpgrade record; each subclass sets a distinct value.
		/// </summary>
		public int DeviceUpgradeId
		{
			get;
			set;
		}

		/// <summary>
		/// Returns false when this step has already completed, and true after running it.
		/// </summary>
		public async Task<bool> RunUpgrade()
		{
			DeviceUpgrade deviceUpgrade = await App.Database.DeviceUpgrade_Get(this.DeviceUpgradeId);
			if (deviceUpgrade != null)
			{
				if (deviceUpgrade.UpgradeComplete)
				{
					return false;
				}
			}


			// A fresh record is built even when an incomplete one exists, so the start time and
			// versions describe this attempt.
			deviceUpgrade = new DeviceUpgrade();
			deviceUpgrade.DeviceUpgradeId = this.DeviceUpgradeId;
			deviceUpgrade.UpgradeStartTime = DateTime.UtcNow;
			DeviceSetting oldSetting = await AppController.AppSetting_Load();
			deviceUpgrade.UpgradeAppVersionOld = oldSetting.AppVersion;
			deviceUpgrade.UpgradeAppBuildOld = oldSetting.AppBuild;
			deviceUpgrade.UpgradeAppVersionNew = App.MobileApp.GetVersion();
			deviceUpgrade.UpgradeAppBuildNew = App.MobileApp.GetBuild().ToString();
			// Saved before the work starts, so a step that started but did not finish is visible
			// in the database.
			await App.Database.DeviceUpgrade_Save(deviceUpgrade);

			await RunUpgradeInternal();

			deviceUpgrade.UpgradeEndTime = DateTime.UtcNow;
			// Set only after RunUpgradeInternal returns; if it throws, the record stays
			// incomplete.
			deviceUpgrade.UpgradeComplete = true;
			await App.Database.DeviceUpgrade_Save(deviceUpgrade);

			return true;
		}

		public async virtual Task<bool> RunUpgradeInternal()
		{
			return true;
		}
	}


	public class DeviceUpgradeLogic_v0080 : DeviceUpgradeLogicBase
	{
		public DeviceUpgradeLogic_v0080()
		{
			DeviceUpgradeId = 80;
		}

		public async override Task<bool> RunUpgradeInternal()
		{
			FileResult fr;

			// Settings from the old JSON file are copied into the database when the file can be
			// read; a missing file is skipped.
			fr = await FileController.ReadFile("data", "appsetting.json");
			if (fr.Success)
			{
				DeviceSetting deviceSetting = JsonConvert.DeserializeObject <DeviceSetting>(fr.FileText);
				await App.Database.DeviceSetting_Save(deviceSetting);
			}

			fr = await FileController.ReadFile("data", "giftcardlist.json");
			if (fr.Success)
			{
				// Existing cards are cleared before import, so rerunning after an interruption
				// does not duplicate them. Saving a card reads the setting, as in v0092.
				AppController.DeviceSetting = await AppController.AppSetting_Load();
				await App.Database.database.DeleteAllAsync<GiftCard>();
				List<GiftCard> giftCardList = JsonConvert.DeserializeObject <List<GiftCard>>(fr.FileText);
				foreach (GiftCard card in giftCardList)
				{
					// Resetting the id makes each card save as a new row, and the type id is
					// copied into the foreign-key field.
					card.GiftCardId = 0;
					card.fk_GiftCardTypeId = card.GiftCardTypeId;
					await GiftCardController.GiftCard_Save(card, false);
				}
				AppController.DeviceSetting = null;
			}

			// The data folder is removed only after both imports, so an interruption before this
			// point leaves the files in place for a rerun.
			IFolder rootFolder = FileSystem.Current.LocalStorage;

			if (await rootFolder.CheckExistsAsync("data") == ExistenceCheckResult.FolderExists)
			{
				IFolder dataFolder = await rootFolder.GetFolderAsync("data");
				if (dataFolder != null)
				{
					await dataFolder.DeleteAsync();
				}
			}
				
			return true;
		}
	}

	public class DeviceUpgradeLogic_v0092 : DeviceUpgradeLogicBase
	{
		public DeviceUpgradeLogic_v0092()
		{
			DeviceUpgradeId = 92;
		}
		//This update changed where we save the images, so we'll need to make sure we find where the image is stored and fix the DB

		public async override Task<bool> RunUpgradeInternal()
		{
			AppController.DeviceSetting = await AppController.AppSetting_Load();
			List<GiftCard> giftCardList = await GiftCardController.GiftCard_GetList(false);
			foreach (GiftCard card in giftCardList)
			{
				bool changed = false;
				GiftCardImage giftcardImage;

				// Each nonblank photo path becomes a new image record whose id is linked to the
				// card; a card with no photos is not saved again.
				if (!string.IsNullOrWhiteSpace(card.PhotoPathFront))
				{
					changed = true;
					giftcardImage = new GiftCardImage();

					string fileName = FindRightPath(card.PhotoPathFront);
					await GiftCardController.GiftCardImage_Save(giftcardImage, fileName);
					card.fk_GiftCardImageId_PhotoFront = giftcardImage.GiftCardImageId;
				}

				if (!string.IsNullOrWhiteSpace(card.PhotoPathBack))
				{
					changed = true;
					giftcardImage = new GiftCardImage();

					string fileName = FindRightPath(card.PhotoPathBack);
					await GiftCardController.GiftCardImage_Save(giftcardImage, fileName);
					card.fk_GiftCardImageId_PhotoBack = giftcardImage.GiftCardImageId;
				}
				if (!string.IsNullOrWhiteSpace(card.PhotoPathReceipt))
				{
					changed = true;
					giftcardImage = new GiftCardImage();

					string fileName = FindRightPath(card.PhotoPathReceipt);
					await GiftCardController.GiftCardImage_Save(giftcardImage, fileName);
					card.fk_GiftCardImageId_PhotoReceipt = giftcardImage.GiftCardImageId;
				}

				if (changed)
				{
					await GiftCardController.GiftCard_Save(card, false);
				}
			}
			AppController.DeviceSetting = null;

			return true;
		}

		/// <summary>
		/// On iOS this keeps only the file name and rebuilds the path under Documents and the card
		/// folder, so a/b/x.jpg becomes Documents/FOLDER_CARD/x.jpg; other platforms get the path
		/// unchanged.
		/// </summary>
		private string FindRightPath(string imagePath)
		{
			string retVar = imagePath;
			if (Device.RuntimePlatform == Device.iOS)
			{
				string fileName = System.IO.Path.GetFileName(retVar);
				retVar = System.IO.Path.Combine(System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), PhotoController.FOLDER_CARD), fileName);
			}
			return retVar;
		}
	}

	public class DeviceUpgradeLogic_v0098 : DeviceUpgradeLogicBase
	{
		public DeviceUpgradeLogic_v0098()
		{
			DeviceUpgradeId = 98;
		}

		public async override Task<bool> RunUpgradeInternal()
		{
			DeviceSetting deviceSetting = await AppController.AppSetting_Load();

			// Only ad-free purchasers get an end date, set far in the future; otherwise the
			// settings are not saved.
			if (deviceSetting.Purchase_AdFree)
			{
				deviceSetting.Purchase_AdFree_EndDate = new System.DateTime(2999, 1, 1);
				await App.Database.DeviceSetting_Save(deviceSetting);
			}

			return true;
		}
	}
}
