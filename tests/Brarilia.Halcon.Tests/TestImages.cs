using System;
using System.Runtime.InteropServices;
using HalconDotNet;

namespace Brarilia.Halcon.Tests
{
    /// <summary>Images made for the tests through HALCON's own constructors.</summary>
    static class TestImages
    {
        public static HImage Gray(int width, int height, Func<int, int, int> value)
        {
            var pixels = new byte[width * height];
            for (int r = 0; r < height; r++)
                for (int c = 0; c < width; c++)
                    pixels[r * width + c] = (byte)value(r, c);
            return Pinned(pixels, ptr => new HImage("byte", width, height, ptr));
        }

        public static HImage Uint2(int width, int height, Func<int, int, int> value)
        {
            var pixels = new ushort[width * height];
            for (int r = 0; r < height; r++)
                for (int c = 0; c < width; c++)
                    pixels[r * width + c] = (ushort)value(r, c);
            GCHandle handle = GCHandle.Alloc(pixels, GCHandleType.Pinned);
            try
            {
                return new HImage("uint2", width, height, handle.AddrOfPinnedObject());
            }
            finally
            {
                handle.Free();
            }
        }

        /// <summary>A three-channel image from interleaved r, g, b values (width a multiple of 4).</summary>
        public static HImage Rgb(int width, int height, Func<int, int, byte[]> value)
        {
            var pixels = new byte[width * height * 3];
            for (int r = 0; r < height; r++)
                for (int c = 0; c < width; c++)
                    value(r, c).CopyTo(pixels, (r * width + c) * 3);
            var image = new HImage();
            Pinned(pixels, ptr => { image.GenImageInterleaved(ptr, "rgb", width, height, 0, "byte", 0, 0, 0, 0, -1, 0); return image; });
            return image;
        }

        static HImage Pinned(byte[] pixels, Func<IntPtr, HImage> make)
        {
            GCHandle handle = GCHandle.Alloc(pixels, GCHandleType.Pinned);
            try
            {
                return make(handle.AddrOfPinnedObject());
            }
            finally
            {
                handle.Free();
            }
        }

        public static HTuple Gray(HObject image, int row, int column)
        {
            HOperatorSet.GetGrayval(image, row, column, out HTuple value);
            return value;
        }

        public static int[] Size(HImage image)
        {
            image.GetImageSize(out int width, out int height);
            return new[] { width, height };
        }
    }
}
