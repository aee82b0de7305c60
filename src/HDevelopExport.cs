using HalconDotNet;

namespace Brarilia.Halcon
{
    /// <summary>
    /// HDevelop导出的三维处理过程
    /// </summary>
    public class HDevelopExport
    {
        /// <summary>
        /// Builds a 3D object model with one point per pixel of the height image's domain:
        /// X = column * XResolution + XOffset, Y = row * YResolution + YOffset and
        /// Z = grey value * ZResolution + ZOffset. The model keeps the pixel mapping of its points.
        /// The grey image and the generic parameters are not used.
        /// </summary>
        public void gen_object_model_3d_from_height_image(HObject ho_HeightImage, HObject ho_GrayImage,
            HTuple hv_GenParamName, HTuple hv_XResolution, HTuple hv_XOffset, HTuple hv_YResolution,
            HTuple hv_YOffset, HTuple hv_ZResolution, HTuple hv_ZOffset, out HTuple hv_ObjectModel3D)
        {
            // Local iconic variables 

            HObject ho_Domain, ho_ImageX, ho_ImageY, ho_ImageReal, ho_ImageZ;
            HObject ho_ImageXReduced, ho_ImageYReduced;

            // Local control variables 

            HTuple hv_Width = new HTuple(), hv_Height = new HTuple();
            // Initialize local and output iconic variables 
            HOperatorSet.GenEmptyObj(out ho_Domain);
            HOperatorSet.GenEmptyObj(out ho_ImageX);
            HOperatorSet.GenEmptyObj(out ho_ImageY);
            HOperatorSet.GenEmptyObj(out ho_ImageReal);
            HOperatorSet.GenEmptyObj(out ho_ImageZ);
            HOperatorSet.GenEmptyObj(out ho_ImageXReduced);
            HOperatorSet.GenEmptyObj(out ho_ImageYReduced);
            hv_ObjectModel3D = new HTuple();
            try
            {
                hv_Width.Dispose(); hv_Height.Dispose();
                HOperatorSet.GetImageSize(ho_HeightImage, out hv_Width, out hv_Height);
                ho_Domain.Dispose();
                HOperatorSet.GetDomain(ho_HeightImage, out ho_Domain);
                //X grows with the column, Y with the row
                ho_ImageX.Dispose();
                HOperatorSet.GenImageSurfaceFirstOrder(out ho_ImageX, "real", 0, hv_XResolution,
                    hv_XOffset, 0, 0, hv_Width, hv_Height);
                ho_ImageY.Dispose();
                HOperatorSet.GenImageSurfaceFirstOrder(out ho_ImageY, "real", hv_YResolution,
                    0, hv_YOffset, 0, 0, hv_Width, hv_Height);
                ho_ImageReal.Dispose();
                HOperatorSet.ConvertImageType(ho_HeightImage, out ho_ImageReal, "real");
                ho_ImageZ.Dispose();
                HOperatorSet.ScaleImage(ho_ImageReal, out ho_ImageZ, hv_ZResolution, hv_ZOffset);
                ho_ImageXReduced.Dispose();
                HOperatorSet.ReduceDomain(ho_ImageX, ho_Domain, out ho_ImageXReduced);
                ho_ImageYReduced.Dispose();
                HOperatorSet.ReduceDomain(ho_ImageY, ho_Domain, out ho_ImageYReduced);
                hv_ObjectModel3D.Dispose();
                HOperatorSet.XyzToObjectModel3d(ho_ImageXReduced, ho_ImageYReduced, ho_ImageZ,
                    out hv_ObjectModel3D);
                ho_Domain.Dispose();
                ho_ImageX.Dispose();
                ho_ImageY.Dispose();
                ho_ImageReal.Dispose();
                ho_ImageZ.Dispose();
                ho_ImageXReduced.Dispose();
                ho_ImageYReduced.Dispose();

                hv_Width.Dispose();
                hv_Height.Dispose();

                return;
            }
            catch (HalconException HDevExpDefaultException)
            {
                ho_Domain.Dispose();
                ho_ImageX.Dispose();
                ho_ImageY.Dispose();
                ho_ImageReal.Dispose();
                ho_ImageZ.Dispose();
                ho_ImageXReduced.Dispose();
                ho_ImageYReduced.Dispose();

                hv_Width.Dispose();
                hv_Height.Dispose();

                throw HDevExpDefaultException;
            }
        }

