/*
 * Manages a page for three paid features: ad removal, card encryption and card backup. Each time
 * the page appears, it reloads user data, shows or hides each feature's section, and lists the
 * backup files. Encryption backs up the database file, stores the passcode, and rewrites every
 * card and its images, restoring the database file if this fails. Backup writes all cards and
 * images to one file, encrypted with the app data key, in the "bk" folder; restore reads such a
 * file back, either over the existing cards or added to them.
 */
using velrelor.lib.mob.Controller;
using velrelor.lib.mob.Model;
using lori.lib.mob.Model;
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace giftcardbal.PageView
{
	[lori.lib.mob.Control.Preserve(AllMembers = true)]
	public partial class PremiumFeaturePage : ContentPage
	{
		public PremiumFeaturePage()
		{
			InitializeComponent();
		}

		protected async override void OnAppearing()
		{
			base.OnAppearing();

			// User data is awaited before the refresh so that the purchase flags shown are the
			// restored ones.
			await Controller.AppUserController.UserDataRestore();
			RefreshFeature();
			Backup_LoadHistory();
		}

		public bool RefreshFeature()
		{
			// For each feature, the section and its tip always have opposite visibility: the
			// section when purchased, the tip otherwise.
			slAdFree.IsVisible = Controller.AppController.DeviceSetting.Purchase_AdFree;
			lbTipAdFree.IsVisible = !Controller.AppController.DeviceSetting.Purchase_AdFree;
			if (Controller.AppController.DeviceSetting.Purchase_AdFree_StartDate != null)
			{
				string txt = string.Format(Resource.AppResources.PremiumFeaturePage_AdFreePeriod, 
					Controller.AppController.DeviceSetting.Purchase_AdFree_StartDate.Value.ToString("yyyy-MM-dd"),
					Controller.AppController.DeviceSetting.Purchase_AdFree_EndDate.Value.ToString("yyyy-MM-dd"));
				lbAdFree.Text = txt;
			}

			slEncryption.IsVisible = Controller.AppController.DeviceSetting.Purchase_Encryption;
			lbTipEncryption.IsVisible = !Controller.AppController.DeviceSetting.Purchase_Encryption;
			// After encryption has run once, the section and its button stop taking taps and the
			// button shows the active text, so the passcode cannot be set twice.
			if (Controller.AppController.DeviceSetting.Purchase_Encryption_Initialized)
			{
				slEncryption.InputTransparent = true;
				btnPasscodeSave.InputTransparent = true;
				btnPasscodeSave.Text = Resource.AppResources.PremiumFeaturePage_Encryption_Active;
			}

			slBackup.IsVisible = Controller.AppController.DeviceSetting.Purchase_Backup;
			lbTipBackup.IsVisible = !Controller.AppController.DeviceSetting.Purchase_Backup;
			return true;
		}

		private async void btnPasscodeSave_Clicked(object sender, EventArgs e)
		{
			if (String.IsNullOrWhiteSpace(etPasscode.Text))
			{
				App.MobileApp.ShortAlert(Resource.AppResources.PremiumFeaturePage_Encryption_PasscodeRequired);
				return;
			}
			if (etPasscode.Text != etPasscodeConfirm.Text)
			{
				App.MobileApp.ShortAlert(Resource.AppResources.PremiumFeaturePage_Encryption_PasscodeNoMatch);
				return;
			}
			if (!await this.DisplayAlert("", Resource.AppResources.PremiumFeaturePage_Encryption_RunConfirm, Resource.AppResources.AppYes, Resource.AppResources.AppNo))
				return;

			// The database file is copied before any setting or card changes, which gives the
			// catch below something to restore.
			await Controller.FileController.DbFile_Backup();

			string passcode = etPasscode.Text;
			// The passcode is kept twice in the settings: encrypted with the app data key, and as
			// a SHA-512 hash. The plain text stays in memory for the rest of the session.
			string passcodeEncrypt = EncryptionController.Encrypt(passcode, Controller.AppController.app_datakey);
			string passcodeHash = EncryptionController.HashSHA512(passcode);
			Controller.AppController.DeviceSetting.Purchase_Encryption_Passcode = passcodeEncrypt;
			Controller.AppController.DeviceSetting.Purchase_Encryption_PasscodeHash = passcodeHash;
			Controller.AppController.app_encryptionpasscode = passcode;
			await App.Database.DeviceSetting_Save(Controller.AppController.DeviceSetting);

			try
			{
				App.MobileApp.ShortAlert(Resource.AppResources.AppProgress);

				// Any exception while the cards are rewritten reaches the catch. The initialized
				// flag is set only after every card has been saved.
				await EncryptCards();

				App.MobileApp.ShortAlert(Resource.AppResources.AppCompleted);
				Controller.AppController.DeviceSetting.Purchase_Encryption_Initialized = true;
				await App.Database.DeviceSetting_Save(Controller.AppController.DeviceSetting);
			}
			catch (Exception ex)
			{
				await Controller.FileController.DbFile_Restore("gcb-sqlite-active.db3");
				// The settings in memory are read back from the restored database, so the new
				// passcode and hash go with the rolled-back rows.
				Controller.AppController.DeviceSetting = await App.Database.DeviceSetting_Get();
				ExceptionController.AzureCrash(ex, new Dictionary<string, string>());
				App.MobileApp.ShortAlert(Resource.AppResources.AppError + " " + ex.Message);
			}

			// Runs on success and on failure, so the buttons match whatever settings are now held.
			RefreshFeature();
		}

		private async Task<bool> EncryptCards()
		{
			// Card fields are encrypted as one batch first, then each card is saved along with its
			// images.
			List<Model.GiftCard> cards = await Controller.GiftCardController.GiftCard_GetList(false);
			Controller.EncryptionModelController.EncryptGiftCard(cards);
			foreach (Model.GiftCard gc in cards)
			{
				await Controller.GiftCardController.GiftCard_Save(gc, false);
				// An image key of zero or less means that slot has no image, so it is skipped.
				// Each of the three slots is loaded, encrypted and saved separately.
				if (gc.fk_GiftCardImageId_PhotoFront > 0)
				{
					var img = await Controller.GiftCardController.GiftCardImage_Get(gc.fk_GiftCardImageId_PhotoFront);
					Controller.EncryptionModelController.EncryptGiftCardImage(new List<Model.GiftCardImage> { img });
					await Controller.GiftCardController.GiftCardImage_Save(img, "");
				}
				if (gc.fk_GiftCardImageId_PhotoBack > 0)
				{
					var img = await Controller.GiftCardController.GiftCardImage_Get(gc.fk_GiftCardImageId_PhotoBack);
					Controller.EncryptionModelController.EncryptGiftCardImage(new List<Model.GiftCardImage> { img });
					await Controller.GiftCardController.GiftCardImage_Save(img, "");
				}
				if (gc.fk_GiftCardImageId_PhotoReceipt > 0)
				{
					var img = await Controller.GiftCardController.GiftCardImage_Get(gc.fk_GiftCardImageId_PhotoReceipt);
					Controller.EncryptionModelController.EncryptGiftCardImage(new List<Model.GiftCardImage> { img });
					await Controller.GiftCardController.GiftCardImage_Save(img, "");
				}
			}
			// Always returns true; failure surfaces only as an exception.
			return true;
		}

		private async void btnBackup_Clicked(object sender, EventArgs e)
		{
			if (!await this.DisplayAlert("", Resource.AppResources.PremiumFeaturePage_DataBackup_BackupRun + "?", Resource.AppResources.AppYes, Resource.AppResources.AppNo))
				return;

			App.MobileApp.ShortAlert(Resource.AppResources.AppProgress);

			List<Model.GiftCard> cards = await Controller.GiftCardController.GiftCard_GetList(false);
			List<Model.GiftCardBackup> bkList = new List<Model.GiftCardBackup>();
			foreach (Model.GiftCard gc in cards)
			{
				Model.GiftCardBackup bk = new Model.GiftCardBackup();
				bk.GiftCard = gc;

				if (gc.fk_GiftCardImageId_PhotoFront > 0)
				{
					var img = await Controller.GiftCardController.GiftCardImage_Get(gc.fk_GiftCardImageId_PhotoFront);
					// Clearing this field, together with NullValueHandling.Ignore below, leaves it
					// out of the JSON.
					img.ImageBlobEncrypt = null;
					bk.GiftCardImage.Add(img);
				}
				if (gc.fk_GiftCardImageId_PhotoBack > 0)
				{
					var img = await Controller.GiftCardController.GiftCardImage_Get(gc.fk_GiftCardImageId_PhotoBack);
					img.ImageBlobEncrypt = null;
					bk.GiftCardImage.Add(img);
				}
				if (gc.fk_GiftCardImageId_PhotoReceipt > 0)
				{
					var img = await Controller.GiftCardController.GiftCardImage_Get(gc.fk_GiftCardImageId_PhotoReceipt);
					img.ImageBlobEncrypt = null;
					bk.GiftCardImage.Add(img);
				}

				bkList.Add(bk);
			}

			string json = Newtonsoft.Json.JsonConvert.SerializeObject(bkList, Newtonsoft.Json.Formatting.None, new Newtonsoft.Json.JsonSerializerSettings
			{
				NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore
			});

			// The whole card list becomes one string encrypted with the app data key. Restore
			// needs the same key to read it.
			string dataEncrypt = EncryptionController.Encrypt(json, Controller.AppController.app_datakey);

			await PCLStorage.FileSystem.Current.LocalStorage.CreateFolderAsync("bk", PCLStorage.CreationCollisionOption.OpenIfExists);
			// The time stamp goes down to the second, for example "gcb-card-" plus yyyyMMdd-HHmmss
			// plus ".dat".
			string fileName = "gcb-card-" + DateTime.Now.ToString("yyyyMMdd-HHmmss") + ".dat";

			var file = await Controller.FileController.SaveFile("bk", fileName, dataEncrypt);
			// Reloads the picker so the new file can be chosen for restore straight away.
			Backup_LoadHistory();

			App.MobileApp.ShortAlert(Resource.AppResources.AppCompleted);

			// The email is optional. It attaches the saved file and names it in the body.
			if (swEmailBackup.IsToggled)
			{
				string emailBody = "EmailCode=" + EmailInfo.EmailAppBackup + "\r\n";
				emailBody += "FileName=" + fileName + "\r\n\r\n";

				App.MobileApp.SendEmail("", Controller.AppController.app_name + " - " + EmailInfo.EmailAppBackup,
					emailBody, new List<EmailAttachment> { new EmailAttachment(file.Path, "text/plain", true) });
			}
		}

		private async void btnRestore_Clicked(object sender, EventArgs e)
		{
			// Validation
			if (!await this.DisplayAlert("", Resource.AppResources.PremiumFeaturePage_DataBackup_RestoreRun + "?", Resource.AppResources.AppYes, Resource.AppResources.AppNo))
				return;

			// The picker holds file names from Backup_LoadHistory, so a selection is a file in the
			// "bk" folder.
			if (pkRestore.SelectedItem == null)
			{
				App.MobileApp.ShortAlert(Resource.AppResources.PremiumFeaturePage_DataBackup_RestoreRunSelectBk);
				return;
			}

			App.MobileApp.ShortAlert(Resource.AppResources.AppProgress);

			// Read Backup Data
			string fileName = pkRestore.SelectedItem.ToString();
			FileResult fr = await Controller.FileController.ReadFile("bk", fileName);
			// If the file is missing, nothing is restored, yet the completed message below still
			// shows.
			if (fr.FileExist)
			{
				List<Model.GiftCardBackup> bkList;
				try
				{
					string json = EncryptionController.Decrypt(fr.FileText, Controller.AppController.app_datakey);
					bkList = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Model.GiftCardBackup>>(json);
				}
				catch (Exception ex)
				{
					// A damaged file, or one made under another data key, restores nothing.
					App.MobileApp.ShortAlert(Resource.AppResources.AppError + " " + ex.Message);
					return;
				}

				bool isAppend = swRestoreAppend.IsToggled;
				// Replace mode deletes the existing cards before any backup rows are saved.
				if (!isAppend)
					await App.Database.DB_CardReset();

				foreach (Model.GiftCardBackup bk in bkList)
				{
					Model.GiftCard gcBk = bk.GiftCard;
					// The keys are matched as the backup holds them, so a new id that equals a
					// later image's old id is not remapped again.
					Model.GiftCard gcOld = (Model.GiftCard)gcBk.Clone();
					foreach (Model.GiftCardImage bkimg in bk.GiftCardImage)
					{
						// Example: front image old id 5, back image old id 7. The front is saved
						// and gets new id 7, so the card's front key becomes 7. The back is then
						// matched against the clone's key, 7, and gets its own new id. Matching
						// against the card instead would also match the front key that now holds
						// 7.
						int oldId = bkimg.GiftCardImageId;
						// Zeroing the id before the save and reading it back afterwards takes the
						// id the save gives this row.
						bkimg.GiftCardImageId = 0;
						await Controller.GiftCardController.GiftCardImage_Save(bkimg, "");
						if (gcOld.fk_GiftCardImageId_PhotoFront == oldId)
							gcBk.fk_GiftCardImageId_PhotoFront = bkimg.GiftCardImageId;
						if (gcOld.fk_GiftCardImageId_PhotoBack == oldId)
							gcBk.fk_GiftCardImageId_PhotoBack = bkimg.GiftCardImageId;
						if (gcOld.fk_GiftCardImageId_PhotoReceipt == oldId)
							gcBk.fk_GiftCardImageId_PhotoReceipt = bkimg.GiftCardImageId;
					}
					// With the card id cleared, the card is saved as a new row, just like its
					// images.
					gcBk.GiftCardId = 0;
					if (isAppend)
						gcBk.Description += " [BK] ";
					await Controller.GiftCardController.GiftCard_Save(gcBk, false);
				}
			}

			App.MobileApp.ShortAlert(Resource.AppResources.AppCompleted);
		}

		public async void Backup_LoadHistory()
		{
			// Backup - FileName
			List<string> backupFileList = new List<string>();

			// Only the file names are kept. If the folder has no files, the picker gets an empty
			// list.
			var files = await Controller.FileController.ReadFileList("bk");
			if (files.Count > 0)
				backupFileList.AddRange(files.Select(f => { return f.Name; }));
			
			pkRestore.ItemsSource = backupFileList;
		}
	}
}
