/*
 * Exercises the image helpers against real HALCON images: saving and reading files, cutting,
 * zooming and copying, gathering images from a folder, converting bitmaps and camera frames to
 * images and back, joining line-scan frames, and painting shapes. Each test instance owns a fresh
 * temporary folder, made in the constructor and deleted with its contents in Dispose. xUnit builds
 * one instance per test, so no two tests share files. Pixels are built and probed through
 * TestImages, where Gray returns one value per channel at a given row and column.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Brarilia.Common;
using HalconDotNet;
using Xunit;
using static Brarilia.Halcon.Tests.TestImages;

namespace Brarilia.Halcon.Tests
{
    public class ImageTests : IDisposable
    {
        /// <summary>
        /// A new GUID in the name keeps each instance's folder apart from earlier runs and from
        /// tests running in parallel.
        /// </summary>
        readonly string m_dir = Path.Combine(Path.GetTempPath(), "image-tests-" + Guid.NewGuid().ToString("N"));

        public ImageTests() { Directory.CreateDirectory(m_dir); }

        public void Dispose() { Directory.Delete(m_dir, true); }

        string PathOf(string name) => Path.Combine(m_dir, name);

        /// <summary>
        /// An 8 x 6 colour image whose pixel at row r, column c is (r*40, c*30, r+c). At (5, 5)
        /// that gives (200, 150, 10), the value several tests probe, and the largest values, 200,
        /// 210 and 12, stay within a byte.
        /// </summary>
        static HImage Colours() => Rgb(8, 6, (r, c) => new[] { (byte)(r * 40), (byte)(c * 30), (byte)(r + c) });

        [Fact]
        public void AnImageIsWrittenAndReadBack()
        {
            // PNG keeps pixels exactly, so the colour at (5, 5) must survive the round trip
            // unchanged.
            var helper = new HcImageSaveHelper { Format = Brarilia.Common.ImageFormat.png };
            helper.Write2File(Colours(), PathOf("colours.png"));
            HImage back = helper.ReadFromFile(PathOf("colours.png"));
            Assert.Equal(new[] { 8, 6 }, Size(back));
            Assert.Equal(new HTuple(200, 150, 10), Gray(back, 5, 5));
        }

        [Fact]
        public void JpegRateSetsTheQuality()
        {
            var helper = new HcImageSaveHelper { Format = Brarilia.Common.ImageFormat.jpg, JpegRate = 95 };
            // The expected strings show that the quality is appended to the format name only when
            // JpegRate is above zero, and that a rate of 150 comes back as 100.
            Assert.Equal("jpeg 95", helper.GetExtension());
            helper.JpegRate = 0;
            Assert.Equal("jpeg", helper.GetExtension());
            // With no quality in the format, writing and reading still work and keep the 8 x 6
            // size.
            helper.Write2File(Colours(), PathOf("plain.jpg"));
            Assert.Equal(new[] { 8, 6 }, Size(helper.ReadFromFile(PathOf("plain.jpg"))));
            helper.JpegRate = 150;
            Assert.Equal("jpeg 100", helper.GetExtension());
        }

        [Fact]
        public void ZoomRateAndSeveralImagesShapeWhatIsWritten()
        {
            // A rate of 0.5 halves both sides, so the 8 x 6 image is written as 4 x 3.
            var helper = new HcImageSaveHelper { ZoomRate = 0.5 };
            helper.Write2File(Colours(), PathOf("half.bmp"));
            Assert.Equal(new[] { 4, 3 }, Size(helper.ReadFromFile(PathOf("half.bmp"))));

            helper.ZoomRate = 1;
            // Three 4 x 4 images joined into one object, with pixels of 1, 2 and 3 so the written
            // files can be told apart.
            HImage three = Gray(4, 4, (r, c) => 1).ConcatObj(Gray(4, 4, (r, c) => 2)).ConcatObj(Gray(4, 4, (r, c) => 3));
            // Given several images, the helper writes them into a folder named after the file
            // without its extension, here a. It writes one file per image, numbered from 1 in
            // object order, and the loop checks that file i holds value i.
            helper.Write2File(three, PathOf("a.bmp"));
            for (int i = 1; i <= 3; i++)
                Assert.Equal(i, Gray(helper.ReadFromFile(Path.Combine(m_dir, "a", i + ".bmp")), 0, 0).I);
        }

        [Fact]
        public void CutZoomAndCopyFollowTheirComments()
        {
            var helper = new HcImageSaveHelper();
            // Pixel (r, c) holds r*10 + c, so a probed value names its own row and column.
            HImage image = Gray(10, 8, (r, c) => r * 10 + c);

            // The rectangle starts at x 6, y 5 and reaches past the 10 x 8 image. The cut is
            // clipped to columns 6 to 9 and rows 5 to 7, giving 4 x 3, and its first pixel is the
            // original row 5, column 6, which holds 56.
            HImage cut = helper.Cut(image, new Rectangle(6, 5, 10, 10));
            Assert.Equal(new[] { 4, 3 }, Size(cut));
            Assert.Equal(56, Gray(cut, 0, 0).I);

            // A rate of 1 hands back the same instance without zooming.
            Assert.Same(image, helper.Zoom(image, 1));
            // Halving 11 x 9 gives 5.5 x 4.5, and the expected 5 x 4 shows that the fractions are
            // dropped.
            Assert.Equal(new[] { 5, 4 }, Size(helper.Zoom(Gray(11, 9, (r, c) => 0), 0.5)));

            // The copy is a new object with the same pixels, checked at row 7, column 9, where
            // both hold 79.
            HImage copy = helper.Copy(image);
            Assert.NotSame(image, copy);
            Assert.Equal(Gray(image, 7, 9), Gray(copy, 7, 9));
        }

        [Fact]
        public void TheFileGathererDeliversTheFolderImagesInNameOrder()
        {
            var helper = new HcImageSaveHelper();
            // b is written before a, so the test shows that the gatherer orders by name rather
            // than by writing order.
            helper.Write2File(Gray(4, 4, (r, c) => 2), PathOf("b.bmp"));
            helper.Write2File(Gray(4, 4, (r, c) => 1), PathOf("a.bmp"));
            // A file that is not an image sits in the folder to show that it is passed over.
            File.WriteAllText(PathOf("notes.txt"), "not an image");

            var gatherer = new HcFileImageGatherers(m_dir);
            var values = new System.Collections.Generic.List<int>();
            // Each grab raises GrabImageCompleted with the image in e.Data, and the handler keeps
            // its pixel value at (0, 0).
            gatherer.GrabImageCompleted += (s, e) => values.Add(Gray((HObject)e.Data, 0, 0).I);
            // Three grabs over two images: a gives 1, b gives 2, and then the gatherer starts
            // again at a.
            for (int i = 0; i < 3; i++)
                gatherer.ExecuteGrab();
            Assert.Equal(new[] { 1, 2, 1 }, values);
        }

        [Fact]
        public void BitmapsBecomeImagesWithTheirColours()
        {
            using (var bitmap = new Bitmap(4, 2, PixelFormat.Format24bppRgb))
            {
                // SetPixel takes x then y, while Gray takes row then column. Bitmap (1, 1) is
                // therefore image (1, 1), and bitmap (4, 1) below is image row 1, column 4.
                bitmap.SetPixel(1, 1, Color.FromArgb(200, 100, 50));
                new Bitmap2HImage().Transform(bitmap, out HImage image);
                Assert.Equal(new HTuple(200, 100, 50), Gray(image, 1, 1));
            }
            // The expected value for the 32-bit bitmap has three entries, its colour without
            // alpha, taken at the bitmap's last column.
            using (var bitmap = new Bitmap(5, 2, PixelFormat.Format32bppArgb))
            {
                bitmap.SetPixel(4, 1, Color.FromArgb(200, 100, 50));
                new Bitmap2HImage().Transform(bitmap, out HImage image);
                Assert.Equal(new HTuple(200, 100, 50), Gray(image, 1, 4));
            }
            // Each row of an 8-bit bitmap 5 pixels wide is padded to 8 bytes.
            using (var bitmap = new Bitmap(5, 2, PixelFormat.Format8bppIndexed))
            {
                // Each row is written at Scan0 + r*Stride rather than at r*width, so the five
                // values land at the start of the row and the padding stays unused.
                BitmapData data = bitmap.LockBits(new Rectangle(0, 0, 5, 2), ImageLockMode.WriteOnly, PixelFormat.Format8bppIndexed);
                for (int r = 0; r < 2; r++)
                    System.Runtime.InteropServices.Marshal.Copy(new byte[] { 0, 1, 2, 3, 4 }, 0, data.Scan0 + r * data.Stride, 5);
                bitmap.UnlockBits(data);
                new Bitmap2HImage().Transform(bitmap, out HImage image);
                // The image is 5 wide, not the padded 8, and the last column of row 1 holds 4, so
                // the padding bytes are skipped on each row.
                Assert.Equal(new[] { 5, 2 }, Size(image));
                Assert.Equal(new HTuple(4), Gray(image, 1, 4));
            }
        }

        [Fact]
        public void CameraFramesBecomeImages()
        {
            // Mono8 data is row-major: row 1, column 2 is index 1*4 + 2 = 6, which holds 6.
            var mono = new CameraImageDataByte(4, 2, PixelType.Mono8, new byte[] { 0, 1, 2, 3, 4, 5, 6, 7 });
            new CameraImageData2HImage().Transform(mono, out HImage gray);
            Assert.Equal(6, Gray(gray, 1, 2).I);

            // BGR8 stores three bytes per pixel in blue, green, red order, so the pixel at row 1,
            // column 2 starts at (1*4 + 2)*3 = 18.
            byte[] bgr = new byte[4 * 2 * 3];
            bgr[(1 * 4 + 2) * 3] = 30;      // blue
            bgr[(1 * 4 + 2) * 3 + 2] = 90;  // red
            new CameraImageData2HImage().Transform(new CameraImageDataByte(4, 2, PixelType.BGR8, bgr), out HImage colour);
            // The image comes out in red, green, blue order, so the stored blue 30 and red 90 read
            // back as (90, 0, 30).
            Assert.Equal(new HTuple(90, 0, 30), Gray(colour, 1, 2));

            // With no pixel data the conversion gives a null image rather than throwing.
            new CameraImageData2HImage().Transform(new CameraImageDataByte(4, 2, PixelType.BGR8, null), out HImage failed);
            Assert.Null(failed);
        }

        [Fact]
        public void TheCameraFrameIsDisposedAfterConversion()
        {
            var frame = new DisposeCountingFrame(new CameraImageDataByte(4, 2, PixelType.Mono8, new byte[8]));
            new CameraImageData2HImage().Transform(frame, out HImage image);
            Assert.NotNull(image);
            Assert.Equal(1, frame.DisposeCount);
        }

        /// <summary>
        /// Forwards every member to a real frame and adds only a count of Dispose calls, so the
        /// test can see that the converter disposes the frame it was given exactly once.
        /// </summary>
        class DisposeCountingFrame : ICameraImageData<byte>
        {
            readonly CameraImageDataByte m_inner;
            public int DisposeCount;
            public DisposeCountingFrame(CameraImageDataByte inner) { m_inner = inner; }
            public int Width => m_inner.Width;
            public int Height => m_inner.Height;
            public PixelType Type => m_inner.Type;
            public byte[] PixelData => m_inner.PixelData;
            public IntPtr PixelDataPtr => m_inner.PixelDataPtr;
            public IntPtr GetPtrFromPixelData() => m_inner.GetPtrFromPixelData();
            public void Dispose() { DisposeCount++; m_inner.Dispose(); }
        }

        [Fact]
        public void ImagesBecomeBitmaps()
        {
            new HImage2Bitmap().Transform(Colours(), out Bitmap bitmap);
            Assert.Equal(new Size(8, 6), bitmap.Size);
            // Colours gives (200, 150, 10) at (5, 5). Comparing ToArgb values also checks that the
            // bitmap pixel is fully opaque.
            Assert.Equal(Color.FromArgb(200, 150, 10).ToArgb(), bitmap.GetPixel(5, 5).ToArgb());
        }

        [Fact]
        public void AnySourceIsConvertedByItsType()
        {
            // Any2HImage picks a conversion by the runtime type of its source.
            var any = new Any2HImage();
            HImage image = Colours();
            any.Transform(image, out HImage same);
            // An HImage passes through as the same instance.
            Assert.Same(image, same);

            HOperatorSet.GenImageConst(out HObject obj, "byte", 3, 2);
            // A bare HObject made by an operator comes back as an HImage of the same size.
            any.Transform(obj, out HImage wrapped);
            Assert.Equal(new[] { 3, 2 }, Size(wrapped));

            using (var bitmap = new Bitmap(4, 2, PixelFormat.Format24bppRgb))
            {
                any.Transform(bitmap, out HImage fromBitmap);
                // A 24-bit bitmap gives a three-channel image, so one pixel yields three values.
                Assert.Equal(3, Gray(fromBitmap, 0, 0).Length);
            }
            any.Transform(new CameraImageDataByte(4, 1, PixelType.Mono8, new byte[] { 9, 9, 9, 9 }), out HImage fromFrame);
            Assert.Equal(9, Gray(fromFrame, 0, 3).I);

            // A source of no handled type gives a null image.
            any.Transform("text", out HImage none);
            Assert.Null(none);
        }

        [Fact]
        public void LineScanFramesAreJoinedWithTheirOverlap()
        {
            // Builds a 4 x 5 Mono8 frame whose row i holds start + i. Since each row is four
            // bytes, index / 4 is the row.
            byte[] Frame(byte start) { var d = new byte[4 * 5]; for (int i = 0; i < d.Length; i++) d[i] = (byte)(start + i / 4); return d; }

            var plain = new LineScanCameraImageData2HImage();
            // Without merging, each frame becomes an image of its own size.
            plain.Transform(new CameraImageDataByte(4, 5, PixelType.Mono8, Frame(10)), out HImage single);
            Assert.Equal(new[] { 4, 5 }, Size(single));

            // With merging on, each output starts with the last ConcatRowCount rows of the
            // previous frame, so its height is 5 + 2 = 7.
            var merging = new LineScanCameraImageData2HImage { IsMergeLast = true, ConcatRowCount = 2 };
            merging.Transform(new CameraImageDataByte(4, 5, PixelType.Mono8, Frame(10)), out HImage first);
            merging.Transform(new CameraImageDataByte(4, 5, PixelType.Mono8, Frame(20)), out HImage second);
            Assert.Equal(new[] { 4, 7 }, Size(first));
            // The first frame has no predecessor, so rows 0 and 1 are 0 and the frame itself
            // starts at row 2 with 10.
            Assert.Equal(0, Gray(first, 1, 0).I);
            Assert.Equal(10, Gray(first, 2, 0).I);
            // The second image opens with rows 3 and 4 of the first frame, 13 and 14, followed by
            // its own first row, 20.
            Assert.Equal(new[] { 13, 14, 20 }, new[] { Gray(second, 0, 0).I, Gray(second, 1, 0).I, Gray(second, 2, 0).I });
        }

        [Fact]
        public void GrayImagesAreJoinedToTheHeightsTheCommentsState()
        {
            // Two 4 x 5 images whose rows read 10 to 14 and 20 to 24.
            HImage a = Gray(4, 5, (r, c) => 10 + r), b = Gray(4, 5, (r, c) => 20 + r);

            // With overlap 1 and a null last entry, the join still succeeds at height 12. The
            // asserted rows show a's row 3, then b's first row at row 4, then 0 at row 8.
            Assert.True(LineScanCameraImageData2HImage.ConcatGrayImage(new[] { a, b, null }, 1, out HImage continuous));
            Assert.Equal(new[] { 4, 12 }, Size(continuous));
            Assert.Equal(new[] { 13, 20, 0 }, new[] { Gray(continuous, 3, 0).I, Gray(continuous, 4, 0).I, Gray(continuous, 8, 0).I });

            // The pair form matches the merging transform above: b is preceded by the last two
            // rows of a, giving 5 + 2 = 7 rows that start 13, 14, 20.
            Assert.True(LineScanCameraImageData2HImage.ConcatGrayImage(a, b, 2, out HImage pair));
            Assert.Equal(new[] { 4, 7 }, Size(pair));
            Assert.Equal(new[] { 13, 14, 20 }, new[] { Gray(pair, 0, 0).I, Gray(pair, 1, 0).I, Gray(pair, 2, 0).I });

            // An empty array or a null second image makes the join return false with a null
            // result.
            Assert.False(LineScanCameraImageData2HImage.ConcatGrayImage(new HImage[0], 1, out HImage none));
            Assert.Null(none);
            Assert.False(LineScanCameraImageData2HImage.ConcatGrayImage(a, null, 1, out none));
            Assert.Null(none);
        }

        [Fact]
        public void GraphicsColourTheirShapesInTheOutput()
        {
            using (var graphics = new HcImageGraphics())
            {
                // The input has a single channel, but the output is probed for three values, so
                // painting turns it into a colour image.
                graphics.Input = Gray(40, 40, (r, c) => 0);
                graphics.PaintCircle(new Circle2d { X = 10, Y = 10, Radius = 5 }, 2, Color.Red);
                graphics.PaintLine(new Line2d(20, 5, 35, 5), 3, Color.Lime);
                graphics.PaintRect(new RotatedRectangle2d(30, 30, 6, 4, 0), 1, Color.Blue);
                graphics.PaintRect(new Rectangle2d { X = 2, Y = 25, Width = 8, Height = 8 }, 1, Color.Yellow);
                HOperatorSet.GenRectangle1(out HObject square, 20, 20, 23, 23);
                // With the last argument false, the square's interior at row 21, column 21 is
                // expected to be filled white.
                graphics.PaintObj(square, 1, Color.White, false);
                graphics.PaintText("text", new Point2d(5, 35), new Font("Arial", 10), Color.Red);
                graphics.PaintCross(new Point2d(35, 35), 1, 5, 0, Color.Red);

                // Each probe below is row then column. The line from x 20 to 35 at y 5 is checked
                // at row 5, column 27, and the circle centred at column 10 with radius 5 is
                // checked at column 16.
                HImage output = graphics.Output;
                Assert.Equal(new HTuple(255, 0, 0), Gray(output, 10, 16));      // ring of the circle
                Assert.Equal(new HTuple(0, 0, 0), Gray(output, 10, 10));        // its centre stays
                Assert.Equal(new HTuple(0, 255, 0), Gray(output, 5, 27));       // the line
                Assert.Equal(new HTuple(0, 0, 255), Gray(output, 30, 34));      // border of the rotated rectangle
                Assert.Equal(new HTuple(0, 0, 0), Gray(output, 30, 30));
                Assert.Equal(new HTuple(255, 255, 0), Gray(output, 29, 1));     // border of the rectangle
                Assert.Equal(new HTuple(255, 255, 255), Gray(output, 21, 21));  // the filled region
            }
        }
    }
}
