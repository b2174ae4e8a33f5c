using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;

namespace Win7LogonBackgroundChanger
{
    /// <summary>
    /// Writes a picture as the logon background: one JPEG for each screen size Windows 7 reads,
    /// and backgroundDefault.jpg at the primary screen's size.
    /// </summary>
    public class ImagesCreation
    {
        // Width, height: the sizes Windows 7 looks for in oobe\info\backgrounds.
        public static int[,] imgResolutions = new int[,]
        {
            { 768, 1280 }, { 900, 1440 }, { 960, 1280 }, { 1024, 1280 }, { 1280, 1024 }, { 1024, 768 },
            { 1280, 960 }, { 1600, 1200 }, { 1440, 900 }, { 1920, 1200 }, { 1280, 768 }, { 1360, 768 }
        };

        // Windows 7 ignores a background file of 256 KB or more.
        private const int maxFileSize = 256 * 1024;

        private string path;

        public ImagesCreation(string uri)
        {
            path = new Uri(uri).LocalPath;
        }

        /// <summary>
        /// The BackgroundWorker's DoWork. Reports below 100 as files are written, then 100 with no
        /// UserState, or 100 with the exception when anything fails.
        /// </summary>
        public void run(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            try
            {
                string tPath = Environment.GetFolderPath(Environment.SpecialFolder.System) + "\\oobe\\info\\backgrounds\\";
                int count = imgResolutions.GetLength(0);
                using (Image source = Image.FromFile(path))
                {
                    for (int i = 0; i < count; i++)
                    {
                        int width = imgResolutions[i, 0];
                        int height = imgResolutions[i, 1];
                        save(source, width, height, tPath + "background" + width + "x" + height + ".jpg");
                        worker.ReportProgress((i + 1) * 100 / (count + 1));
                    }
                    // The start reads this one back as the current background.
                    Rectangle screen = System.Windows.Forms.Screen.PrimaryScreen.Bounds;
                    save(source, screen.Width, screen.Height, tPath + "backgroundDefault.jpg");
                }
                worker.ReportProgress(100, null);
            }
            catch (Exception ex)
            {
                worker.ReportProgress(100, ex);
            }
        }

        /// <summary>
        /// The picture cropped around its centre to the size's aspect, scaled to it, and saved as
        /// JPEG with the quality lowered until the file is small enough.
        /// </summary>
        private static void save(Image source, int width, int height, string file)
        {
            Rectangle crop = new Rectangle(0, 0, source.Width, source.Height);
            if ((long)source.Width * height > (long)source.Height * width)
            {
                crop.Width = (int)((long)source.Height * width / height);
                crop.X = (source.Width - crop.Width) / 2;
            }
            else
            {
                crop.Height = (int)((long)source.Width * height / width);
                crop.Y = (source.Height - crop.Height) / 2;
            }

            using (Bitmap bmp = new Bitmap(width, height))
            {
                using (Graphics g = Graphics.FromImage(bmp))
                {
                    g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    g.DrawImage(source, new Rectangle(0, 0, width, height), crop, GraphicsUnit.Pixel);
                }

                ImageCodecInfo jpeg = Array.Find(ImageCodecInfo.GetImageEncoders(), c => c.FormatID == ImageFormat.Jpeg.Guid);
                for (long quality = 95; ; quality -= 5)
                {
                    using (MemoryStream ms = new MemoryStream())
                    {
                        EncoderParameters parameters = new EncoderParameters(1);
                        parameters.Param[0] = new EncoderParameter(Encoder.Quality, quality);
                        bmp.Save(ms, jpeg, parameters);
                        if (ms.Length < maxFileSize || quality <= 5)
                        {
                            File.WriteAllBytes(file, ms.ToArray());
                            return;
                        }
                    }
                }
            }
        }
    }
}
