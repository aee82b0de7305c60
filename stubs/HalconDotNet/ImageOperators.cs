// Stand-in for MVTec HALCON's image and object operators (HalconDotNet), written from the calls
// that Brarilia.Halcon makes. Image files: bmp, png and jpeg through System.Drawing; tiff (byte,
// uint2, int2, int4, real) through BitMiracle.LibTiff.NET.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using BitMiracle.LibTiff.Classic;

namespace HalconDotNet
{
    public static partial class HOperatorSet
    {
        static IEnumerable<HImageData> ImagesOf(HObject obj) => obj.All<HImageData>("image");

        #region objects
        public static void GenEmptyObj(out HObject emptyObject)
        {
            emptyObject = HObject.Of(new HIconic[0]);
        }

        public static void CountObj(HObject objects, out HTuple number)
        {
            number = new HTuple(objects.CountObj());
        }

        public static void SelectObj(HObject objects, out HObject objectSelected, HTuple index)
        {
            objectSelected = objects.SelectObj(index);
        }

        public static void GetObjClass(HObject obj, out HTuple className)
        {
            className = obj.GetObjClass();
        }
        #endregion

        #region creating images
        public static void GenImageConst(out HObject image, HTuple type, HTuple width, HTuple height)
        {
            image = HObject.Of(new[] { new HImageData(type.S, width.I, height.I, 1) });
        }

        public static void GenImage1(out HObject image, HTuple type, HTuple width, HTuple height, IntPtr pixelPointer)
        {
            var data = new HImageData(type.S, width.I, height.I, 1);
            data.CopyFrom(0, pixelPointer);
            image = HObject.Of(new[] { data });
        }

        /// <summary>A three-channel byte image (r, g, b) from interleaved pixels, rows padded to the alignment.</summary>
        public static void GenImageInterleaved(out HObject imageRGB, IntPtr pixelPointer, HTuple colorFormat, HTuple originalWidth,
            HTuple originalHeight, HTuple alignment, HTuple type, HTuple imageWidth, HTuple imageHeight, HTuple startRow,
            HTuple startColumn, HTuple bitsPerChannel, HTuple bitShift)
        {
            string format = colorFormat.S;
            const int bytesPerPixel = 3;
            // Only byte images in rgb or bgr order are taken, and bitsPerChannel and bitShift are
            // not read. HALCON's gen_image_interleaved also accepts other formats, such as rgba
            // and bgrx, and wider channels.
            if (type.S != "byte" || !(format == "rgb" || format == "bgr"))
                throw new HalconException("Color format not supported: " + format);
            int width = originalWidth.I, height = originalHeight.I;
            int outWidth = imageWidth.I > 0 ? imageWidth.I : width, outHeight = imageHeight.I > 0 ? imageHeight.I : height;
            int rowBytes = width * bytesPerPixel;
            int align = alignment.I;
            if (align <= 0)
                align = 4;
            rowBytes = (rowBytes + align - 1) / align * align;
            byte[] source = new byte[rowBytes * height];
            Marshal.Copy(pixelPointer, source, 0, source.Length);
            var data = new HImageData("byte", outWidth, outHeight, 3);
            int[] order = format == "bgr" ? new[] { 2, 1, 0 } : new[] { 0, 1, 2 };
            for (int r = 0; r < outHeight; r++)
                for (int c = 0; c < outWidth; c++)
                {
                    int at = (r + startRow.I) * rowBytes + (c + startColumn.I) * bytesPerPixel;
                    for (int ch = 0; ch < 3; ch++)
                        ((byte[])data.Channels[ch])[r * outWidth + c] = source[at + order[ch]];
                }
            imageRGB = HObject.Of(new[] { data });
        }
        #endregion

        #region reading and writing
        public static void ReadImage(out HObject image, HTuple fileName)
        {
            string path = fileName.S;
            // The path must name an existing file exactly in this stub. HALCON's read_image also
            // tries default extensions and searches its image directories.
            if (!File.Exists(path))
                throw new HalconException("Image file not found: " + path);
            string ext = Path.GetExtension(path).ToLowerInvariant();
            if (ext == ".tif" || ext == ".tiff")
            {
                image = HObject.Of(new[] { ReadTiff(path) });
                return;
            }
            using (var stream = new MemoryStream(File.ReadAllBytes(path)))
            using (var bitmap = new Bitmap(stream))
                image = HObject.Of(new[] { FromBitmap(bitmap) });
        }

