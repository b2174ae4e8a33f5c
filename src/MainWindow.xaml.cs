/*
 * Lets the user browse image folders, preview a picked image on a 3D card and make it the Windows
 * 7 logon background. The constructor sets the OEMBackground registry flag, loads the current
 * background into both preview images and fills the shared ThumbnailCollection through loadFolder,
 * which also rebuilds the ImageLoader thread. Applying either empties the existing background
 * files, for the system default image, or runs ImagesCreation.run on a BackgroundWorker that
 * drives the progress bar. A failed write leads to an elevated script whose exit reruns
 * applyWallpaper on the UI thread. Messages, options and waiting share one overlay whose child is
 * swapped before openPanel.
 */
using System;
using System.Security.AccessControl;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Media.Effects;
using System.IO;
using System.Media;
using System.Windows.Media.Animation;
using System.ComponentModel;
using System.Threading;
using System.Reflection;
using Microsoft.Win32;
using System.Windows.Interop;
using System.Windows.Media.Media3D;
using System.Diagnostics;
using Win7LogonBackgroundChanger.Properties;
using System.Windows.Threading;

namespace Win7LogonBackgroundChanger
{
    /// <summary>
    /// Logique d'interaction pour MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Shared with every Thumbnail this window creates; it is created in the constructor before
        /// any folder is loaded.
        /// </summary>
        private ImageLoader imgLoader = null;
        /// <summary>
        /// Set by applyWallpaper and cleared when the worker reports 100 with no state, when a
        /// permission request starts, or on an early exit. btnApply_Click and Window_Closing both
        /// refuse to act while it is set.
        /// </summary>
        private bool isBusy = false;
        /// <summary>
        /// Becomes true once launchCmd has started either script; after that a failed write shows
        /// an error with the problem button instead of offering elevation again.
        /// </summary>
        private bool alreadyAskedPermission = false;
        /// <summary>
        /// Reset at the end of changeSelection and set by completeTransition, so the next selection
        /// change first settles the card state left by the previous one.
        /// </summary>
        private bool transitionComplete = false;
        private delegate void noparam();
        private delegate void copyHandler();
        /// <summary>
        /// True when the item just left was a loaded picture; changeSelection then pauses the
        /// ellipse animation even if the new item is a folder.
        /// </summary>
        private bool pauseEllipseAnim = false;
        /// <summary>
        /// Click volume, lowered by a factor of 0.9 on each picture selection while above 0.1.
        /// Trace: 0.8, 0.72, 0.648 and so on; after twenty steps it reaches about 0.097 and stays
        /// there.
        /// </summary>
        private double soundVolume = 0.8;
        /// <summary>
        /// Stored after the Yes/No panel opens; btnMsgbox2_Click runs it and then clears it.
        /// </summary>
        private noparam msgboxButtonYesCallback = null;
        // The card's turn; its x:Name inside Viewport3D.Resources makes no field.
        private Storyboard sb;

        /// <summary>
        /// Last constructed window, set before InitializeComponent so it is already available while
        /// the components initialize.
        /// </summary>
        public static MainWindow instance;
        /// <summary>
        /// Read by Window_SizeChanged for Topmost and the fullscreen button label;
        /// btnFullscreen_Click toggles it and btnRestoreDown_Click clears it.
        /// </summary>
        public bool fullscreen = false;

