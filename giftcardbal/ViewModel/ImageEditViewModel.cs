/*
 * Drives editing of one gift card photo (front, back or receipt, chosen by ImageType).
 * LoadDataAsync fills the crop view either from the stored image or, in Screenshot mode, from a
 * blob the caller already assigned. The take and pick paths re-encode a new photo as JPEG, save it
 * and link its id into App.CurrentCard. Callers set GiftCard, imgCrop, ImageType and Screenshot
 * before LoadDataAsync. Each notifying setter goes through OnPropertyChanged, which turns ShowSave
 * on for any change once SaveMode is true; SaveMode is set at the end of loading. Crop commands
 * hand imgCrop to ImageController and set ShowSave themselves.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.ComponentModel;
using System.Windows.Input;

using Xamarin.Forms;

using FFImageLoading;
using FFImageLoading.Cache;
using FFImageLoading.Transformations;
using Plugin.Media.Abstractions;
using Rg.Plugins.Popup.Services;

using giftcardbal.Controller;
using giftcardbal.Model;
using giftcardbal.PageView;
using giftcardbal.Control;
using giftcardbal.Resource;

namespace giftcardbal.ViewModel
{
    /// <summary>
    /// Implements its own PropertyChanged handling; the underscore-prefixed public auto-properties
    /// are the backing stores, so writing them directly skips both notification and the ShowSave
    /// rule.
    /// </summary>
    public class ImageEditViewModel : INotifyPropertyChanged
    {
        public GiftCard GiftCard { get; set; }
        public Control.ImageCropView imgCrop { get; set; }
        public GiftCardImage GiftCardImage { get; set; }
        public CardPhotoType ImageType { get; set; }

        /// <summary>
        /// These four visibility stores start true, so before LoadDataAsync runs slBlankVisible,
        /// fmImageVisible and imgCropVisible are all on together; loading then chooses either
        /// slBlankVisible alone or the other two.
        /// </summary>
        public bool _ActionPanelVisible { get; set; } = true;
        public bool _slBlankVisible { get; set; } = true;
        public bool _fmImageVisible { get; set; } = true;
        public bool _imgCropVisible { get; set; } = true;

        /// <summary>
        /// When true, GiftCardImage is supplied by the caller: LoadDataAsync only displays its
        /// blob, and CmdCardSave links it to the card's receipt slot instead of saving number and
        /// password.
        /// </summary>
        public bool Screenshot { get; set; }

        /// <summary>
        /// Holds the last Android or iOS camera file path, sent with the crash report when
        /// ActionTakePhoto fails; it stays empty until such a photo is taken.
        /// </summary>
        private string Debug_RawPhotoUrl = "";

        //========================================================================
        #region 方法

        public ImageEditViewModel()
        {
            // Commands are built here so bindings see them from the start; no data is loaded until
            // LoadDataAsync is called.
            CreateCommand();
        }

        public async Task LoadDataAsync()
        {
            // Copied before SaveMode is set, so on a first load these writes do not turn ShowSave
            // on; on a reload from CmdCardCancel they can, which that command then undoes.
            CardNumber = GiftCard.CardNumber;
            CardPassword = GiftCard.CardPassword;

            /// 判断是否甲到底开始截图的显示图像
            if (!Screenshot)
            {
                #region Open Photo

                /// 通过ImageType来判断下载哪个图像
                switch(ImageType)
                {
                    case CardPhotoType.FrontCard:
                        // Ids come from App.CurrentCard, not GiftCard; an id of 0 or less means no
                        // stored image, and GiftCardImage then keeps whatever value it already
                        // had.
                        if (App.CurrentCard.fk_GiftCardImageId_PhotoFront > 0)
                        {
                            GiftCardImage = await GiftCardController.GiftCardImage_Get(App.CurrentCard.fk_GiftCardImageId_PhotoFront);
                        }
                        break;
                    case CardPhotoType.BackCard:
                        if (App.CurrentCard.fk_GiftCardImageId_PhotoBack > 0)
                        {
                            GiftCardImage = await GiftCardController.GiftCardImage_Get(App.CurrentCard.fk_GiftCardImageId_PhotoBack);
                        }
                        break;
                    case CardPhotoType.Receipt:
                        if (App.CurrentCard.fk_GiftCardImageId_PhotoReceipt > 0)
                        {
                            GiftCardImage = await GiftCardController.GiftCardImage_Get(App.CurrentCard.fk_GiftCardImageId_PhotoReceipt);
                        }
                        break;
                }

                /// 甲如果为空的话,直接反甲一个新就可以了
                if (GiftCardImage == null)
                {
                    // A fresh object keeps later blob reads, saves and id assignments from hitting
                    // null; the branch below then picks placeholder or image from its blob.
                    GiftCardImage = new GiftCardImage();
                }

                if (GiftCardImage.ImageBlob != null)
                {
                    // With a blob: show it, reset the crop view through ImageController, then hide
                    // the blank placeholder and show the image frame and crop view.
                    ImageRefresh(GiftCardImage.ImageBlob);
                    ImageController.CropViewReset(imgCrop);
                    slBlankVisible = false;
                    imgCropVisible = true;
                    fmImageVisible = true;
                }
                else
                {
                    // Without a blob only the blank placeholder shows; imgCrop.Source is left
                    // untouched here.
                    slBlankVisible = true;
                    imgCropVisible = false;
                    fmImageVisible = false;
                }

                #endregion Open Photo
            }
            else
            {
                //# 如果是截图需要处理的就直接显示这个就可以了
                imgCrop.Source = ImageSource.FromStream(() => new MemoryStream(GiftCardImage.ImageBlob));
            }

            // EditMode follows whether the crop view has a source; when no blob was found, this
            // reflects whatever source the view already held.
            EditMode = imgCrop.Source == null ? false : true;
            // Set last so the property writes above never count as user edits; from here on any
            // notified change turns ShowSave on.
            SaveMode = true;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Raises the event, then marks the screen dirty once SaveMode is on. ShowSave is
            // excluded because its own setter calls back into this method; without the exclusion,
            // setting ShowSave to false would immediately set it back to true.
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            if (propertyName != "ShowSave" && SaveMode) ShowSave = true;
        }

        /// <summary>
        /// 设置此栏位是否化式写入的栏位
        /// </summary>
        public bool SaveMode { get; set; }

        public bool _ShowSave { get; set; }
        /// <summary>
        /// Controls the save button; only a real change notifies, so after the first one the
        /// repeated true assignments from the crop commands raise nothing.
        /// </summary>
        public bool ShowSave
        {
            get { return _ShowSave; }
            set
            {
                if (_ShowSave != value)
                {
                    _ShowSave = value;
                    OnPropertyChanged("ShowSave");
                }
            }
        }

        /// <summary>
        /// 是否为编辑模式
        /// </summary>
        public bool _EditMode { get; set; }
        /// <summary>
        /// True when the crop view holds an image; recomputed after loading, taking or picking a
        /// photo.
        /// </summary>
        public bool EditMode
        {
            get { return _EditMode; }
            set
            {
                if (_EditMode != value)
                {
                    _EditMode = value;
                    OnPropertyChanged("EditMode");
                }
            }
        }

        /// <summary>
        /// 卡片序号
        /// </summary>
        public string _CardNumber { get; set; }
        /// <summary>
        /// Edited card number; written back to GiftCard only by CmdCardSave outside Screenshot
        /// mode, and restored from GiftCard by LoadDataAsync.
        /// </summary>
        public string CardNumber
        {
            get { return _CardNumber; }
            set
            {
                if (_CardNumber != value)
                {
                    _CardNumber = value;
                    OnPropertyChanged("CardNumber");
                }
            }
        }

        /// <summary>
        /// 卡片密码
        /// </summary>
        public string _CardPassword { get; set; }
        /// <summary>
        /// Same round trip as CardNumber, for the card password.
        /// </summary>
        public string CardPassword
        {
            get { return _CardPassword; }
            set
            {
                if (_CardPassword != value)
                {
                    _CardPassword = value;
                    OnPropertyChanged("CardPassword");
                }
            }
        }

        public bool ActionPanelVisible
        {
            get { return _ActionPanelVisible; }
            set
            {
                if (_ActionPanelVisible != value)
                {
                    _ActionPanelVisible = value;
                    OnPropertyChanged("ActionPanelVisible");
                }
            }
        }

        /// <summary>
        /// slBlankVisible is set to the opposite of imgCropVisible and fmImageVisible, and the
        /// three are always assigned together after a load or a new photo.
        /// </summary>
        public bool slBlankVisible
        {
            get { return _slBlankVisible; }
            set
            {
                if (_slBlankVisible != value)
                {
                    _slBlankVisible = value;
                    OnPropertyChanged("slBlankVisible");
                }
            }
        }
        public bool fmImageVisible
        {
            get { return _fmImageVisible; }
            set
            {
                if (_fmImageVisible != value)
                {
                    _fmImageVisible = value;
                    OnPropertyChanged("fmImageVisible");
                }
            }
        }
        public bool imgCropVisible
        {
            get { return _imgCropVisible; }
            set
            {
                if (_imgCropVisible != value)
                {
                    _imgCropVisible = value;
                    OnPropertyChanged("imgCropVisible");
                }
            }
        }

        /// <summary>
        /// Size label built by ImageRefresh in whole kilobytes.
        /// </summary>
        public string _PhotoInfo { get; set; }
        public string PhotoInfo
        {
            get { return _PhotoInfo; }
            set
            {
                if (_PhotoInfo != value)
                {
                    _PhotoInfo = value;
                    OnPropertyChanged("PhotoInfo");
                }
            }
        }

        /// <summary>
        /// 刷新图档到画面之上
        /// </summary>
        /// <param name="imageBlob"></param>
        private void ImageRefresh(byte[] imageBlob)
        {
            // The factory wraps the captured array in a new MemoryStream each time it is called,
            // so every load of the source starts from a fresh stream.
            imgCrop.Source =  ImageSource.FromStream(() => new MemoryStream(imageBlob));

            // Reads GiftCardImage.ImageBlob, not the parameter; every caller here passes that same
            // array. Integer division truncates: 150000 bytes gives 146 KB, and anything under
            // 1024 bytes gives 0 KB.
            PhotoInfo = (GiftCardImage.ImageBlob.Length / 1024).ToString() + " KB";
        }

        /// <summary>
        /// 检查图档是否符合
        /// </summary>
        /// <param name="pathRaw"></param>
        /// <returns></returns>
        private bool ImageCheckExtension(string pathRaw)
        {
            // Case-insensitive substring test, so a path containing .jpg, .jpeg or .png anywhere
            // passes, for example /photos/IMG_1.JPG. Any other path shows the format hint and
            // returns false, which makes both photo paths return without saving.
            string lowerPath = pathRaw.ToLower();
            if (lowerPath.IndexOf(".jpg") >= 0 || lowerPath.IndexOf(".jpeg") >= 0 || lowerPath.IndexOf(".png") >= 0)
            {
                return true;
            }
            else
            {
                App.MobileApp.ShortAlert(AppResources.ImagePage_HintFormat);
                return false;
            }
        }

        /// <summary>
        /// 获得文件的数据流
        /// </summary>
        /// <param name="ct"></param>
        /// <returns></returns>
        private Task<Stream> GetStreamFromImageByte(CancellationToken ct)
        {
            // Builds an already completed task around a new MemoryStream over the current blob, so
            // callers can await it like a real load; a null blob makes the MemoryStream
            // constructor throw.
            var imageStream = GiftCardImage.ImageBlob;

            var result = new TaskCompletionSource<Stream>();
            result.TrySetResult(new MemoryStream(imageStream));
            return result.Task;
        }

        private async Task ImageSave()
        {
            // Runs only when the crop view shows something; the crop view's JPEG output at quality
            // 90 replaces the stored blob.
            if (imgCrop.Source != null)
            {
                var newJpegStreamToSave = await imgCrop.GetImageAsJpegAsync(90);
                var byteArray = FileController.GetByteArray(newJpegStreamToSave);

                GiftCardImage.ImageBlob = byteArray;
                // The blob is replaced before saving so the persisted record holds the new bytes;
                // afterwards the view shows those bytes and the crop view is reset.
                await GiftCardController.GiftCardImage_Save(GiftCardImage);
                ImageRefresh(GiftCardImage.ImageBlob);
                ImageController.CropViewReset(imgCrop);
            }
        }

        #endregion

        //========================================================================
        #region Command

        public ICommand CmdCardSave { get; protected set; }
        public ICommand CmdCardCancel { get; protected set; }
        public ICommand btnRecognition_Clicked { get; protected set; }
        public ICommand btnHelp_Clicked { get; protected set; }

        public ICommand btnCamera_Clicked { get; protected set; }
        public ICommand btnFolder_Clicked { get; protected set; }
        public ICommand btnPhoto_Clicked { get; protected set; }
        public ICommand btnRotateRight_Clicked { get; protected set; }
        public ICommand btnRotateLeft_Clicked { get; protected set; }
        public ICommand btnZoomIn_Clicked { get; protected set; }
        public ICommand btnZoomOut_Clicked { get; protected set; }
        public ICommand btnUp_Clicked { get; protected set; }
        public ICommand btnDown_Clicked { get; protected set; }
        public ICommand btnLeft_Clicked { get; protected set; }
        public ICommand btnRight_Clicked { get; protected set; }

        /// <summary>
        /// 拍照
        /// </summary>
        public async void ActionTakePhoto()
        {
            // Declared async void, so no caller can await it or catch its errors. Failures are
            // reported through ExceptionController.AzureCrash with the raw camera path and shown
            // as a short alert, and EditMode is refreshed only on success.
            try
            {
                await StartTakePhotoAsync();
                EditMode = imgCrop.Source == null ? false : true;
            }
            catch (Exception ex)
            {
                velrelor.lib.mob.Controller.ExceptionController.AzureCrash(ex, "TakePhoto", Debug_RawPhotoUrl);
                App.MobileApp.ShortAlert(AppResources.AppError + ":" + ex.Message);
            }
        }

        /// <summary>
        /// 拾取照片
        /// </summary>
        public async void ActionPickPhoto()
        {
            // Same pattern as ActionTakePhoto, with an empty string in place of the camera path.
            try
            {
                await StartPickPhotoAsync();
                EditMode = imgCrop.Source == null ? false : true;
            }
            catch (Exception ex)
            {
                velrelor.lib.mob.Controller.ExceptionController.AzureCrash(ex, "PickPhoto", "");
                App.MobileApp.ShortAlert(AppResources.AppError + ":" + ex.Message);
            }
        }

        public void CreateCommand()
        {
            /// 档案保存
            CmdCardSave = new Command<string>(async (key) =>
            {
                // Without an image nothing is saved, including any edited card number and
                // password.
                if (imgCrop.Source == null)
                {
                    return;
                }

                if (!Screenshot)
                {
                    #region 编辑模式保存

                    // Edit mode saves the card's number and password first, then the image
                    // re-encoded from the crop view.
                    GiftCard.CardNumber = CardNumber;
                    GiftCard.CardPassword = CardPassword;
                    await GiftCardController.GiftCard_Save(GiftCard, false);
                    await ImageSave();

                    #endregion 编辑模式
                }
                else
                {
                    #region 截图模式保存

                    // Screenshot mode acts only when the receipt slot does not already point at
                    // this image. Another existing receipt (id above 0) needs confirmation, and No
                    // returns with ShowSave still on. If the ids already match, nothing is saved,
                    // yet the saved notice still shows.
                    if (GiftCard.fk_GiftCardImageId_PhotoReceipt != GiftCardImage.GiftCardImageId)
                    {
                        if (GiftCard.fk_GiftCardImageId_PhotoReceipt > 0)
                        {
                            if (!await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("", AppResources.PopupImagePage_PhotoOverwrite, AppResources.AppYes, AppResources.AppNo))
                            {
                                return;
                            }
                        }
                        // The receipt id is assigned before both saves, so the card record stores
                        // the link; the image itself is saved afterwards by ImageSave.
                        GiftCard.fk_GiftCardImageId_PhotoReceipt = GiftCardImage.GiftCardImageId;
                        await GiftCardController.GiftCard_Save(GiftCard, false);
                        await ImageSave();
                    }

                    #endregion 截图模式
                }

                App.GiftCardEditViewModel = null;
                ShowSave = false;
                App.MobileApp.ShortAlert(AppResources.AppSaved);
            });

            /// 档案取消
            CmdCardCancel = new Command<string>(async (key) =>
            {
                // Reloads with SaveMode already true, which can turn ShowSave on. A
                // PropertyChanged with a null name then tells bindings that every property
                // changed, and ShowSave is cleared last.
                await LoadDataAsync();
                if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(null));
                ShowSave = false;
            });

            /// 识别文字资讯
            btnRecognition_Clicked = new Command<string>(async (key) =>
            {
                // Recognition needs an image; the popup receives the same crop view instance, not
                // a copy of its bytes.
                if (imgCrop.Source == null)
                {
                    App.MobileApp.ShortAlert(AppResources.ImagePage_HintRecognition);
                    return;
                }

                try
                {
                    /// 显示等待讯息
                    var popPage = new PopupImageRecognitionPage();
                    popPage.imgCrop= imgCrop;
                    await PopupNavigation.Instance.PushAsync(popPage, true);
                }
                catch (Exception ex)
                {
                    velrelor.lib.mob.Controller.ExceptionController.AzureCrash(ex);
                    App.MobileApp.ShortAlert(AppResources.AppError + ":" + ex.Message);
                }
            });

            /// 操作指南
            btnHelp_Clicked = new Command<string>(async (key) =>
            {
                var popPage = new PageView.PopupHelpPage();
                popPage.PopupHelpType = PopupHelpType.AppGiftCardPhoto;
                PopupNavigation.Instance.PushAsync(popPage, true);
            });

            /// 拍照
            btnCamera_Clicked = new Command<string>(async (key) =>
            {
                // ActionTakePhoto and ActionPickPhoto catch their own exceptions, so these
                // commands just start them without awaiting.
                ActionTakePhoto();
            });

            /// 从资料夹叫资料
            btnFolder_Clicked = new Command<string>(async (key) =>
            {
                ActionPickPhoto();
            });

            /// 选择拍照或从资料夹叫资料
            btnPhoto_Clicked = new Command<string>(async (key) =>
            {
                List<string> actionType = new List<string>();
                actionType.Add(AppResources.SubmitCardPage_TakePhoto);
                actionType.Add(AppResources.SubmitCardPage_PickPhoto);

                // The sheet returns the chosen localized text, or null when dismissed; the result
                // is matched against the same resource strings, so both must stay identical for an
                // option to run.
                string action =await Xamarin.Forms.Application.Current.MainPage.DisplayActionSheet("", AppResources.AppCancel, null, actionType.ToArray());
                if (action == AppResources.AppCancel || action == null) return;

                if (action == AppResources.SubmitCardPage_TakePhoto)
                {
                    ActionTakePhoto();
                }

                if (action == AppResources.SubmitCardPage_PickPhoto)
                {
                    ActionPickPhoto();
                }
            });

            /// 折时针
            btnRotateLeft_Clicked = new Command<string>((key) =>
            {
                // Each transform command passes the shared crop view to ImageController and sets
                // ShowSave directly, because the transform changes no notified property.
                ImageController.btnRotateLeft_Clicked(imgCrop);
                ShowSave = true;
            });

            ///　顺时针
            btnRotateRight_Clicked = new Command<string>((key) =>
            {
                ImageController.btnRotateRight_Clicked(imgCrop);
                ShowSave = true;
            });

            /// 放大一倍
            btnZoomIn_Clicked = new Command<string>((key) =>
            {
                ImageController.btnZoomIn_Clicked(imgCrop);
                ShowSave = true;
            });

            /// 缩小一倍
            btnZoomOut_Clicked = new Command<string>((key) =>
            {
                ImageController.btnZoomOut_Clicked(imgCrop);
                ShowSave = true;
            });

            /// 往上移动
            btnUp_Clicked = new Command<string>((key) =>
            {
                ImageController.btnUp_Clicked(imgCrop);
                ShowSave = true;
            });

            /// 往下移动
            btnDown_Clicked = new Command<string>((key) =>
            {
                ImageController.btnDown_Clicked(imgCrop);
                ShowSave = true;
            });

            /// 往左边移动
            btnLeft_Clicked = new Command<string>((key) =>
            {
                ImageController.btnLeft_Clicked(imgCrop);
                ShowSave = true;
            });

            /// 往右边移动
            btnRight_Clicked = new Command<string>((key) =>
            {
                ImageController.btnRight_Clicked(imgCrop);
                ShowSave = true;
            });
        }

        /// <summary>
        /// 开始拾取
        /// </summary>
        private async Task StartPickPhotoAsync()
        {
            // Fills GiftCardImage.ImageBlob by platform, then runs one shared tail: save the
            // image, show it, and link it into App.CurrentCard. Returning early on a missing or
            // rejected file skips that whole tail.
            Page currentPage = Xamarin.Forms.Application.Current.MainPage;
            string osPlatform = Device.RuntimePlatform;

            switch (osPlatform)
            {
                case Device.Android:
                case Device.iOS:
                    // Android and iOS: the picked file is re-encoded through FFImageLoading as
                    // JPEG at quality 80, and the file at that path is deleted once its bytes are
                    // in the blob.
                    MediaFile file = await PhotoController.PickPhoto(currentPage);
                    if (file == null || string.IsNullOrWhiteSpace(file.Path) || !ImageCheckExtension(file.Path)) return;

                    var sImage = ImageService.Instance.LoadFile(file.Path);

                    var albumByteArray = FileController.GetByteArray(await sImage.AsJPGStreamAsync(80));

                    GiftCardImage.ImageBlob = albumByteArray;

                    var fileTemp = await PCLStorage.FileSystem.Current.GetFileFromPathAsync(file.Path);
                    if (fileTemp != null) await fileTemp.DeleteAsync();
                    break;

                case Device.UWP:
                    file = await PhotoController.PickPhoto(currentPage);
                    if (file == null || string.IsNullOrWhiteSpace(file.Path) || !ImageCheckExtension(file.Path)) return;

                    // UWP adds a disk cache and downsampling with a 1500 by 1500 target before the
                    // same quality 80 JPEG encode.
                    var sampleImageUwp = ImageService.Instance.LoadFile(file.Path)
                                                    .WithCache(FFImageLoading.Cache.CacheType.Disk)
                                                    .DownSample(width: 1500, height: 1500);

                    var albumByteArrayUwp = FileController.GetByteArray(await sampleImageUwp.AsJPGStreamAsync(80));

                    GiftCardImage.ImageBlob = albumByteArrayUwp;

                    var fileTempUwp = await PCLStorage.FileSystem.Current.GetFileFromPathAsync(file.Path);
                    if (fileTempUwp != null) await fileTempUwp.DeleteAsync();
                    break;

                case Device.macOS:
                    // macOS picks a path through App.MobileApp.Pickfile and does not delete the
                    // file afterwards.
                    var selectedImage = App.MobileApp.Pickfile();
                    if (selectedImage == null || string.IsNullOrWhiteSpace(selectedImage) || !ImageCheckExtension(selectedImage)) return;

                    var sImageFile = ImageService.Instance.LoadFile(selectedImage);

                    var fileByteArray = FileController.GetByteArray(await sImageFile.AsJPGStreamAsync(80));

                    GiftCardImage.ImageBlob = fileByteArray;
                    break;

                // Unlisted platforms go on to the tail with the blob unchanged, so the existing
                // image is saved and linked again.
                default:
                    break;
            }

            // The image is saved before its id and path are copied below, so App.CurrentCard gets
            // the values the save leaves on the record.
            await GiftCardController.GiftCardImage_Save(GiftCardImage);
            ImageRefresh(GiftCardImage.ImageBlob);
            ImageController.CropViewReset(imgCrop);
            slBlankVisible = false;
            imgCropVisible = true;
            fmImageVisible = true;
            ShowSave = true;

            /// 照片类型
            switch(ImageType)
            {
                case CardPhotoType.FrontCard:
                    App.CurrentCard.PhotoPathFront = GiftCardImage.ImagePath;
                    App.CurrentCard.fk_GiftCardImageId_PhotoFront = GiftCardImage.GiftCardImageId;
                    break;
                case CardPhotoType.BackCard:
                    App.CurrentCard.PhotoPathBack = GiftCardImage.ImagePath;
                    App.CurrentCard.fk_GiftCardImageId_PhotoBack = GiftCardImage.GiftCardImageId;
                    break;
                case CardPhotoType.Receipt:
                    App.CurrentCard.PhotoPathReceipt = GiftCardImage.ImagePath;
                    App.CurrentCard.fk_GiftCardImageId_PhotoReceipt = GiftCardImage.GiftCardImageId;
                    break;
            }

            await GiftCardController.GiftCard_Save(App.CurrentCard, false);
        }

        /// <summary>
        /// 开始拍照
        /// </summary>
        private async Task StartTakePhotoAsync()
        {
            // Same flow as StartPickPhotoAsync, but the camera writes into
            // PhotoController.FOLDER_CARD, and the Android and iOS path is kept in
            // Debug_RawPhotoUrl for crash reports.
            Page currentPage = Xamarin.Forms.Application.Current.MainPage;
            string osPlatform = Device.RuntimePlatform;

            switch (osPlatform)
            {
                case Device.Android:
                case Device.iOS:
                    MediaFile file = await PhotoController.TakePhoto(currentPage, PhotoController.FOLDER_CARD);
                    if (file == null || string.IsNullOrWhiteSpace(file.Path) || !ImageCheckExtension(file.Path)) return;

                    // Debug
                    Debug_RawPhotoUrl = file.Path;

                    var sImage = ImageService.Instance.LoadFile(file.Path);

                    var albumByteArray = FileController.GetByteArray(await sImage.AsJPGStreamAsync(80));
                    GiftCardImage.ImageBlob = albumByteArray;
                    var fileTemp = await PCLStorage.FileSystem.Current.GetFileFromPathAsync(file.Path);
                    if (fileTemp != null) await fileTemp.DeleteAsync();
                    break;

                case Device.UWP:
                    file = await PhotoController.TakePhoto(currentPage, PhotoController.FOLDER_CARD);
                    if (file == null || string.IsNullOrWhiteSpace(file.Path) || !ImageCheckExtension(file.Path)) return;

                    var sampleImageUwp = ImageService.Instance.LoadFile(file.Path)
                                                    .WithCache(FFImageLoading.Cache.CacheType.Disk)
                                                    .DownSample(width: 1500, height: 1500);

                    var albumByteArrayUwp = FileController.GetByteArray(await sampleImageUwp.AsJPGStreamAsync(80));

                    GiftCardImage.ImageBlob = albumByteArrayUwp;
                    var fileTempUwp = await PCLStorage.FileSystem.Current.GetFileFromPathAsync(file.Path);
                    if (fileTempUwp != null) await fileTempUwp.DeleteAsync();
                    break;

                // macOS returns at once, so nothing is saved or linked.
                case Device.macOS:
                    return;

                default:
                    break;
            }

            // From here the tail matches StartPickPhotoAsync: save, refresh, reset, show the
            // image, link it and save the card.
            await GiftCardController.GiftCardImage_Save(GiftCardImage);

            ImageRefresh(GiftCardImage.ImageBlob);
            ImageController.CropViewReset(imgCrop);
            slBlankVisible = false;
            imgCropVisible = true;
            fmImageVisible = true;
            ShowSave = true;

            /// 照片类型
            switch (ImageType)
            {
                case CardPhotoType.FrontCard:
                    App.CurrentCard.PhotoPathFront = GiftCardImage.ImagePath;
                    App.CurrentCard.fk_GiftCardImageId_PhotoFront = GiftCardImage.GiftCardImageId;
                    break;
                case CardPhotoType.BackCard:
                    App.CurrentCard.PhotoPathBack = GiftCardImage.ImagePath;
                    App.CurrentCard.fk_GiftCardImageId_PhotoBack = GiftCardImage.GiftCardImageId;
                    break;
                case CardPhotoType.Receipt:
                    App.CurrentCard.PhotoPathReceipt = GiftCardImage.ImagePath;
                    App.CurrentCard.fk_GiftCardImageId_PhotoReceipt = GiftCardImage.GiftCardImageId;
                    break;
            }

            await GiftCardController.GiftCard_Save(App.CurrentCard, false);
        }

        #endregion Command
    }
}
