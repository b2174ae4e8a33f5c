using System;
using System.Threading;
using System.Windows.Media.Imaging;

namespace Win7LogonBackgroundChanger
{
    /// <summary>
    /// Decodes the pictures of the tiles on a background thread that loadFolder starts, one tile
    /// at a time in the order they were asked for.
    /// </summary>
    public class ImageLoader
    {
        public static MainWindow mainPage;
        public static Thread thread;
        public static ThreadControl threadInfo;

        // The width of the preview card's visual, so the card shows the picture sharp.
        private const int decodeWidth = 800;

        /// <summary>
        /// Hands a picture tile to the current loader thread.
        /// </summary>
        public void add(Thumbnail t)
        {
            ThreadControl info = threadInfo;
            lock (info)
            {
                info.pending.Enqueue(t);
                Monitor.Pulse(info);
            }
        }

        /// <summary>
        /// Empties the pending work of the current loader thread.
        /// </summary>
        public static void clear()
        {
            ThreadControl info = threadInfo;
            if (info == null)
                return;
            lock (info)
            {
                info.pending.Clear();
            }
        }

        /// <summary>
        /// The loader thread's body: it waits for tiles until loadFolder aborts it, since a load
        /// that appends tiles feeds the thread that is already running.
        /// </summary>
        public static void run()
        {
            ThreadControl info = threadInfo;
            while (true)
            {
                Thumbnail t;
                lock (info)
                {
                    while (info.pending.Count == 0)
                        Monitor.Wait(info);
                    t = info.pending.Dequeue();
                }

                BitmapImage bmp = null;
                try
                {
                    bmp = new BitmapImage();
                    bmp.BeginInit();
                    bmp.UriSource = t.ThumbnailUri;
                    bmp.DecodePixelWidth = decodeWidth;
                    bmp.CacheOption = BitmapCacheOption.OnLoad;
                    bmp.EndInit();
                    // Frozen, so the UI thread can show the bitmap decoded here.
                    bmp.Freeze();
                }
                catch (Exception)
                {
                    bmp = null;
                }
                // Not reached when the thread is aborted while decoding.
                t.error = (bmp == null);
                t.Bmp = bmp;

                // switchTo is read on the UI thread, after any changeSelection that set it.
                if (bmp != null)
                    mainPage.Dispatcher.BeginInvoke(new Action<Thumbnail>(showIfSelected), t);
            }
        }

        /// <summary>
        /// Turns the card to a tile whose bitmap arrived after it was selected, if it still is.
        /// </summary>
        private static void showIfSelected(Thumbnail t)
        {
            if (t.switchTo && mainPage.getSelectedThumb() == t)
            {
                t.switchTo = false;
                mainPage.changeSelection();
            }
        }
    }
}