        public MainWindow()
        {
            instance = this;
            InitializeComponent(); 
            // The resources of vp only exist after InitializeComponent, so this lookup must follow
            // it; an absent or non-Storyboard entry leaves sb null.
            sb = vp.Resources["sb"] as Storyboard;
            btnChooseFolder.Content = Util.getText("chooseFolder");
            btnApply.Content = Util.getText("apply");
            btnOptions.Content = Util.getText("options");
            // Static text set before loadFolder below creates the default-wallpaper Thumbnail.
            Thumbnail.defaultWpText = Util.getText("defaultWallpaper");


            // OpenSubKey returns null when the key is absent, so GetValue then throws. That, a
            // denied write, or a non-integer value all end in the same windows7only message, and
            // start-up goes on.
            try
            {
                //activer l'option d'écriture dans la clé de reg pendant cette session
                RegistryKey rKey = Registry.LocalMachine;
                RegistryKey rSubKey = rKey.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Authentication\LogonUI\Background", RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryRights.QueryValues | RegistryRights.SetValue);
                int? backgroundFlag = (int?)rSubKey.GetValue("OEMBackground");
                // A flag already equal to 1 is left untouched; any other value, or none, is
                // overwritten with DWORD 1.
                if (backgroundFlag == null || backgroundFlag != 1)
                {
                    rSubKey.SetValue("OEMBackground", 1, RegistryValueKind.DWord);
                }
            }
            catch (Exception)
            {
                showMessage("Sorry", Util.getText("windows7only"));
            }


            // The click sound is played once at volume 0.001 here, and changeSelection raises the
            // volume later. Any failure, including in ResourcesCreation.createSound, is ignored so
            // the window still opens.
            try { 
                ResourcesCreation.createSound();
                this.click_sound.Volume = 0.001;
                this.click_sound.Play();
            }
            catch (Exception) { }


            imgLoader = new ImageLoader();
            ImageLoader.mainPage = this;
            // Stays disabled until a loaded picture is selected or a worker reports 100.
            btnApply.IsEnabled = false;
                   

            try
            {
                //barckround actuel
                string systemDir = Environment.GetFolderPath(Environment.SpecialFolder.System);
                // A custom background takes priority. A missing or zero-length
                // backgroundDefault.jpg counts as none, which is the state disableCustomBackground
                // leaves, and the system background.bmp is shown instead.
                string currentBgPath = systemDir + "\\oobe\\info\\backgrounds\\backgroundDefault.jpg";
                FileInfo fileInfo = new FileInfo(currentBgPath);
                if (!fileInfo.Exists || fileInfo.Length==0)
                    currentBgPath = systemDir + "\\oobe\\background.bmp";

                // Both preview images start with the same bitmap, so the card shows the current
                // background on either side before any selection.
                Image img = this.Resources["imgPreview"] as Image;
                Image img2 = this.Resources["imgPreview2"] as Image;

                bool ok = false; 
                if (System.IO.File.Exists(currentBgPath))
                {
                    try
                    {
                        // Set before reading, so any exception in this block is turned back into
                        // false by the catch and the empty image is used.
                        ok = true;
                        // The file is copied byte by byte into memory and the file stream closed,
                        // so the bitmap decodes from the MemoryStream. Position is rewound to 0
                        // because writing left it at the end.
                        FileStream s = System.IO.File.OpenRead(currentBgPath);
                        MemoryStream ms = new MemoryStream();
                        int ch = 0;
                        while ((ch = s.ReadByte()) != -1)
                        {
                            ms.WriteByte((byte)ch);
                        }
                        ms.Position = 0;
                        s.Close();
                        
                        BitmapImage bsi = new BitmapImage();
                        bsi.BeginInit();
                        bsi.StreamSource = ms;
                        bsi.EndInit();
                        bsi.Freeze();
                        img.Source = bsi;
                        img2.Source = bsi;
                    }
                    catch (Exception) { ok = false; }
                }
                // Any read or decode failure, or no file at either path, shows the packaged
                // empty.png.
                if (!ok)
                {
                    BitmapImage bsi = new BitmapImage(new Uri("pack://application:,,,/Win7LogonBackgroundChanger;component/empty.png"));
                    img.Source = bsi;
                    img2.Source = bsi;
                }

                string username = System.Environment.GetEnvironmentVariable("USERNAME");
                // For a user name of "<name>" this is LocalApplicationData\temp\<name>.bmp;
                // nothing is set when the file does not exist.
                string userPicturePath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\temp\\" + username + ".bmp";              
                if (System.IO.File.Exists(userPicturePath))
                {
                    ImageBrush ib = (this.Resources["imgUser"] as ImageBrush);
                    ib.ImageSource =  new BitmapImage(new Uri(userPicturePath));
                }

                //nom d'utilisateur sous la sphère
                TextBlock tb = (((((this.Resources["mat1"] as MaterialGroup).Children[0] as DiffuseMaterial).Brush as VisualBrush).Visual as Grid).FindName("tbUserName") as TextBlock);
                // mat1 and mat2 each hold their own TextBlock inside the Grid of their
                // VisualBrush, so the name is written twice. A missing link in this cast chain
                // throws, and the outer catch silently skips the rest.
                tb.Text = username;
                tb = (((((this.Resources["mat2"] as MaterialGroup).Children[0] as DiffuseMaterial).Brush as VisualBrush).Visual as Grid).FindName("tbUserName2") as TextBlock);
                tb.Text = username;
                
            }
            catch (Exception) { }

            //dernier répertoire utilisé
            try
            { 
                // A null value fails the empty check, but Directory.Exists returns false for null,
                // so it also falls back to the default folders.
                string backupLastFolder = Settings.Default["lastFolder"] as string;
                if (backupLastFolder == "" || !Directory.Exists(backupLastFolder))
                {
                    //aucun répertoire, on utilise celui par défaut
                    loadDefaultFolders();
                }
                else
                {
                    //on affiche le derneier utilisé
                    loadFolder((string)Settings.Default["lastFolder"]);
                }
            }
            catch (Exception) { }

            //démarre l'animation de l'ellipse
            Storyboard aniGlobal = (Storyboard)myEllipse.Resources["ani"];
            // Begun as controllable against myEllipse, which lets changeSelection, openPanel and
            // sb_Completed pause and resume it later through the same element.
            aniGlobal.Begin(myEllipse, true);
        }

        /// <summary>
        /// Loads two Windows folders recursively into one list. The first one found clears the list
        /// and rebuilds the loader thread; the second is appended with clear false. If neither
        /// exists, the list is left as it was. The paths go one level above System, e.g.
        /// C:\Windows\System32\..\web\ becomes C:\Windows\web\ after GetFullPath in loadFolder.
        /// </summary>
        private void loadDefaultFolders()
        {
            string webPath = Environment.GetFolderPath(Environment.SpecialFolder.System) + "\\..\\web\\";
            string multilangPath = Environment.GetFolderPath(Environment.SpecialFolder.System) + "\\..\\Globalization\\MCT\\";

            bool clear = true;
            if (Directory.Exists(multilangPath)) 
            { 
                loadFolder(multilangPath, clear, true);
                clear = false;
            }
            if (Directory.Exists(webPath)) 
            {
                loadFolder(webPath, clear, true);
            }
        }

        /// <summary>
        /// One folder replaces the list, with its subfolders shown as entries; used for the chosen,
        /// last-used and double-clicked folders.
        /// </summary>
        private void loadFolder(string path)
        {
            loadFolder(path, true, false);
        }

