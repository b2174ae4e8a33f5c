using System;
using System.ComponentModel;
using System.Windows.Media;

namespace Win7LogonBackgroundChanger
{
    /// <summary>
    /// One tile of the list: a picture (its Uri), or a folder (no Uri, a folderPath).
    /// </summary>
    public class Thumbnail : INotifyPropertyChanged
    {
        public static string defaultWpText;

        public event PropertyChangedEventHandler PropertyChanged;

        private ImageLoader loader;
        private ImageSource bmp = null;
        private string text;
        // Set once the tile is handed to the loader, so it is asked for only once.
        private bool requested = false;

        public string folderPath = null;
        // The picture could not be read.
        public bool error = false;
        // Selected before its bitmap arrived: the loader turns the card to it once loaded.
        public bool switchTo = false;

        public Thumbnail(Uri uri, ImageLoader loader)
        {
            ThumbnailUri = uri;
            this.loader = loader;
            if (uri != null)
                text = System.IO.Path.GetFileName(uri.LocalPath);
        }

        public Uri ThumbnailUri { get; private set; }

        public bool IsDefaultWallpaper { get; set; }

        public bool isFolder
        {
            get { return ThumbnailUri == null; }
        }

        public string Text
        {
            get { return IsDefaultWallpaper ? defaultWpText : text; }
            set { text = value; }
        }

        /// <summary>
        /// A picture's bitmap is asked for from the loader the first time it is read, by the tile's
        /// binding once the tile is shown. By then loadFolder has emptied the loader's old work.
        /// </summary>
        public ImageSource Bmp
        {
            get
            {
                if (bmp == null && !requested && !isFolder)
                {
                    requested = true;
                    loader.add(this);
                }
                return bmp;
            }
            set
            {
                bmp = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("Bmp"));
            }
        }
    }
}
