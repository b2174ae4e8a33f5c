using System;
using System.IO;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Media.Media3D;
using System.Threading;
using System.Diagnostics;
using Microsoft.Win32;
using System.Reflection;
using System.ComponentModel;
using System.Security;
using System.Security.Principal;
using System.Resources;
using System.Globalization;
using System.Security.AccessControl;

namespace Win7LogonBackgroundChanger
{
    /// <summary>
    /// Logique d'interaction pour MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Returns true unless the server's trimmed reply is exactly "OUTDATED", so any network,
        /// HTTP or read failure counts as up to date. Only Major.Minor.Build are sent, so the
        /// revision number never affects the answer.
        /// </summary>
        public bool isUpToDate()
        {
            bool res = true;

            try
            {
                Version ver = Assembly.GetExecutingAssembly().GetName().Version;
                string url = "http://www.developer-site.example/updates/?product=win7bg&version=" + ver.Major + "." + ver.Minor + "." + ver.Build;

                // request
                var request = (HttpWebRequest)WebRequest.Create(url);
                var response = request.GetResponse();
                var streamReader = new StreamReader(response.GetResponseStream());

                string answer = streamReader.ReadToEnd().Trim();
                if (answer == "OUTDATED")
                {
                    res = false;
                }

            }
            catch (Exception)
            {
            }

            return res;
        }


        private ResourceManager rm;

        public string getText(string t)
        {
            return rm.GetString(t, CultureInfo.CurrentCulture);
        }

        public MainWindow()
        {
            InitializeComponent();


            // rm must exist before any getText call. getText returns null for a key the UI
            // resources lack.
            rm = new ResourceManager("Win7LogonBackgroundChanger.UI", this.GetType().Assembly);

            btnChooseFolder.Content = getText("chooseFolder");
            btnApply.Content = getText("apply");
            btnOptions.Content = getText("options");

            // Set before loadFolder runs below, since the default-wallpaper thumbnail is created
            // there.
            Thumbnail.defaultWpText = getText("defaultWallpaper");

            try
            {
                RegistryKey local = Registry.LocalMachine;
                // Needs write access to HKLM. A missing key, denied access or a non-integer
                // OEMBackground throws here, and the user is told the tool is for Windows 7 only.
                RegistryKey key = local.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Authentication\LogonUI\Background", RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryRights.QueryValues | RegistryRights.SetValue);
                int? oemBg = (int?)key.GetValue("OEMBackground");
                // Written when the value is missing or anything other than 1; a missing value
                // reads as null, and null != 1 is true.
                if (oemBg != 1 || oemBg == null)
                {
                    key.SetValue("OEMBackground", 1, RegistryValueKind.DWord);
                }
            }
            catch (Exception)
            {
                showMessage("Sorry", getText("windows7only"));
            }

            try
            {
                // Plays the click sound almost silently once at startup. lbThumbs_SelectionChanged
                // later raises the volume and rewinds it for each selection. Any failure here only
                // costs the sound.
                ResourcesCreation.createSound();

                click_sound.Volume = 0.001;
                click_sound.Play();
            }
            catch (Exception)
            {
            }



            try
            {
                string sysDir = Environment.GetFolderPath(Environment.SpecialFolder.System);
                string wpPath = sysDir + @"\oobe\info\backgrounds\backgroundDefault.jpg";

                FileInfo wpInfo = new FileInfo(wpPath);
                // An empty backgroundDefault.jpg counts as absent. disableCustomBackground
                // truncates the files to zero length rather than deleting them, so after a restore
                // the preview falls back to background.bmp.
                if (!wpInfo.Exists || wpInfo.Length == 0)
                {
                    wpPath = sysDir + @"\oobe\background.bmp";
                }

                Image imgPreview = this.Resources["imgPreview"] as Image;
                Image imgPreview2 = this.Resources["imgPreview2"] as Image;

                // Copy to memory
                bool fromDefault = false;
                if (File.Exists(wpPath))
                {
                    try
                    {
                        fromDefault = true;
                        // The file is copied into memory and closed before decoding, so the
                        // preview keeps no handle on a file that a later apply or restore
                        // rewrites. The MemoryStream is left open as the bitmap's StreamSource.
                        FileStream fs = File.OpenRead(wpPath);

                        MemoryStream mem = new MemoryStream();
                        int byt = 0;
                        while ((byt = fs.ReadByte()) != -1)
                            mem.WriteByte((byte)byt);

                        mem.Position = 0;
                        fs.Close();

                        BitmapImage bmp = new BitmapImage();
                        bmp.BeginInit();
                        bmp.StreamSource = mem;
                        bmp.EndInit();
                        // Freezing makes the bitmap read-only so both preview images can share it.
                        bmp.Freeze();

                        imgPreview.Source = bmp;
                        imgPreview2.Source = bmp;
                    }
                    catch (Exception)
                    {
                        fromDefault = false;
                    }
                }
                if (!fromDefault)
                {
                    BitmapImage bmp = new BitmapImage(new Uri(@"pack://application:,,,/Win7LogonBackgroundChanger;component/empty.png"));
                    imgPreview.Source = bmp;
                    imgPreview2.Source = bmp;
                }


                // The user name is also the file name of the user picture looked for under
                // LocalApplicationData\temp.
                string username = Environment.GetEnvironmentVariable("USERNAME");
                string imgUserPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\temp\" + username + ".bmp";
                if (File.Exists(imgUserPath))
                {
                    ImageBrush imgUser = this.Resources["imgUser"] as ImageBrush;
                    imgUser.ImageSource = new BitmapImage(new Uri(imgUserPath));
                }

                // Walks mat1 down to the Grid inside its VisualBrush. If any resource has another
                // shape, the chain fails, and the catch below swallows it along with anything left
                // in this block.
                TextBlock tbUserName = ((((this.Resources["mat1"] as MaterialGroup).Children[0] as DiffuseMaterial).Brush as VisualBrush).Visual as Grid).FindName("tbUserName") as TextBlock;
                tbUserName.Text = username;

                TextBlock tbUserName2 = ((((this.Resources["mat2"] as MaterialGroup).Children[0] as DiffuseMaterial).Brush as VisualBrush).Visual as Grid).FindName("tbUserName2") as TextBlock;
                tbUserName2.Text = username;
            }
            catch (Exception)
            {
            }

            try
            {
                string lastFolder = (string)Properties.Settings.Default["lastFolder"];

                // An empty string is what btnHelpReinit_Click stores to forget the folder. A saved
                // folder that has since been removed also falls back to the defaults.
                if (lastFolder == "" || !Directory.Exists(lastFolder))
                {
                    loadDefaultFolders();
                }
                else
                {
                    loadFolder((string)Properties.Settings.Default["lastFolder"]);
                }
            }
            catch (Exception)
            {
            }

            // Begun as controllable so that Pause and Resume elsewhere can act on it.
            Storyboard sb = ((Storyboard)myEllipse.Resources["ani"]);
            sb.Begin(myEllipse, true);
        }