        /// <summary>Writes each image of the object; bmp, png and "jpeg [quality]" through System.Drawing.</summary>
        public static void WriteImage(HObject image, HTuple format, HTuple fillColor, HTuple fileName)
        {
            // fillColor is not read in this stub, whereas HALCON fills the pixels outside the
            // image's domain with it.
            string[] parts = format.S.Split(' ');
            string kind = parts[0];
            string path = fileName.S;
            string ext = kind == "jpeg" ? ".jpg" : kind == "tiff" ? ".tif" : "." + kind;
            if (!path.EndsWith(ext, StringComparison.OrdinalIgnoreCase) && !(kind == "jpeg" && path.EndsWith(".jpeg", StringComparison.OrdinalIgnoreCase))
                && !(kind == "tiff" && path.EndsWith(".tiff", StringComparison.OrdinalIgnoreCase)))
                path += ext;
            HImageData data = ImagesOf(image).First();
            if (kind == "tiff")
            {
                WriteTiff(data, path);
                return;
            }
            using (Bitmap bitmap = ToBitmap(data))
            using (var stream = new FileStream(path, FileMode.Create))
            {
                switch (kind)
                {
                    case "bmp": bitmap.Save(stream, ImageFormat.Bmp); break;
                    case "png": bitmap.Save(stream, ImageFormat.Png); break;
                    case "jpeg":
                        var codec = ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == ImageFormat.Jpeg.Guid);
                        var parameters = new EncoderParameters(1);
                        parameters.Param[0] = new EncoderParameter(Encoder.Quality, parts.Length > 1 ? long.Parse(parts[1]) : 75L);
                        bitmap.Save(stream, codec, parameters);
                        break;
                    default: throw new HalconException("Image format not supported: " + kind);
                }
            }
        }

        /// <summary>A grey bitmap (all channels equal) gives one channel, any other three.</summary>
        internal static HImageData FromBitmap(Bitmap bitmap)
        {
            int w = bitmap.Width, h = bitmap.Height;
            var rgb = new byte[3][] { new byte[w * h], new byte[w * h], new byte[w * h] };
            using (var copy = new Bitmap(w, h, PixelFormat.Format24bppRgb))
            {
                using (Graphics g = Graphics.FromImage(copy))
                    g.DrawImage(bitmap, new Rectangle(0, 0, w, h));
                BitmapData bits = copy.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
                byte[] raw = new byte[bits.Stride * h];
                Marshal.Copy(bits.Scan0, raw, 0, raw.Length);
                copy.UnlockBits(bits);
                for (int r = 0; r < h; r++)
                    for (int c = 0; c < w; c++)
                        for (int ch = 0; ch < 3; ch++)
                            rgb[ch][r * w + c] = raw[r * bits.Stride + c * 3 + 2 - ch];
            }
            bool grey = Enumerable.Range(0, w * h).All(i => rgb[0][i] == rgb[1][i] && rgb[1][i] == rgb[2][i]);
            var data = new HImageData("byte", w, h, grey ? 1 : 3);
            for (int ch = 0; ch < data.Channels.Length; ch++)
                data.Channels[ch] = rgb[ch];
            return data;
        }

        internal static Bitmap ToBitmap(HImageData data)
        {
            int w = data.Width, h = data.Height;
            var bitmap = new Bitmap(w, h, PixelFormat.Format24bppRgb);
            BitmapData bits = bitmap.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
            byte[] raw = new byte[bits.Stride * h];
            for (int r = 0; r < h; r++)
                for (int c = 0; c < w; c++)
                    for (int ch = 0; ch < 3; ch++)
                    {
                        double v = data.Get(data.Channels.Length == 3 ? ch : 0, r * w + c);
                        raw[r * bits.Stride + c * 3 + 2 - ch] = (byte)Math.Max(0, Math.Min(255, Math.Round(v)));
                    }
            Marshal.Copy(raw, 0, bits.Scan0, raw.Length);
            bitmap.UnlockBits(bits);
            return bitmap;
        }

        static readonly string[] TiffTypes = { "byte", "uint2", "int2", "int4", "real" };

        static void TiffFormat(string type, out int bits, out SampleFormat format)
        {
            bits = HImageData.BytesPerPixel(type) * 8;
            format = type == "real" ? SampleFormat.IEEEFP : type == "int2" || type == "int4" ? SampleFormat.INT : SampleFormat.UINT;
        }

