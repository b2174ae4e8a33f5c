using System.Collections.ObjectModel;

namespace Win7LogonBackgroundChanger
{
    /// <summary>
    /// The tiles of lbThumbs, created by the window's ObjectDataProvider and filled by loadFolder.
    /// </summary>
    public class ThumbnailCollection : ObservableCollection<Thumbnail>
    {
    }
}
