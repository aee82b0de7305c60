/*
 * Builds HALCON test images from values computed per pixel, and reads sizes and gray values back.
 * Each builder fills a row-major array, pins it and hands its address to a HALCON constructor,
 * while the readers wrap single operator calls.
 */
using System;
using System.Runtime.InteropServices;
using HalconDotNet;

namespace Brarilia.Halcon.Tests
{
    /// <summary>Images made for the tests through HALCON's own constructors.</summary>
    static class TestImages
    {
        /// <summary>
        /// Values are cast to byte, so anything outside 0 to 255 wraps around; for example, 300
        /// becomes 44.
        /// </summary>
        public static HImage Gray(int width, int height, Func<int, int, int> value) =>
            Pinned(Pixels(width, height, (r, c) => (byte)value(r, c)), ptr => new HImage("byte", width, height, ptr));

        public static HImage Uint2(int width, int height, Func<int, int, int> value) =>
            Pinned(Pixels(width, height, (r, c) => (ushort)value(r, c)), ptr => new HImage("uint2", width, height, ptr));

        /// <summary>
        /// Row-major layout: pixel (r, c) sits at r*width + c, so row 1 of a 4-wide image starts at
        /// index 4.
        /// </summary>
        static T[] Pixels<T>(int width, int height, Func<int, int, T> value)
        {
            var pixels = new T[width * height];
            for (int r = 0; r < height; r++)
                for (int c = 0; c < width; c++)
                    pixels[r * width + c] = value(r, c);
            return pixels;
        }

        /// <summary>A three-channel image from interleaved r, g, b values (width a multiple of 4).</summary>
        public static HImage Rgb(int width, int height, Func<int, int, byte[]> value)
        {
            var pixels = new byte[width * height * 3];
            for (int r = 0; r < height; r++)
                for (int c = 0; c < width; c++)
                    value(r, c).CopyTo(pixels, (r * width + c) * 3);
            var image = new HImage();
            // The lambda returns image only to fit Pinned's signature; GenImageInterleaved fills
            // the instance created above.
            Pinned(pixels, ptr => { image.GenImageInterleaved(ptr, "rgb", width, height, 0, "byte", 0, 0, 0, 0, -1, 0); return image; });
            return image;
        }

        static HImage Pinned(Array pixels, Func<IntPtr, HImage> make)
        {
            // Pinning stops the garbage collector from moving the array while HALCON reads from
            // its address. The pin is released as soon as make returns, so make must not hold on
            // to the pointer.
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

        /// <summary>
        /// Returns one value per channel at the given row and column, which is three values for an
        /// RGB image.
        /// </summary>
        public static HTuple Gray(HObject image, int row, int column)
        {
            HOperatorSet.GetGrayval(image, row, column, out HTuple value);
            return value;
        }

        /// <summary>
        /// Width comes first, matching the { width, height } arrays the tests compare against.
        /// </summary>
        public static int[] Size(HImage image)
        {
            image.GetImageSize(out int width, out int height);
            return new[] { width, height };
        }
    }
}