        /// <summary>
        /// Fills the ThumbnailCollection in place. With clear true it keeps only default-wallpaper
        /// entries and rebuilds the ImageLoader thread; with recursive true it collects images from
        /// all subfolders and adds no folder entries. Any exception, such as an unreadable or
        /// missing path, is shown as an error naming the path, and thumbnails added before it stay
        /// in the list.
        /// </summary>
        private void loadFolder(string path, bool clear, bool recursive)
        {
            //normalise le chemin
            path = System.IO.Path.GetFullPath(path);

            // If an item was selected, this raises SelectionChanged with no new item, so
            // changeSelection clears the second preview before the collection changes.
            this.lbThumbs.SelectedIndex = -1;

            //titre ;
            if (!recursive)
                fileName.Text = Util.getText("currentFolder") + " : " + path;
            else
                fileName.Text = "Windows 7 Logon Background Changer";

            try
            {
                //nettoie l'affichage précédent s'il y en a un
                ObjectDataProvider odp = this.Resources["thumbnails"] as ObjectDataProvider;
                ThumbnailCollection tc = odp.Data as ThumbnailCollection;

                if (clear)
                {
                    //supprime tous les éléments, sauf s'il y est le wallpaper par défaut de windows 7
                    bool defaultWpFound = false;
                    // i is stepped back after each removal so the item that moved into slot i is
                    // checked too. For [a, b, default], a is removed at 0, b is then removed at 0,
                    // and default is kept at index 0.
                    for (int i = 0; i < tc.Count; i++)
                    {
                        if (!tc[i].IsDefaultWallpaper)
                            tc.RemoveAt(i--);
                        else
                            defaultWpFound = true;
                    }

                    //s'il n'y est pas, on l'ajoute
                    string systemDir = Environment.GetFolderPath(Environment.SpecialFolder.System);
                    string defaultWpPath = systemDir + "\\oobe\\background.bmp";
                    // Added only when absent from the list and present on disk, so reloads do not
                    // add a second copy.
                    if (!defaultWpFound && System.IO.File.Exists(defaultWpPath)) 
                    {
                        Thumbnail t = new Thumbnail(new Uri(defaultWpPath), imgLoader);
                        t.IsDefaultWallpaper = true;
                        tc.Add(t);
                    }


                    //nettoie les listes d'attente du thread de la vignette
                    if (ImageLoader.thread != null && (ImageLoader.thread.ThreadState & System.Threading.ThreadState.Background) == System.Threading.ThreadState.Background)
                        ImageLoader.thread.Abort();
                    // A running background loader thread is aborted, its queues are emptied, and a
                    // new ThreadControl and thread are made. The new lowest-priority background
                    // thread is not started until every thumbnail of this call has been added.
                    ImageLoader.clear();
                    ImageLoader.threadInfo = new ThreadControl();
                    ImageLoader.thread = new Thread(new ThreadStart(ImageLoader.run));
                    ImageLoader.thread.IsBackground = true;
                    ImageLoader.thread.Priority = ThreadPriority.Lowest;
                }

                DirectoryInfo di = new DirectoryInfo(path);

                //bouton retour dossier parent
                if (!recursive && path != System.IO.Path.GetPathRoot(path))
                {
                    // Only for a non-recursive view below a drive root: C:\Pics gives C:\, while
                    // C:\ itself, whose GetPathRoot equals the path, gets no entry. The entry has
                    // no image Uri and keeps its target in folderPath, which the double-click
                    // handler loads.
                    string parentPath = di.Parent.FullName;

                    Thumbnail t = new Thumbnail(null, imgLoader);
                    t.Bmp = new BitmapImage(new Uri("pack://application:,,,/Win7LogonBackgroundChanger;component/folderup.png"));
                    t.folderPath = parentPath;
                    t.Text = Util.getText("parentFolder");
                    tc.Add(t);                   
                }


                //sélectionne les fichiers à afficher
                SearchOption searchOption = SearchOption.AllDirectories;

                // Recursive loads use AllDirectories and list no folders; otherwise only this
                // folder's files are searched and each subfolder becomes an entry.
                if (!recursive)
                {
                    searchOption = SearchOption.TopDirectoryOnly;

                    //sous répertoires
                    DirectoryInfo[] dis = di.GetDirectories();
                    for (int i = 0; i < dis.Length; i++)
                    {
                        // Reparse points such as junctions and symbolic links get no folder entry.
                        if ((dis[i].Attributes & FileAttributes.ReparsePoint) != FileAttributes.ReparsePoint)
                        {
                            Thumbnail t = new Thumbnail(null, imgLoader);
                            t.Bmp = new BitmapImage(new Uri("pack://application:,,,/folder.png", UriKind.Absolute));
                            t.folderPath = System.IO.Path.Combine(path, dis[i].Name);
                            t.Text = dis[i].Name;
                            tc.Add(t);
                        }
                    }
                }


                // Initial capacity only; the list grows past 100 as needed.
                List<string> pathList = new List<string>(100);

                //types de fichiers...
                FileInfo[] fis = null;

                // Each extension is searched separately and the results are merged, so the list
                // order comes only from the sort below.
                fis = di.GetFiles("*.jpg", searchOption);
                for (int i = 0; i < fis.Length; i++)
                    pathList.Add(fis[i].FullName);

                fis = di.GetFiles("*.jpeg", searchOption);
                for (int i = 0; i < fis.Length; i++)
                    pathList.Add(fis[i].FullName);

                fis = di.GetFiles("*.png", searchOption);
                for (int i = 0; i < fis.Length; i++)
                    pathList.Add(fis[i].FullName);

                fis = di.GetFiles("*.bmp", searchOption);
                for (int i = 0; i < fis.Length; i++)
                    pathList.Add(fis[i].FullName);

                //ajoute dans l'ordre alphabétique
                pathList.Sort();
                // Sorted by full path with the default string comparison across all four types, so
                // C:\P\a.png comes before C:\P\b.jpg. These follow the parent and folder entries
                // already added.
                for (int i = 0; i < pathList.Count; i++)
                {
                    tc.Add(new Thumbnail(new Uri(pathList[i]), imgLoader));
                }

                // Only a clearing call created a fresh, unstarted thread. Starting an already
                // started thread would throw ThreadStateException, so appended loads leave the
                // running one alone.
                if (clear)
                    ImageLoader.thread.Start();
            
            }
            catch (Exception e)
            {
                // Passing an empty error string shows the error icon without the problem button.
                showMessage(Util.getText("error"), "Error while loading path : " + path + "\r\n\r\nMessage : " + e.Message, "");
            }
        }



        /// <summary>
        /// Uses the Windows Forms folder dialog. The chosen path is saved as lastFolder after
        /// loading, even when loadFolder reported an error, and is reopened at the next start if it
        /// still exists.
        /// </summary>
        private void btnChooseFolder_Click(object sender, RoutedEventArgs e)
        {
            //On affiche le window windows
            System.Windows.Forms.FolderBrowserDialog Folder_Dialog = new System.Windows.Forms.FolderBrowserDialog();
            if (Folder_Dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {                
                //le répertoire choisi
                loadFolder(Folder_Dialog.SelectedPath);

                Settings.Default["lastFolder"] = Folder_Dialog.SelectedPath;
                Settings.Default.Save();
            }
        }

        /// <summary>
        /// Runs on the UI thread because the worker was started there. 100 means finished: Apply is
        /// re-enabled and the bar is reset, while the wait panel closes and isBusy clears only when
        /// UserState is null. A non-null UserState at any percentage leads to
        /// askForWritePermission. Trace: (40, null) sets the bar to 40; (100, null) closes the
        /// panel; (100, state) leaves the overlay to the permission message.
        /// </summary>
        private void bgThread_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (e.ProgressPercentage == 100)
            {//fini
                btnApply.IsEnabled = true;
                progressBar.Value = 0;
                if (e.UserState == null)
                    closePanel();
                if (e.UserState == null)
                    isBusy = false;//sauf refus demande windows
            }
            else
            {//en progrès...
                progressBar.Value = e.ProgressPercentage;
            }

            if (e.UserState != null)
            {
                askForWritePermission();
            }
        }

