/*
 * Reads a color JPEG and a second JPEG, multiplies them channel by channel so the second darkens
 * the first, and writes the product as a new JPEG. InputImage holds each image as a flat array of
 * blue, green, red bytes, which its accessors index through PixelPos and Save writes back out. The
 * window constructor loads, merges and saves, in that order, then closes.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace GenArt005
{
    public class InputImage
    {
        public int Width;
        public int Height;
        public byte[] Pixels;
        private double dpiX;
        private double dpiY;
        private int strideFactor;
        private PixelFormat format;
        public InputImage(string InputFileName)
        {
            using(FileStream fStream = new FileStream(InputFileName, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                // Converting to Bgr24 gives three bytes per pixel in blue, green, red order, which
                // the channel offsets 0, 1 and 2 below depend on.
                BitmapSource image = new FormatConvertedBitmap(new JpegBitmapDecoder(fStream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default).Frames[0], PixelFormats.Bgr24, null, 0);
                Width = image.PixelWidth;
                Height = image.PixelHeight;
                dpiX = image.DpiX;
                dpiY = image.DpiY;
                format = image.Format;
                // With Bgr24's 24 bits, (24 + 7) / 8 gives 3 bytes per pixel, and rows are packed
                // with stride Width * 3.
                strideFactor = (format.BitsPerPixel + 7) / 8;
                Pixels = new byte[Height * Width * strideFactor];
                image.CopyPixels(Pixels, Width * strideFactor, 0);
            }
        }
        public void MergeImage(InputImage SilkScreen)
        {
            // Only the overlapping area is blended, and pixels outside the second image's size
            // keep their values.
            for (int y = 0; y < Height && y < SilkScreen.Height; ++y)
            {
                for (int x = 0; x < Width && x < SilkScreen.Width; ++x)
                {
                    SetRed(x, y, Multiply(GetRed(x, y), SilkScreen.GetRed(x, y)));
                    SetGreen(x, y, Multiply(GetGreen(x, y), SilkScreen.GetGreen(x, y)));
                    SetBlue(x, y, Multiply(GetBlue(x, y), SilkScreen.GetBlue(x, y)));
                }
            }
        }
        public byte GetRed(int x, int y) { return GetPixel(x, y, 2); }
        public byte GetGreen(int x, int y) { return GetPixel(x, y, 1); }
        public byte GetBlue(int x, int y) { return GetPixel(x, y, 0); }
        public void SetRed(int x, int y, byte RedValue) { SetPixel(RedValue, x, y, 2); }
        public void SetGreen(int x, int y, byte GreenValue) { SetPixel(GreenValue, x, y, 1); }
        public void SetBlue(int x, int y, byte BlueValue) { SetPixel(BlueValue, x, y, 0); }
        
        private byte GetPixel(int x, int y, int RgbDelta = 0) { return Pixels[PixelPos(x, y, RgbDelta)]; }
        private void SetPixel(byte Value, int x, int y,  int RgbDelta = 0) { Pixels[PixelPos(x, y, RgbDelta)] = Value; }
        /// <summary>
        /// For example, with Width 100, x 2, y 1 and green, this gives 3 * (100 + 2) + 1 = 307.
        /// </summary>
        private int PixelPos(int x, int y, int RgbDelta = 0) { return strideFactor * (y * Width + x) + RgbDelta; }
        
        /// <summary>
        /// The product is computed in int, so 200 * 128 = 25600 / 255 = 100 after truncation. The
        /// result never exceeds the smaller input: 255 keeps the other value and 0 gives black.
        /// </summary>
        private byte Multiply(byte A, byte B) { return (byte)(A * B / byte.MaxValue); }

        public void Save(string OutputFileName)
        {
            JpegBitmapEncoder jpgEncoder = new JpegBitmapEncoder();
            // Reusing the stored format and DPI keeps the bitmap's layout matching the byte array
            // written into it.
            WriteableBitmap wBitmap = new WriteableBitmap(Width, Height, dpiX, dpiY, format, null);
            wBitmap.WritePixels(new Int32Rect(0, 0, Width, Height), Pixels, Width * strideFactor, 0);
            
            using(FileStream fStream = new FileStream(OutputFileName, FileMode.Create))
            {
                // Quality 100 is the encoder's highest setting, though the output still goes
                // through JPEG compression.
                jpgEncoder.QualityLevel = 100;
                jpgEncoder.Frames.Add(BitmapFrame.Create(wBitmap));
                jpgEncoder.Save(fStream);
            }
        }
    }
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        static string inputColorImage = "warhol_monroe_COLOR.jpg";
        static string inputSilkScreen = "warhol_monroe_BW.jpg";
        static string result = "warhol_monroe_RESULT.jpg";
        /// <summary>
        /// Paths are the working directory at class initialization plus a backslash and the file
        /// name.
        /// </summary>
        static string currentDirectory = Environment.CurrentDirectory + "\\";
        public MainWindow()
        {
            InitializeComponent();
            InputImage ColorImage = new InputImage(currentDirectory + inputColorImage);
            ColorImage.MergeImage(new InputImage(currentDirectory + inputSilkScreen));
            ColorImage.Save(currentDirectory + result);
            this.Close();
        }
    }
}