        static HImageData ReadTiff(string path)
        {
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read))
            using (Tiff tiff = Tiff.ClientOpen(path, "r", stream, new TiffStream()))
            {
                if (tiff == null)
                    throw new HalconException("Not a tiff file: " + path);
                int width = tiff.GetField(TiffTag.IMAGEWIDTH)[0].ToInt(), height = tiff.GetField(TiffTag.IMAGELENGTH)[0].ToInt();
                int channels = tiff.GetField(TiffTag.SAMPLESPERPIXEL)?[0].ToInt() ?? 1;
                int bits = tiff.GetField(TiffTag.BITSPERSAMPLE)?[0].ToInt() ?? 8;
                var format = (SampleFormat)(tiff.GetField(TiffTag.SAMPLEFORMAT)?[0].ToInt() ?? (int)SampleFormat.UINT);
                string type = TiffTypes.FirstOrDefault(t => { TiffFormat(t, out int b, out SampleFormat f); return b == bits && f == format; })
                    ?? throw new HalconException("Tiff pixel format not supported: " + bits + " bits, " + format);
                var data = new HImageData(type, width, height, channels);
                int size = HImageData.BytesPerPixel(type);
                byte[] line = new byte[tiff.ScanlineSize()];
                for (int r = 0; r < height; r++)
                {
                    tiff.ReadScanline(line, r);
                    for (int c = 0; c < width; c++)
                        for (int ch = 0; ch < channels; ch++)
                        {
                            int at = (c * channels + ch) * size;
                            double v;
                            switch (type)
                            {
                                case "byte": v = line[at]; break;
                                case "uint2": v = BitConverter.ToUInt16(line, at); break;
                                case "int2": v = BitConverter.ToInt16(line, at); break;
                                case "int4": v = BitConverter.ToInt32(line, at); break;
                                default: v = BitConverter.ToSingle(line, at); break;
                            }
                            data.Set(ch, r * width + c, v);
                        }
                }
                return data;
            }
        }

        static void WriteTiff(HImageData data, string path)
        {
            TiffFormat(data.PixelType, out int bits, out SampleFormat format);
            int channels = data.Channels.Length, size = bits / 8;
            using (var stream = new FileStream(path, FileMode.Create))
            using (Tiff tiff = Tiff.ClientOpen(path, "w", stream, new TiffStream()))
            {
                tiff.SetField(TiffTag.IMAGEWIDTH, data.Width);
                tiff.SetField(TiffTag.IMAGELENGTH, data.Height);
                tiff.SetField(TiffTag.SAMPLESPERPIXEL, channels);
                tiff.SetField(TiffTag.BITSPERSAMPLE, bits);
                tiff.SetField(TiffTag.SAMPLEFORMAT, format);
                tiff.SetField(TiffTag.PHOTOMETRIC, channels == 3 ? Photometric.RGB : Photometric.MINISBLACK);
                tiff.SetField(TiffTag.PLANARCONFIG, PlanarConfig.CONTIG);
                tiff.SetField(TiffTag.ROWSPERSTRIP, data.Height);
                byte[] line = new byte[data.Width * channels * size];
                for (int r = 0; r < data.Height; r++)
                {
                    for (int c = 0; c < data.Width; c++)
                        for (int ch = 0; ch < channels; ch++)
                        {
                            int at = (c * channels + ch) * size;
                            double v = data.Get(ch, r * data.Width + c);
                            switch (data.PixelType)
                            {
                                case "byte": line[at] = (byte)v; break;
                                case "uint2": BitConverter.GetBytes((ushort)v).CopyTo(line, at); break;
                                case "int2": BitConverter.GetBytes((short)v).CopyTo(line, at); break;
                                case "int4": BitConverter.GetBytes((int)v).CopyTo(line, at); break;
                                default: BitConverter.GetBytes((float)v).CopyTo(line, at); break;
                            }
                        }
                    tiff.WriteScanline(line, r);
                }
            }
        }
        #endregion

        #region pixels
        public static void GetImageSize(HObject image, out HTuple width, out HTuple height)
        {
            var images = ImagesOf(image).ToList();
            width = new HTuple(images.Select(i => i.Width).ToArray());
            height = new HTuple(images.Select(i => i.Height).ToArray());
        }

        /// <summary>Same values in another pixel type, clipped to its range; the domain stays.</summary>
        public static void ConvertImageType(HObject image, out HObject imageConverted, HTuple newType)
        {
            imageConverted = HObject.Of(ImagesOf(image).Select(src =>
            {
                var dst = new HImageData(newType.S, src.Width, src.Height, src.Channels.Length) { Domain = (HRegionData)src.Domain?.Copy() };
                for (int ch = 0; ch < src.Channels.Length; ch++)
                    for (int i = 0; i < src.Width * src.Height; i++)
                        dst.Set(ch, i, src.Get(ch, i));
                return (HIconic)dst;
            }));
        }

        /// <summary>An image like the given one with every pixel set to grayval.</summary>
        public static void GenImageProto(HObject image, out HObject imageCleared, HTuple grayval)
        {
            imageCleared = HObject.Of(ImagesOf(image).Select(src =>
            {
                var dst = new HImageData(src.PixelType, src.Width, src.Height, src.Channels.Length) { Domain = (HRegionData)src.Domain?.Copy() };
                for (int ch = 0; ch < src.Channels.Length; ch++)
                    for (int i = 0; i < src.Width * src.Height; i++)
                        dst.Set(ch, i, grayval.D);
                return (HIconic)dst;
            }));
        }

        /// <summary>value = alpha * (r - row) + beta * (c - column) + gamma.</summary>
        public static void GenImageSurfaceFirstOrder(out HObject imageSurface, HTuple type, HTuple alpha, HTuple beta, HTuple gamma,
            HTuple row, HTuple col, HTuple width, HTuple height)
        {
            var data = new HImageData(type.S, width.I, height.I, 1);
            for (int r = 0; r < data.Height; r++)
                for (int c = 0; c < data.Width; c++)
                    data.Set(0, r * data.Width + c, alpha.D * (r - row.D) + beta.D * (c - col.D) + gamma.D);
            imageSurface = HObject.Of(new[] { data });
        }

        /// <summary>"hsv" byte images (hue 0..255 for 0..360 degrees) to a three-channel rgb image.</summary>
        public static void TransToRgb(HObject imageInput1, HObject imageInput2, HObject imageInput3, out HObject imageRed, string colorSpace)
        {
            // Only "hsv" is taken, and one three-channel image comes out through imageRed.
            // HALCON's trans_to_rgb accepts further colour spaces and returns red, green and blue
            // as three separate images.
            if (colorSpace != "hsv")
                throw new HalconException("Colour space not supported by the stand-in: " + colorSpace);
            HImageData h = ImagesOf(imageInput1).First(), s = ImagesOf(imageInput2).First(), v = ImagesOf(imageInput3).First();
            var rgb = new HImageData("byte", h.Width, h.Height, 3) { Domain = (HRegionData)h.Domain?.Copy() };
            for (int i = 0; i < h.Width * h.Height; i++)
            {
                double hue = h.Get(0, i) / 256.0 * 6, sat = s.Get(0, i) / 255.0, val = v.Get(0, i);
                int sector = (int)Math.Floor(hue) % 6;
                double f = hue - Math.Floor(hue), p = val * (1 - sat), q = val * (1 - sat * f), t = val * (1 - sat * (1 - f));
                double[] color;
                switch (sector)
                {
                    case 0: color = new[] { val, t, p }; break;
                    case 1: color = new[] { q, val, p }; break;
                    case 2: color = new[] { p, val, t }; break;
                    case 3: color = new[] { p, q, val }; break;
                    case 4: color = new[] { t, p, val }; break;
                    default: color = new[] { val, p, q }; break;
                }
                for (int ch = 0; ch < 3; ch++)
                    rgb.Set(ch, i, color[ch]);
            }
            imageRed = HObject.Of(new[] { rgb });
        }

        /// <summary>Copies the part (row1..row2, col1..col2, clipped to the image) of each image to its offset; later images cover earlier ones.</summary>
        public static void TileImagesOffset(HObject images, out HObject tiledImage, HTuple offsetRow, HTuple offsetCol, HTuple row1,
            HTuple col1, HTuple row2, HTuple col2, HTuple width, HTuple height)
        {
            var list = ImagesOf(images).ToList();
            var dst = new HImageData(list[0].PixelType, width.I, height.I, list[0].Channels.Length);
            for (int k = 0; k < list.Count; k++)
            {
                HImageData src = list[k];
                int r1 = Math.Max(0, row1.IntAt(k)), c1 = Math.Max(0, col1.IntAt(k));
                int r2 = row2.IntAt(k) < 0 ? src.Height - 1 : Math.Min(src.Height - 1, row2.IntAt(k));
                int c2 = col2.IntAt(k) < 0 ? src.Width - 1 : Math.Min(src.Width - 1, col2.IntAt(k));
                for (int r = r1; r <= r2; r++)
                    for (int c = c1; c <= c2; c++)
                    {
                        int tr = offsetRow.IntAt(k) + r - r1, tc = offsetCol.IntAt(k) + c - c1;
                        if (tr < 0 || tc < 0 || tr >= dst.Height || tc >= dst.Width)
                            continue;
                        for (int ch = 0; ch < dst.Channels.Length; ch++)
                            dst.Set(ch, tr * dst.Width + tc, src.Get(Math.Min(ch, src.Channels.Length - 1), r * src.Width + c));
                    }
            }
            tiledImage = HObject.Of(new[] { dst });
        }

        /// <summary>Grey values at the given points, one a channel for each point in turn.</summary>
        public static void GetGrayval(HObject image, HTuple row, HTuple column, out HTuple grayval)
        {
            HImageData data = ImagesOf(image).First();
            var values = new List<object>();
            for (int i = 0; i < row.Length; i++)
            {
                int r = row.IntAt(i), c = column.IntAt(column.Length == 1 ? 0 : i);
                if (r < 0 || c < 0 || r >= data.Height || c >= data.Width)
                    throw new HalconException("Coordinates outside of the image: " + r + ", " + c);
                for (int ch = 0; ch < data.Channels.Length; ch++)
                {
                    double v = data.Get(ch, r * data.Width + c);
                    values.Add(data.PixelType == "real" ? (object)v : (int)v);
                }
            }
            grayval = new HTuple(values.ToArray(), true);
        }

        public static void CropPart(HObject image, out HObject imagePart, HTuple row, HTuple column, HTuple width, HTuple height)
        {
            imagePart = HObject.Of(ImagesOf(image).Select(src =>
            {
                var part = new HImageData(src.PixelType, width.I, height.I, src.Channels.Length);
                for (int r = 0; r < part.Height; r++)
                    for (int c = 0; c < part.Width; c++)
                        for (int ch = 0; ch < part.Channels.Length; ch++)
                        {
                            int sr = r + row.I, sc = c + column.I;
                            if (sr < src.Height && sc < src.Width)
                                part.Set(ch, r * part.Width + c, src.Get(ch, sr * src.Width + sc));
                        }
                return (HIconic)part;
            }));
        }

        /// <summary>Resizes each image; "constant" and "nearest_neighbor" take the nearest source pixel.</summary>
        public static void ZoomImageSize(HObject image, out HObject imageZoom, HTuple width, HTuple height, HTuple interpolation)
        {
            // The interpolation argument is not read, so every mode takes the nearest source
            // pixel. HALCON's "bilinear" and "weighted" modes interpolate between pixels instead.
            imageZoom = HObject.Of(ImagesOf(image).Select(src =>
            {
                var dst = new HImageData(src.PixelType, width.I, height.I, src.Channels.Length);
                for (int r = 0; r < dst.Height; r++)
                    for (int c = 0; c < dst.Width; c++)
                    {
                        int sr = Math.Min(src.Height - 1, (int)((r + 0.5) * src.Height / dst.Height));
                        int sc = Math.Min(src.Width - 1, (int)((c + 0.5) * src.Width / dst.Width));
                        for (int ch = 0; ch < dst.Channels.Length; ch++)
                            dst.Set(ch, r * dst.Width + c, src.Get(ch, sr * src.Width + sc));
                    }
                return (HIconic)dst;
            }));
        }

        /// <summary>The pixels of the domain with minGray &lt;= value &lt;= maxGray, in one region.</summary>
        public static void Threshold(HObject image, out HObject region, HTuple minGray, HTuple maxGray)
        {
            region = HObject.Of(ImagesOf(image).Select(src =>
                (HIconic)new HRegionData(src.DomainPixels.Where(k =>
                {
                    double v = src.Get(0, HRegionData.Row(k) * src.Width + HRegionData.Col(k));
                    return v >= minGray.D && v <= maxGray.D;
                }))));
        }

        public static void ReduceDomain(HObject image, HObject region, out HObject imageReduced)
        {
            var domain = region.All<HRegionData>("region").First();
            imageReduced = HObject.Of(ImagesOf(image).Select(src =>
            {
                var reduced = (HImageData)src.Copy();
                reduced.Domain = new HRegionData(domain.Pixels.Where(k => src.InDomain(HRegionData.Row(k), HRegionData.Col(k))));
                return (HIconic)reduced;
            }));
        }

        /// <summary>value * mult + add on the domain; the pixel type stays (values rounded and clipped to it).</summary>
        public static void ScaleImage(HObject image, out HObject imageScaled, HTuple mult, HTuple add)
        {
            imageScaled = HObject.Of(ImagesOf(image).Select(src =>
            {
                var dst = new HImageData(src.PixelType, src.Width, src.Height, src.Channels.Length);
                dst.Domain = (HRegionData)src.Domain?.Copy();
                foreach (long k in src.DomainPixels)
                {
                    int i = HRegionData.Row(k) * src.Width + HRegionData.Col(k);
                    for (int ch = 0; ch < src.Channels.Length; ch++)
                        dst.Set(ch, i, src.Get(ch, i) * mult.D + add.D);
                }
                return (HIconic)dst;
            }));
        }
        #endregion
    }
}