        /// <summary>
        /// Clears isBusy so Apply can be pressed again. On the first request it writes the enable
        /// script and asks Yes/No, with launchEnableCmd as the Yes action. Once a script has been
        /// launched, it shows the write error for System\oobe\info\backgrounds with the problem
        /// button instead.
        /// </summary>
        private void askForWritePermission()
        {
            isBusy = false;

            if (alreadyAskedPermission)
            {
                showMessage(Util.getText("error"), "Unable to write to :\n" + Environment.GetFolderPath(System.Environment.SpecialFolder.System) + "\\oobe\\info\\backgrounds\\\n", "writefolder");
            }
            else
            {
                string cmdPath = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

                //autorisation de créer des fichiers dans system32 pour le user et le group
                try { ResourcesCreation.createCmdFile(); }
                catch (Exception e)
                {
                    // A script left by an earlier run is reused silently; the creation error is
                    // shown only when none exists, and the prompt still follows.
                    if (!File.Exists(cmdPath + "\\enable background change.cmd"))
                    {
                        MessageBox.Show(this, "Unable to create the temporary file \"enable background change.cmd\" needed by this program.\r\n" + e.Message, Util.getText("error"),
                                        MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                    }
                }

                showMessage(Util.getText("information"), Util.getText("adminMessage"), new noparam(launchEnableCmd));

            }
        }


        private void launchEnableCmd()
        {
            launchCmd(true);
        }

        /// <summary>
        /// Starts cmd.exe /C with the enable or disable script beside the executable, e.g. /C
        /// "C:\App\enable background change", through the runas verb, which asks for elevation.
        /// Returns true once the process has started. When starting fails, as when the elevation
        /// prompt is declined, it shows operationCanceled and returns false.
        /// </summary>
        private bool launchCmd(bool enable)
        {
            string cmdPath = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            //éxécute le .cmd avec elevation des droits admin
            try
            { 
                Process p = new Process();
                p.StartInfo.FileName = "cmd.exe";
                if (enable)
                {
                    p.StartInfo.Arguments = "/C \"" + cmdPath + "\\enable background change\"";
                }
                else
                {
                    p.StartInfo.Arguments = "/C \"" + cmdPath + "\\disable background change\"";
                }
                p.StartInfo.Verb = "runas";
                p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                if (enable)
                {
                    // EnableRaisingEvents must be true for Exited to fire. Only the enable script
                    // leads back to applyWallpaper; the disable script has no follow-up.
                    p.EnableRaisingEvents = true;
                    p.Exited += new EventHandler(p_Exited);
                }
                p.Start();
                // Set only after a successful start, so a declined prompt still lets the next
                // failure offer elevation.
                alreadyAskedPermission = true;
               
                return true;
            }
            catch (Exception)
            {
                showMessage(Util.getText("error"), Util.getText("operationCanceled"), "");
            }

            return false;
        }

        /// <summary>
        /// Exited is raised off the UI thread, so applyWallpaper runs through the dispatcher, and
        /// Invoke blocks this thread until it returns. The apply then repeats with the current
        /// selection without another click.
        /// </summary>
        void p_Exited(object sender, EventArgs e)
        {
            this.Dispatcher.Invoke(new copyHandler(applyWallpaper), new object[] { });
        }

        private void disableCustomBackground()
        {
            //restaure le wp par défaut
            string tPath = Environment.GetFolderPath(System.Environment.SpecialFolder.System) + "\\oobe\\info\\backgrounds\\";
            // Every resolution file and backgroundDefault.jpg are cut to zero length rather than
            // deleted. A missing file already leaves the default in place and is skipped. File.Open
            // with Truncate throws when a file is not writable. The caller turns that into a
            // permission request.
            for (int i = 0; i < ImagesCreation.imgResolutions.GetLength(0); i++)
            {
                // Each row of imgResolutions gives a width and a height; a row of 1024 and 768
                // names background1024x768.jpg.
                int width = ImagesCreation.imgResolutions[i, 0];
                int height = ImagesCreation.imgResolutions[i, 1];
                truncateFile(tPath + "background" + width + "x" + height + ".jpg");
            }
            truncateFile(tPath + "backgroundDefault.jpg");
        }

        /// <summary>
        /// Opening with Truncate and closing at once leaves the file present at zero length, which
        /// the constructor's length check treats as no custom background.
        /// </summary>
        private void truncateFile(string path)
        {
            if (!File.Exists(path))
                return;
            FileStream fs = File.Open(path, FileMode.Truncate, FileAccess.ReadWrite);
            fs.Close();
        }

        /// <summary>
        /// Called by btnApply_Click and again after the enable script exits. It sets isBusy first;
        /// with no selection, a folder or a failed thumbnail, it only shows choosePicture.
        /// </summary>
        private void applyWallpaper()
        {
            isBusy = true;

            if (lbThumbs.SelectedItem == null || (lbThumbs.SelectedItem as Thumbnail).isFolder || (lbThumbs.SelectedItem as Thumbnail).error)
            {
                showMessage(Util.getText("information"), Util.getText("choosePicture"));
                isBusy = false;
                return;
            }
            try
            {
                string systemDir = Environment.GetFolderPath(Environment.SpecialFolder.System);
                // A selection whose local path equals System\oobe\background.bmp restores the
                // default instead of writing files. Both sides are compared in lower case, so
                // C:\WINDOWS\System32 matches c:\windows\system32. The target folder is checked
                // only on the other path.
                DirectoryInfo di = new DirectoryInfo(systemDir + "\\oobe\\info\\backgrounds\\");

                //default wp?
                if (((Thumbnail)lbThumbs.SelectedItem).ThumbnailUri.LocalPath.ToLower() == (Environment.GetFolderPath(System.Environment.SpecialFolder.System) + "\\oobe\\background.bmp").ToLower())
                {
                    //fichiers à ecraser non vides ?
                    try
                    {
                        // Any exception while truncating goes to askForWritePermission, which
                        // clears isBusy; on success it is cleared here.
                        disableCustomBackground();
                        showMessage(Util.getText("information"), Util.getText("defaultWpRestored"));
                        isBusy = false;
                    }
                    catch (Exception)
                    {
                        askForWritePermission();
                    }
                    return;
                }	

                // A missing backgrounds folder is handled like a write failure and leads to a
                // permission request; after the enable script exits, this check runs again.
                if (di.Exists)
                {
                    // The wait panel opens before the worker starts; the worker's report of 100
                    // with no state closes it.
                    showWaitPanel();
                    ImagesCreation ic = new ImagesCreation(((Thumbnail)lbThumbs.SelectedItem).ThumbnailUri.ToString());
                    BackgroundWorker bgThread = new BackgroundWorker();
                    bgThread.ProgressChanged += new ProgressChangedEventHandler(bgThread_ProgressChanged);
                    bgThread.WorkerReportsProgress = true;
                    // ic.run runs on a pool thread. WorkerReportsProgress must be true or
                    // ReportProgress calls would throw. isBusy stays true until the 100 report or
                    // a permission request.
                    bgThread.DoWork += new DoWorkEventHandler(ic.run);
                    bgThread.RunWorkerAsync();
                }
                else
                {
                    askForWritePermission();
                } 
            }
            catch (Exception e)
            {
                // Failures while preparing, such as in the ImagesCreation constructor, are shown
                // with the error icon and clear isBusy.
                showMessage(Util.getText("error"), e.Message, "");
                isBusy = false;
            }
        }

        /// <summary>
        /// Puts the pnlWait Viewbox into the overlay and opens it; bgThread_ProgressChanged closes
        /// it.
        /// </summary>
        private void showWaitPanel()
        {
            Viewbox panel = (Viewbox)pnl.Resources["pnlWait"];
            vbPnl.Child = panel;
            (panel.FindName("txtPleaseWait") as TextBlock).Text = Util.getText("pleaseWait");
            (panel.FindName("txtWaitMessage") as TextBlock).Text = Util.getText("waitMessage");
            openPanel();
        }

        /// <summary>
        /// applyWallpaper sets isBusy at once, so a second click before the work ends does nothing.
        /// </summary>
        private void btnApply_Click(object sender, RoutedEventArgs e)
        {
            lock (this)
            {
                if (!isBusy)
                    applyWallpaper();
            }
        }
         
        /// <summary>
        /// Starts the browser executable with the assembly version in the query as
        /// v&lt;Major&gt;.&lt;Minor&gt;.&lt;Build&gt;, e.g. v1.2.3. A sender named btnProblem adds
        /// the writefolder problem; a null sender, as from DisplayUpdateNotification, adds nothing.
        /// </summary>
        private void openBrowser(object sender, RoutedEventArgs e)
        { 
            Process p = new Process();
            p.StartInfo.FileName = "iexplore.exe";


            Version v = Assembly.GetExecutingAssembly().GetName().Version;

            string errorInfos = "";
            if (sender is Button && (sender as Button).Name == "btnProblem")
                errorInfos = "&problem=writefolder";

            p.StartInfo.Arguments = "http://www.logonchanger.example/windows_7_logon_background_changer/?src=v" + v.Major + "." + v.Minor + "." + v.Build + errorInfos;
            p.Start();
        }

        /// <summary>
        /// Null when nothing is selected.
        /// </summary>
        public Thumbnail getSelectedThumb()
        {
            return lbThumbs.SelectedItem as Thumbnail;
        }

        /// <summary>
        /// Apply is enabled only for a loaded, non-folder thumbnail without error; a cleared
        /// selection leaves it unchanged. pauseEllipseAnim is set when the item just left was a
        /// loaded picture.
        /// </summary>
        private void lbThumbs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Thumbnail thumb = lbThumbs.SelectedItem as Thumbnail;

            if (thumb != null)
            {
                if (thumb.error || thumb.isFolder || thumb.Bmp == null)
                    btnApply.IsEnabled = false;
                else
                    btnApply.IsEnabled = true;
            }
            if (e.RemovedItems.Count > 0 && !(e.RemovedItems[0] as Thumbnail).isFolder && (e.RemovedItems[0] as Thumbnail).Bmp != null)//évite que les 2 ellipses restent à mi-parcourt
                pauseEllipseAnim = true;
            else
                pauseEllipseAnim = false;
            
            
            changeSelection();            
        }
             
