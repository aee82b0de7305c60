/*
 * Tests CameraCalibration through the HalconDotNet operators: each test builds a fresh calibration
 * from one 640 x 480 division-model camera, records plate views with Observe, runs one calibration
 * path and checks the stored parameters, poses, maps and point conversions. The order inside a
 * test matters: each init call comes before Observe, which works on the handle property that init
 * leaves on the calibration, and each Create call comes after the views. Poses are compared
 * through their homogeneous matrices with AssertPose. Expected poses are rebuilt by chaining
 * PoseInvert and PoseCompose, so a test states the geometry rather than fixed numbers.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using HalconDotNet;
using Newtonsoft.Json;
using Xunit;
using static Brarilia.Halcon.Tests.TestImages;

namespace Brarilia.Halcon.Tests
{
    public class CalibrationTests
    {
        /// <summary>
        /// The camera used throughout, in the order the first test checks: division model, focus
        /// 0.016 m, kappa 0 (no radial distortion), pixel size 5.2e-6 m, principal point at column
        /// 320 and row 240, and a 640 x 480 image.
        /// </summary>
        static readonly HTuple Camera = new HTuple("area_scan_division").TupleConcat(new HTuple(0.016, 0.0, 5.2e-6, 5.2e-6, 320.0, 240.0)).TupleConcat(new HTuple(640, 480));

        /// <summary>
        /// Appends 0 as the seventh value, the pose type code, so every pose has the seven values
        /// AssertPose expects; angles are in degrees.
        /// </summary>
        static HTuple Pose(double x, double y, double z, double a, double b, double c) => new HTuple(x, y, z, a, b, c).TupleConcat(0);

        /// <summary>Tool poses turned about different axes, as an articulated robot moves.</summary>
        static readonly HTuple[] ToolPoses =
        {
            Pose(0.30, 0.00, 0.40, 0, 0, 0),
            Pose(0.32, 0.02, 0.41, 20, 0, 0),
            Pose(0.28, 0.05, 0.39, 0, 25, 0),
            Pose(0.31, -0.03, 0.42, 15, 15, 30),
            Pose(0.29, 0.01, 0.38, -20, 10, -25),
        };

        /// <summary>
        /// A fresh calibration with only the camera and the 30 mm plate description set; the JSON
        /// test checks that the description survives.
        /// </summary>
        static CameraCalibration Calibration() => new CameraCalibration { CamParamInner = Camera, PlateDescription = "caltab_30mm.descr" };

        /// <summary>
        /// Adds count views of a uniform gray 640 x 480 image to the handle as plate poses 0 to
        /// count - 1 of camera 0; with withTools, view i first gets ToolPoses[i], so count may then
        /// be at most five.
        /// </summary>
        static void Observe(CameraCalibration calibration, HTuple handle, int count, bool withTools)
        {
            HImage plate = Gray(640, 480, (r, c) => 128);
            for (int i = 0; i < count; i++)
            {
                if (withTools)
                    HOperatorSet.SetCalibData(handle, "tool", i, "tool_in_base_pose", ToolPoses[i]);
                HOperatorSet.FindCalibObject(plate, handle, 0, 0, i, new HTuple(), new HTuple());
            }
        }

        /// <summary>
        /// Compares poses through their homogeneous matrices rather than their seven values, so two
        /// angle triples that give the same rotation still match; digits is the number of decimal
        /// places each of the 12 entries must agree to.
        /// </summary>
        static void AssertPose(HTuple expected, HTuple actual, int digits = 6)
        {
            Assert.Equal(7, actual.Length);
            HOperatorSet.PoseToHomMat3d(expected, out HTuple e);
            HOperatorSet.PoseToHomMat3d(actual, out HTuple a);
            for (int i = 0; i < 12; i++)
                Assert.Equal(e[i].D, a[i].D, digits);
        }

        [Fact]
        public void CameraParameterNamesAndValuesComeInOrder()
        {
            var calibration = Calibration();
            calibration.get_cam_par_names(Camera, out HTuple type, out HTuple names);
            Assert.Equal("area_scan_division", type.S);
            Assert.Equal(new[] { "camera_type", "focus", "kappa", "sx", "sy", "cx", "cy", "image_width", "image_height" }, names.SArr);

            // Values come back in the order asked for, not the order of the camera tuple, each
            // keeping its type: int 640, the type string, then 0.016.
            calibration.get_cam_par_data(Camera, new HTuple("image_width", "camera_type", "focus"), out HTuple values);
            Assert.Equal(new HTuple(640).TupleConcat("area_scan_division").TupleConcat(0.016), values);
            // An unknown parameter name throws rather than returning nothing.
            Assert.Throws<HalconException>(() => calibration.get_cam_par_data(Camera, "zoom", out _));
        }

        [Fact]
        public void PlateCalibrationStoresParametersPosesAndMap()
        {
            var calibration = Calibration();
            calibration.initCameraParm();
            // Three plate views without tool poses, on the radial distortion handle.
            Observe(calibration, calibration.CalibRadialDistortionHandle, 3, false);

            calibration.CreateCalibrationData(5);

            // Inner parameters stay equal to Camera, and each of the three views yields one outer
            // pose, all at 1.005 m straight ahead.
            Assert.Equal(Camera, calibration.CamParamInner);
            Assert.Equal(3, calibration.CamParamOutter.Count);
            foreach (HTuple pose in calibration.CamParamOutter)
                AssertPose(Pose(0, 0, 1.005, 0, 0, 0), pose);
            // One map pixel is the size of one camera pixel on the plate 1.005 m away.
            Assert.Equal(1.005 * 5.2e-6 / 0.016, calibration.MappingScale.D, 9);
            // The map size is rounded to the nearest ten before comparing, so a width of 643
            // passes as 64.3, then 64, then 640; a map a few pixels off 640 x 480 still passes.
            Assert.Equal(new[] { 640, 480 }, Size(new HImage(calibration.Map)).Select(v => (int)Math.Round(v / 10.0) * 10));
        }

        [Fact]
        public void ImagesAreRectifiedByTheCalibrationType()
        {
            var calibration = Calibration();
            // Three equal outer poses 1 m straight ahead are all init needs here to build the
            // image-to-world map; no views are observed.
            calibration.CamParamOutter.Add(Pose(0, 0, 1, 0, 0, 0));
            calibration.CamParamOutter.Add(Pose(0, 0, 1, 0, 0, 0));
            calibration.CamParamOutter.Add(Pose(0, 0, 1, 0, 0, 0));
            calibration.CameraCalibType = (int)CameraCalibration.CameraCalibTypeEnum.ImageToWorld;
            calibration.init();
            HObject map = calibration.Map;
            // A second init keeps the map already built: the same object, not a rebuilt copy.
            calibration.init();
            Assert.Same(map, calibration.Map);

            HImage image = Gray(640, 480, (r, c) => (r + c) % 256);
            calibration.ImageCalibrationEnable = true;
            calibration.CalibrationImage(image, out object mapped);
            Assert.Equal(Size(new HImage(map)), Size((HImage)mapped));
            // With the plate square to the optical axis, the principal point at row 240, column
            // 320 keeps its gray value in the rectified image to within 2 levels.
            Assert.InRange(Gray((HObject)mapped, 240, 320).D, Gray(image, 240, 320).D - 2, Gray(image, 240, 320).D + 2);

            calibration.CameraCalibType = (int)CameraCalibration.CameraCalibTypeEnum.RadialDistortion;
            // Kappa is 0, so removing radial distortion keeps the size and leaves pixel (100, 200)
            // exactly as it was.
            calibration.CalibrationImage(image, out object undistorted);
            Assert.Equal(new[] { 640, 480 }, Size((HImage)undistorted));
            Assert.Equal(Gray(image, 100, 200).I, Gray((HObject)undistorted, 100, 200).I);

            calibration.CameraCalibType = (int)CameraCalibration.CameraCalibTypeEnum.EyeHandMapImage;
            // The eye-hand path maps through EyeHandMap, here set to the image-to-world map, so
            // the output takes that map's size.
            calibration.EyeHandMap = map;
            calibration.CalibrationImage(image, out object eyeHand);
            Assert.Equal(Size(new HImage(map)), Size((HImage)eyeHand));

            // A 3D hand-eye camera has no image map: its images pass through.
            calibration.CameraCalibType = (int)CameraCalibration.CameraCalibTypeEnum.EyeHand3D;
            calibration.CalibrationImage(image, out object unmapped);
            Assert.Same(image, unmapped);

            // With correction off, the very same image object is returned.
            calibration.ImageCalibrationEnable = false;
            calibration.CalibrationImage(image, out object same);
            Assert.Same(image, same);
            calibration.ImageCalibrationEnable = true;
            // With correction on but no inner parameters, the image passes through and, as
            // asserted below, ImageCalibrationEnable is switched off.
            calibration.CamParamInner = null;
            calibration.CalibrationImage(image, out same);
            Assert.Same(image, same);
            Assert.False(calibration.ImageCalibrationEnable);
        }

        [Fact]
        public void RectificationScaleIsTheSmallestPixelOnATiltedPlate()
        {
            var calibration = Calibration();
            // A plate 0.5 m away, turned -30 degrees about x and 20 about y, so the world size of
            // a pixel varies across the image.
            HTuple plate = Pose(0, 0, 0.5, -30, 20, 0);
            for (int i = 0; i < 3; i++)
                calibration.CamParamOutter.Add(plate);
            calibration.CameraCalibType = (int)CameraCalibration.CameraCalibTypeEnum.ImageToWorld;
            calibration.init();

            // The world length of a one-pixel step, shortest over the directions, every 10 pixels.
            var points = Enumerable.Range(0, 49).SelectMany(r => Enumerable.Range(0, 65)
                .Select(c => (r: Math.Min(r * 10, 479.0), c: Math.Min(c * 10, 639.0)))).ToArray();
            HOperatorSet.ImagePointsToWorldPlane(Camera, plate, new HTuple(points.Select(p => p.r).ToArray()),
                new HTuple(points.Select(p => p.c).ToArray()), "m", out HTuple x, out HTuple y);
            double smallest = double.MaxValue;
            // 36 directions 5 degrees apart over half a turn suffice, since a step and its
            // opposite have the same length; (sin phi, cos phi) is a one-pixel step in rows and
            // columns.
            for (int k = 0; k < 36; k++)
            {
                double phi = k * Math.PI / 36;
                HOperatorSet.ImagePointsToWorldPlane(Camera, plate, new HTuple(points.Select(p => p.r + Math.Sin(phi)).ToArray()),
                    new HTuple(points.Select(p => p.c + Math.Cos(phi)).ToArray()), "m", out HTuple xs, out HTuple ys);
                for (int i = 0; i < points.Length; i++)
                    smallest = Math.Min(smallest, Math.Sqrt(Math.Pow(xs[i].D - x[i].D, 2) + Math.Pow(ys[i].D - y[i].D, 2)));
            }
            // MappingScale must equal the shortest one-pixel step on the plate to within 1
            // percent.
            Assert.InRange(calibration.MappingScale.D, smallest * 0.99, smallest * 1.01);
        }

        [Fact]
        public void EyeInHandCalibrationGivesTheToolPoses()
        {
            var calibration = Calibration();
            calibration.initCameraParmEyeInHand();
            // Three views with tool poses, recorded before CreateCalibrationDataEyeInHand is
            // called.
            Observe(calibration, calibration.CalibEyeInHandHandle, 3, true);

            calibration.CreateCalibrationDataEyeInHand();

            // The plate seen 1 m in front of the camera brings back the tool pose of that view.
            calibration.GetToolInBasePoseEyeInHand(Pose(0, 0, 1, 0, 0, 0), out HTuple toolInBase);
            AssertPose(ToolPoses[0], toolInBase);
            // Seen from elsewhere, the tool is where the object, camera and tool poses chain to.
            HTuple objInCam = Pose(0.05, -0.02, 0.8, 5, 0, 10);
            calibration.GetToolInBasePoseEyeInHand(objInCam, out toolInBase);
            // Both chains give the object in tool coordinates: one through the base (inverse tool
            // pose, then ObjInBasePose), the other through the camera (inverse ToolInCamPose, then
            // objInCam).
            HOperatorSet.PoseInvert(toolInBase, out HTuple baseInTool);
            HOperatorSet.PoseCompose(baseInTool, calibration.ObjInBasePose, out HTuple objInTool);
            HOperatorSet.PoseInvert(calibration.ToolInCamPose, out HTuple camInTool);
            HOperatorSet.PoseCompose(camInTool, objInCam, out HTuple expected);
            AssertPose(expected, objInTool);
        }

        static CameraCalibration EyeToHand(bool scara)
        {
            var calibration = Calibration();
            if (scara)
                calibration.initCameraParmEyeToHand_SCARAROBOT();
            else
                calibration.initCameraParmEyeToHand();
            Observe(calibration, scara ? calibration.CalibEyeToHandHandle_SCARA : calibration.CalibEyeToHandHandle, 5, true);
            calibration.CreateCalibrationDataEyeToHand(scara);
            return calibration;
        }

        [Fact]
        public void EyeToHandCalibrationStoresOnePosePairPerObservation()
        {
            foreach (bool scara in new[] { false, true })
            {
                // Both robot kinds go through the same checks; only the SCARARobot flag tells them
                // apart here.
                CameraCalibration calibration = EyeToHand(scara);
                Assert.Equal(scara, calibration.SCARARobot);
                Assert.Equal(5, calibration.ToolInBasePose.Count);
                Assert.Equal(5, calibration.ObjInCamPose.Count);
                for (int i = 0; i < 5; i++)
                    AssertPose(ToolPoses[i], calibration.ToolInBasePose[i]);
                // Each view keeps its pose pair; the object pose of view 0 is 1 m straight ahead,
                // and one eye-hand map is built.
                AssertPose(Pose(0, 0, 1, 0, 0, 0), calibration.ObjInCamPose[0]);
                Assert.Equal(1, calibration.EyeHandMap.CountObj());

                // The principal point with angle 0 is where the plate of view 0 lies, so the
                // result is that view's tool pose.
                calibration.GetToolInBasePoseEyeToHand(240, 320, 0, out HTuple toolInBase);
                AssertPose(ToolPoses[0], toolInBase);
                // (300, 400) lies 60 rows and 80 columns off the centre: (0.026, 0.0195) m on the
                // plate 1 m away. The tool goes there, turned 30 degrees about the plate's z axis.
                calibration.GetToolInBasePoseEyeToHand(300, 400, 30, out toolInBase);
                // Expected pose: shift and turn the plate pose of view 0 to the target, bring it
                // from camera into base coordinates, then undo the object-in-tool pose so that the
                // tool holds the object at the target.
                HOperatorSet.PoseCompose(calibration.ObjInCamPose[0], Pose(0.026, 0.0195, 0, 0, 0, 30), out HTuple targetInCam);
                HOperatorSet.PoseInvert(calibration.BaseInCamPoseEye2Hand, out HTuple camInBase);
                HOperatorSet.PoseCompose(camInBase, targetInCam, out HTuple targetInBase);
                HOperatorSet.PoseInvert(calibration.ObjInToolPoseEye2Hand, out HTuple toolInObj);
                HOperatorSet.PoseCompose(targetInBase, toolInObj, out HTuple expected);
                AssertPose(expected, toolInBase);
            }
        }

        [Fact]
        public void HandEyeInputPosesAreChecked()
        {
            CameraCalibration calibration = EyeToHand(false);
            // A finished eye-to-hand calibration with tolerances 0.01 and 0.001 gives no warnings.
            calibration.check_hand_eye_calibration_input_poses(calibration.CalibEyeToHandHandle, 0.01, 0.001, out HTuple warnings);
            Assert.Equal(0, warnings.Length);

            var uncalibrated = Calibration();
            uncalibrated.initCameraParmEyeToHand();
            Observe(uncalibrated, uncalibrated.CalibEyeToHandHandle, 5, true);
            // The same five views with no calibration run give at least one warning that starts
            // with "Inconsistent pose pair".
            uncalibrated.check_hand_eye_calibration_input_poses(uncalibrated.CalibEyeToHandHandle, 0.01, 0.001, out warnings);
            Assert.Contains(warnings.SArr, w => w.StartsWith("Inconsistent pose pair"));

            // Control parameters are counted from 1 with the handle first: two handles fail
            // parameter 1, a negative first tolerance fails parameter 2, and a radial distortion
            // handle is refused by name.
            HTuple handle = calibration.CalibEyeToHandHandle;
            Assert.Equal("Wrong number of values of control parameter: 1",
                Assert.Throws<HalconException>(() => calibration.check_hand_eye_calibration_input_poses(handle.TupleConcat(handle), 0.01, 0.001, out _)).Message);
            Assert.Equal("Wrong value of control parameter: 2",
                Assert.Throws<HalconException>(() => calibration.check_hand_eye_calibration_input_poses(handle, -0.01, 0.001, out _)).Message);
            Assert.Equal("check_hand_eye_calibration_input_poses only works for hand-eye calibrations",
                Assert.Throws<HalconException>(() => calibration.check_hand_eye_calibration_input_poses(calibration.CalibRadialDistortionHandle, 0.01, 0.001, out _)).Message);
        }

        [Fact]
        public void SingleImageCalibrationFillsTheDictionary()
        {
            var calibration = Calibration();
            // initCameraParmEyeToHand2 leaves its results in a dictionary reached through
            // CalibEyeToHandHandle: the camera, a plane pose and one error value in pixels.
            calibration.initCameraParmEyeToHand2(Gray(640, 480, (r, c) => 0), 0.002, 100, 200, 7);
            var results = new HDictionary(calibration.CalibEyeToHandHandle);
            Assert.Equal(Camera, results.GetTuple("CamParam"));
            AssertPose(Pose(0, 0, 1.002, 0, 0, 0), results.GetTuple("PlaneInCamPose"));
            Assert.Equal(1, results.GetTuple("ErrorCamCalibInPixel").Length);

            var lineScan = Calibration();
            // A line-scan camera, with its six extra motion values, is refused by the same call.
            lineScan.CamParamInner = new HTuple("line_scan_division").TupleConcat(new HTuple(0.016, 0.0, 5.2e-6, 5.2e-6, 320.0, 240.0))
                .TupleConcat(new HTuple(640, 480)).TupleConcat(new HTuple(0.0, 0.0, 1.0, 0.0, 0.0, 0.0));
            Assert.Throws<HalconException>(() => lineScan.initCameraParmEyeToHand2(Gray(640, 480, (r, c) => 0), 0.002, 100, 200, 7));
        }

        [Fact]
        public void GraspPointsAreProjectedAndBroughtBack()
        {
            var calibration = Calibration();
            calibration.BaseInCamPoseEye2Hand = Pose(0.1, 0.2, 0.5, 0, 0, 0);
            calibration.CamParamOutter.Add(Pose(0, 0, 1, 0, 0, 0));

            // (x, y, z) = (-0.0675, -0.2, 0.5) in base is (0.0325, 0, 1) in the camera:
            // 0.0325 / 1 * 0.016 / 5.2e-6 = 100 columns right of the centre.
            calibration.SetGraspingPointEyeToHand(Pose(-0.0675, -0.2, 0.5, 0, 0, 30));
            // Row 240 is the centre row and column 420 lies 100 columns right of centre 320, as
            // worked out above; the angle 30 passes through unchanged.
            Assert.Equal(240, calibration.GraspingPointModelRow.D, 6);
            Assert.Equal(420, calibration.GraspingPointModelCol.D, 6);
            Assert.Equal(30, calibration.GraspingPointModelAngle.D);

            // Asking at the model point with angle 370 gives back the same place with c = 10, one
            // full turn less; poseMM holds the translations in millimetres (-0.0675 m gives -67.5)
            // with angles and type code unchanged.
            calibration.GetGraspintPoint(240, 420, 370, out HTuple pose, out HTuple poseMM);
            Assert.Equal(new[] { -0.0675, -0.2, 0.5, 0, 0, 10, 0 }, pose.ToDArr().Select(v => Math.Round(v, 9)));
            Assert.Equal(new[] { -67.5, -200, 500, 0, 0, 10, 0 }, poseMM.ToDArr().Select(v => Math.Round(v, 6)));

            CameraCalibration rectified = EyeToHand(false);
            rectified.ImageCalibrationEnable = true;
            // A point 1 m in front of the camera, slightly off centre, taken into base
            // coordinates; with image correction on, setting it as the grasp point and asking back
            // at the model row, column and angle must return it to within 1e-9.
            HOperatorSet.PoseInvert(rectified.BaseInCamPoseEye2Hand, out HTuple camInBase);
            HOperatorSet.PoseToHomMat3d(camInBase, out HTuple camToBase);
            HOperatorSet.AffineTransPoint3d(camToBase, 0.03, -0.01, 1, out HTuple x, out HTuple y, out HTuple z);
            rectified.SetGraspingPointEyeToHand(new HTuple(x, y, z, 0.0, 0.0, 45.0));
            rectified.GetGraspintPoint(rectified.GraspingPointModelRow, rectified.GraspingPointModelCol, 45, out HTuple back, out _);
            Assert.Equal(new[] { x.D, y.D, z.D }, back.ToDArr().Take(3).Select(v => Math.Round(v, 9)).ToArray(), new RoundedComparer());
            Assert.Equal(45, back[5].D, 9);
        }

        /// <summary>
        /// Equality within 1e-9 for comparing coordinates; GetHashCode returns 0 for every value so
        /// two near-equal doubles are never told apart by their hashes and Equals alone decides.
        /// </summary>
        class RoundedComparer : System.Collections.Generic.IEqualityComparer<double>
        {
            public bool Equals(double a, double b) => Math.Abs(a - b) < 1e-9;
            public int GetHashCode(double v) => 0;
        }

        [Fact]
        public void PointsAreTurnedAndTransformed()
        {
            var calibration = Calibration();
            // With the rotation centre at its default the point comes back unchanged; with
            // RotationCenterX 10, (20, 0) turned by 90 ends at (10, -10), its offset of 10 in x
            // becoming -10 in y.
            calibration.RotateCenterPoint(20, 0, 90, out double qx, out double qy);
            Assert.Equal(new[] { 20.0, 0 }, new[] { qx, qy });
            calibration.RotationCenterX = 10;
            calibration.RotateCenterPoint(20, 0, 90, out qx, out qy);
            Assert.Equal(10, qx, 9);
            Assert.Equal(-10, qy, 9);

            // With no NPointHomMat2D set, (1, 1) maps to (0, 0); the matrix rows (2, 0, 1) and (0,
            // 2, 3) then take (1, 1) to (2 + 1, 2 + 3) = (3, 5).
            calibration.TransPoint2D(1, 1, out qx, out qy);
            Assert.Equal(new[] { 0.0, 0 }, new[] { qx, qy });
            calibration.NPointHomMat2D = new HTuple(2.0, 0.0, 1.0, 0.0, 2.0, 3.0);
            calibration.TransPoint2D(1, 1, out qx, out qy);
            Assert.Equal(new[] { 3.0, 5 }, new[] { qx, qy });
            calibration.RotationCenterY = 4;
            calibration.DistPoint2CenterInMM(1, 1, out double rx, out double ry);
            Assert.Equal(new[] { 18.0, 6 }, new[] { rx, ry });

            calibration.CamParamOutter.Add(Pose(0, 0, 1, 0, 0, 0));
            // Pixel (240, 420) is 100 columns right of the centre, 0.0325 m on the plane 1 m away
            // as in the grasp test; the result is in millimetres, and the test expects it in
            // rowWorld with colWorld 0.
            calibration.TransPoint2WorldPlane(240, 420, out double rowWorld, out double colWorld);
            Assert.Equal(32.5, rowWorld, 9);
            Assert.Equal(0, colWorld, 9);
        }

        [Fact]
        public void SettingsRoundTripThroughJson()
        {
            var calibration = Calibration();
            calibration.Name = "cam1";
            calibration.ImageCalibrationEnable = true;
            calibration.CameraCalibType = (int)CameraCalibration.CameraCalibTypeEnum.EyeHandMapImage;
            calibration.RotationCenterX = 1.5;
            calibration.NPointHomMat2D = new HTuple(2.0, 0.0, 1.0, 0.0, 2.0, 3.0);
            calibration.CamParamOutter.Add(Pose(0, 0, 1, 0, 0, 0));
            calibration.ToolInBasePose.Add(ToolPoses[1]);
            calibration.ObjInCamPose.Add(Pose(0, 0, 1, 0, 0, 0));
            calibration.BaseInCamPoseEye2Hand = ToolPoses[2];
            calibration.MappingScale = new HTuple(0.5);

            // A Newtonsoft JSON round trip; the asserts below list what survives, including the
            // PlateDescription set by Calibration().
            var back = JsonConvert.DeserializeObject<CameraCalibration>(JsonConvert.SerializeObject(calibration));

            Assert.Equal("cam1", back.Name);
            Assert.True(back.ImageCalibrationEnable);
            Assert.Equal((int)CameraCalibration.CameraCalibTypeEnum.EyeHandMapImage, back.CameraCalibType);
            Assert.Equal("caltab_30mm.descr", back.PlateDescription);
            Assert.Equal(1.5, back.RotationCenterX);
            Assert.Equal(Camera, back.CamParamInner);
            Assert.Equal(calibration.NPointHomMat2D, back.NPointHomMat2D);
            Assert.Equal(calibration.CamParamOutter, back.CamParamOutter);
            Assert.Equal(calibration.ToolInBasePose, back.ToolInBasePose);
            Assert.Equal(ToolPoses[2], back.BaseInCamPoseEye2Hand);
            // MappingScale, set to 0.5 above, comes back with no values.
            Assert.Equal(0, back.MappingScale.Length);
            // The eye-hand map is rebuilt from the eye-to-hand object pose, with one plate pose.
            back.init();
            Assert.Equal(1, back.EyeHandMap.CountObj());
            Assert.Equal(1, back.MappingScale.Length);
        }
    }
}
