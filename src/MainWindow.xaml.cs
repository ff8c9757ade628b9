/*
 * Runs a WPF game launcher window that keeps one of two game clients, chosen by
 * Settings.Default.isShadowlands, in step with a server. On load it moves its own executable under
 * CommonApplicationData if needed, starts the tray icon and a 30-second online-count poller, then
 * works on the active client. For that client it clears the cache, rewrites its realm or portal
 * config, deletes files named by a server delete list and checks its own version against the
 * server. When the version matches, a background download fetches a patch list, hashes local files
 * with MD5, queues mismatches and downloads each one with range resume into a ".upd" file that
 * replaces the target. Shared fields carry the list path, counters and Stopwatch between the
 * download callback and UpdateProgressbar, and the anyDownloads flag blocks play, folder changes
 * and deletion while that loop runs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Cache;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using IWshRuntimeLibrary;
using JalleLor.Properties;
using JalleLor.Utils;
using Application = System.Windows.Application;
using ContextMenu = System.Windows.Controls.ContextMenu;
using File = System.IO.File;
using FolderBrowserDialog = System.Windows.Forms.FolderBrowserDialog;
using HttpWebRequest = System.Net.HttpWebRequest;
using HttpWebResponse = System.Net.HttpWebResponse;
using MouseEventArgs = System.Windows.Forms.MouseEventArgs;

namespace JalleLor
{
    public partial class MainWindow : Window
    {
        private delegate void MakeLoadTextIndicator(string text);

        private delegate void UpdateProgress(int percent, long bytesReceived, long totalBytesReceive);

        /// <summary>
        /// Files counted as up to date or downloaded in the current sync, shown as the first number
        /// of the "(n/m)" progress text; AutoUpdate resets it to zero before each sync.
        /// </summary>
        private int _count;
        /// <summary>
        /// Line count of the downloaded patch list, the second number of the progress count;
        /// DeletePatches also sets it.
        /// </summary>
        private int _length;
        /// <summary>
        /// Game folder of the running sync; the end-of-sync sweep deletes ".upd" files under it.
        /// The HD buttons and the FileSync methods with hash checks off also overwrite it.
        /// </summary>
        private string _gPath;
        private string _patchListUrl;
        private string _deleteListUrl;
        /// <summary>
        /// Files whose presence or hash failed the check, filled by the patch list pass and drained
        /// in order by the download loop.
        /// </summary>
        private Queue<PatchFileInfo> patchQueue = new Queue<PatchFileInfo>();
        /// <summary>
        /// True while the download loop runs; CanDoIt reads it to refuse launching, folder changes
        /// and deletion during an update.
        /// </summary>
        public bool anyDownloads = false;
        /// <summary>
        /// Sum of the listed sizes of every queued file, the total shown in the progress text.
        /// </summary>
        private long totalBytes = 0;
        /// <summary>
        /// Bytes counted toward totalBytes so far, including the length of any resumed partial
        /// file; shown as the loaded amount.
        /// </summary>
        private long currentBytes = 0;
        /// <summary>
        /// Bytes of the current file, including a resumed partial, used for the file progress bar
        /// percentage; reset after each file.
        /// </summary>
        private long currentFileBytes = 0;
        /// <summary>
        /// Bytes actually received over the network in this run, used for the speed figure.
        /// </summary>
        public long receivedBytes = 0;
        /// <summary>
        /// Network bytes of the current file, used by the speed limiter and reset after each file.
        /// </summary>
        public long receivedFileBytes = 0;
        /// <summary>
        /// GetTempFileName creates a new empty temporary file when the window is built; the patch
        /// list is downloaded over it and DeletePatches rereads whatever list it holds, so before
        /// any sync it has zero lines.
        /// </summary>
        private string tempPath = Path.GetTempFileName();
        /// <summary>
        /// Started when the patch list download begins; the speed text and the speed limiter divide
        /// byte counts by its elapsed time. It is reset after a list failure and after the download
        /// loop.
        /// </summary>
        public Stopwatch sw = new Stopwatch();

        /// <summary>
        /// Created once by CreateTrayIcon; miClose_Click hides it before shutdown.
        /// </summary>
        private NotifyIcon TrayIcon;
        /// <summary>
        /// The "TrayMenu" resource from the window's XAML, opened on a right click of the tray
        /// icon.
        /// </summary>
        private ContextMenu TrayMenu;


        [DllImport("user32.dll", EntryPoint = "SendMessage")]
        private static extern IntPtr SendMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        private const UInt32 WmKeydown = 0x0100;
        private const UInt32 WmKeyup = 0x0101;
        private const UInt32 WmChar = 0x0102;
        private const Int32 VkReturn = 0x0D;
        private const Int32 VkTab = 0x09;

        public MainWindow()
        {
            InitializeComponent();
            // Version and online labels start empty; Window_Loaded fills the version and the
            // online monitor fills the count.
            tblVersion.Text = string.Empty;
            tblOnline.Text = string.Empty;
            // Creates the folder that ToMyDirectory copies the launcher into, so File.Copy there
            // has a directory to write to.
            if(!Directory.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Teldadex")))
            {
                Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Teldadex"));
            }

        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Must run first: when the launcher is not running from its CommonApplicationData
            // copy, this copies itself there, starts the copy and exits the process, so nothing
            // below runs in that instance.
            ToMyDirectory();

            // Sets the IsDefault flags on the two game views; the later FileSync or FileSyncWotlk
            // choice and every status method read those flags, so this has to come before them.
            if(!Settings.Default.isShadowlands)
            {
                SetWotlkGame();
            }
            else
            {
                SetShadowlandsGame();
            }

            string myVersion = GetMyVersion();
            tblVersion.Text = "(Launcher ver. " + myVersion + ")";

            

            //Запускаем трэй
            CreateTrayIcon();
            //запуск монитора онлайн
            StartOnlineMonitor();
            //Загружаем новости
            news_box.SetNews(LauncherConfigs.launcherNewsFileUrl);
            //Проверка наличия HD моделей
            if(File.Exists(SetPath("patch-ruRU-7.mpq.HD")))
            {
                // SetPath maps "patch-ruRU-7.mpq.HD" into the Wotlk Data\ruRU folder; when that
                // renamed file exists the HD patch is switched off, so only the enable button is
                // offered.
                btnHDmodelsDisable.Visibility = Visibility.Hidden;
                btnHDmodelsEnable.Visibility = Visibility.Visible;
            }
            else
            {
                btnHDmodelsDisable.Visibility = Visibility.Visible;
                btnHDmodelsEnable.Visibility = Visibility.Hidden;
            }


            LoadSettings();
            

            // Only the active client is synced, because SetWotlkGame and SetShadowlandsGame leave
            // exactly one of the two flags set.
            if(shadowlandsGame.IsDefault)
            {
                FileSync();
            }

            if(Wotlk_Game.IsDefault)
            {
                FileSyncWotlk();
            }
        }

        /// <summary>
        /// Shows the two saved game folders and the launcher's own folder in the settings text
        /// blocks; called again after every folder change so the labels follow the settings.
        /// </summary>
        private void LoadSettings()
        {
            tblGamePath.Text = Settings.Default.gameFolder;
            tblGamePathWotlk.Text = Settings.Default.gameFolderWotlk;
            tblLauncherPath.Text = AppDomain.CurrentDomain.BaseDirectory;
        }

        /// <summary>
        /// Decides whether the Wotlk folder can be synced and starts UpdateClient for it; a missing
        /// folder setting is filled in when the launcher itself sits in a client folder.
        /// </summary>
        private void FileSyncWotlk()
        {
            // With hash verification off, the only work is clearing the Cache folder and recording
            // _gPath; no realmlist rewrite, patch deletion, version check or download happens, and
            // the method returns before video_box is shown.
            if(Settings.Default.DisableHashFilesVerification)
            {
                SetReadyMode("Проверка хеша файлов отключена");
                if(Settings.Default.gameFolderWotlk != null && !Settings.Default.gameFolderWotlk.Equals("Не задано"))
                {
                    _gPath = Settings.Default.gameFolderWotlk;
                    var cachePath = Path.Combine(Settings.Default.gameFolderWotlk,"Cache");
                    try
                    {
                        // Recursive delete; failures such as a missing Cache folder are swallowed,
                        // since an absent cache needs no clearing.
                        Directory.Delete(cachePath, true);
                    }
                    catch {}
                }
                return;
            }

            var needToCheckFiles = false;

            // "Не задано" is the sentinel for an unset folder, written by
            // SetNoClientPathModeWotlk. When unset, the launcher's own base directory is tried
            // and, if it looks like a client, saved as the folder; otherwise nothing is synced.
            if(Settings.Default.gameFolderWotlk == null || Settings.Default.gameFolderWotlk.Equals("Не задано"))
            {
                    
                    
                if(IsDirectoryAcceptable(AppDomain.CurrentDomain.BaseDirectory))
                {
                    Settings.Default.gameFolderWotlk = AppDomain.CurrentDomain.BaseDirectory;
                    Settings.Default.Save();
                    tblGamePathWotlk.Text = Settings.Default.gameFolderWotlk;
                    needToCheckFiles = true;
                }
            }
            else
            {
                // A saved folder is rechecked on every call, so a client moved or deleted since it
                // was chosen is not synced.
                needToCheckFiles =  IsDirectoryAcceptable(Settings.Default.gameFolderWotlk);
                
            }

            if(needToCheckFiles)
            {
                SetReadyMode("Проверка файлов...");
                // UpdateClient picks its mode from Settings.Default.isShadowlands, not from this
                // method, so the setting and the method called must agree.
                UpdateClient(Settings.Default.gameFolderWotlk);
            }

            video_box.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Same flow as FileSyncWotlk for the gameFolder setting, with a client accepted only when
        /// it has a _retail_ subfolder.
        /// </summary>
        private void FileSync()
        {
            if(Settings.Default.DisableHashFilesVerification)
            {
                SetReadyMode("Проверка хеша файлов отключена");
                if(Settings.Default.gameFolder != null && !Settings.Default.gameFolder.Equals("Не задано"))
                {
                    _gPath = Settings.Default.gameFolder;
                    var cachePath = Path.Combine(Settings.Default.gameFolder,"Cache");
                    try
                    {
                        Directory.Delete(cachePath, true);
                    }
                    catch {}
                }
                return;
            }

            var needToCheckFiles = false;

            if(Settings.Default.gameFolder == null || Settings.Default.gameFolder.Equals("Не задано"))
            {
                    
                    
                if(IsDirectoryAcceptableShadowlands(AppDomain.CurrentDomain.BaseDirectory))
                {
                    Settings.Default.gameFolder = AppDomain.CurrentDomain.BaseDirectory;
                    Settings.Default.Save();
                    tblGamePath.Text = Settings.Default.gameFolder;
                    needToCheckFiles = true;
                }
            }
            else
            {
                needToCheckFiles =  IsDirectoryAcceptableShadowlands(Settings.Default.gameFolder);
                
            }

            if(needToCheckFiles)
            {
                SetReadyMode("Проверка файлов...");
                UpdateClient(Settings.Default.gameFolder);
            }

            video_box.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// A folder counts as a Wotlk client when either Data\ruRU\realmlist.wtf or Wow.exe sits in
        /// it; a folder holding only Wow.exe passes.
        /// </summary>
        private bool IsDirectoryAcceptable(string path)
        {
            if(File.Exists(Path.Combine(path,"Data\\ruRU\\realmlist.wtf")))
            {
                return true;
            }

            if(File.Exists(Path.Combine(path,"Wow.exe")))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Only the presence of a _retail_ subdirectory is checked; its contents are not looked at.
        /// </summary>
        private bool IsDirectoryAcceptableShadowlands(string path)
        {
            if(Directory.Exists(Path.Combine(path,"_retail_")))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// A valid choice is saved, gets a shortcut to the running launcher inside it, refreshes
        /// the labels and starts a sync. An invalid one asks whether to retry, and Yes reopens this
        /// dialog through TryToFindFolderWotlk until the user picks a valid folder, cancels or
        /// answers No.
        /// </summary>
        private void ShowFolderDialogWotlk()
        {
            var dlg = new FolderBrowserDialog
            {
                Description = "Выберите папку с клиентом игры", RootFolder = Environment.SpecialFolder.MyComputer,
                ShowNewFolderButton = false
            };
            if(dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                if(IsDirectoryAcceptable(dlg.SelectedPath))
                {
                    var chosenPath = dlg.SelectedPath;

                    Settings.Default.gameFolderWotlk = chosenPath;
                    Settings.Default.Save();

                    // The two-argument CreateShortcut writes the ".lnk" file into the chosen game
                    // folder, not onto the desktop.
                    CreateShortcut(Process.GetCurrentProcess().MainModule.FileName,chosenPath);

                    LoadSettings();
                    FileSyncWotlk();
                }
                else
                {
                    var r = System.Windows.MessageBox.Show(
                        "Пожалуйста выберите корректную папку с игрой!\n\nПовторить попытку выбора?", "Ошибка выбора папки",
                        MessageBoxButton.YesNo, MessageBoxImage.Question);
                    TryToFindFolderWotlk(r);
                }
            }
        }

        /// <summary>
        /// Same as ShowFolderDialogWotlk, but validated with IsDirectoryAcceptableShadowlands,
        /// stored in gameFolder and followed by FileSync.
        /// </summary>
        private void ShowFolderDialog()
        {
            var dlg = new FolderBrowserDialog
            {
                Description = "Выберите папку с клиентом игры", RootFolder = Environment.SpecialFolder.MyComputer,
                ShowNewFolderButton = false
            };
            if(dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                if(IsDirectoryAcceptableShadowlands(dlg.SelectedPath))
                {
                    var chosenPath = dlg.SelectedPath;

                    Settings.Default.gameFolder = chosenPath;
                    Settings.Default.Save();

                    CreateShortcut(Process.GetCurrentProcess().MainModule.FileName,chosenPath);

                    LoadSettings();
                    FileSync();
                }
                else
                {
                    var r = System.Windows.MessageBox.Show(
                        "Пожалуйста выберите корректную папку с игрой!\n\nПовторить попытку выбора?", "Ошибка выбора папки",
                        MessageBoxButton.YesNo, MessageBoxImage.Question);
                    TryToFindFolderSL(r);
                }
            }
        }

        /// <summary>
        /// Keeps the launcher running from one place: the launcherExe name inside the folder the
        /// constructor creates.
        /// </summary>
        private void ToMyDirectory()
        {
            var myPath = string.Format("{0}\\Teldadex\\{1}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), LauncherConfigs.launcherExe);
            
            var needToCopyMySelf = true;

            // An ordinal string comparison with MainModule.FileName decides whether this process
            // already is the installed copy.
            if(Process.GetCurrentProcess().MainModule.FileName == myPath)
            {
                needToCopyMySelf = false;
            }

            if(needToCopyMySelf)
            {
                try
                {
                    if(File.Exists(myPath))
                    {
                        // Resets attributes such as read-only on an existing copy so File.Copy
                        // with overwrite can replace it.
                        File.SetAttributes(myPath, FileAttributes.Normal);
                    }
                    File.Copy(Process.GetCurrentProcess().MainModule.FileName, myPath, true);
                
                   
                }
                catch (Exception ex)
                {
                    System.Windows.MessageBox.Show(ex.ToString(), "Ошибка копирования", MessageBoxButton.OK,
                        MessageBoxImage.Hand);
                    // On a failed copy the error is shown and the launcher keeps running from
                    // where it was started.
                    needToCopyMySelf = false;
                }

                if(needToCopyMySelf)
                {
                    // The mutex is released before the copy starts so the new process can take it;
                    // then a desktop shortcut to the copy is made, the copy is launched and this
                    // file is scheduled for deletion.
                    App.ReleaseMutex();
                    CreateShortcut(myPath);
                    Process.Start(myPath);
                    DeleteMySelf();
                    Environment.Exit(0);
                }
            }
        }

        /// <summary>
        /// Only a Yes answer retries; any other answer ends the folder search.
        /// </summary>
        private void TryToFindFolderSL(MessageBoxResult retryResult)
        {
            if(retryResult != MessageBoxResult.Yes)
                return;

            ShowFolderDialog();
        }

        private void TryToFindFolderWotlk(MessageBoxResult retryResult)
        {
            if(retryResult != MessageBoxResult.Yes)
                return;

            ShowFolderDialogWotlk();
        }

        /// <summary>
        /// Starts a hidden cmd.exe that waits about two seconds through choice's default-answer
        /// timeout and then deletes this executable; this process exits at once so the file is no
        /// longer locked when Del runs.
        /// </summary>
        private void DeleteMySelf()
        {
            Process.Start(new ProcessStartInfo
            {                 
                Arguments = "/C choice /C Y /N /D Y /T 2 & Del \"" + Process.GetCurrentProcess().MainModule.FileName + "\"",
                WindowStyle = ProcessWindowStyle.Hidden,
                CreateNoWindow = true,
                FileName = "cmd.exe"
            });
            Environment.Exit(0);
        }

        /// <summary>
        /// Prepares the chosen client before patching: sets the list URLs for the current mode,
        /// clears its cache, rewrites the server config, then runs DeleteOldPatches and AutoUpdate
        /// in that order, so removals happen before the version check and new downloads.
        /// </summary>
        private void UpdateClient(string gPath)
        {
            _gPath = gPath;
            if(!Settings.Default.isShadowlands)
            {
                _patchListUrl = LauncherConfigs.PatchDownloadURL_wotlk;
                _deleteListUrl = LauncherConfigs.PatchToDelete_wotlk;
                var realmPath = Path.Combine(gPath,"Data\\ruRU\\realmlist.wtf");
                

                var cachePath = Path.Combine(gPath,"Cache");
                try
                {
                    // Cache-clear failures are ignored so that a missing folder does not stop the
                    // update.
                    Directory.Delete(cachePath,true);
                }
                catch(Exception)
                {
                }
                
                try
                {
                    // The realmlist text is fetched even when the file is absent, so a network
                    // failure here still lands in the catch below.
                    var realmlist = Utils.Utils.GetHTTP(LauncherConfigs.realmlistURL_wotlk);

                    if(File.Exists(realmPath))
                    {
                        var rFileAttributes = File.GetAttributes(realmPath);
                        // StreamWriter cannot open a read-only file, so that flag is cleared first
                        // while other attributes are kept.
                        if((rFileAttributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                        {

                            rFileAttributes = Utils.Utils.RemoveAttribute(rFileAttributes, FileAttributes.ReadOnly);
                            File.SetAttributes(realmPath, rFileAttributes);
                        }
                        
                        // The server text replaces the whole file; WriteLine adds a trailing
                        // newline.
                        var writer = new StreamWriter(realmPath);
                        writer.WriteLine(realmlist);
                            
                        writer.Flush();
                        writer.Close();
                    }
                    

                    DeleteOldPatches();
                    AutoUpdate();
                }
                catch(Exception ex)
                {

                    // Any failure, from the network or the file system, shows the message and
                    // reopens the folder dialog of the active game so the user can choose another
                    // folder.
                    System.Windows.MessageBox.Show(ex.Message + "\n\n" + ex.InnerException, ex.Source);
                    if(shadowlandsGame.IsDefault)
                    {
                        ShowFolderDialog();
                    }
                    else if(Wotlk_Game.IsDefault)
                    {
                        ShowFolderDialogWotlk();
                    }
                }
            }
            else
            {
               _patchListUrl = LauncherConfigs.PatchDownloadURL_shadowlands;
               _deleteListUrl = LauncherConfigs.PatchToDelete_shadowlands;

               // Config.WTF path under _retail_\WTF of the passed folder; InstallConfigShadowlands
               // builds its own path from Settings.Default.gameFolder instead.
               var configPath = Path.Combine(gPath,"_retail_\\WTF\\Config.WTF");
               

                var cachePath = Path.Combine(gPath,"_retail_\\Cache");
                try
                {
                    Directory.Delete(cachePath,true);
                }
                catch(Exception)
                {
                }
                
                try
                {
                    

                    if(!File.Exists(configPath))
                    {
                        InstallConfigShadowlands();
                    }
                    else
                    {
                        // Take(1).ToArray gives an array of zero or one lines, and Contains on it
                        // is LINQ equality, so it matches only when the first line is exactly the
                        // portal line; an empty file yields an empty array and also triggers
                        // InstallConfigShadowlands.
                        var firstLine = File.ReadLines(configPath).Take(1).ToArray();

                        if(!firstLine.Contains("SET portal \"logon.teldadex.example\""))
                        {
                            InstallConfigShadowlands();
                        }
                    }
                    DeleteOldPatches();
                    AutoUpdate();
                }
                catch(Exception ex)
                {

                    System.Windows.MessageBox.Show(ex.Message + "\n\n" + ex.InnerException, ex.Source);
                    if(shadowlandsGame.IsDefault)
                    {
                        ShowFolderDialog();
                    }
                    else if(Wotlk_Game.IsDefault)
                    {
                        ShowFolderDialogWotlk();
                    }
                }
            }  
        }

        /// <summary>
        /// Writes a three-line Config.WTF holding the portal line and ruRU text and audio locales
        /// whenever the file is missing or its first line differs from the portal line; a matching
        /// file is left untouched, and other settings in a rewritten file are lost.
        /// </summary>
        public void InstallConfigShadowlands()
        {
            var configPath = Path.Combine(Settings.Default.gameFolder,"_retail_\\WTF\\Config.WTF");
            if(!File.Exists(configPath))
            {
                var writer = new StreamWriter(configPath);
                writer.WriteLine("SET portal \"logon.teldadex.example\"");
                writer.WriteLine("SET textLocale \"ruRU\"");
                writer.WriteLine("SET audioLocale \"ruRU\"");
                writer.Close();

            }
            else
            {
                var firstLine = File.ReadLines(configPath).Take(1).ToArray();
                

                if(!firstLine.Contains("SET portal \"logon.teldadex.example\""))
                {
                    // Normal attributes let StreamWriter overwrite a read-only file; the new
                    // writer truncates it.
                    File.SetAttributes(configPath,FileAttributes.Normal);
                    var writer = new StreamWriter(configPath);
                
                    writer.WriteLine("SET portal \"logon.teldadex.example\"");
                    writer.WriteLine("SET textLocale \"ruRU\"");
                    writer.WriteLine("SET audioLocale \"ruRU\"");
                
                    writer.Close();
                }
                else if(firstLine[0] != "SET portal \"logon.teldadex.example\"")
                {
                    File.SetAttributes(configPath,FileAttributes.Normal);
                    var writer = new StreamWriter(configPath);
                
                    writer.WriteLine("SET portal \"logon.teldadex.example\"");
                    writer.WriteLine("SET textLocale \"ruRU\"");
                    writer.WriteLine("SET audioLocale \"ruRU\"");
                
                    writer.Close();
                }
            }
        }

        /// <summary>
        /// Reads the server delete list line by line; each line is a file name resolved by SetPath
        /// and deleted. Errors on a line, such as a locked file or a name SetPath rejects, are
        /// skipped silently.
        /// </summary>
        private void DeleteOldPatches()
        {
            var reader = Utils.Utils.GetHTTPStreamReader(_deleteListUrl);

            while(reader.ReadLine() is String line)
            {
                try
                {
                    var filePath = SetPath(line);
                    File.Delete(filePath);
                }
                catch(Exception)
                {
                }
            }
            reader.Close();
        }

        /// <summary>
        /// Maps a name from the server lists to an absolute path. Names with ".mpq" in any case
        /// plus "-ruRU-" go to Data\ruRU, others to Data, both under the Wotlk folder; with
        /// gameFolderWotlk "C:\G", "patch-ruRU-4.mpq" gives "C:\G\Data\ruRU\patch-ruRU-4.mpq" and
        /// "patch-5.MPQ" gives "C:\G\Data\patch-5.MPQ".
        /// </summary>
        private string SetPath(string item)
        {
            var wotlkFolder = Settings.Default.gameFolderWotlk;
            var shadowlandsFolder = Settings.Default.gameFolder;
            var root = wotlkFolder;
            string path;
            if(item.ToLower().Contains(".mpq") && item.Contains("-ruRU-"))
                path = string.Format("{0}\\Data\\ruRU\\{1}", wotlkFolder, item);
            else
                path = string.Format("{0}\\Data\\{1}", wotlkFolder, item);
            

            // Executable names are redirected: in Wotlk mode any name containing ".exe" goes to
            // the folder root, so "Wow.exe" becomes "C:\G\Wow.exe"; in isShadowlands mode the two
            // listed executables go under the gameFolder setting, and only then does the
            // containment root switch to it.
            if(!Settings.Default.isShadowlands)
            {
                if(item.ToLower().Contains(".exe"))
                {
                    path = string.Format("{0}\\{1}", wotlkFolder, item);
                }
            }
            else
            {
                if(item.ToLower().Contains("wow.exe"))
                {
                    path = string.Format("{0}\\_retail_\\{1}", shadowlandsFolder, item);
                    root = shadowlandsFolder;
                }
                else if(item.ToLower().Contains("arctium wow client launcher.exe"))
                {
                    path = string.Format("{0}\\{1}", shadowlandsFolder, item);
                    root = shadowlandsFolder;
                }
            }

            // Names that resolve outside the root, such as "..\..\x.dll", throw here; callers
            // catch this per line.
            if(!IsInsideFolder(path, string.Format("{0}\\", root)))
            {
                throw new InvalidDataException("Недопустимый путь файла: " + item);
            }

            return path;
        }

        /// <summary>
        /// Normalizes the base to a full path ending in exactly one separator before the prefix
        /// test, so "C:\G2\a" is not taken as inside "C:\G"; the comparison ignores case as Windows
        /// paths do.
        /// </summary>
        private static bool IsInsideFolder(string path, string baseFolder)
        {
            var fullBase = Path.GetFullPath(baseFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
        }

        private void AutoUpdate()
        {
            var serverVersions = Utils.Utils.GetHTTP(LauncherConfigs.launcherVersionUrl);
            var asmVersion = GetMyVersion();
            tblVersion.Text = "(Launcher ver. " + asmVersion + ")";

            SetReadyMode(null);
            if(serverVersions.Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).Contains(asmVersion))
            {
                // The gate reads PatchDownloadURL_wotlk in either mode, while the worker downloads
                // the _patchListUrl that UpdateClient set.
                if(LauncherConfigs.PatchDownloadURL_wotlk != string.Empty)
                {
                    var bw = new BackgroundWorker();
                    bw.DoWork += startDownloadBackgroundWorker_DoWork;
                    SetDownloadStatus("Инициализация...");
                    // Resets the finished-file count for the new progress text; the byte counters
                    // are not reset here.
                    _count = 0;
                    bw.RunWorkerAsync();
                }
            }
            else
            {
                var dr = System.Windows.MessageBox.Show("Доступна новая версия лаунчера. Обновить сейчас?", "Обновление", MessageBoxButton.YesNo,
                    MessageBoxImage.Question);
            if(dr == MessageBoxResult.Yes)
            {
                StartUpdate();
            } 
            }
            
        }

        private string GetMyVersion()
        {
            return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        /// <summary>
        /// Downloads the new launcher next to the current one; the name includes the current second
        /// (0 to 59), so it usually differs from an earlier download. On success it releases the
        /// mutex, starts the new executable with this executable's quoted path as its argument and
        /// exits; on failure it only shows the error.
        /// </summary>
        private void StartUpdate()
        {
            var fn = string.Format("LTeldadex-Update[{0}].exe", DateTime.Now.Second);
            var targetPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fn);
            using(var client = new WebClient
            {
                Proxy = null
            })
            {
                client.Headers.Add(HttpRequestHeader.UserAgent, "Teldadex Launcher Updater");
                client
                    .DownloadFileCompleted += delegate(object sender, AsyncCompletedEventArgs e)
                    {
                        if(e.Error != null)
                        {
                            System.Windows.MessageBox.Show(e.Error.Message, "Ошибка обновления", MessageBoxButton.OK, MessageBoxImage.Hand);
                            return;
                        }
                        App.ReleaseMutex();
                        Process.Start(targetPath,
                            "\"" + Process.GetCurrentProcess().MainModule.FileName + "\"");
                        Environment.Exit(0);
                    };
                client.DownloadFileAsync(new Uri(LauncherConfigs.launcherUrl), targetPath);
            }
        }

        /// <summary>
        /// Only starts the asynchronous patch list download into tempPath and the stopwatch, then
        /// returns; the real work runs in client_DownloadFileCompleted when the list arrives.
        /// </summary>
        private void startDownloadBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            var cl = new WebClient();
            cl.DownloadFileCompleted += client_DownloadFileCompleted;
            cl.DownloadFileAsync(new Uri(_patchListUrl), tempPath);
            sw.Start();
        }

        /// <summary>
        /// Runs the whole sync once the list arrives. It does blocking work (hashing, network
        /// reads, Thread.Sleep) on its own thread and sends every UI change through
        /// Dispatcher.Invoke. The first pass checks every list line and queues what is missing or
        /// changed, the second downloads the queue, then it reports completion and removes leftover
        /// ".upd" files.
        /// </summary>
        private void client_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            if(e.Error != null)
            {
                sw.Reset();
                // A failed list leaves the ready panel showing the error; nothing is queued or
                // downloaded.
                Dispatcher.Invoke(() => { SetReadyMode("Ошибка загрузки списка файлов: " + e.Error.Message); });
                return;
            }
            _length = File.ReadAllLines(tempPath).Length;
            using(var reader = new StreamReader(tempPath))
            {
                while(reader.ReadLine() is String line)
                {
                    try
                    {
                        // Each line is "url#name#md5#size", with the URL field cut at its first
                        // 'Ø'; a line "UØx#patch-ruRU-4.mpq#HASH#1048576" queues a 1048576-byte
                        // download of patch-ruRU-4.mpq from U when the local hash differs.
                        var parts = line.Split('#');
                        var filePath = SetPath(parts[1]);

                        // A sibling ".HD" file means the user switched that patch off with
                        // btnHDmodelsDisable_Click, so it is neither hashed, downloaded nor
                        // counted.
                        if(File.Exists(filePath + ".HD"))
                            continue;

                        Dispatcher.Invoke(() =>
                        {
                            SetDownloadStatus("Проверка файла: " + parts[1]);
                        });

                        var needDlFile = true;
                        if(File.Exists(filePath))
                        {
                            using(var f = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                            {
                                var md5 = new MD5CryptoServiceProvider();
                                // The hash is formatted as uppercase hex ("X2") and compared
                                // ordinally with the list, so the list must carry uppercase MD5
                                // for a match.
                                var retVal = md5.ComputeHash(f);
                                f.Close();
                                var sb = new StringBuilder();
                                foreach(var t in retVal)
                                {
                                    sb.Append(t.ToString("X2"));
                                }

                                if(parts[2] == sb.ToString())
                                {
                                    needDlFile = false;
                                    // Files already correct count toward _count, so the "(n/m)"
                                    // text starts from the number of up-to-date files.
                                    _count++;
                                }
                            }
                        }

                        if(needDlFile)
                        {
                            var f = new PatchFileInfo(parts[0].Split('Ø')[0],
                                filePath, parts[1], Convert.ToInt64(parts[3]), parts[2]);
                            patchQueue.Enqueue(f);

                            totalBytes += Convert.ToInt64(parts[3]);
                        }
                    }
                    catch(Exception ex)
                    {
                        // A bad line, such as one with fewer than four fields, a non-numeric size
                        // or a path SetPath rejects, shows a message and the pass continues with
                        // the next line.
                        System.Windows.MessageBox.Show("Link: " + line + "\r\n " + ex, "Ошибка проверки файла!");
                    }
                }
            }


            while(patchQueue.Count != 0)
            {
                sw.Start();
                anyDownloads = true;
                var pfi = patchQueue.Dequeue();

                long fileSize = 0;
                var appending = false;
                // The partial name is the full target path plus the expected MD5 and ".upd", so a
                // partial of an older version of the file is never resumed against a new hash.
                var fileName = string.Format("{0}.{1}.upd", pfi.File, pfi.Md5Hash);

                HttpWebResponse response;
                HttpWebRequest request;

                // Retries the request until it succeeds or fails with something other than 416;
                // each round recomputes the resume offset from the partial file on disk.
                while(true)
                {
                    Dispatcher.Invoke(() =>
                    {
                        DownloadCompleted(true, pfi.FileName);
                    });

                    fileSize = 0;

                    appending = false;
                    request = (HttpWebRequest) WebRequest.Create(pfi.Url);
                    request.UserAgent = LauncherConfigs.userAgent;
                    request.CookieContainer = new CookieContainer();
                    // An existing partial is resumed with a Range header from its length, and that
                    // length is counted as already loaded; 2 MiB kept of a 10 MiB file starts the
                    // bar at 20%.
                    if(File.Exists(fileName))
                    {
                        var file = new FileInfo(fileName);
                        fileSize = file.Length;
                        currentFileBytes += fileSize;
                        currentBytes += fileSize;
                        request.AddRange(fileSize);
                        appending = true;
                    }

                    response = null;
                    try
                    {
                        response = (HttpWebResponse) request.GetResponse();
                        break;
                    }
                    catch(WebException ex)
                    {
                        var resp = (HttpWebResponse) ex.Response;
                        // 416 means the stored partial cannot be continued, so its counted bytes
                        // are taken back, the partial is deleted and the loop retries from zero.
                        if(resp != null && resp.StatusCode == HttpStatusCode.RequestedRangeNotSatisfiable)
                        {
                            Dispatcher.Invoke(() => { SetDownloadStatus("Ошибка дозагрузки файла: " + pfi.FileName + ". Повтор..."); });
                            currentFileBytes -= fileSize;
                            currentBytes -= fileSize;
                            try
                            {
                                File.SetAttributes(fileName, FileAttributes.Normal);
                                File.Delete(fileName);
                            }
                            catch(Exception exc)
                            {
                                Dispatcher.Invoke(() => { SetDownloadStatus("Не могу удалить часть файла: " + pfi.FileName); });
                                System.Windows.MessageBox.Show(exc.ToString(), "Ошибка удаления части файла!");
                            }
                            continue;
                        }
                        Dispatcher.Invoke(() => { SetDownloadStatus("Ошибка загрузки файла: " + pfi.FileName); });
                        System.Windows.MessageBox.Show(ex.ToString(), "Ошибка загрузки файла!");
                        // Any other error leaves response null, which skips this file below.
                        break;
                    }
                }

                // A skipped file does not advance _count; its partial, if any, stays until the
                // ".upd" sweep at the end.
                if(response == null)
                {
                    currentFileBytes = 0;
                    continue;
                }

                try
                {
                    // Append mode continues the resumed partial; Create starts a new file or
                    // truncates an old one.
                    using(var responseStream = response.GetResponseStream())
                    using(var fileStream = appending
                        ? new FileStream(fileName, FileMode.Append, FileAccess.Write, FileShare.ReadWrite)
                        : new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
                    {
                        var byteBuffer = new byte[1024 * 4];
                        int bytesReceived;

                        while((bytesReceived = responseStream.Read(byteBuffer, 0, byteBuffer.Length)) != 0)
                        {

                            fileStream.Write(byteBuffer, 0, bytesReceived);

                            try
                            {
                                // Invoke is synchronous, so by the time the limit check runs,
                                // UpdateProgressbar has already added this chunk to
                                // receivedFileBytes.
                                Dispatcher.Invoke(() => { UpdateProgressbar(0, bytesReceived, pfi.FileBytes); });

                                if(Settings.Default.downloadSpeedLimit > 0)
                                {
                                    // When the file's average rate exceeds the limit, the thread
                                    // sleeps until that average falls back to it: with a limit of
                                    // 100000 bytes/s, 300000 bytes received and 2000 ms elapsed,
                                    // the rate is 150000 and delay = 300000*1000/100000 - 2000 =
                                    // 1000 ms.
                                    if(receivedFileBytes * 1000 / sw.Elapsed.TotalMilliseconds > Settings.Default.downloadSpeedLimit)
                                    {
                                        int delay = (int) ((receivedFileBytes * 1000 / Settings.Default.downloadSpeedLimit) - sw.Elapsed.TotalMilliseconds);

                                        if(delay > 1)
                                        {
                                            try
                                            {
                                                Thread.Sleep(delay);
                                            }
                                            catch(ThreadAbortException)
                                            {
                                                //Do nothing
                                            }
                                        }
                                    }
                                }
                            }
                            catch(Exception)
                            {
                            }
                        }

                        fileStream.Close();
                    }
                }
                catch(Exception ex)
                {
                    Dispatcher.Invoke(() => { SetDownloadStatus("Ошибка загрузки файла: " + pfi.FileName); });
                    System.Windows.MessageBox.Show(ex.ToString(), "Ошибка загрузки файла!");
                    // A failed transfer resets the per-file counters and moves on to the next
                    // file, leaving the partial for the sweep.
                    currentFileBytes = 0;
                    receivedFileBytes = 0;
                    continue;
                }
                _count++;
                try
                {
                    // The old file loses read-only and other attributes and is deleted first,
                    // since File.Move does not overwrite; a failure leaves the new data in the
                    // ".upd" file, which the sweep then removes.
                    if(File.Exists(pfi.File))
                    {
                        File.SetAttributes(pfi.File, FileAttributes.Normal);
                        File.Delete(pfi.File);
                    }
                    File.Move(fileName, pfi.File);
                }
                catch(Exception exc)
                {
                    Dispatcher.Invoke(() => { SetDownloadStatus("Файл " + pfi.FileName + " скачан. Не могу удалить старый файл!"); });
                    System.Windows.MessageBox.Show(exc.ToString(), "Ошибка удаления старого файла!");
                }

                currentFileBytes = 0;
                receivedFileBytes = 0;
            }

            // Switches the active game to the ready panel with the completion message, even when
            // some files failed.
            Dispatcher.Invoke(() =>
            {
                DownloadCompleted(false);
            });

            anyDownloads = false;
            
            sw.Stop();
            sw.Reset();

            // Delete UPD files

            var gameDir = new DirectoryInfo(_gPath);
            
            // Clears attributes in one pass and deletes in a second, both over every ".upd" file
            // anywhere under _gPath, so partials left by failed files are discarded and start from
            // zero on the next sync.
            gameDir.GetFiles("*.upd", SearchOption.AllDirectories).ToList().ForEach(file => File.SetAttributes(file.FullName, FileAttributes.Normal));
            gameDir.GetFiles("*.upd", SearchOption.AllDirectories).ToList().ForEach(file => file.Delete());
        }

        /// <summary>
        /// Called on the UI thread once per received chunk; adds the chunk to all four counters,
        /// then derives the file bar and text. The percent argument is overwritten: 5 MiB of the
        /// current file counted against a 20 MiB total gives 5 / (20/100) = 25. Speed is
        /// receivedBytes over the stopwatch's seconds, and sizes are formatted by Utils.GetSize.
        /// </summary>
        private void UpdateProgressbar(int percent, long bytesReceived, long totalBytesToReceive)
        {
            currentBytes += bytesReceived;
            receivedBytes += bytesReceived;
            currentFileBytes += bytesReceived;
            receivedFileBytes += bytesReceived;
            percent = Convert.ToInt16(((double) currentFileBytes / 1024 / 1024) / ((double) totalBytesToReceive / 1024 / 1024 / 100));
            progress_file.Value = percent;
            progress_file_wotlk.Value = percent;
            var speed = (long) (receivedBytes / sw.Elapsed.TotalSeconds);

            var loadedStr = Utils.Utils.GetSize(currentBytes);
            var totalStr = Utils.Utils.GetSize(totalBytes);
            var speedStr = Utils.Utils.GetSize(speed);

            var text = "Загружено (" + _count + "/" + _length + ") : " + loadedStr + "  /  " + totalStr;

            tblDownloadProgress.Text = text + " (" + speedStr + "/с)";
            tblDownloadProgressWotlk.Text = tblDownloadProgress.Text;
        }

        /// <summary>
        /// With visible true it shows the download panel with the file name or a generic update
        /// text; with false it returns to ready mode with the completion message.
        /// </summary>
        private void DownloadCompleted(bool visible, string fileName = null)
        {
            if(visible)
            {
                if(fileName != null)
                {
                    SetDownloadStatus("Загрузка файла: " + fileName);

                }
                else
                {
                    SetDownloadStatus("Идет обновление...");
                }
            }
            else
            {
                SetReadyMode("Игра обновлена");
            }
        }

        /// <summary>
        /// Polls the online count every 30 seconds on a background thread, which does not keep the
        /// process alive after the window closes; the first poll runs at once.
        /// </summary>
        private void StartOnlineMonitor()
        {
            new Thread(() =>
            {
                while(true)
                {
                    LoadOnline();
                    Thread.Sleep(30000);
                }
                // ReSharper disable once FunctionNeverReturns
            })
            { IsBackground = true }.Start();
        }

        /// <summary>
        /// Expects text with an "online": key and takes what lies between it and the next "}", so
        /// {"online":123} gives "123"; a missing key or any error shows the unknown text instead.
        /// </summary>
        private void LoadOnline()
        {
            try
            {
                var onlineData = Utils.Utils.GetHTTP(LauncherConfigs.GeneralOnlineURL);
                if (onlineData.Contains("online"))
                {
                    Dispatcher.Invoke(() => { tblOnline.Text = "В игре: "+ Utils.Utils.Between(onlineData, "online\":", "}"); });
                }
                else
                {
                    throw new Exception("No online data");
                }
                
            }
            catch(Exception)
            {
                Dispatcher.Invoke(() => { tblOnline.Text = "В игре: неизвестно"; });
            }

        }

        /// <summary>
        /// Deletes every file named in the patch list last saved to tempPath, resolved through
        /// SetPath; before any sync the temp file is empty, so nothing is deleted and success is
        /// still reported. Afterwards the active game is put into no-client-path mode.
        /// </summary>
        public void DeletePatches()
        { 
            _length = File.ReadAllLines(tempPath).Length;
            var failed = false;
             
            using (StreamReader reader = new StreamReader(tempPath))
            {
                while(reader.ReadLine() is String line)
                {
                    var parts = line.Split('#');
                    try
                    {
                        var filePath = SetPath(parts[1]);
                        File.Delete(filePath);
                    }
                    catch
                    {
                        // Any line that fails, including one without a second '#' field, marks the
                        // result as partial without stopping the loop.
                        failed = true;
                    }
                }
                System.Windows.MessageBox.Show(failed ? "Не все файлы удалось удалить" : "Все файлы успешно удалены", "Удаление файлов", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                // The no-client-path methods set the folder setting to the sentinel without saving
                // it; btnMin_Click or miClose_Click saves it later.
                if(Wotlk_Game.IsDefault)
                {
                    SetNoClientPathModeWotlk();
                }
                else if(shadowlandsGame.IsDefault)
                {
                    SetNoClientPathMode();
                }
            }
        }

        /// <summary>
        /// Starts the active game's executable from its saved folder unless a download is running.
        /// </summary>
        private void Play()
        {
            string gameFolder = Settings.Default.gameFolder;
            string gameFolderWotlk = Settings.Default.gameFolderWotlk;

            if(shadowlandsGame.IsDefault)
            {
                try
                {
                    if(!CanDoIt())
                        return;
                    //Start Shadowlands
                    Process.Start(String.Format("{0}\\{1}", gameFolder, LauncherConfigs.shadowlandsExe));
                }
                catch(Exception ex)
                {
                    System.Windows.MessageBox.Show(ex.Message);
                    // Only a message equal to this exact text reopens the folder dialog; any other
                    // error is just shown.
                    if(ex.Message.Equals("Не удается найти указанный файл"))
                        ShowFolderDialog();
                }
            }
            else if(Wotlk_Game.IsDefault)
            {
                try
                {
                    if(!CanDoIt())
                        return;

                    //Start wrath of lich king
                    Process.Start(String.Format("{0}\\{1}", gameFolderWotlk, LauncherConfigs.wotlkExe));

                }
                catch(Exception ex)
                {
                    System.Windows.MessageBox.Show(ex.Message);
                    if(ex.Message.Equals("Не удается найти указанный файл"))
                        ShowFolderDialogWotlk();
                }
                
            }
            

        }

        /// <summary>
        /// Shows the no-client panel for Wotlk and marks its folder as unset with the sentinel that
        /// FileSyncWotlk and SetWotlkGame test for.
        /// </summary>
        private void SetNoClientPathModeWotlk()
        {
            gStartGameWotlk.Visibility = Visibility.Hidden;
            gBackgroundImageWotlk.Visibility = Visibility.Visible;
            gNoClientPathWotlk.Visibility = Visibility.Visible;
            gDownloadProgressWotlk.Visibility = Visibility.Hidden;

            Settings.Default.gameFolderWotlk = "Не задано";
            LoadSettings();
        }

        private void SetNoClientPathMode()
        {
            gStartGame.Visibility = Visibility.Hidden;
            gBackgroundImage.Visibility = Visibility.Visible;
            gNoClientPath.Visibility = Visibility.Visible;
            gDownloadProgress.Visibility = Visibility.Hidden;

            Settings.Default.gameFolder = "Не задано";
            LoadSettings();
        }

        /// <summary>
        /// Shows the download panel only for the active game but writes the status to both status
        /// text blocks.
        /// </summary>
        private void SetDownloadStatus(string status)
        {

            if(shadowlandsGame.IsDefault)
            {
                gNoClientPath.Visibility = Visibility.Hidden;
                gStartGame.Visibility = Visibility.Hidden;
                gDownloadProgress.Visibility = Visibility.Visible;
            }
            else if(Wotlk_Game.IsDefault)
            {
                gNoClientPathWotlk.Visibility = Visibility.Hidden;
                gStartGameWotlk.Visibility = Visibility.Hidden;
                gDownloadProgressWotlk.Visibility = Visibility.Visible;
            }
            
            tblDownloadStatus.Text = status;
            tblDownloadStatusWotlk.Text = status;
        }

        /// <summary>
        /// Shows the start panel for the active game; the ready bar appears only when info has
        /// text, so null or empty hides it.
        /// </summary>
        private void SetReadyMode(string info = null)
        {
            if(shadowlandsGame.IsDefault)
            {
                gStartGame.Visibility = Visibility.Visible;
                gNoClientPath.Visibility = Visibility.Hidden;
                gDownloadProgress.Visibility = Visibility.Hidden;

            }
            else if(Wotlk_Game.IsDefault)
            {
                gStartGameWotlk.Visibility = Visibility.Visible;
                gNoClientPathWotlk.Visibility = Visibility.Hidden;
                gDownloadProgressWotlk.Visibility = Visibility.Hidden;
            }

            if(info == null)
                info = string.Empty;

            gReadyBar.Visibility = !string.IsNullOrEmpty(info) ? Visibility.Visible : Visibility.Hidden;
            gReadyBarWotlk.Visibility = !string.IsNullOrEmpty(info) ? Visibility.Visible : Visibility.Hidden;
            
            tblReadyStatus.Text = info ?? string.Empty;
            tblReadyStatusWotlk.Text = info ?? string.Empty;
        }

        /// <summary>
        /// Shows the Wotlk panels and sets the IsDefault flags that select Wotlk everywhere else;
        /// an unset folder ("Не задано" or "\\") switches to the no-client-path panel.
        /// </summary>
        private void SetWotlkGame()
        {
            gBackgroundImage.Visibility = Visibility.Hidden;
            gStartGame.Visibility = Visibility.Hidden;
            gNoClientPath.Visibility = Visibility.Hidden;
            gBackgroundImageWotlk.Visibility = Visibility.Visible;
            gStartGameWotlk.Visibility = Visibility.Visible;


            if((Settings.Default.gameFolderWotlk != null && Settings.Default.gameFolderWotlk.Equals("Не задано")) || Settings.Default.gameFolderWotlk.Equals("\\"))
            {
                
                SetNoClientPathModeWotlk();
            }

            Wotlk_Game.IsDefault = true;
            shadowlandsGame.IsDefault = false;
        }

        /// <summary>
        /// Mirror of SetWotlkGame for the gameFolder setting and the other set of panels.
        /// </summary>
        private void SetShadowlandsGame()
        {
            gStartGameWotlk.Visibility = Visibility.Hidden;
            gBackgroundImageWotlk.Visibility = Visibility.Hidden;
            gNoClientPathWotlk.Visibility = Visibility.Hidden;
            gStartGame.Visibility = Visibility.Visible;
            gBackgroundImage.Visibility = Visibility.Visible;



            if((Settings.Default.gameFolder != null && Settings.Default.gameFolder.Equals("Не задано")) || Settings.Default.gameFolder.Equals("\\"))
            {
                
                SetNoClientPathMode();
            }


            Wotlk_Game.IsDefault = false;
            shadowlandsGame.IsDefault = true;
        }

        private bool CanDoIt()
        {
            if(anyDownloads)
            {
                System.Windows.MessageBox.Show("Не возможно выполнить во время процесса обновления!", "Ошибка запуска", MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }
            
            return true;
        }

        /// <summary>
        /// Creates the tray icon once and on later calls only makes it visible again; both paths
        /// return true.
        /// </summary>
        private bool CreateTrayIcon()
        {
            bool success = false;
            #region Создание иконки и контекстного меню в трее
            if(TrayIcon == null)
            {
                TrayIcon = new NotifyIcon();
                TrayIcon.Icon = Properties.Resources.appIcon;
                TrayIcon.Text = "Teldadex Launcher";
                TrayMenu = this.Resources["TrayMenu"] as ContextMenu;
                TrayIcon.Click += (sender, e) =>
                {
                    // Click carries WinForms MouseEventArgs; a right click opens the XAML menu and
                    // activates the window so the menu gets focus.
                    if(((MouseEventArgs) e).Button == MouseButtons.Right)
                    {
                        TrayMenu.IsOpen = true;
                        Activate();
                    }
                };

                // Double-click restores the window that btnMin_Click hid from the taskbar.
                TrayIcon.DoubleClick += (sender, e) => { miShowMainWindow(sender, null); };

                success = true;
            }
            else
            {
                success = true;
            }


            TrayIcon.Visible = true;
            #endregion
            return success;
        }

        /// <summary>
        /// Puts the shortcut on the current user's desktop.
        /// </summary>
        private void CreateShortcut(string path)
        {
            CreateShortcut(path, Environment.GetFolderPath(Environment.SpecialFolder.Desktop));
        }

        /// <summary>
        /// Uses the Windows Script Host COM object to write "name.lnk" into destinationSavePath,
        /// named after the target file without its extension, pointing at that file and using its
        /// folder as working directory.
        /// </summary>
        private void CreateShortcut(string originalFilePathAndName, string destinationSavePath)
        {
            string fileName = Path.GetFileNameWithoutExtension(originalFilePathAndName);

            string sourceDirectory = Path.GetDirectoryName(originalFilePathAndName);
            string savePath = Path.Combine(destinationSavePath, fileName + ".lnk");

            WshShell shell = new WshShell();

            IWshShortcut shortcut;
            shortcut = shell.CreateShortcut(savePath) as IWshShortcut;
            if(shortcut != null)
            {
                shortcut.TargetPath = originalFilePathAndName;
                shortcut.WorkingDirectory = sourceDirectory;
                shortcut.Save();
            }
        }



        /// <summary>
        /// Switches the HD patch off by renaming patch-ruRU-7.mpq to patch-ruRU-7.mpq.HD in the
        /// Wotlk Data\ruRU folder; the sync then skips that entry because of the .HD sibling check.
        /// On a failed rename the buttons and isHD stay unchanged.
        /// </summary>
        private void btnHDmodelsDisable_Click(object sender, RoutedEventArgs e)
        {
            var patchFileName = "patch-ruRU-7.mpq";
            _gPath = Settings.Default.gameFolderWotlk;
            try
            {
                File.Move(String.Format("{0}\\Data\\ruRU\\{1}", _gPath,patchFileName), String.Format("{0}\\Data\\ruRU\\{1}", _gPath, (patchFileName + ".HD")));
            }
            catch(Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
                return;
            }
            

            btnHDmodelsDisable.Visibility = Visibility.Hidden;
            btnHDmodelsEnable.Visibility = Visibility.Visible;

            Settings.Default.isHD = false;
            Settings.Default.Save();
        }

        /// <summary>
        /// Reverses the rename, so the patch is loaded again and hashed on the next sync.
        /// </summary>
        private void btnHDmodelsEnable_Click(object sender, RoutedEventArgs e)
        {
            var patchFileName = "patch-ruRU-7.mpq";
            _gPath = Settings.Default.gameFolderWotlk;
            try
            {
                File.Move(String.Format("{0}\\Data\\ruRU\\{1}", _gPath, (patchFileName + ".HD")),String.Format("{0}\\Data\\ruRU\\{1}", _gPath,patchFileName));
            }
            catch(Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
                return;
            }

            btnHDmodelsDisable.Visibility = Visibility.Visible;
            btnHDmodelsEnable.Visibility = Visibility.Hidden;

            Settings.Default.isHD = true;
            Settings.Default.Save();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Saves settings, minimizes and removes the taskbar button; the tray icon's double-click
        /// or miShowMainWindow brings it back.
        /// </summary>
        private void btnMin_Click(object sender, RoutedEventArgs e)
        {
            Settings.Default.Save();
            this.WindowState = WindowState.Minimized;
            this.ShowInTaskbar = false;
        }

        /// <summary>
        /// DragMove needs the left button held, so other buttons are ignored.
        /// </summary>
        private void bHeader_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if(e.LeftButton != MouseButtonState.Pressed)
                return;
            this.DragMove();
        }

        /// <summary>
        /// Toggles between the news and settings panels.
        /// </summary>
        private void btnConfigs_Click(object sender, RoutedEventArgs e)
        {
            if(gNews.Visibility == Visibility.Visible)
            {
                this.gNews.Visibility = Visibility.Hidden;
                this.gSettings.Visibility = Visibility.Visible;
            }
            else
            {
                this.gNews.Visibility = Visibility.Visible;
                this.gSettings.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Like SetWotlkGame, but also saves isShadowlands as false so the choice survives a
        /// restart; no sync is started here.
        /// </summary>
        private void btnWotlkRealm(object sender, RoutedEventArgs e)
        {
            gBackgroundImage.Visibility = Visibility.Hidden;
            gStartGame.Visibility = Visibility.Hidden;
            gNoClientPath.Visibility = Visibility.Hidden;
            gBackgroundImageWotlk.Visibility = Visibility.Visible;
            gStartGameWotlk.Visibility = Visibility.Visible;


            if((Settings.Default.gameFolderWotlk != null && Settings.Default.gameFolderWotlk.Equals("Не задано")) || Settings.Default.gameFolderWotlk.Equals("\\"))
            {
                
                SetNoClientPathModeWotlk();
            }

            Wotlk_Game.IsDefault = true;
            shadowlandsGame.IsDefault = false;

            Settings.Default.isShadowlands = false;
            Settings.Default.Save();
        }

        /// <summary>
        /// Like SetShadowlandsGame, but tests only the "Не задано" sentinel and saves isShadowlands
        /// as true.
        /// </summary>
        private void btnSLRealm(object sender, RoutedEventArgs e)
        {

            gStartGameWotlk.Visibility = Visibility.Hidden;
            gBackgroundImageWotlk.Visibility = Visibility.Hidden;
            gNoClientPathWotlk.Visibility = Visibility.Hidden;
            gStartGame.Visibility = Visibility.Visible;
            gBackgroundImage.Visibility = Visibility.Visible;



            if((Settings.Default.gameFolder != null && Settings.Default.gameFolder.Equals("Не задано")))
            {
                
                SetNoClientPathMode();
            }


            Wotlk_Game.IsDefault = false;
            shadowlandsGame.IsDefault = true;

            Settings.Default.isShadowlands = true;
            Settings.Default.Save();
        }

        /// <summary>
        /// Opens the link in the default handler and hides the social menu with its border.
        /// </summary>
        private void btnDiscord_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("https://discord.gg/INVITE_CODE");
            micMenu.Visibility = Visibility.Hidden;
            micMenuBorder.Visibility = Visibility.Hidden;
        }
        private void btnYoutube_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("https://www.youtube.com/channel/CHANNEL_ID");
            micMenu.Visibility = Visibility.Hidden;
            micMenuBorder.Visibility = Visibility.Hidden;
        }
        private void btnVK_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("https://vk.com/teldadexwow");
            micMenu.Visibility = Visibility.Hidden;
            micMenuBorder.Visibility = Visibility.Hidden;
        }
        

        private void btnSite_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("https://teldadex.example/");
        }

        /// <summary>
        /// Toggles the social menu and its border together.
        /// </summary>
        private void btnMenu_Click(object sender, RoutedEventArgs e)
        {
            
            if(micMenu.Visibility == Visibility.Visible)
            {
                micMenu.Visibility = Visibility.Hidden;
                micMenuBorder.Visibility = Visibility.Hidden;
            }
            else
            {
                micMenu.Visibility = Visibility.Visible;
                micMenuBorder.Visibility = Visibility.Visible;
            }
        }
        
        /// <summary>
        /// Yes downloads the torrent file synchronously into the launcher folder, blocking the
        /// window until it arrives, and opens it with its associated program; No opens the site
        /// instead.
        /// </summary>
        private void btnDownloadClient_ClickWotlk(object sender, RoutedEventArgs e)
        {
            var r = System.Windows.MessageBox.Show("Запустить torrent?", string.Empty, MessageBoxButton.YesNo, MessageBoxImage.Question);
            if(r == MessageBoxResult.Yes)
            {

                try
                {
                    var tempPathTorrent = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Teldadex.torrent");
                    using (var client = new WebClient
                    {
                        Proxy = null
                    })
                    {
                        client.Headers.Add(HttpRequestHeader.UserAgent,LauncherConfigs.userAgent);
                        client.Headers.Add("Upgrade-Insecure-Requests", "1");

                        client.DownloadFile(LauncherConfigs.GameClientDownloadTorrentURL_wotlk, tempPathTorrent);
                        Process.Start(tempPathTorrent);
                    }
                    
                }
                catch (Exception ex)
                {
                   System.Windows.MessageBox.Show(ex.ToString(), string.Empty, MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
            else
            {
                Process.Start("https://teldadex.example");
            }
        }

        /// <summary>
        /// Blocked during downloads so the folder cannot change under a running sync.
        /// </summary>
        private void btnChooseFolder_ClickWotlk(object sender, RoutedEventArgs e)
        {
            if(!CanDoIt())
                return;
            ShowFolderDialogWotlk();
        }

        private void btnDownloadClient_Click(object sender, RoutedEventArgs e)
        {
            var r = System.Windows.MessageBox.Show("Запустить torrent?", string.Empty, MessageBoxButton.YesNo, MessageBoxImage.Question);
            if(r == MessageBoxResult.Yes)
            {

                try
                {
                    var tempPathTorrent = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Teldadex.torrent");
                    using (var client = new WebClient
                    {
                        Proxy = null
                    })
                    {
                        client.Headers.Add(HttpRequestHeader.UserAgent,LauncherConfigs.userAgent);
                        client.Headers.Add("Upgrade-Insecure-Requests", "1");

                        client.DownloadFile(LauncherConfigs.GameClientDownloadTorrentURL_shadowlands, tempPathTorrent);
                        Process.Start(tempPathTorrent);
                    }
                    
                }
                catch (Exception ex)
                {
                   System.Windows.MessageBox.Show(ex.ToString(), string.Empty, MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
            else
            {
                Process.Start("https://Teldadex.example");
            }
        }

        private void btnChooseFolder_Click(object sender, RoutedEventArgs e)
        {
            if(!CanDoIt())
                return;
            ShowFolderDialog();
        }

        private void tblVersion_MouseDown(object sender, MouseButtonEventArgs e)
        {
            
        }

        /// <summary>
        /// Only Yes deletes; No and Cancel do nothing.
        /// </summary>
        private void btnDeletePatches_Click(object sender, RoutedEventArgs e)
        {
            if(!CanDoIt())
                return;
            var r = System.Windows.MessageBox.Show("Вы действительно хотите удалить все загруженные файлы сервера?", "Подтверждение удаления",
                            MessageBoxButton.YesNoCancel, MessageBoxImage.Question);

                if(r == MessageBoxResult.Yes)
                {
                    DeletePatches();
                }
            
        }

        /// <summary>
        /// Opens the launcher folder in the shell.
        /// </summary>
        private void btnShowMyFolder_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(AppDomain.CurrentDomain.BaseDirectory);
        }

        private void btnPlay_Click(object sender, RoutedEventArgs e)
        {
            Play();
        }

        #region This.Menu

        private void miStartGame_click(object sender, RoutedEventArgs e)
        {
            Play();
        }

        /// <summary>
        /// Restores the window and its taskbar button; also called from the tray icon's
        /// double-click with a null event argument.
        /// </summary>
        private void miShowMainWindow(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Normal;
            this.ShowInTaskbar = true;
        }

        /// <summary>
        /// Hides the tray icon before shutdown and saves settings, including any unsaved sentinel
        /// folder values.
        /// </summary>
        private void miClose_Click(object sender, RoutedEventArgs e)
        {
            TrayIcon.Visible = false;
            Settings.Default.Save();
            Application.Current.Shutdown();
        }

        #endregion

        /// <summary>
        /// One queued download: Url from the list's first field, File the absolute target from
        /// SetPath, FileName the list name used in status text, FileBytes the listed size for the
        /// progress bar, and Md5Hash the expected hash, also used in the ".upd" name.
        /// </summary>
        private class PatchFileInfo
        {
            public string Url { get; set; }
            public string File { get; set; }
            public string FileName { get; set; }
            public string Md5Hash { get; set; }
            public long FileBytes { get; set; }

            public PatchFileInfo(string url, string file, string filename, long filebytes, string md5)
            {
                Url = url;
                File = file;
                FileBytes = filebytes;
                FileName = filename;
                Md5Hash = md5;
            }
        }
    }
}