        /// <summary>
        /// Pauses the ellipse when leaving or entering a loaded picture and settles the previous
        /// card state. It then puts the new picture in the second preview, or clears it, and
        /// restarts sb.
        /// </summary>
        public void changeSelection()
        {
            Storyboard aniEllipse = (Storyboard)myEllipse.Resources["ani"];
            Thumbnail thumb = lbThumbs.SelectedItem as Thumbnail;
            if (pauseEllipseAnim || (thumb!= null && !thumb.isFolder && thumb.Bmp != null))
                aniEllipse.Pause(myEllipse);

            if (!transitionComplete)
                completeTransition();

            //source sphère opposée
            Image img2 = this.Resources["imgPreview2"] as Image;

            if (thumb != null && !thumb.isFolder && thumb.Bmp != null)
            {
                // For a thumbnail whose OriginalString is C:\Pics\a.jpg, the folder part reads "
                // (in C:\Pics)"; the default wallpaper shows its Text alone.
                fileName.Text = thumb.Text + (thumb.IsDefaultWallpaper ? "" : " (in " + System.IO.Path.GetDirectoryName(thumb.ThumbnailUri.OriginalString) + ")");
                img2.Source = thumb.Bmp;
                btnApply.IsEnabled = true;

                //joue un son
                try
                {
                    // Volume is applied before it is lowered, so the first click plays at 0.8.
                    // Position is reset so each selection restarts the sound from the beginning.
                    click_sound.Volume = soundVolume;
                    if (soundVolume > 0.1)
                        soundVolume *= 0.9;
                    click_sound.Position = new TimeSpan(0);
                    click_sound.Play();
                }
                catch (Exception) { }
            }
            else
            {
                img2.Source = null;
                // A picture that is not loaded yet gets switchTo set; folder entries only change
                // the title.
                if (thumb != null)
                {
                    //début thread de chargement de l'image suivante
                    if (!thumb.isFolder)
                        thumb.switchTo = true;
                    fileName.Text = thumb.Text;
                }
                // With BackMaterial cleared, the next completeTransition puts mat2 back on the
                // back and removes the front material.
                gm3d.BackMaterial = null;
            }
            transitionComplete = false;
            //change le wallpaper principale après X ms
            // Removed first so the handler is attached once, not once per selection.
            sb.Completed -= new EventHandler(sb_Completed);
            sb.Completed += new EventHandler(sb_Completed);
            // Each selection restarts the turn from its beginning; sb_Completed resumes the
            // ellipse when it ends.
            sb.Begin();
        }