        private void loadDefaultFolders()
        {
            string s1 = Environment.GetFolderPath(Environment.SpecialFolder.System);

            // Both paths are relative to the parent of the system folder.
            string path1 = s1 + @"\..\web\";
            string path2 = s1 + @"\..\Globalization\MCT\";

            // Order matters: the first existing folder is loaded with clear, which restarts the
            // image loader, and web is then appended without clearing. If only web exists, it is
            // appended to whatever the list already holds and the loader is not restarted.
            if (Directory.Exists(path2))
            {
                loadFolder(path2);
            }

            if (Directory.Exists(path1))
            {
                loadFolder(path1, false);
            }
        }

        private void loadFolder(string path)
        {
            loadFolder(path, true);
        }

        /// <summary>
        /// With clear set, keeps only the default-wallpaper thumbnail and restarts ImageLoader,
        /// then adds every jpg, png and bmp under path recursively, grouped by extension in that
        /// order. Any exception, such as a denied subfolder, stops the rest of the scan but keeps
        /// thumbnails already added, and is shown to the user.
        /// </summary>
        private void loadFolder(string path, bool clear)
        {
            try
            {
                ObjectDataProvider objDataProvider = this.Resources["thumbnails"] as ObjectDataProvider;
                ThumbnailCollection myList = objDataProvider.Data as ThumbnailCollection;

                // Remove other thumbnails
                if (clear)
                {
                    bool defaultWallpaperExists = false;
                    for (int i = 0; i < myList.Count; i++)
                    {
                        if (!myList[i].IsDefaultWallpaper)
                        {
                            // i-- keeps the index on the item that slid into the removed slot.
                            myList.RemoveAt(i--);
                        }
                        else
                        {
                            defaultWallpaperExists = true;
                        }
                    }

                    // This is the same path applyWallpaper treats as "restore the default", so
                    // selecting this thumbnail undoes a custom background.
                    string wpPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.System) + @"\oobe\background.bmp";
                    if (!defaultWallpaperExists && File.Exists(wpPath))
                    {
                        Thumbnail t = new Thumbnail(new Uri(wpPath));
                        t.IsDefaultWallpaper = true;
                        myList.Add(t);
                    }

                    // Only a thread still running as a background thread is aborted before
                    // ImageLoader.clear. The new loader runs at lowest priority so the UI keeps
                    // up.
                    if (ImageLoader.thread != null && ((ImageLoader.thread.ThreadState & System.Threading.ThreadState.Background) == System.Threading.ThreadState.Background))
                    {
                        ImageLoader.thread.Abort();
                    }
                    ImageLoader.clear();

                    ImageLoader.thread = new Thread(new ThreadStart(ImageLoader.run));
                    ImageLoader.thread.IsBackground = true;
                    ImageLoader.thread.Priority = ThreadPriority.Lowest;
                    ImageLoader.thread.Start();

                }

                // Add all thumbnails to the list
                DirectoryInfo d = new DirectoryInfo(path);
                FileInfo[] files = d.GetFiles("*.jpg", SearchOption.AllDirectories);
                for (int i = 0; i < files.Length; i++)
                {
                    myList.Add(new Thumbnail(new Uri(files[i].FullName)));
                }

                files = d.GetFiles("*.png", SearchOption.AllDirectories);
                for (int i = 0; i < files.Length; i++)
                {
                    myList.Add(new Thumbnail(new Uri(files[i].FullName)));
                }

                files = d.GetFiles("*.bmp", SearchOption.AllDirectories);
                for (int i = 0; i < files.Length; i++)
                {
                    myList.Add(new Thumbnail(new Uri(files[i].FullName))); 
                }
            }
            catch (Exception e)
            {
                showMessage(getText("error"), "Error while loading path : " + path + "\r\n\r\nMessage : " + e.Message);
            }
        }

        private void btnChooseFolder_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog fd = new System.Windows.Forms.FolderBrowserDialog();
            
            if (fd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                loadFolder(fd.SelectedPath);

                // Saved even if loading failed, since loadFolder reports its own errors rather
                // than throwing.
                Properties.Settings.Default["lastFolder"] = fd.SelectedPath;
                Properties.Settings.Default.Save();
            }
        }

        /// <summary>
        /// BackgroundWorker raises this on the UI thread because it was started there. 100 with no
        /// UserState means the images were written: Apply is re-enabled, the wait panel closes and
        /// isBusy clears. A non-null UserState at any percentage means writing failed, and write
        /// rights are requested instead.
        /// </summary>
        private void bgThread_ProgressChanged(Object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            if (e.ProgressPercentage == 100)
            {
                btnApply.IsEnabled = true;
                progressBar.Value = 0;

                if (e.UserState == null)
                {
                    closePanel();
                }
                if (e.UserState == null)
                {
                    isBusy = false;
                }
            }
            else
            {
                progressBar.Value = e.ProgressPercentage;
            }

            if (e.UserState != null)
            {
                askForWritePermission();
            }
        }


        /// <summary>
        /// Clears isBusy first so Apply works again after the prompt. If the script can't be
        /// written, an existing copy next to the executable is still used; only its absence is
        /// reported.
        /// </summary>
        private void askForWritePermission()
        {
            isBusy = false;


            string currentPath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            try
            {
                ResourcesCreation.createCmdFile();
            }
            catch (Exception exc)
            {
                if (!File.Exists(currentPath + @"\enable background change.cmd"))
                {
                    MessageBox.Show(this, "Unable to create the temporary file \"enable background change.cmd\" needed by this program.\r\n" + exc.Message, getText("error"), MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                }
            }

            // Yes runs launchEnableCmd through msgboxButtonYesCallback.
            showMessage(getText("information"), getText("adminMessage"), launchEnableCmd);
        }

        delegate void noparam();

        private void launchEnableCmd()
        {
            launchCmd(true);
        }

        /// <summary>
        /// The "runas" verb asks for elevation through UAC. Declining it makes Start throw, which
        /// shows operationCanceled and returns false. The script name is quoted because it contains
        /// spaces.
        /// </summary>
        private bool launchCmd(bool enable)
        {
            string currentPath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);

            try
            {
                Process p = new Process();
               
                p.StartInfo.FileName = "cmd.exe";
                if (enable)
                {
                    p.StartInfo.Arguments = "/C \"" + currentPath + "\\enable background change\"";
                }
                else
                {
                    p.StartInfo.Arguments = "/C \"" + currentPath + "\\disable background change\"";
                }
                p.StartInfo.Verb = "runas";
                p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;

                // Only the enable script reruns the apply once it exits.
                if (enable)
                {
                    p.EnableRaisingEvents = true;
                    p.Exited += new EventHandler(p_Exited);
                }

                p.Start();

                return true;
            }
            catch (Exception)
            {
                showMessage(getText("error"), getText("operationCanceled"));
            }

            return false;
        }


        /// <summary>
        /// Exited fires on a worker thread, so applyWallpaper is sent back to the UI thread.
        /// </summary>
        void p_Exited(object sender, EventArgs e)
        {
            this.Dispatcher.Invoke(new copyHandler(applyWallpaper));
        }

        delegate void copyHandler();

        /// <summary>
        /// Restores the stock logon screen by truncating each background&lt;W&gt;x&lt;H&gt;.jpg
        /// named from the rows of imgResolutions, then backgroundDefault.jpg. A row of 1024 and 768
        /// gives "background1024x768.jpg". FileMode.Truncate throws on a missing file or denied
        /// write, and applyWallpaper answers that by asking for write rights.
        /// </summary>
        private void disableCustomBackground()
        {
            string repertoireBg = Environment.GetFolderPath(Environment.SpecialFolder.System) + @"\oobe\info\backgrounds\";
            for (int i = 0; i < ImagesCreation.imgResolutions.GetLength(0); i++)
            {
                int width = ImagesCreation.imgResolutions[i, 0];
                int height = ImagesCreation.imgResolutions[i, 1];
                truncateFile(repertoireBg + @"background" + width + "x" + height + ".jpg");
            }
            truncateFile(repertoireBg + @"backgroundDefault.jpg");
        }

        private void truncateFile(string path)
        {
            FileStream fs = System.IO.File.Open(path, FileMode.Truncate, FileAccess.ReadWrite);
            fs.Close();
        }

        bool isBusy = false;

        /// <summary>
        /// isBusy is set first and stays set while the worker runs. It is cleared by
        /// bgThread_ProgressChanged or askForWritePermission, and while it is set the window
        /// refuses to close.
        /// </summary>
        private void applyWallpaper()
        {
            isBusy = true;
            if (lbThumbs.SelectedItem == null)
            {
                showMessage(getText("information"), getText("choosePicture"));
                isBusy = false;
                return;
            }
            try
            {

                string sysDir = Environment.GetFolderPath(Environment.SpecialFolder.System);

                DirectoryInfo d2 = new DirectoryInfo(sysDir + @"\oobe\info\backgrounds\");


                // Compared case-insensitively as local paths. Picking the stock background.bmp
                // means restore rather than copy.
                if (((Thumbnail)lbThumbs.SelectedItem).ThumbnailUri.LocalPath.ToLower() == (Environment.GetFolderPath(Environment.SpecialFolder.System) + @"\oobe\background.bmp").ToLower())
                {
                    try
                    {
                        // Restore original wallpaper
                        disableCustomBackground();
                        showMessage(getText("information"), getText("defaultWpRestored"));
                        isBusy = false;
                    }
                    catch (Exception)
                    {
                        askForWritePermission();
                    }
                }
                else if (d2.Exists)
                {
                    // Reached only when the backgrounds folder exists; without it, write rights
                    // are requested instead.
                    showWaitPanel();

                    // ImagesCreation receives the URI string, not the local path.
                    ImagesCreation imgCreation = new ImagesCreation(((Thumbnail)lbThumbs.SelectedItem).ThumbnailUri.ToString());

                    // Run copy in a background thread
                    BackgroundWorker bgThread = new BackgroundWorker();
                    bgThread.ProgressChanged += new ProgressChangedEventHandler(bgThread_ProgressChanged);
                    bgThread.WorkerReportsProgress = true;
                    bgThread.DoWork += new DoWorkEventHandler(imgCreation.run);
                    bgThread.RunWorkerAsync();
                }
                else
                {
                    askForWritePermission();
                }
            }
            catch (Exception exc)
            {
                showMessage(getText("error"), exc.Message);
                isBusy = false;
            }
        }

        private void showWaitPanel()
        {
            vbPnl.Child = pnl.Resources["pnlWait"] as Canvas;

            ((pnl.Resources["pnlWait"] as Canvas).FindName("txtPleaseWait") as TextBlock).Text = getText("pleaseWait");
            ((pnl.Resources["pnlWait"] as Canvas).FindName("txtWaitMessage") as TextBlock).Text = getText("waitMessage");

            openPanel();

        }


        private void btnApply_Click(object sender, RoutedEventArgs e)
        {
            lock (this)
            {
                // isBusy stops a second apply while one is running or waiting for rights.
                if (!isBusy)
                {
                    applyWallpaper();
                }
            }
        }

        private void btnAbout_Click(object sender, RoutedEventArgs e)
        {
            Process p = new Process();

            p.StartInfo.FileName = "iexplore.exe";

            Version ver = Assembly.GetExecutingAssembly().GetName().Version;
            // Tags the page visit with the running Major.Minor.Build.
            p.StartInfo.Arguments = "http://www.developer-site.example/windows_7_logon_background_changer/?src=v" + ver.Major + "." + ver.Minor + "." + ver.Build;
            p.Start();
        }

        private void lbThumbs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Storyboard sb = (Storyboard)myEllipse.Resources["ani"];
            sb.Pause(myEllipse);

            // transitionComplete only becomes true again here, so after the first selection this
            // always runs. The outgoing preview takes the image the last transition brought in
            // before imgPreview2 gets the new one.
            if (!transitionComplete)
            {
                completeTransition();
            }

            try
            {
                click_sound.Volume = 100;
                click_sound.Position = new TimeSpan(0);
                click_sound.Play();
            }
            catch (Exception)
            {
            }

            ListBox listbox = sender as ListBox;
            Thumbnail t = listbox.SelectedItem as Thumbnail;

            if (t == null)
            {
                return;
            }

            Image source = this.Resources["imgPreview2"] as Image;
            source.Source = t.Bmp;

            transitionComplete = false;
            this.sb.Completed += new EventHandler(sb_Completed);
            this.sb.Begin();
        }

        bool transitionComplete = true;

        private void sb_Completed(Object sender, EventArgs e)
        {
            // Completion is ignored while the storyboard is still active; the ellipse resumes only
            // once the transition has stopped.
            if (sb.GetCurrentState() == ClockState.Active)
                return;
            Storyboard ani = (Storyboard)myEllipse.Resources["ani"];
            ani.Resume(myEllipse);
        }

        private void completeTransition()
        {
            transitionComplete = true;
            Image src = this.Resources["imgPreview"] as Image;
            Image src2 = this.Resources["imgPreview2"] as Image;
            src.Source = src2.Source;
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (isBusy)
            {
                e.Cancel = true;
            }
        }

        private void btnOptions_Click(object sender, RoutedEventArgs e)
        {
            StackPanel pnlOptions = pnl.Resources["pnlOptions"] as StackPanel;

            vbPnl.Child = pnlOptions;

            TextBlock tb4 = pnlOptions.FindName("aboutTxt") as TextBlock;
            tb4.Text = getText("about");

            TextBlock tb4_2 = pnlOptions.FindName("about2Txt") as TextBlock;
            tb4_2.Text = getText("about2");

            TextBlock tb5 = pnlOptions.FindName("optionsTxt") as TextBlock;
            tb5.Text = getText("options");

            Button btnHelpReinit = pnlOptions.FindName("btnHelpReinit") as Button;
            btnHelpReinit.Content = getText("resetDefaultFolder");
            // Re-enabled each time options open, since btnHelpReinit_Click disables it after use.
            btnHelpReinit.IsEnabled = true;

            Button btnRemoveRights = pnlOptions.FindName("btnRemoveRights") as Button;
            btnRemoveRights.Content = getText("removeRights");
            // Offered only while Authenticated Users can write the default background.
            btnRemoveRights.IsEnabled = isBackgroundChangeEnabledForEveryone();

            TextBlock txtShadow = pnlOptions.FindName("txtShadow") as TextBlock;
            txtShadow.Text = getText("shadowText");

            Button btnNoShadow = pnlOptions.FindName("btnNoShadow") as Button;
            btnNoShadow.Content = getText("noShadow");

            Button btnLightShadow = pnlOptions.FindName("btnLightShadow") as Button;
            btnLightShadow.Content = getText("lightShadow");

            Button btnDarkShadow = pnlOptions.FindName("btnDarkShadow") as Button;
            btnDarkShadow.Content = getText("darkShadow");

            // ButtonSet 0 is light shadow (also used when the value is missing), 1 dark, 2 none,
            // matching btnShadow_Click. The button for the current value is disabled; any other
            // value disables the light one.
            int buttonSetSet = getButtonSet();
            string disabledBtnName = "btnLightShadow";
            if (buttonSetSet == 1)
            {
                disabledBtnName = "btnDarkShadow";
            }
            else if (buttonSetSet == 2)
            {
                disabledBtnName = "btnNoShadow";
            }

            Button disabledBtn = pnlOptions.FindName(disabledBtnName) as Button;
            disabledBtn.IsEnabled = false;

            openPanel();
        }

        private int getButtonSet()
        {
            // default
            int level = 0;

            RegistryKey local = Registry.LocalMachine;
            RegistryKey key = local.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Authentication\LogonUI\", RegistryKeyPermissionCheck.ReadSubTree, RegistryRights.QueryValues);
            int? oemBg = (int?)key.GetValue("ButtonSet");
            if (oemBg != null)
            {
                level = (int)oemBg;
            }

            return level;
        }

        /// <summary>
        /// Tries the registry directly; if that fails, restarts this executable elevated with
        /// "buttonset=N", e.g. "buttonset=2". True means only that the process started, not that
        /// the value is written. A declined UAC prompt returns false and leaves the buttons
        /// unchanged.
        /// </summary>
        private bool setButtonSet(int level)
        {
            if (setButtonSetRegistry(level))
            {
                return true;
            }

            try
            {
                string currentPath = System.Reflection.Assembly.GetExecutingAssembly().Location;

                Process p = new Process();

                p.StartInfo.FileName = currentPath;
                p.StartInfo.Arguments = "buttonset=" + level;
                p.StartInfo.Verb = "runas";
                p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;

                p.Start();
            }
            catch (Exception)
            {
                MessageBox.Show(this, getText("operationCanceled"), getText("error"), MessageBoxButton.OK, MessageBoxImage.Warning);

                return false;
            }

            return true;
        }

        public static bool setButtonSetRegistry(int level)
        {
            try
            {
                RegistryKey local = Registry.LocalMachine;
                RegistryKey key = local.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Authentication\LogonUI\", RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryRights.QueryValues | RegistryRights.SetValue);
                key.SetValue("ButtonSet", level, RegistryValueKind.DWord);
            }
            catch (Exception)
            {
                // Any failure, including a missing key or denied access, gives false instead of an
                // exception.
                return false;
            }

            return true;
        }

        public delegate void dlNoParam();

        /// <summary>
        /// The ellipse animation is paused while the panel slides in and resumed when the slide
        /// ends.
        /// </summary>
        private void openPanel()
        {
            // Pause ellipse animation
            Storyboard sb = (Storyboard)myEllipse.Resources["ani"];
            sb.Pause(myEllipse);

            // Show background
            pnl.Visibility = Visibility.Visible;

            Storyboard sbPnl = pnl.Resources["sbPnl"] as Storyboard;
            sbPnl.Completed += new EventHandler(openPanel_Completed);
            sbPnl.Begin();
        }

        void openPanel_Completed(Object sender, EventArgs e)
        {
            // Continue ellipse animation
            Storyboard sb = (Storyboard)myEllipse.Resources["ani"];
            sb.Resume(myEllipse);
        }

        private void closePanel()
        {
            Storyboard sbPnl = pnl.Resources["sbPnlOut"] as Storyboard;
            sbPnl.Completed += new EventHandler(closePanel_Completed);
            sbPnl.Begin();
        }

        void closePanel_Completed(Object sender, EventArgs e)
        {
            // pnl is hidden only after the out animation, so it stays visible while sliding away.
            pnl.Visibility = Visibility.Hidden;
        }

        private void ScrollViewer_MouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            StackPanel sc = (StackPanel)e.Source;
            // Integer division: one wheel notch (Delta 120) scrolls 6 pixels, and rolling forward
            // moves left. e.Source has to be a StackPanel inside a ScrollViewer.
            sc.ScrollOwner.ScrollToHorizontalOffset(sc.ScrollOwner.HorizontalOffset - e.Delta / 20);
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            closePanel();
        }

        private void btnHelpReinit_Click(object sender, RoutedEventArgs e)
        {
            // destroy last folder
            Properties.Settings.Default["lastFolder"] = "";
            // The empty string makes the next start load the default folders.
            Properties.Settings.Default.Save();

            loadDefaultFolders();

            // disable button
            ((pnl.Resources["pnlOptions"] as StackPanel).FindName("btnHelpReinit") as Button).IsEnabled = false;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Background thread, so the network request neither blocks the UI nor keeps the
            // process alive on exit.
            Thread t = new Thread(checkUpdate);
            t.IsBackground = true;
            t.Start();
        }

        /// <summary>
        /// One-button form that hides Yes and the UAC shield.
        /// </summary>
        private void showMessage(string title, string txt)
        {
            StackPanel pnlMsgbox = pnl.Resources["pnlMsgbox"] as StackPanel;
            vbPnl.Child = pnlMsgbox;

            TextBlock tb7 = pnlMsgbox.FindName("msgboxTitle") as TextBlock;
            tb7.Text = title;

            TextBlock tb8 = pnlMsgbox.FindName("msgboxTxt") as TextBlock;
            tb8.Text = txt;

            Button btnMsgbox1 = pnlMsgbox.FindName("btnMsgbox1") as Button;
            btnMsgbox1.Content = "OK";
            btnMsgbox1.Visibility = System.Windows.Visibility.Visible;

            Button btnMsgbox2 = pnlMsgbox.FindName("btnMsgbox2") as Button;
            btnMsgbox2.Visibility = System.Windows.Visibility.Hidden;

            Image imgUAC = pnlMsgbox.FindName("imgUAC") as Image;
            imgUAC.Visibility = System.Windows.Visibility.Hidden;

            openPanel();
        }

        /// <summary>
        /// Yes/no form: btnMsgbox2 is Yes and runs the callback, btnMsgbox1 is No. The UAC shield
        /// shows that Yes will elevate.
        /// </summary>
        private void showMessage(string title, string txt, noparam buttonYesCallback)
        {
            StackPanel pnlMsgbox = pnl.Resources["pnlMsgbox"] as StackPanel;
            vbPnl.Child = pnlMsgbox;

            TextBlock tbTitle = pnlMsgbox.FindName("msgboxTitle") as TextBlock;
            tbTitle.Text = title;

            TextBlock tbTxt = pnlMsgbox.FindName("msgboxTxt") as TextBlock;
            tbTxt.Text = txt;

            Button btnMsgbox1 = pnlMsgbox.FindName("btnMsgbox1") as Button;
            btnMsgbox1.Content = getText("no");

            Button btnMsgbox2 = pnlMsgbox.FindName("btnMsgbox2") as Button;
            btnMsgbox2.Content = getText("yes");

            btnMsgbox1.Visibility = System.Windows.Visibility.Visible;
            btnMsgbox2.Visibility = System.Windows.Visibility.Visible;

            Image imgUAC = pnlMsgbox.FindName("imgUAC") as Image;
            imgUAC.Visibility = System.Windows.Visibility.Visible;

            openPanel();

            this.msgboxButtonYesCallback = buttonYesCallback;
        }

        public void checkUpdate()
        {
            try
            {
                DateTime lastCheck = Properties.Settings.Default.lastCheck;

                // A check within seven days of the last one is skipped. If the stored date can't
                // be read, the check goes ahead.
                if (DateTime.Now - lastCheck < TimeSpan.FromDays(7))
                {
                    return;
                }
            }
            catch (Exception)
            {
            }

            
            // The time is saved before the request, so a failed or unanswered check also waits a
            // full week before the next one.
            Properties.Settings.Default["lastCheck"] = DateTime.Now;
            Properties.Settings.Default.Save();


            if (isUpToDate())
            {
                return;
            }

            dlNoParam dlInvoke = new dlNoParam(DisplayUpdateNotification);
            // This runs on the worker thread started in Window_Loaded, so the MessageBox is
            // marshalled to the UI thread.
            this.Dispatcher.Invoke(dlInvoke);
        }

        private void DisplayUpdateNotification()
        {
            MessageBoxResult result = MessageBox.Show(this, getText("updateMessage"), getText("updateAvailable"), MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes);
            if (result == MessageBoxResult.Yes)
            {
                // Yes opens the product page and closes the app; Window_Closing still cancels the
                // close while isBusy is set.
                btnAbout_Click(null, null);
                Close();
            }
        }   

        private noparam msgboxButtonYesCallback;

        private void btnMsgbox2_Click(object sender, RoutedEventArgs e)
        {
            // The callback runs once and is then cleared.
            this.msgboxButtonYesCallback();
            msgboxButtonYesCallback = null;
        }

        private void btnShadow_Click(object sender, RoutedEventArgs e)
        {
            StackPanel sp = (pnl.Resources["pnlOptions"] as StackPanel);
            Button btnNoShadow = (sp.FindName("btnNoShadow") as Button);
            Button btnLightShadow = (sp.FindName("btnLightShadow") as Button);
            Button btnDarkShadow = (sp.FindName("btnDarkShadow") as Button);

            int newSet;
            if (sender == btnLightShadow)
            {
                newSet = 0;
            }
            else if (sender == btnDarkShadow)
            {
                newSet = 1;
            }
            else
            {
                newSet = 2;
            }

            if (!setButtonSet(newSet))
            {
                return;
            }

            btnNoShadow.IsEnabled = true;
            btnLightShadow.IsEnabled = true;
            btnDarkShadow.IsEnabled = true;

            (sender as Button).IsEnabled = false;
        }

        private void btnRemoveRights_Click(object sender, RoutedEventArgs e)
        {
            StackPanel sp = (pnl.Resources["pnlOptions"] as StackPanel);
            Button btnRemoveRights = (sp.FindName("btnRemoveRights") as Button);

            string currentPath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);

            try
            {
                ResourcesCreation.createCmdDisableFile();
            }
            catch (Exception exc)
            {
                // If the disable script can't be written and no earlier copy exists, nothing is
                // launched.
                if (!File.Exists(currentPath + @"\disable background change.cmd"))
                {
                    MessageBox.Show(this, "Unable to create the temporary file \"disable background change.cmd\" needed by this program.\r\n" + exc.Message, getText("error"), MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                    return;
                }
            }

            if (launchCmd(false))
            {
                showMessage(getText("information"), getText("disableChangeMessage"));
            }

            btnRemoveRights.IsEnabled = false;
        }

        /// <summary>
        /// True only when backgroundDefault.jpg, counting inherited rules, has an Allow rule
        /// granting WriteData to Authenticated Users (S-1-5-11). A missing folder or file, or any
        /// error reading the ACL, gives false.
        /// </summary>
        private bool isBackgroundChangeEnabledForEveryone()
        {
            try
            {
                string repertoireBg = Environment.GetFolderPath(Environment.SpecialFolder.System) + @"\oobe\info\backgrounds\";

                if (!Directory.Exists(repertoireBg))
                {
                    return false;
                }

                FileSecurity backgroundFs = new FileSecurity(repertoireBg + "backgroundDefault.jpg", AccessControlSections.Access);
                AuthorizationRuleCollection backgroundChildArc = backgroundFs.GetAccessRules(true, true, typeof(SecurityIdentifier));

                for (int i = 0; i < backgroundChildArc.Count; i++)
                {
                    FileSystemAccessRule backgroundFsar = ((FileSystemAccessRule)backgroundChildArc[i]);
                    if (backgroundFsar.IdentityReference.Value == "S-1-5-11" && backgroundFsar.AccessControlType == AccessControlType.Allow && (backgroundFsar.FileSystemRights & FileSystemRights.WriteData) == FileSystemRights.WriteData)
                    {
                        return true;
                    }
                }
            }
            catch (Exception)
            {
            }

            return false;
        }

    }
}
