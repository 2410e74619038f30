/*
 * Handles file storage for the app: reading embedded resources, reading, checking, writing and
 * deleting text files in PCLStorage local-storage folders, writing image bytes, and managing the
 * SQLite database file. The read and check helpers resolve a folder under
 * FileSystem.Current.LocalStorage, confirm it exists, then act on one file, giving an empty or
 * false result instead of throwing when the folder or file is missing. The database methods work
 * as a set: DbFile_Init seeds the database from an embedded resource on first run, DbFile_Backup
 * copies it into the "ss" folder under a timestamped name and a fixed active name, and
 * DbFile_Restore swaps a copy back in.
 */
using System;
using System.Collections.Generic;
using System.IO;
using PCLStorage;
using Xamarin.Forms;
using System.Reflection;
using System.Threading.Tasks;
using System.Threading;
using giftcardbal.Model;
using System.Linq;
using velrelor.lib.mob.Model;
using Newtonsoft.Json;
using FFImageLoading;
using FFImageLoading.Transformations;
using FFImageLoading.Work;
using FFImageLoading.Cache;

namespace giftcardbal.Controller
{
    public class FileController
    {
        public static string ReadResourceFile(string fileName)
        {
            // The manifest name is AppController.RESOURCENAMESPACE followed directly by fileName
            // with no separator added, so fileName must match the embedded name exactly. A missing
            // resource gives a null stream, which the StreamReader constructor rejects with
            // ArgumentNullException.
            Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(AppController.RESOURCENAMESPACE + fileName);
            // Disposing the reader also disposes the resource stream.
            using (StreamReader reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }


        public static async Task<List<IFile>> ReadFileList(string folderName)
        {
            // Never returns null: a missing folder and an empty folder both give an empty list.
            List<IFile> fileNameList = new List<IFile>();

            IFolder rootFolder = FileSystem.Current.LocalStorage;
            if (await rootFolder.CheckExistsAsync(folderName) == ExistenceCheckResult.FolderExists)
            {
                IFolder folder = await rootFolder.GetFolderAsync(folderName);
                if (folder != null)
                {
                    IList<IFile> files = await folder.GetFilesAsync();
                    if (files.Count > 0)
                        fileNameList.AddRange(files);
                }
            }
            return fileNameList;
        }


        /// <summary>
        /// Creates or replaces destName in destinationFolder and streams the source into it with an
        /// 81920-byte buffer. The result is always true; failures surface as exceptions instead,
        /// and a cancellation during the copy leaves a partly written destination file.
        /// </summary>
        public static async Task<bool> CopyFileTo(IFile file, IFolder destinationFolder, string destName, CancellationToken cancellationToken = default(CancellationToken))
        {
            using (var outFileStream = await (await destinationFolder.CreateFileAsync(destName, CreationCollisionOption.ReplaceExisting, cancellationToken)).OpenAsync(PCLStorage.FileAccess.ReadAndWrite, cancellationToken))
            using (var sourceStream = await file.OpenAsync(PCLStorage.FileAccess.Read, cancellationToken))
            {
                await sourceStream.CopyToAsync(outFileStream, 81920, cancellationToken);
            }

            return true;
        }

        public static async Task<FileResult> ReadFile(string folderName, string fileName)
        {
            // Success and FileExist both start false and are set true together only when the file
            // is found and read, so FileText is unset whenever Success is false.
            FileResult result = new FileResult();
            result.Success = false;
            result.FileExist = false;

            IFolder rootFolder = FileSystem.Current.LocalStorage;
            if (await rootFolder.CheckExistsAsync(folderName) == ExistenceCheckResult.FolderExists)
            {
                IFolder folder = await rootFolder.GetFolderAsync(folderName);
                if (folder != null)
                {
                    if(await folder.CheckExistsAsync(fileName) ==ExistenceCheckResult.FileExists)
                    {
                        IFile file = await folder.GetFileAsync(fileName);
                        string s = await file.ReadAllTextAsync();

                        result.FileExist = true;
                        result.FileText = s;
                        result.Success = true;

                        lori.lib.mob.Controller.DebugController.Log("Read File:" + System.IO.Path.Combine(folder.Path, file.Name));

                        return result;
                    }

                }
            }

            return result;
        }


        public static async Task<bool> CheckFile(string folderName, string fileName)
        {


            IFolder rootFolder = FileSystem.Current.LocalStorage;
            if (await rootFolder.CheckExistsAsync(folderName) == ExistenceCheckResult.FolderExists)
            {
                IFolder folder = await rootFolder.GetFolderAsync(folderName);
                if (folder != null)
                {
                    if(await folder.CheckExistsAsync(fileName) == ExistenceCheckResult.FileExists)
                    {
                        // The whole file is read, so a file that exists but holds only whitespace
                        // counts as absent; a file containing just two spaces and a newline
                        // returns false.
                        var s = await (await folder.GetFileAsync(fileName)).ReadAllTextAsync();
                        if (!string.IsNullOrWhiteSpace(s))
                            return true;
                    }
                }
            }
            return false;
        }


        public static async Task<IFile> SaveFile(string folderName, string fileName, string fileText)
        {
            // OpenIfExists creates the folder on first use and reuses it afterwards;
            // ReplaceExisting then discards any earlier file of that name before the text is
            // written.
            IFolder folder = await FileSystem.Current.LocalStorage.CreateFolderAsync(folderName, CreationCollisionOption.OpenIfExists);
            IFile file = await folder.CreateFileAsync(fileName, CreationCollisionOption.ReplaceExisting);
            await file.WriteAllTextAsync(fileText);

            lori.lib.mob.Controller.DebugController.Log("Write File:" + System.IO.Path.Combine(folder.Path, file.Name));
            return file;
        }

        public static async Task<bool> SavePNG(string filePath, byte[] png)
        {
            // Created anew, or emptied when it exists, so no bytes of an older, longer file remain.
            IFolder destinationFolder = await FileSystem.Current.GetFolderFromPathAsync(Path.GetDirectoryName(filePath));
            IFile file = await destinationFolder.CreateFileAsync(Path.GetFileName(filePath), CreationCollisionOption.ReplaceExisting);
            using (MemoryStream memoryStreamHandler = new MemoryStream())
            {
                await memoryStreamHandler.WriteAsync(png, 0, png.Length);
                using (Stream fileStreamHandler = await file.OpenAsync(PCLStorage.FileAccess.ReadAndWrite))
                {
                    // Writing left the memory stream positioned at its end; without this rewind
                    // CopyToAsync would start there and copy nothing into the file.
                    memoryStreamHandler.Position = 0;
                    await memoryStreamHandler.CopyToAsync(fileStreamHandler);
                }
            }

            lori.lib.mob.Controller.DebugController.Log("Write PNG:" + filePath);
            return true;
        }


        /// <summary>
        /// data is rewound to its start before reading, so the whole stream is written whatever its
        /// current position; it must be seekable and report Length.
        /// </summary>
        public static async Task<bool> SavePNG(string filePath, Stream data)
        {
            IFolder destinationFolder = await FileSystem.Current.GetFolderFromPathAsync(Path.GetDirectoryName(filePath));
            IFile file = await destinationFolder.CreateFileAsync(Path.GetFileName(filePath), CreationCollisionOption.ReplaceExisting);

            // "Convert" Stream to Byte[]
            byte[] bytes = new byte[data.Length];
            data.Seek(0, SeekOrigin.Begin);
            data.Read(bytes, 0, bytes.Length);

            // Write byte[] to local file
            using (Stream outputStream = await file.OpenAsync(PCLStorage.FileAccess.ReadAndWrite))
            {
                outputStream.Write(bytes, 0, bytes.Length);
            }

            lori.lib.mob.Controller.DebugController.Log("Write PNG:" + filePath);
            return true;
        }


        /// <summary>
        /// Copies an entire seekable stream into a new array sized from data.Length, reading from
        /// the start; GiftCardImage_Save uses it on the JPEG streams FFImageLoading returns.
        /// </summary>
        public static byte[] GetByteArray(Stream data)
        {
            byte[] bytes = new byte[data.Length];
            data.Seek(0, SeekOrigin.Begin);
            data.Read(bytes, 0, bytes.Length);
            return bytes;


        }


        /// <summary>
        /// Deletes the named folder; a missing folder is not an error, and the result is true in
        /// both cases.
        /// </summary>
        public static async Task<bool> ClearSetting(string folderName)
        {
            IFolder rootFolder = FileSystem.Current.LocalStorage;
            if (await rootFolder.CheckExistsAsync(folderName) == ExistenceCheckResult.FolderExists)
            {
                IFolder folder = await rootFolder.GetFolderAsync(folderName);
                if (folder != null)
                {
                    await folder.DeleteAsync();
                }
            }
            return true;

        }


        /// <summary>
        /// Only UWP gets a prefix: "icon.png" becomes "Assets" joined with "icon.png", while iOS,
        /// Android, macOS and any other platform get the name back unchanged.
        /// </summary>
        public static string ImagePath(string filename)
        {
            string platform = Device.RuntimePlatform;
            if (platform == Device.iOS)
                return filename;
            else if (platform == Device.Android)
                return filename;
            else if (platform == Device.macOS)
                return filename;
            else if (platform == Device.UWP)
                return System.IO.Path.Combine("Assets", filename);

            return filename;
        }


        public static string DbFile_Init()
        {
            // The embedded resource and the file on disk share the name DbController.DbFileName,
            // and the resource is looked up in the assembly that defines GiftCard.
            string resourceFileName = Controller.DbController.DbFileName;
            var assembly = typeof(GiftCard).GetTypeInfo().Assembly;
            string dbPath = App.MobileApp.GetDbPath("");
            string fullPathToFile = Path.Combine(dbPath, resourceFileName);

            // Check if folder exists 
            if (!System.IO.Directory.Exists(dbPath))
                System.IO.Directory.CreateDirectory(dbPath);

            // if it doesn't exist, copy it from the resources
            if (!File.Exists(fullPathToFile))
            {
                // An existing database file is never overwritten, so user data survives later
                // launches; only the first run copies the bundled file, 2048 bytes at a time.
                using (BinaryReader br = new BinaryReader(assembly.GetManifestResourceStream(AppController.RESOURCENAMESPACE + resourceFileName)))
                {
                    using (BinaryWriter bw = new BinaryWriter(new FileStream(fullPathToFile, FileMode.Create)))
                    {
                        byte[] buffer = new byte[2048];
                        int length = 0;
                        while ((length = br.Read(buffer, 0, buffer.Length)) > 0)
                            bw.Write(buffer, 0, length);
                    }

                }

            }
            // The full path is returned whether or not a copy was made.
            return fullPathToFile;
        }

        public static async Task<bool> DbFile_Backup()
        {
            // The checkpoint is awaited before any copy, and only the main database file is
            // copied, not its -wal or -shm files.
            await App.Database.DB_Checkpoint();


            IFolder destinationFolder = await FileSystem.Current.LocalStorage.CreateFolderAsync("ss", CreationCollisionOption.OpenIfExists);

            string fileName = DbController.DbFileName;
            string dbPath = App.MobileApp.GetDbPath(fileName);
            IFile fileFrom = await FileSystem.Current.GetFileFromPathAsync(dbPath);

            // DateTime.Now gives local time; two backups within the same second share a name, and
            // the second replaces the first through CopyFileTo's ReplaceExisting.
            string fileNameFormat = "gcb-sqlite-" + DateTime.Now.ToString("yyyyMMdd-HHmmss") + ".db3";
            string fileNameActive = "gcb-sqlite-active.db3";

            await CopyFileTo(fileFrom, destinationFolder, fileNameFormat);
            // The fixed-name copy is overwritten on every backup and is the file DbFile_Restore
            // reads by default, while the timestamped copies accumulate.
            await CopyFileTo(fileFrom, destinationFolder, fileNameActive);
            return true;
        }

        public static async Task<bool> DbFile_Restore(string fileName = "gcb-sqlite-active.db3")
        {
            // The backup is looked up in the "ss" folder that DbFile_Backup writes to. If it is
            // missing, nothing is deleted and false is returned.
            string fileFromPath = System.IO.Path.Combine(FileSystem.Current.LocalStorage.Path, "ss", fileName);
            IFile fileFrom = await FileSystem.Current.GetFileFromPathAsync(fileFromPath);
            if (fileFrom == null)
            {
                return false;
            }

            // The connection is closed before its files are deleted, and this method does not
            // reopen it, so it stays closed when the method returns.
            await App.Database.DB_Checkpoint();
            await App.Database.database.CloseAsync();

            // The -shm and -wal files belong to the database being replaced; deleting them keeps a
            // leftover write-ahead log from being applied to the restored file.
            string dbShmFileName =  Controller.DbController.DbFileName + "-shm";
            string dbShmFilePath = App.MobileApp.GetDbPath(dbShmFileName);
            IFile shmFile = await FileSystem.Current.GetFileFromPathAsync(dbShmFilePath);
            if(shmFile !=null)
            {
                await shmFile.DeleteAsync();
            }

            string dbWalFileName = Controller.DbController.DbFileName + "-wal";
            string dbWalFilePath = App.MobileApp.GetDbPath(dbWalFileName);
            IFile walFile = await FileSystem.Current.GetFileFromPathAsync(dbWalFilePath);
            if (walFile !=null)
            {
                await walFile.DeleteAsync();
            }

            string dbFileName = Controller.DbController.DbFileName;
            string dbFilePath = App.MobileApp.GetDbPath(dbFileName);
            IFile dbFile = await FileSystem.Current.GetFileFromPathAsync(dbFilePath);
            if (dbFile != null)
            {
                await dbFile.DeleteAsync();
            }



            if (fileFrom != null)
            {
                string folderTo = App.MobileApp.GetDbPath("");
                IFolder destinationFolder = await FileSystem.Current.GetFolderFromPathAsync(folderTo);

                // The backup lands under DbController.DbFileName in the folder GetDbPath("")
                // names, the same place DbFile_Init puts the database.
                await CopyFileTo(fileFrom, destinationFolder, Controller.DbController.DbFileName);
            }
            return true;
        }
    }
}