        /// <summary>
        /// Returns while sb still reports Active; otherwise it resumes the ellipse paused by
        /// changeSelection.
        /// </summary>
        void sb_Completed(object sender, EventArgs e)
        {
            if (sb.GetCurrentState() == ClockState.Active)
                return;
            
            //relance l'animation de l'ellipse
            Storyboard aniEllipse = (Storyboard)myEllipse.Resources["ani"];
            aniEllipse.Resume(myEllipse);
        }

        /// <summary>
        /// Settles the card and copies the second preview into the first. Starting with both
        /// materials null, the first call leaves only BackMaterial set to mat2, and the second adds
        /// Material mat1. Later calls change nothing until changeSelection clears BackMaterial; the
        /// next call then again leaves only mat2.
        /// </summary>
        private void completeTransition()
        {
            transitionComplete = true;

            Image img = this.Resources["imgPreview"] as Image;
            Image img2 = this.Resources["imgPreview2"] as Image;

            if (gm3d.Material == null)
            {//la première fois
                gm3d.Material = (this.Resources["mat1"] as Material);
            }
            if (gm3d.BackMaterial == null)
            { //seconde fois
                gm3d.BackMaterial = (this.Resources["mat2"] as Material);
                gm3d.Material = null;
            }
            // The incoming picture becomes the main preview, leaving img2 free for the next
            // selection.
            img.Source = img2.Source;
        }

