using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using Xunit;

namespace Win7LogonBackgroundChanger.Tests
{
    public class ImagesCreationTests : IDisposable
    {
        private readonly string before = Environment.CurrentDirectory;
        private readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public ImagesCreationTests()
        {
            // Under Mono the System folder is "", so the backgrounds are written as files named
            // "\oobe\info\backgrounds\..." in the current folder: keep that a temporary one.
            Directory.CreateDirectory(folder);
            Environment.CurrentDirectory = folder;
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = before;
            Directory.Delete(folder, true);
        }

        private static ProgressChangedEventArgs runWorker(string picture)
        {
            ImagesCreation ic = new ImagesCreation(new Uri(picture).ToString());
            BackgroundWorker worker = new BackgroundWorker();
            worker.WorkerReportsProgress = true;
            worker.DoWork += new DoWorkEventHandler(ic.run);
            ProgressChangedEventArgs last = null;
            ManualResetEvent done = new ManualResetEvent(false);
            worker.ProgressChanged += (s, e) =>
            {
                Assert.InRange(e.ProgressPercentage, 0, 100);
                if (e.ProgressPercentage == 100)
                {
                    last = e;
                    done.Set();
                }
            };
            worker.RunWorkerAsync();
            Assert.True(done.WaitOne(TimeSpan.FromMinutes(3)));
            return last;
        }

        [Fact]
        public void everySizeIsWrittenUnder256KB()
        {
            // A noisy picture, so the first JPEG qualities are too large.
            string picture = Path.Combine(folder, "picture.png");
            Random random = new Random(1);
            using (Bitmap bmp = new Bitmap(2000, 1400))
            {
                for (int y = 0; y < bmp.Height; y++)
                    for (int x = 0; x < bmp.Width; x++)
                        bmp.SetPixel(x, y, Color.FromArgb(x * 255 / bmp.Width, random.Next(256), y * 255 / bmp.Height));
                bmp.Save(picture, ImageFormat.Png);
            }

            Assert.Null(runWorker(picture).UserState);

            List<Size> sizes = new List<Size>();
            for (int i = 0; i < ImagesCreation.imgResolutions.GetLength(0); i++)
                sizes.Add(new Size(ImagesCreation.imgResolutions[i, 0], ImagesCreation.imgResolutions[i, 1]));
            sizes.Add(System.Windows.Forms.Screen.PrimaryScreen.Bounds.Size);
            for (int i = 0; i < sizes.Count; i++)
            {
                string name = i < sizes.Count - 1 ? "background" + sizes[i].Width + "x" + sizes[i].Height : "backgroundDefault";
                string file = Path.Combine(folder, "\\oobe\\info\\backgrounds\\" + name + ".jpg");
                Assert.InRange(new FileInfo(file).Length, 1, 256 * 1024 - 1);
                using (Image written = Image.FromFile(file))
                    Assert.Equal(sizes[i], written.Size);
            }
        }

        [Fact]
        public void anUnreadablePictureEndsWithTheError()
        {
            string picture = Path.Combine(folder, "broken.jpg");
            File.WriteAllText(picture, "not a picture");

            Assert.NotNull(runWorker(picture).UserState);
        }
    }
}
