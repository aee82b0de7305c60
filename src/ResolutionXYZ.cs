/*
 * Holds a scale and an offset per axis, used to turn height-image pixels and gray values into X, Y
 * and Z coordinates. The parameterless constructor gives resolution 1 and offset 0 on every axis,
 * and the three-argument constructor sets all offsets to 0.
 */
namespace Brarilia.Halcon
{
    public class ResolutionXYZ
    {
        /// <summary>
        /// x轴分辨率
        /// </summary>
        public double XResolution { get; set; }
        /// <summary>
        /// x轴偏移量
        /// </summary>
        public double XOffset { get; set; }
        /// <summary>
        /// y轴分辨率
        /// </summary>
        public double YResolution { get; set; }
        /// <summary>
        /// y轴偏移量
        /// </summary>
        public double YOffset { get; set; }
        /// <summary>
        /// 高度轴分辨率
        /// </summary>
        public double ZResolution { get; set; }
        /// <summary>
        /// 高度轴偏移量
        /// </summary>
        public double ZOffset { get; set; }

        /// <summary>
        /// Stores each argument as given with no checks, so zero or negative resolutions are kept
        /// unchanged.
        /// </summary>
        public ResolutionXYZ(double xResolution, double xOffset, double yResolution, double yOffset,
            double zResolution, double zOffset)
        {
            XResolution = xResolution;
            YResolution = yResolution;
            ZResolution = zResolution;
            XOffset = xOffset;
            YOffset = yOffset;
            ZOffset = zOffset;
        }
        public ResolutionXYZ(double xResolution, double yResolution, double zResolution)
            : this(xResolution, 0, yResolution, 0, zResolution, 0) { }

        public ResolutionXYZ() : this(1, 0, 1, 0, 1, 0) { }
    }
}