        /// <summary>
        /// Blocks closing from the start of applyWallpaper until the 100 report or a permission
        /// request clears isBusy. Close calls from DisplayUpdateNotification and btnExit_Click are
        /// refused during that time too.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            //impossible d'arrêter pendant qu'il écrit sur le disque dur
            if (isBusy)
                e.Cancel = true;


        }

        /// <summary>
        /// Fills the options panel texts on each opening and re-enables btnHelpReinit.
        /// btnRemoveRights is enabled only when Util.isBackgroundChangeEnabledForEveryone returns
        /// true.
        /// </summary>
        private void btnOptions_Click(object sender, RoutedEventArgs e)
        {
            StackPanel panel = (StackPanel)pnl.Resources["pnlOptions"];
            vbPnl.Child = panel;
            (panel.FindName("aboutTxt") as TextBlock).Text = Util.getText("about");
            Version v = Assembly.GetExecutingAssembly().GetName().Version;
            (panel.FindName("about2Txt") as TextBlock).Text = "Windows 7 Logon Background Changer"+"\n"+"version " + v.Major + "." + v.Minor + "." + v.Build;
            (panel.FindName("about3Txt") as TextBlock).Text = Util.getText("about2");
            (panel.FindName("optionsTxt") as TextBlock).Text = Util.getText("options");
            (panel.FindName("btnHelpReinit") as Button).Content = Util.getText("resetDefaultFolder");
            (panel.FindName("btnHelpReinit") as Button).IsEnabled = true;
            (panel.FindName("btnRemoveRights") as Button).Content = Util.getText("removeRights");
            (panel.FindName("btnRemoveRights") as Button).IsEnabled = Util.isBackgroundChangeEnabledForEveryone();
            (panel.FindName("txtShadow") as TextBlock).Text = Util.getText("shadowText");
            (panel.FindName("btnNoShadow") as Button).Content = Util.getText("noShadow");
            (panel.FindName("btnLightShadow") as Button).Content = Util.getText("lightShadow");
            (panel.FindName("btnDarkShadow") as Button).Content = Util.getText("darkShadow");

            // 1 maps to dark, 2 to none, and 0 or any other value to light. The current set's
            // button is disabled, using the same mapping as btnShadow_Click.
            int currentButtonSet = Util.getButtonSet();
            string buttonName = "btnLightShadow";
            if (currentButtonSet == 1)
                buttonName = "btnDarkShadow";
            else if (currentButtonSet == 2)
                buttonName = "btnNoShadow";
            (panel.FindName(buttonName) as Button).IsEnabled = false;

            openPanel();
           
        }
        
        /// <summary>
        /// The ellipse is paused while sbPnl runs and resumed at its end. The handler is removed
        /// before it is added, so repeated openings attach it once.
        /// </summary>
        private void openPanel()
        {
            //arrête l'ellipse pendant l'ouverture du panel...
            Storyboard aniEllipse = (Storyboard)myEllipse.Resources["ani"];
            aniEllipse.Pause(myEllipse);

            //anime l'ouverture
            pnl.Visibility = System.Windows.Visibility.Visible;
            (pnl.Resources["sbPnl"] as Storyboard).Completed -= new EventHandler(openPanel_Completed);
            (pnl.Resources["sbPnl"] as Storyboard).Completed += new EventHandler(openPanel_Completed);
            (pnl.Resources["sbPnl"] as Storyboard).Begin();
        }

        private void openPanel_Completed(object sender, EventArgs e)
        {
            //reprend l'animation de l'ellipse
            Storyboard aniEllipse = (Storyboard)myEllipse.Resources["ani"];
            aniEllipse.Resume(myEllipse);
        }

        /// <summary>
        /// Hides the overlay only when sbPnlOut ends; it does not touch the ellipse.
        /// </summary>
        private void closePanel()
        {
            (pnl.Resources["sbPnlOut"] as Storyboard).Completed -= new EventHandler(closePanel_Completed);
            (pnl.Resources["sbPnlOut"] as Storyboard).Completed += new EventHandler(closePanel_Completed);
            (pnl.Resources["sbPnlOut"] as Storyboard).Begin();
        }

        void closePanel_Completed(object sender, EventArgs e)
        {
            pnl.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Each wheel step moves the horizontal offset by Delta / 20 with integer division: a notch
        /// of 120 lowers the offset by 6, and -120 raises it by 6. e.Source must be a StackPanel
        /// inside a ScrollViewer.
        /// </summary>
        private void ScrollViewer_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            StackPanel s = (StackPanel)e.Source;
            s.ScrollOwner.ScrollToHorizontalOffset(s.ScrollOwner.HorizontalOffset - e.Delta / 20);
        }
        
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            closePanel();
        }

        /// <summary>
        /// Clearing lastFolder makes the next start use the default folders. Those folders are
        /// shown now, and the button stays disabled until the options panel is opened again.
        /// </summary>
        private void btnReinit_Click(object sender, RoutedEventArgs e)
        {
            Settings.Default["lastFolder"] = "";
            Settings.Default.Save();

            loadDefaultFolders();
            
            StackPanel sp = (StackPanel)pnl.Resources["pnlOptions"];
            (sp.FindName("btnHelpReinit") as Button).IsEnabled = false;
        }

        /// <summary>
        /// A background thread does not keep the process alive on exit, so the update check cannot
        /// hold it open.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            //vérifier les mises à jour en tache de fond

            Thread t = new Thread(new ThreadStart(Util.checkUpdate));
            t.IsBackground = true;
            t.Start();
        }

        /// <summary>
        /// The cast picks the string overload, since a bare null would fit both string and noparam.
        /// Null means no icon and no problem button.
        /// </summary>
        private void showMessage(string title, string txt)
        {
            showMessage(title, txt, (string)null);
        }

        /// <summary>
        /// Shows a single OK button. A null error hides the icon and problem button; any other
        /// value shows the error icon, and "writefolder" also shows btnProblem, which openBrowser
        /// recognises by name. The stored Yes callback is left as it is.
        /// </summary>
        private void showMessage(string title, string txt, string error)
        {
            //autres msgbox
            StackPanel panel = (StackPanel)pnl.Resources["pnlMsgbox"];
            vbPnl.Child = panel;
            (panel.FindName("msgboxTitle") as TextBlock).Text = title;
            (panel.FindName("msgboxTxt") as TextBlock).Text = txt;
            (panel.FindName("btnMsgbox1") as Button).Content = "OK";
            (panel.FindName("btnMsgbox1") as Button).Visibility = System.Windows.Visibility.Visible;
            (panel.FindName("btnMsgbox2") as Button).Visibility = System.Windows.Visibility.Collapsed;
            if (error != null)
            {
                    (panel.FindName("imgMsgBox") as Image).Source = new BitmapImage(new Uri("pack://application:,,,/Win7LogonBackgroundChanger;component/error.png"));
                    (panel.FindName("imgMsgBox") as Image).Visibility = System.Windows.Visibility.Visible;
                    if (error == "writefolder")
                        (panel.FindName("btnProblem") as Button).Visibility = System.Windows.Visibility.Visible;
                    else
                        (panel.FindName("btnProblem") as Button).Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            { 
                (panel.FindName("btnProblem") as Button).Visibility = System.Windows.Visibility.Collapsed;
                (panel.FindName("imgMsgBox") as Image).Visibility = System.Windows.Visibility.Collapsed;
            }
            openPanel();
        }

        /// <summary>
        /// Shows No and Yes with the UAC shield. The callback is stored after openPanel, and only
        /// btnMsgbox2_Click runs it.
        /// </summary>
        private void showMessage(string title, string txt, noparam buttonYesCallback)
        {
            StackPanel panel = (StackPanel)pnl.Resources["pnlMsgbox"];
            vbPnl.Child = panel;
            (panel.FindName("msgboxTitle") as TextBlock).Text = title;
            (panel.FindName("msgboxTxt") as TextBlock).Text = txt;
            (panel.FindName("btnMsgbox1") as Button).Content = Util.getText("no");
            (panel.FindName("btnMsgbox2") as Button).Content = Util.getText("yes");
            (panel.FindName("btnMsgbox1") as Button).Visibility = System.Windows.Visibility.Visible;
            (panel.FindName("btnMsgbox2") as Button).Visibility = System.Windows.Visibility.Visible;
            (panel.FindName("btnProblem") as Button).Visibility = System.Windows.Visibility.Collapsed;
            (panel.FindName("imgMsgBox") as Image).Source = new BitmapImage(new Uri("pack://application:,,,/Win7LogonBackgroundChanger;component/UAC_shield.ico"));
            (panel.FindName("imgMsgBox") as Image).Visibility = System.Windows.Visibility.Visible;
            openPanel();
            this.msgboxButtonYesCallback = buttonYesCallback;          
        }

        /// <summary>
        /// Yes opens the page and closes the window; No closes it only when Util.appVersionStatus
        /// is "BLOCK". Either close is cancelled by Window_Closing while isBusy is set.
        /// </summary>
        public void DisplayUpdateNotification()
        {
            //cliquez ici pour mettre à jour bla bla bla...
            if (MessageBox.Show(this, Util.getText("updateMessage"), Util.getText("updateAvailable"), MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes) == MessageBoxResult.Yes)
            {
                openBrowser(null, null);
                this.Close();
            }
            else
            {
                if (Util.appVersionStatus == "BLOCK")
                    this.Close(); 
            }
        }

        /// <summary>
        /// Runs the stored action, then clears it; the button is only visible after the Yes/No
        /// overload has stored one.
        /// </summary>
        private void btnMsgbox2_Click(object sender, RoutedEventArgs e)
        {
            msgboxButtonYesCallback();
            msgboxButtonYesCallback = null;
        }

        /// <summary>
        /// Light maps to 0, dark to 1 and any other sender to 2. When Util.setButtonSet returns
        /// false, the buttons stay as they were; otherwise only the chosen one is disabled.
        /// </summary>
        private void btnShadow_Click(object sender, RoutedEventArgs e)
        {
            StackPanel sp = (StackPanel)pnl.Resources["pnlOptions"];
            Button btnNoShadow = (sp.FindName("btnNoShadow") as Button);
            Button btnLightShadow = (sp.FindName("btnLightShadow") as Button);
            Button btnDarkShadow = (sp.FindName("btnDarkShadow") as Button);

            int buttonSet = 0;
            if (sender == btnLightShadow)
                buttonSet = 0;
            else if (sender == btnDarkShadow)
                buttonSet = 1;
            else
                buttonSet = 2;

            if(!Util.setButtonSet(buttonSet))
                return;

            btnNoShadow.IsEnabled = true;
            btnLightShadow.IsEnabled = true;
            btnDarkShadow.IsEnabled = true;

            (sender as Button).IsEnabled = false;
        }

        /// <summary>
        /// Writes the disable script, reusing one left by an earlier run if writing fails, and
        /// stops with a message only when no script exists. The button is disabled whether or not
        /// the launch worked. Because launchCmd marks alreadyAskedPermission, a later write failure
        /// in this session shows the error instead of offering elevation.
        /// </summary>
        private void btnRemoveRights_Click(object sender, RoutedEventArgs e)
        {
            StackPanel sp = (StackPanel)pnl.Resources["pnlOptions"];
            Button btnRemoveRights = (sp.FindName("btnRemoveRights") as Button);
            string cmdPath = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            try { ResourcesCreation.createCmdDisableFile(); }
            catch (Exception e2)
            {
                if (!File.Exists(cmdPath + "\\disable background change.cmd"))
                {
                    MessageBox.Show(this, "Unable to create the temporary file \"disable background change.cmd\" needed by this program.\r\n" + e2.Message, Util.getText("error"),
                                    MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                    return;
                }
            }

            if (launchCmd(false))
            {
                showMessage(Util.getText("information"), Util.getText("disableChangeMessage"));
            }
            btnRemoveRights.IsEnabled = false;          
        }

        /// <summary>
        /// Folder and parent entries open as a fresh non-recursive view; unlike the folder dialog,
        /// this does not change lastFolder.
        /// </summary>
        private void lbThumbs_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {            
            Thumbnail thumb = lbThumbs.SelectedItem as Thumbnail;
            if (thumb != null && thumb.isFolder)
            {
                loadFolder(thumb.folderPath);
            }
        }
       
        /// <summary>
        /// The max width of vp follows its height: an ActualHeight of 600 gives (600 - 100) * 2.4 =
        /// 1200. Normal state restores the bordered, resizable window and hides the custom buttons.
        /// Any other state shows them, and the first change away from SingleBorderWindow switches
        /// to a borderless, non-resizable window, then minimizes and maximizes. Topmost and the
        /// fullscreen label follow the fullscreen field.
        /// </summary>
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            double h = this.vp.ActualHeight - 100;
            this.vp.MaxWidth = h * 2.4;

            if (WindowState == WindowState.Normal)
            {
                btnExit.Visibility = Visibility.Collapsed;
                btnRestoreDown.Visibility = Visibility.Collapsed;
                btnMinimize.Visibility = Visibility.Collapsed;
                ResizeMode = ResizeMode.CanResize;
                WindowStyle = WindowStyle.SingleBorderWindow; 
            }
            else
            { 
                btnExit.Visibility = Visibility.Visible;
                btnRestoreDown.Visibility = Visibility.Visible;
                btnMinimize.Visibility = Visibility.Visible;
                if (WindowStyle == WindowStyle.SingleBorderWindow)
                { 
                   //s'assurer que tout est bien rafraichi lors du passage en fullscreen
                   ResizeMode = ResizeMode.NoResize;
                   WindowStyle = WindowStyle.None;
                   // Setting these properties raises this handler again; WindowStyle is already
                   // None by then, so the inner branch does not repeat.
                   WindowState = WindowState.Minimized;
                   WindowState = WindowState.Maximized;
                }
            }

            if (fullscreen)
                btnFullscreen.Content = Util.getText("showTaskbar");
            else
                btnFullscreen.Content = Util.getText("fullscreen");

   
            Topmost = fullscreen;
        }

        /// <summary>
        /// Goes through Window_Closing, so it does nothing while isBusy is set.
        /// </summary>
        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Hooks Interop.WindowProc into this window's HwndSource so it receives the window's Win32
        /// messages.
        /// </summary>
        public override void OnApplyTemplate()
        {
            IntPtr wih = (new WindowInteropHelper(this)).Handle;
            HwndSource source = HwndSource.FromHwnd(wih);

            source.AddHook(new HwndSourceHook(Interop.WindowProc));
            base.OnApplyTemplate();
        }

        /// <summary>
        /// fullscreen is cleared before the state change, so the SizeChanged run that follows turns
        /// Topmost off and shows the fullscreen label.
        /// </summary>
        private void btnRestoreDown_Click(object sender, RoutedEventArgs e)
        {
            fullscreen = false;
            WindowState = WindowState.Normal;
        }

        /// <summary>
        /// From maximized, resizing is turned off before minimizing.
        /// </summary>
        private void btnMinimize_Click(object sender, RoutedEventArgs e)
        {
            if(WindowState == WindowState.Maximized)
                ResizeMode = ResizeMode.NoResize;

            WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// When maximized, this toggles fullscreen; from any other state it turns it on.
        /// Interop.isMaximizing is set first, and a maximized window is minimized and maximized
        /// again so it re-enters the maximized state. Trace: maximized with fullscreen false gives
        /// fullscreen true, and SizeChanged then sets Topmost and the showTaskbar label.
        /// </summary>
        private void btnFullscreen_Click(object sender, RoutedEventArgs e)
        {
            if (WindowState == WindowState.Maximized)
                fullscreen = !fullscreen;
            else
                fullscreen = true;

            Interop.isMaximizing = true;
            if (WindowState == WindowState.Maximized)
                WindowState = WindowState.Minimized;
            WindowState = WindowState.Maximized;
        }
    }
}