        /// <summary>
        /// The smallest x, y and z of the model's points in hv_MinXYZ and the largest in
        /// hv_MaxXYZ; element 2 of each is the height range.
        /// </summary>
        public void get_object_model_3d_params_xyz_range(HTuple hv_ObjectModel3D, out HTuple hv_MinXYZ,
            out HTuple hv_MaxXYZ)
        {
            // Local control variables 

            HTuple hv_BoundingBox = new HTuple();
            // Initialize local and output iconic variables 
            hv_MinXYZ = new HTuple();
            hv_MaxXYZ = new HTuple();
            try
            {
                hv_BoundingBox.Dispose();
                HOperatorSet.GetObjectModel3dParams(hv_ObjectModel3D, "bounding_box1", out hv_BoundingBox);
                hv_MinXYZ.Dispose();
                hv_MinXYZ = hv_BoundingBox.TupleSelectRange(0, 2);
                hv_MaxXYZ.Dispose();
                hv_MaxXYZ = hv_BoundingBox.TupleSelectRange(3, 5);

                hv_BoundingBox.Dispose();

                return;
            }
            catch (HalconException HDevExpDefaultException)
            {
                hv_BoundingBox.Dispose();

                throw HDevExpDefaultException;
            }
        }

        /// <summary>
        /// Spreads the heights from hv_Lower to hv_Upper over the grey values 0 to 255; heights
        /// outside the range are clipped. hv_Mode "color" gives a three-channel image coded by
        /// hue (low heights blue, high heights red), any other mode the grey image.
        /// </summary>
        public void convert_height_image_contrast(HObject ho_HeightImage, out HObject ho_ContrastImage,
            HTuple hv_Mode, HTuple hv_Lower, HTuple hv_Upper)
        {
            // Local iconic variables 

            HObject ho_ImageScaled, ho_ImageGray, ho_ImageHue, ho_ImageConst;

            // Local control variables 

            HTuple hv_Mult = new HTuple(), hv_Add = new HTuple();
            // Initialize local and output iconic variables 
            HOperatorSet.GenEmptyObj(out ho_ContrastImage);
            HOperatorSet.GenEmptyObj(out ho_ImageScaled);
            HOperatorSet.GenEmptyObj(out ho_ImageGray);
            HOperatorSet.GenEmptyObj(out ho_ImageHue);
            HOperatorSet.GenEmptyObj(out ho_ImageConst);
            try
            {
                hv_Mult.Dispose();
                using (new HDevDisposeHelper())
                {
                    hv_Mult = 255.0 / (hv_Upper - hv_Lower);
                }
                hv_Add.Dispose();
                using (new HDevDisposeHelper())
                {
                    hv_Add = -hv_Lower * hv_Mult;
                }
                ho_ImageScaled.Dispose();
                HOperatorSet.ScaleImage(ho_HeightImage, out ho_ImageScaled, hv_Mult, hv_Add);
                ho_ImageGray.Dispose();
                HOperatorSet.ConvertImageType(ho_ImageScaled, out ho_ImageGray, "byte");
                if ((int)(new HTuple(hv_Mode.TupleEqual("color"))) != 0)
                {
                    //Hue 170 (blue) for the lowest height down to 0 (red) for the highest
                    ho_ImageHue.Dispose();
                    HOperatorSet.ScaleImage(ho_ImageGray, out ho_ImageHue, -170.0 / 255.0, 170);
                    ho_ImageConst.Dispose();
                    HOperatorSet.GenImageProto(ho_ImageGray, out ho_ImageConst, 255);
                    ho_ContrastImage.Dispose();
                    HOperatorSet.TransToRgb(ho_ImageHue, ho_ImageConst, ho_ImageConst, out ho_ContrastImage, "hsv");
                }
                else
                {
                    ho_ContrastImage.Dispose();
                    ho_ContrastImage = ho_ImageGray;
                    ho_ImageGray = null;
                }
                ho_ImageScaled.Dispose();
                ho_ImageGray?.Dispose();
                ho_ImageHue.Dispose();
                ho_ImageConst.Dispose();

                hv_Mult.Dispose();
                hv_Add.Dispose();

                return;
            }
            catch (HalconException HDevExpDefaultException)
            {
                ho_ImageScaled.Dispose();
                ho_ImageGray?.Dispose();
                ho_ImageHue.Dispose();
                ho_ImageConst.Dispose();

                hv_Mult.Dispose();
                hv_Add.Dispose();

                throw HDevExpDefaultException;
            }
        }
    }
}
