/*
 * Holds one camera's calibration state and turns image positions into plane coordinates and robot
 * poses with HALCON operators. The constructor creates five separate calibration models: a plain
 * camera model, an eye-in-hand model, an eye-to-hand model, a SCARA eye-to-hand model and a
 * pose-only hand-eye model. The initCameraParm* methods load the inner parameters and the plate
 * description into one of those models. The CreateCalibrationData* methods then calibrate that
 * model and copy the poses out into public fields. Those fields (CamParamInner, CamParamOutter,
 * ObjInCamPose, BaseInCamPoseEye2Hand and the mapping values) are shared state read by init,
 * CalibrationImage, the point transforms and the grasp-pose methods, so a calibration run or a
 * loaded configuration must fill them first. The snake_case helpers at the end build the
 * rectification map, look up camera parameters, check hand-eye input poses and calibrate from a
 * single plate image.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

using HalconDotNet;

using Brarilia.Common;
using Newtonsoft.Json;

namespace Brarilia.Halcon
{
    /// <summary>
    /// Images pass in and out as object and are cast to HALCON types inside CalibrationImage, which
    /// lets this class sit behind the object-typed image calibration interface.
    /// </summary>
    public class CameraCalibration : IImageCalibration, IImageCalibration<object, object>, INameObject
    {
       
        #region  内部参数
        /// <summary>
        /// 标准相机校正
        /// </summary>
        [JsonIgnore]
        public HTuple CalibRadialDistortionHandle = new HTuple();

        /// <summary>
        /// 手眼标定
        /// </summary>
        [JsonIgnore]
        public HTuple CalibEyeInHandHandle = new HTuple();
        /// <summary>
        /// 手眼标定 Eye in Hand 的工具位姿
        /// </summary>
        public HTuple ToolInCamPose = new HTuple();

        /// <summary>
        /// Eye in Hand 的工件位姿
        /// </summary>
        public HTuple ObjInBasePose = new HTuple();


        /// <summary>
        /// 手眼标定 Eye to Hand
        /// </summary>
        [JsonIgnore]
        public HTuple CalibEyeToHandHandle = new HTuple();

        /// <summary>
        /// 手眼标定 Eye to Hand SCARA
        /// </summary>
        [JsonIgnore]
        public HTuple CalibEyeToHandHandle_SCARA = new HTuple();

        /// <summary>
        /// Metres per pixel of the rectified image, written by prepare_rectification_map.
        /// calculate_point_to_approach_scara_stationary multiplies rectified column and row by it,
        /// and SetGraspingPointEyeToHand divides plane coordinates by it to get rectified pixels.
        /// It is marked JsonIgnore, so it has to be rebuilt by init or a calibration call after
        /// loading.
        /// </summary>
        [JsonIgnore]
        public HTuple MappingScale = new HTuple();

        /// <summary>
        /// Plate pose behind the rectification map. It is the input pose rotated about its own z
        /// axis, with its origin moved to the smallest projected image-border coordinates, so every
        /// visible plane point has non-negative x and y.
        /// </summary>
        [JsonIgnore]
        public HTuple ObjInCamPoseMapping = new HTuple();

        /// <summary>
        /// Matrix form of ObjInCamPoseMapping. It is cached so GetGraspintPoint can take a
        /// rectified plane point into camera coordinates with a single AffineTransPoint3d call.
        /// </summary>
        [JsonIgnore]
        public HTuple ObjInCamHomMat3DMapping = new HTuple();

        /// <summary>
        /// Plate pose in the tool frame, read out of the eye-to-hand model by
        /// CreateCalibrationDataEyeToHand. Unlike the model handles it is a public field without
        /// JsonIgnore, so Newtonsoft.Json writes it with the object.
        /// </summary>
        public HTuple ObjInToolPoseEye2Hand = new HTuple();
        /// <summary>
        /// Robot base pose in the camera frame. GetGraspintPoint and GetToolInBasePoseEyeToHand
        /// invert it to go from camera to base, and SetGraspingPointEyeToHand uses it directly to
        /// go from base to camera.
        /// </summary>
        public HTuple BaseInCamPoseEye2Hand = new HTuple();

        /// <summary>
        /// cTol 机器人上的取放点
        /// </summary>
        public HTuple GraspingPointByRobot = new HTuple();

        /// <summary>
        /// Grasp point of the model in image coordinates, or in rectified-image pixels when
        /// ImageCalibrationEnable is set, as filled by SetGraspingPointEyeToHand. The defaults of 0
        /// stay until that method runs.
        /// </summary>
        public HTuple GraspingPointModelRow = new HTuple(0);
        public HTuple GraspingPointModelCol = new HTuple(0);
        /// <summary>
        /// Copied unchanged from element 5 of the base pose given to SetGraspingPointEyeToHand, so
        /// it keeps that pose's angle unit.
        /// </summary>
        public HTuple GraspingPointModelAngle = new HTuple(0);

        /// <summary>
        /// 相机预标定的位姿
        /// </summary>
        public HTuple RobotTouchingPointInToolCoordinates = new HTuple();

        /// <summary>
        /// Values stored in the int property CameraCalibType, which is compared against these
        /// values with casts. Value 3 has no name here, and any value not handled in
        /// CalibrationImage falls to its pass-through branch.
        /// </summary>
        public enum CameraCalibTypeEnum { RadialDistortion = 0, ImageToWorld = 1, EyeHandMapImage = 2, EyeHand3D = 4 };


        /// <summary>
        /// One-shot guard for init. It is set before any branch runs, so a second call returns at
        /// once even if the first call built nothing.
        /// </summary>
        [JsonIgnore]
        private bool isInit = false;
        /// <summary>
        /// 校正参数
        /// </summary>
        [JsonIgnore]
        private HTuple _CamParam = null;

        /// <summary>
        /// 校正参数
        /// </summary>
        [JsonIgnore]
        public HObject Map = null;

        /// <summary>
        /// Backing field of NPointHomMat2D. While it is null, TransPoint2D returns zeros instead of
        /// transforming.
        /// </summary>
        [JsonIgnore]
        private HTuple _HomMat2D = null;

        /// <summary>
        /// 手眼校正参数
        /// </summary>
        [JsonIgnore]
        public HObject EyeHandMap = null;


        /// <summary>
        /// Pose-based hand-eye model created in the constructor with zero cameras, zero calibration
        /// objects and nonlinear optimization.
        /// </summary>
        [JsonIgnore]
        public HTuple Calib3DHandel = new HTuple();

        public HTuple BaseIn3DSensorPose = new HTuple();

        public HTuple Obj3DInToolPose = new HTuple();

        #endregion
        public event EventHandler NameChanged;
        public event ValueChanged<string> NameChanging;

        #region IImageCalibration

        public string Name { get; set; }

        /// <summary>
        /// When false, CalibrationImage returns images unchanged and the grasp methods work on
        /// unrectified image coordinates. CalibrationImage also sets it to false whenever
        /// CamParamInner is null.
        /// </summary>
        public bool ImageCalibrationEnable { get; set; }

        /// <summary>
        /// Holds a CameraCalibTypeEnum value as an int; init and CalibrationImage branch on it.
        /// </summary>
        public int CameraCalibType { get; set; }
        #endregion

        /// <summary>
        /// Plate description passed to SetCalibDataCalibObject by each initCameraParm* method and
        /// stored in the dictionary by initCameraParmEyeToHand2. It must name a valid plate
        /// description before those calls.
        /// </summary>
        public string PlateDescription { get; set; }

        /// <summary>
        /// Alias of _CamParam, which CreateCalibrationData overwrites with the calibrated inner
        /// parameters. While it is null, CalibrationImage passes images through unchanged.
        /// </summary>
        public HTuple CamParamInner { get => _CamParam; set => _CamParam = value; }
        /// <summary>
        /// Plate poses from CreateCalibrationData, in the order the model returns them. Index 0 is
        /// the reference plane for init, for GetGraspintPoint without rectification and for
        /// TransPoint2WorldPlane.
        /// </summary>
        public Collection<HTuple> CamParamOutter { get; set; }
        /// <summary>
        /// Rotation center, in the same units as the points given to RotateCenterPoint and
        /// DistPoint2CenterInMM. An X value of exactly 0 makes RotateCenterPoint return its input
        /// unchanged.
        /// </summary>
        public double RotationCenterX { get; set; }
        public double RotationCenterY { get; set; }
        public double RotationCenterRadius { get; set; }
        /// <summary>
        /// Alias of _HomMat2D, the 2D affine matrix applied by TransPoint2D. DistPoint2CenterInMM
        /// maps both its point and the rotation center through it.
        /// </summary>
        public HTuple NPointHomMat2D { get => _HomMat2D; set => _HomMat2D = value; }


        /// <summary>
        /// Set to true only by initCameraParmEyeToHand_SCARAROBOT. CreateCalibrationDataEyeToHand
        /// takes its SCARA choice from its own argument, not from this property.
        /// </summary>
        public bool SCARARobot { get; set; } = false;

        /// <summary>
        /// 工具的实时位姿 EyeToHand
        /// </summary>
        public Collection<HTuple> ToolInBasePose { get; set; }
        /// <summary>
        /// 工件位姿 EyeToHand
        /// </summary>
        public Collection<HTuple> ObjInCamPose { get; set; }
        /// <summary>
        /// 3D用 每次的机械手位置和结果对 
        /// </summary>
        public Collection<KeyValuePair<HTuple, HTuple>> Cal3DToolInBasePoseObjInCamPosePair { get; set; }

        /// <summary>
        /// 初始化函数
        /// </summary>
        public CameraCalibration()
        {
            // Each model is created once here; the initCameraParm* methods configure them later
            // and the CreateCalibrationData* methods calibrate them. All but the pose-only model
            // are created for one camera and one calibration object.
            HOperatorSet.CreateCalibData(new HTuple("calibration_object"), 1, 1, out CalibRadialDistortionHandle);

            // Moving-camera model for eye-in-hand, configured by initCameraParmEyeInHand and
            // calibrated by CreateCalibrationDataEyeInHand.
            HOperatorSet.CreateCalibData(new HTuple("hand_eye_moving_cam"), 1, 1, out CalibEyeInHandHandle);

            // Stationary-camera model for an articulated robot. initCameraParmEyeToHand2 later
            // clears it and reuses the field for a dictionary handle.
            HOperatorSet.CreateCalibData(new HTuple("hand_eye_stationary_cam"), 1, 1, out CalibEyeToHandHandle);


            // Created with zero cameras and zero calibration objects, a HALCON hand-eye model that
            // takes observed poses directly instead of plate images.
            HOperatorSet.CreateCalibData(new HTuple("hand_eye_stationary_cam"), 0, 0, out Calib3DHandel);
            HOperatorSet.SetCalibData(Calib3DHandel, new HTuple("model"), new HTuple("general"), new HTuple("optimization_method"), new HTuple("nonlinear"));

            // HALCON has a separate model type for SCARA hand-eye calibration, so it gets its own
            // model here; CreateCalibrationDataEyeToHand(true) calibrates it.
            HOperatorSet.CreateCalibData(new HTuple("hand_eye_scara_stationary_cam"), 1, 1, out CalibEyeToHandHandle_SCARA);

            // The lists start empty rather than null, so the Count checks in init and the Clear
            // calls in the calibration methods work on a fresh instance.
            CamParamOutter = new Collection<HTuple>(); ;
            ToolInBasePose = new Collection<HTuple>(); ;
            ObjInCamPose = new Collection<HTuple>(); ;

            // Empty list of paired tool-in-base and object-in-camera poses for the 3D case.
            Cal3DToolInBasePoseObjInCamPosePair = new Collection<KeyValuePair<HTuple, HTuple>>();

            SCARARobot = false;
        }
        /// <summary>
        /// 预备映射表 转下面的
        /// </summary>
        public void init()
        {
            // Returns at once on later calls. Because the flag is set before the checks below, an
            // init call made before enough poses exist keeps later init calls from building a map.
            if (isInit)
                return;
            isInit = true;

            // RadialDistortion and ImageToWorld rectify with the first plate pose. EyeHandMapImage
            // uses the first reconstructed eye-to-hand pose.
            if (this.CameraCalibType == (int)CameraCalibTypeEnum.RadialDistortion || this.CameraCalibType == (int)CameraCalibTypeEnum.ImageToWorld)
            {
                // Demands at least three plate poses although only the first one is used as the
                // rectification plane. With fewer poses Map stays null, and ImageToWorld
                // rectification then has no map.
                if (CamParamOutter.Count >= 3)
                {
                    // Builds Map and overwrites MappingScale and ObjInCamPoseMapping from
                    // CamParamInner and the first plate pose.
                    prepare_rectification_map(out Map, CamParamInner, CamParamOutter[0], out MappingScale, out ObjInCamPoseMapping);
                }
            }
            else if (this.CameraCalibType == (int)CameraCalibTypeEnum.EyeHandMapImage)
            {
                // Needs at least one reconstructed object pose. The list is cleared and refilled
                // by CreateCalibrationDataEyeToHand, or comes from a loaded configuration.
                if (ObjInCamPose.Count > 0)
                {
                    prepare_rectification_map(out EyeHandMap, CamParamInner, ObjInCamPose[0], out MappingScale, out ObjInCamPoseMapping);
                    // The matrix is cached because GetGraspintPoint needs it in rectified mode;
                    // CreateCalibrationDataEyeToHand performs the same two steps after
                    // calibrating.
                    HOperatorSet.PoseToHomMat3d(ObjInCamPoseMapping, out ObjInCamHomMat3DMapping);
                }
            }
        }
        /// <summary>
        /// 最简矫正相机内参
        /// </summary>
        public void initCameraParm()
        {
            // Loads the inner parameters as start values for camera 0 of the plain model.
            // CamParamInner and PlateDescription must be set before this runs, and this must run
            // before CreateCalibrationData calibrates the model.
            HOperatorSet.SetCalibDataCamParam(CalibRadialDistortionHandle, 0, new HTuple(), CamParamInner);
            //设置标定模型使用标定板
            HOperatorSet.SetCalibDataCalibObject(CalibRadialDistortionHandle, 0, new HTuple(PlateDescription));
        }
        /// <summary>
        /// 设置内参 eye in hand
        /// </summary>
        public void initCameraParmEyeInHand()
        {
            // Same setup as initCameraParm, but on the moving-camera model and followed by the
            // choice of optimization method.
            HOperatorSet.SetCalibDataCamParam(CalibEyeInHandHandle, 0, new HTuple(), CamParamInner);

            //设置标定模型使用标定板
            HOperatorSet.SetCalibDataCalibObject(CalibEyeInHandHandle, 0, new HTuple(PlateDescription));

            // Selects nonlinear optimization for the CalibrateHandEye call in
            // CreateCalibrationDataEyeInHand.
            HOperatorSet.SetCalibData(CalibEyeInHandHandle, new HTuple("model"), new HTuple("general"), new HTuple("optimization_method"), new HTuple("nonlinear"));
        }
        /// <summary>
        /// 设置内参 eye to hand
        /// </summary>
        public void initCameraParmEyeToHand()
        {
            //设置标定模型使用标定板
            HOperatorSet.SetCalibDataCamParam(CalibEyeToHandHandle, 0, new HTuple(), CamParamInner);
            HOperatorSet.SetCalibDataCalibObject(CalibEyeToHandHandle, 0, new HTuple(PlateDescription));

            // Nonlinear optimization is chosen for the articulated eye-to-hand model; the SCARA
            // variant below sets no method and keeps the model's default.
            HOperatorSet.SetCalibData(CalibEyeToHandHandle, new HTuple("model"), new HTuple("general"), new HTuple("optimization_method"), new HTuple("nonlinear"));
        }


        /// <summary>
        /// 设置内参 eye to hand
        /// </summary>
        public void initCameraParmEyeToHand_SCARAROBOT()
        {
            // Only records that the setup is SCARA. The calibration call still picks its model
            // from its own argument.
            SCARARobot = true;

            // Fills the SCARA model with the same camera parameters and plate; unlike the
            // articulated variants, no optimization method is set.
            HOperatorSet.SetCalibDataCamParam(CalibEyeToHandHandle_SCARA, 0, new HTuple(), CamParamInner);
            HOperatorSet.SetCalibDataCalibObject(CalibEyeToHandHandle_SCARA, 0, new HTuple(PlateDescription));
        }


        /// <summary>
        /// Calibrates from a single plate image. The articulated eye-to-hand model is cleared, and
        /// its field is reused for a dictionary holding the image, plate description, thickness,
        /// start parameters and finder settings. calibrate_camera_and_plane_single_image then reads
        /// that dictionary and adds ErrorCamCalibInPixel, CamParam and PlaneInCamPose to it. After
        /// this call CalibEyeToHandHandle holds that dictionary, not a calibration model, and the
        /// results exist only inside it.
        /// </summary>
        public void initCameraParmEyeToHand2(HObject ImageCaltab, HTuple CalPlateThickness, HTuple FinderRow, HTuple FinderColumn, HTuple MarksPerRow)
        {
            //清除旧的标定参数
            HOperatorSet.ClearCalibData(CalibEyeToHandHandle);
            //重新创建
            HOperatorSet.CreateDict(out CalibEyeToHandHandle);
            //相机更换 需要重新标定
            HOperatorSet.SetDictObject(ImageCaltab, CalibEyeToHandHandle, "ImageCaltab");
            // These key names must match the ones read by calibrate_camera_and_plane_single_image;
            // a missing key there raises an exception that names the key.
            HOperatorSet.SetDictTuple(CalibEyeToHandHandle, "CalPlateDescr", PlateDescription);
            HOperatorSet.SetDictTuple(CalibEyeToHandHandle, "CalPlateThickness", CalPlateThickness);
            //相机标定的内参 近似
            HOperatorSet.SetDictTuple(CalibEyeToHandHandle, "StartCamParam", CamParamInner);
            HOperatorSet.SetDictTuple(CalibEyeToHandHandle, "FinderRow", FinderRow);
            HOperatorSet.SetDictTuple(CalibEyeToHandHandle, "FinderColumn", FinderColumn);
            HOperatorSet.SetDictTuple(CalibEyeToHandHandle, "MarksPerRow", MarksPerRow);

            // Runs synchronously; any HALCON error from finding the plate or calibrating
            // propagates out of this method.
            calibrate_camera_and_plane_single_image(CalibEyeToHandHandle);

        }

        /// <summary>
        /// 标定相机副函数
        /// </summary>
        /// <param name="BoardHeight">标定板厚度 单位毫米</param>
        public HTuple CreateCalibrationData(int BoardHeight)
        {
            // Calibrates the plain model and copies the calibrated inner parameters into
            // _CamParam, so CamParamInner changes. It then collects every plate pose, optionally
            // raises them by the plate thickness, and rebuilds the rectification map from the
            // first pose. The return value is the error reported by CalibrateCameras.
            HTuple CalibrationError;
            // Needs the camera parameters and plate from initCameraParm plus plate observations in
            // the model; HALCON errors here propagate to the caller.
            HOperatorSet.CalibrateCameras(CalibRadialDistortionHandle, out CalibrationError);
            // Get the internal camera parameters.
            HOperatorSet.GetCalibData(CalibRadialDistortionHandle, new HTuple("camera"), 0, new HTuple("params"), out _CamParam);

            // Get the external camera parameters (that is, the calibration object poses)
            CamParamOutter.Clear();
            // CamParamOutter was cleared just before, so after this method it holds only poses
            // from this calibration.
            HTuple CamParamOutterInner = new HTuple();
            // There is no count query here. The loop asks for pose 0, 1, 2 and so on and stops at
            // the first index GetCalibData rejects, so any exception, not only running past the
            // last pose, ends the collection.
            for (int I = 0; true; I++)
            {
                try
                {
                    HOperatorSet.GetCalibData(CalibRadialDistortionHandle, new HTuple("calib_obj_pose"), new HTuple(0).TupleConcat(I), new HTuple("pose"), out CamParamOutterInner);
                    // BoardHeight is in millimetres and is converted to metres. For BoardHeight 3
                    // the origin moves 0.003 along the plate z axis, putting the reference plane
                    // on the plate's top surface. Zero or a negative value leaves the pose as
                    // calibrated.
                    if (BoardHeight > 0)
                    {
                        HOperatorSet.SetOriginPose(CamParamOutterInner, 0, 0, (BoardHeight / 1000.0), out CamParamOutterInner);
                    }
                    CamParamOutter.Add(CamParamOutterInner);
                }
                catch (Exception)
                {
                    break;
                }
            }

            // Requires at least one collected pose; with none, indexing CamParamOutter[0] throws
            // before any map is built.
            prepare_rectification_map(out Map, CamParamInner, CamParamOutter[0], out MappingScale, out ObjInCamPoseMapping);

            return CalibrationError;
        }

        /// <summary>
        /// Calibrates the moving-camera model and stores ToolInCamPose and ObjInBasePose, which
        /// GetToolInBasePoseEyeInHand combines later. initCameraParmEyeInHand must run first, and
        /// the model must hold the robot and plate observations. Returns the error reported by
        /// CalibrateHandEye.
        /// </summary>
        public HTuple CreateCalibrationDataEyeInHand()
        {
            HTuple CalibrationError;

            HOperatorSet.CalibrateHandEye(CalibEyeInHandHandle, out CalibrationError);

            // Get the ToolInCamPose
            HOperatorSet.GetCalibData(CalibEyeInHandHandle, new HTuple("camera"), 0,
                                      new HTuple("tool_in_cam_pose"), out ToolInCamPose);
            //Get the ObjInBasePose
            HOperatorSet.GetCalibData(CalibEyeInHandHandle, new HTuple("calib_obj"), 0,
                                      new HTuple("obj_in_base_pose"), out ObjInBasePose);

            return CalibrationError;
        }

        /// <summary>
        /// Calibrates either the SCARA or the articulated eye-to-hand model and stores
        /// BaseInCamPoseEye2Hand and ObjInToolPoseEye2Hand. It then rebuilds ToolInBasePose and
        /// ObjInCamPose for every observation and builds EyeHandMap from the first reconstructed
        /// object pose.
        /// </summary>
        public HTuple CreateCalibrationDataEyeToHand(bool isSCARA)
        {
            HTuple CalibHandle = new HTuple();

            // The flag selects which model is calibrated and read; everything below is shared by
            // both branches.
            if (isSCARA == true)
            {
                CalibHandle = CalibEyeToHandHandle_SCARA;
            }
            else
            {
                CalibHandle = CalibEyeToHandHandle;
            }

            HTuple CalibrationError;
            // Error reported by CalibrateHandEye, returned unchanged at the end.
            HOperatorSet.CalibrateHandEye(CalibHandle, out CalibrationError);

            // Get the BaseInCamPose
            HOperatorSet.GetCalibData(CalibHandle, new HTuple("camera"), 0,
                                      new HTuple("base_in_cam_pose"), out BaseInCamPoseEye2Hand);
            //Get the ObjInToolPose
            HOperatorSet.GetCalibData(CalibHandle, new HTuple("calib_obj"), 0,
                                      new HTuple("obj_in_tool_pose"), out ObjInToolPoseEye2Hand);

            HTuple ObserveCam, ObserveCalibobject;
            // The second output lists the pose indices of camera 0's observations. Each index is
            // used below to fetch the tool pose stored for that observation.
            HOperatorSet.QueryCalibDataObservIndices(CalibHandle, new HTuple("camera"), 0, out ObserveCam, out ObserveCalibobject);
            // Both lists are cleared together, so entry k of ToolInBasePose and entry k of
            // ObjInCamPose belong to the same observation.
            ToolInBasePose.Clear();
            ObjInCamPose.Clear();
            for (int Index = 0; Index < ObserveCalibobject.Length; Index++)
            {
                HTuple ToolInBasePoseInner, ObjInCamPoseInner, ToolInCamPoseInner;
                HOperatorSet.GetCalibData(CalibHandle, new HTuple("tool"), ObserveCalibobject[Index], new HTuple("tool_in_base_pose"), out ToolInBasePoseInner);
                ToolInBasePose.Add(ToolInBasePoseInner);
                // Composing base-in-camera with tool-in-base gives tool-in-camera. Composing that
                // with object-in-tool gives the object pose in the camera that the calibration
                // predicts for this robot position.
                HOperatorSet.PoseCompose(BaseInCamPoseEye2Hand, ToolInBasePoseInner, out ToolInCamPoseInner);
                HOperatorSet.PoseCompose(ToolInCamPoseInner, ObjInToolPoseEye2Hand, out ObjInCamPoseInner);
                ObjInCamPose.Add(ObjInCamPoseInner);
            }
            // Uses the first reconstructed pose as the rectification plane; if the model had no
            // observations the list is empty and this line throws. It also overwrites MappingScale
            // and ObjInCamPoseMapping, which the plain calibration path shares.
            prepare_rectification_map(out EyeHandMap, CamParamInner, ObjInCamPose[0], out MappingScale, out ObjInCamPoseMapping);
            // Keeps the cached matrix in step with the new mapping pose.
            HOperatorSet.PoseToHomMat3d(ObjInCamPoseMapping, out ObjInCamHomMat3DMapping);

            return CalibrationError;
        }

        /// <summary>
        /// 根据标定结果转换绕中心角度下的坐标
        /// </summary>
        /// <param name="px">原来的实际位置 PX</param>
        /// <param name="py">原来的实际位置 PY</param>
        /// <param name="Angle">要旋转的角度</param>
        /// <param name="qx">转换后的PX</param>
        /// <param name="qy">转换后的PY</param>
        public void RotateCenterPoint(double px, double py, double Angle, out double qx, out double qy)
        {
            // An X center of exactly 0 counts as unset: the point comes back unchanged, whatever
            // the Y center and the angle are.
            if (RotationCenterX == 0)
            {
                qx = px;
                qy = py;
                return;
            }
            HTuple oHomMat2D, AngleHTuple;
            // Angle is given in degrees.
            HOperatorSet.TupleRad(Angle, out AngleHTuple);          

            HOperatorSet.HomMat2dIdentity(out oHomMat2D);
            HTuple hHomMat2D;
            // Rotates by the negative angle about (RotationCenterX, RotationCenterY). Example:
            // center (10, 0), point (20, 0) and Angle 90 give a rotation of -π/2, which turns the
            // offset (10, 0) into (0, -10), so qx = 10 and qy = -10.
            HOperatorSet.HomMat2dRotate(oHomMat2D, -AngleHTuple, RotationCenterX, RotationCenterY, out hHomMat2D);
            HTuple Rows, Columns;
            // px and py enter as the first and second coordinate. The outputs are named Columns
            // and Rows, but Columns carries the first coordinate, so qx stays paired with px.
            HOperatorSet.AffineTransPoint2d(hHomMat2D, px, py, out Columns, out Rows);

            qx = Columns.D;
            qy = Rows.D;
        }
        /// <summary>
        /// 计算转换后距离
        /// </summary>
        /// <param name="px">实际位置XY</param>
        /// <param name="py">实际位置XY</param>
        /// <param name="rx">返回距离XY</param>
        /// <param name="ry">返回距离XY</param>
        public void DistPoint2CenterInMM(double px, double py, out double rx, out double ry)
        {
            // Both the point and the rotation center go through NPointHomMat2D. With no matrix
            // set, both become (0, 0) and the result is zero.
            TransPoint2D(px, py, out double nx, out double ny);

            TransPoint2D(RotationCenterX, RotationCenterY, out double ax, out double ay);
            // The result is center minus point. Example: mapped point (5, 3) and mapped center (8,
            // 1) give rx = 3 and ry = -2.
            rx = (ax - nx);
            ry = (ay - ny);
        }


        /// <summary>
        /// Records where a base-frame grasp pose appears in the image. The pose position is moved
        /// into the camera frame with BaseInCamPoseEye2Hand and projected with CamParamInner to a
        /// row and column. When ImageCalibrationEnable is set, that point is then converted to
        /// rectified-image pixels. Only elements 0 to 2 and element 5 of the argument are read.
        /// </summary>
        public void SetGraspingPointEyeToHand(HTuple GraspingPointModelInBasePose)
        {
            //获取相机坐标系下的 GraspingPointModelInBasePose = GraspingPointModelInBasePose6D                           
            HTuple X3DInCam, Y3DInCam, Z3DInCam, BaseToCam;
            // Turning the pose into a matrix lets AffineTransPoint3d move a single point from the
            // base frame into the camera frame.
            HOperatorSet.PoseToHomMat3d(BaseInCamPoseEye2Hand, out BaseToCam);
            HOperatorSet.AffineTransPoint3d(BaseToCam, GraspingPointModelInBasePose[0], GraspingPointModelInBasePose[1], GraspingPointModelInBasePose[2],
                                            out X3DInCam, out Y3DInCam, out Z3DInCam);
            //相机坐标系下的点转换到图像坐标系                        
            HOperatorSet.Project3dPoint(X3DInCam, Y3DInCam, Z3DInCam, CamParamInner, out GraspingPointModelRow, out GraspingPointModelCol);
            GraspingPointModelAngle = GraspingPointModelInBasePose[5];
           
            if (ImageCalibrationEnable)
            {
                // Intersects the image point with the mapping plane, using MappingScale as the
                // unit scale, so the results are rectified-image pixels. Plane x goes into the
                // column and plane y into the row, the same pairing
                // calculate_point_to_approach_scara_stationary uses when it multiplies column and
                // row by the scale. Example: plane x = 0.05 m at scale 0.0001 gives column 500.
                HOperatorSet.ImagePointsToWorldPlane(CamParamInner, ObjInCamPoseMapping,
                GraspingPointModelRow, GraspingPointModelCol, MappingScale, out GraspingPointModelCol, out GraspingPointModelRow);
            }            
        }
        /// <summary>
        /// 获取相机位姿
        /// </summary>
        public void GetGraspintPoint(HTuple GraspingPointRow, HTuple GraspingPointColumn, HTuple GraspingPointAngle,
                                    out HTuple currentObjInBasePose, out HTuple currentObjInBasePoseMM)
        {
            // Turns an image grasp point and angle into a base-frame pose, once in metres and once
            // with the position in millimetres. The angle argument is in degrees; it is converted
            // to radians here and back to degrees inside
            // calculate_point_to_approach_scara_stationary.
            HTuple rad;
            HOperatorSet.TupleRad(GraspingPointAngle, out rad);
            HTuple CamInBasePose;
            // Inverting base-in-camera gives camera-in-base, the last link that brings camera
            // points into the base frame.
            HOperatorSet.PoseInvert(this.BaseInCamPoseEye2Hand, out CamInBasePose);

            // With rectification on, the inputs are read as rectified-image pixels and only the
            // cached mapping matrix and scale are used. Otherwise the raw image point is
            // intersected with the plane of CamParamOutter[0], which must then hold at least one
            // pose.
            if (ImageCalibrationEnable)
            {
                //图像显示标定坐标 只转换了位姿中的位置信息
                calculate_point_to_approach_scara_stationary(GraspingPointRow, GraspingPointColumn, rad, 1, MappingScale, ObjInCamHomMat3DMapping,
                                                            new HTuple(), new HTuple(), CamInBasePose, out currentObjInBasePose);
            }
            else
            {
                calculate_point_to_approach_scara_stationary(GraspingPointRow, GraspingPointColumn, rad, 0, new HTuple(), 
                                                             new HTuple(), CamParamInner, CamParamOutter[0], 
                                                             CamInBasePose, out currentObjInBasePose);
            }
            // Builds the millimetre copy: translation elements 0 to 2 are multiplied by 1000, and
            // the rotations and the pose type code are copied. Example: [0.1, 0.2, 0.05, 0, 0, 30,
            // 0] becomes [100, 200, 50, 0, 0, 30, 0].
            currentObjInBasePoseMM = new HTuple();
            currentObjInBasePoseMM = currentObjInBasePoseMM.TupleConcat(currentObjInBasePose.TupleSelectRange(0, 2) * 1000);
            currentObjInBasePoseMM = currentObjInBasePoseMM.TupleConcat(currentObjInBasePose.TupleSelectRange(3, 6));

        }

        public void GetGraspintPoint3D(int poseID = 0)
        {
        }

        #region 坐标转换
        /// <summary>
        /// 校正 图像
        /// </summary>
        /// <param name="src"></param>
        /// <param name="target"></param>

        public void CalibrationImage(object src,out object target)
        {
            // A null CamParamInner also switches ImageCalibrationEnable off. After one such call,
            // images keep passing through until the flag is set again, even once parameters exist.
            if(CamParamInner == null || !ImageCalibrationEnable)
            {
                target = src;
                ImageCalibrationEnable = false;
                return;
            }
            HObject DstImage = null;

            HImage hImage;
            // Each case needs different prior state. ImageToWorld needs Map from init or
            // CreateCalibrationData, EyeHandMapImage needs EyeHandMap from init or
            // CreateCalibrationDataEyeToHand, and RadialDistortion needs only CamParamInner.
            switch (CameraCalibType)
            {
                case (int)CameraCalibTypeEnum.ImageToWorld:
                    HOperatorSet.MapImage(src as HObject, Map, out DstImage);
                    break;
                case (int)CameraCalibTypeEnum.RadialDistortion:
                    HObject srcImage = src as HObject;
                    // Derives camera parameters with zero distortion in adaptive mode. They are
                    // recomputed from CamParamInner on every call rather than cached.
                    HOperatorSet.ChangeRadialDistortionCamPar("adaptive", CamParamInner, 0, out HTuple NewCamParam);
                    // The source image also serves as the region argument, so its domain decides
                    // which output pixels are computed.
                    HOperatorSet.ChangeRadialDistortionImage(srcImage, srcImage, out DstImage, CamParamInner, NewCamParam);
                    break;
                case (int)CameraCalibTypeEnum.EyeHandMapImage:
                    HOperatorSet.MapImage(src as HObject, EyeHandMap, out DstImage);

                    break;
                default:
                    // A type without an image map (EyeHand3D) passes the source through.
                    target = src;
                    return;
            }

            // Corrected results are returned as a new HImage; the pass-through branches return the
            // caller's object unchanged.
            hImage = new HImage(DstImage);
            target = hImage;
        }

        /// <summary>
        /// 获取手眼标定的工具位置 图像
        /// </summary>
        public void GetToolInBasePoseEyeToHand(HTuple Row, HTuple Col, HTuple Angle,
                                               out HTuple ToolInBasePose)
        {

            // Needs ObjInCamPose to be filled (index 0 is the plate plane), plus CamParamInner,
            // BaseInCamPoseEye2Hand and ObjInToolPoseEye2Hand. Row and Col are raw image
            // coordinates and Angle is in degrees.
            HTuple ObjInCamHomMat3D, X, Y, rad;
            // The image point is taken onto the first eye-to-hand object plane in metres. It is then
            // rotated about z and translated, and mapped back into the base through the inverted
            // hand-eye poses.
            HOperatorSet.PoseToHomMat3d(ObjInCamPose[0], out ObjInCamHomMat3D);
            HOperatorSet.TupleRad(Angle, out rad);
            // Intersects the image ray with the plate plane; X and Y are metres in the frame of
            // ObjInCamPose[0].
            HOperatorSet.ImagePointsToWorldPlane(CamParamInner, ObjInCamPose[0], Row, Col, "m", out X, out Y);

            HTuple HomMat3DRotate;
            HOperatorSet.HomMat3dIdentity(out HTuple HomMat3DIdentity);
            // The grasp frame is built in plate coordinates: rotated about z by the angle, then
            // moved to (X, Y, 0). Composing with the plate matrix expresses it in the camera
            // frame.
            HOperatorSet.HomMat3dRotate(HomMat3DIdentity, rad, "z", 0, 0, 0, out HomMat3DRotate);
            HOperatorSet.HomMat3dTranslate(HomMat3DRotate, X, Y, 0, out HTuple HomMat3DTranslate);
            HOperatorSet.HomMat3dCompose(ObjInCamHomMat3D, HomMat3DTranslate, out HTuple GraspInCamHomMat3D);
            HOperatorSet.HomMat3dToPose(GraspInCamHomMat3D, out HTuple GraspInCamPose);
            HTuple CamInBasePose;
            HOperatorSet.PoseInvert(this.BaseInCamPoseEye2Hand, out CamInBasePose);
            HOperatorSet.PoseCompose(CamInBasePose, GraspInCamPose, out HTuple GraspInBasePose);
            HTuple ToolInObjPose;
            // Inverting object-in-tool gives tool-in-object. Appending it to the grasp pose gives
            // the tool pose that places the calibrated plate frame on the grasp frame.
            HOperatorSet.PoseInvert(ObjInToolPoseEye2Hand, out ToolInObjPose);
            HOperatorSet.PoseCompose(GraspInBasePose, ToolInObjPose, out ToolInBasePose);
        }


        /// <summary>
        /// Needs ToolInCamPose and ObjInBasePose from CreateCalibrationDataEyeInHand. objInCamePose
        /// is an object or plate pose measured in the current camera image.
        /// </summary>
        public void GetToolInBasePoseEyeInHand(HTuple objInCamePose,
                                               out HTuple ToolInBasePose)
        {
            // The tool in base follows from the object in base, the inverted object-in-camera
            // pose and the tool in camera.
            HOperatorSet.PoseInvert(objInCamePose, out HTuple CamInObjPose);
            HOperatorSet.PoseCompose(ObjInBasePose, CamInObjPose, out HTuple CamInBasePose);
            HOperatorSet.PoseCompose(CamInBasePose, ToolInCamPose, out ToolInBasePose);
        }

        /// <summary>
        /// Applies the 2D affine matrix NPointHomMat2D to the point (x, y).
        /// </summary>
        public void TransPoint2D(double x, double y, out double Qx, out double Qy)
        {
            // Without a matrix both outputs are 0, which the caller cannot tell apart from a point
            // that really maps to the origin.
            if (NPointHomMat2D == null)
            {
                Qx = Qy = 0;
                return;
            }

            HTuple X, Y;
            // The outputs are named Y and X, but the first carries the transformed x, so Qx stays
            // paired with x.
            HOperatorSet.AffineTransPoint2d(NPointHomMat2D, x, y, out Y, out X);
            Qx = Y.D;
            Qy = X.D;
        }

        /// <summary>
        /// 图像位置 到世界位置
        /// </summary>
        /// <param name="row"></param>
        /// <param name="col"></param>
        /// <param name="rowWorld"></param>
        /// <param name="colWorld"></param>
        public void TransPoint2WorldPlane(double row,double col,out double rowWorld, out double colWorld)
        {          
            // Intersects the image point with the plane of CamParamOutter[0] and returns
            // millimetres; world X goes to rowWorld and world Y to colWorld. CamParamInner must be
            // set and at least one plate pose stored.
            HOperatorSet.ImagePointsToWorldPlane(CamParamInner, CamParamOutter[0],
                                                     row,
                                                     col,
                                                     "mm", out HTuple X, out HTuple Y);
            rowWorld = X.D;
            colWorld = Y.D;
        }
        #endregion
        #region 方法实现 

        /// <summary>
        /// Checks the input data of a hand-eye calibration (model type, robot poses,
        /// calibration object poses) and returns warnings if the results of the
        /// calibration will be affected by the setup or the robot movement.
        /// </summary>
        /// <param name="hv_CalibDataID">Calibration data handle.</param>
        /// <param name="hv_RotationTolerance">Expected accuracy of the rotation between two robot poses.</param>
        /// <param name="hv_TranslationTolerance">Expected accuracy of the translation between two robot poses.</param>
        /// <param name="hv_Warnings">Tuple of the respective warning messages.</param>
        public void check_hand_eye_calibration_input_poses(HTuple hv_CalibDataID, HTuple hv_RotationTolerance,
                                             HTuple hv_TranslationTolerance, out HTuple hv_Warnings)
        {
            // Local control variables 

            HTuple hv_MinLargeRotationFraction = new HTuple(), hv_MinLargeAnglesFraction = new HTuple();
            // Works in four stages. First it validates the arguments and the model type. Next it
            // collects, for every observation, the plate pose in the camera and the tool pose in
            // the base as dual quaternions. It then compares the relative motion of plate and tool
            // for every pose pair, and finally judges how many pairs rotate enough and how varied
            // their rotation axes are. Warnings pile up in hv_Warnings; invalid arguments throw
            // HalconException.
            HTuple hv_StdDevFactor = new HTuple(), hv_CalibrationType = new HTuple();
            HTuple hv_Exception = new HTuple(), hv_IsHandEyeScara = new HTuple();
            HTuple hv_IsHandEyeArticulated = new HTuple(), hv_NumCameras = new HTuple();
            HTuple hv_NumCalibObjs = new HTuple(), hv_CameraIndices = new HTuple();
            HTuple hv_PoseIndices = new HTuple(), hv_CalibID = new HTuple();
            HTuple hv_TmpCalibDataCreated = new HTuple(), hv_ObjInCamPose = new HTuple();
            HTuple hv_SerializedItem = new HTuple(), hv_TmpCalibDataID = new HTuple();
            HTuple hv_CalibrationError = new HTuple(), hv_Index = new HTuple();
            HTuple hv_ObjInCamDualQuat = new HTuple(), hv_ToolInBasePose = new HTuple();
            HTuple hv_ToolInBaseDualQuat = new HTuple(), hv_NumPoses = new HTuple();
            HTuple hv_LX = new HTuple(), hv_LY = new HTuple(), hv_LZ = new HTuple();
            HTuple hv_TranslationToleranceSquared = new HTuple(), hv_RotationToleranceSquared = new HTuple();
            HTuple hv_I = new HTuple(), hv_Cam1 = new HTuple(), hv_Cam1Conj = new HTuple();
            HTuple hv_Tool1 = new HTuple(), hv_Tool1Conj = new HTuple(), hv_J = new HTuple();
            HTuple hv_Cam2 = new HTuple(), hv_MovementOfObject = new HTuple();
            HTuple hv_Tool2 = new HTuple(), hv_MovementOfTool = new HTuple();
            HTuple hv_ObjAxisX = new HTuple(), hv_ObjAxisY = new HTuple(), hv_ObjAxisZ = new HTuple();
            HTuple hv_ObjMomentX = new HTuple(), hv_ObjMomentY = new HTuple(), hv_ObjMomentZ = new HTuple();
            HTuple hv_ObjRotationAngle = new HTuple(), hv_ObjTranslation = new HTuple();
            HTuple hv_ToolAxisX = new HTuple(), hv_ToolAxisY = new HTuple(), hv_ToolAxisZ = new HTuple();
            HTuple hv_ToolMomentX = new HTuple(), hv_ToolMomentY = new HTuple(), hv_ToolMomentZ = new HTuple();
            HTuple hv_ToolRotationAngle = new HTuple(), hv_ToolTranslation = new HTuple();
            HTuple hv_MeanRotationAngle = new HTuple(), hv_MeanTranslation = new HTuple();
            HTuple hv_SinTheta2 = new HTuple(), hv_CosTheta2 = new HTuple();
            HTuple hv_SinTheta2Squared = new HTuple(), hv_CosTheta2Squared = new HTuple();
            HTuple hv_AngleDiff = new HTuple(), hv_StdDevQ0 = new HTuple(), hv_ToleranceQ0 = new HTuple();
            HTuple hv_DiffQ0 = new HTuple(), hv_StdDevQ4 = new HTuple(), hv_ToleranceQ4 = new HTuple();
            HTuple hv_DiffQ4 = new HTuple(), hv_Msg = new HTuple(), hv_NumLargeRotations = new HTuple();
            HTuple hv_NumPairs = new HTuple(), hv_LargeRotationFraction = new HTuple();
            HTuple hv_NumPairsOfLargeRotations = new HTuple(), hv_NumPairPairs = new HTuple();
            HTuple hv_Angles = new HTuple(), hv_AngleIdx = new HTuple();
            HTuple hv_LX1 = new HTuple(), hv_LY1 = new HTuple(), hv_LZ1 = new HTuple();
            HTuple hv_LX2 = new HTuple(), hv_LY2 = new HTuple(), hv_LZ2 = new HTuple();
            HTuple hv_ScalarProduct = new HTuple(), hv_NumLargeAngles = new HTuple();
            HTuple hv_LargeAnglesFraction = new HTuple();
            // Vectors indexed by the position of each observation in the pose index list, one dual
            // quaternion per entry, filled by the collection loop.
            HTupleVector hvec_ObjInCamDualQuats = new HTupleVector(1);
            HTupleVector hvec_ToolInBaseDualQuats = new HTupleVector(1);
            // Initialize local and output iconic variables 
            hv_Warnings = new HTuple();
            try
            {
                //Minimum fraction of pose pairs with a large rotation
                hv_MinLargeRotationFraction.Dispose();
                // Compared with the number of large rotations divided by the number of pose pairs.
                // Example: 12 poses give 66 pairs; 6 large rotations give 0.09, which falls short
                // of 0.1.
                hv_MinLargeRotationFraction = 0.1;
                //Minimum fraction of large angles between the rotation axes
                hv_MinLargeAnglesFraction.Dispose();
                // Compared with the number of large axis angles divided by the number of pairs of
                // pose pairs, computed near the end.
                hv_MinLargeAnglesFraction = 0.1;
                //Factor applied to the standard deviations
                hv_StdDevFactor.Dispose();
                // Tolerances are treated as standard deviations and multiplied by this factor.
                // With RotationTolerance 0.05, a movement counts as a large rotation only above
                // 0.15 rad.
                hv_StdDevFactor = 3.0;

                // Each argument must be a single value; the number in the message gives the
                // position of the offending parameter.
                if ((int)(new HTuple((new HTuple(hv_CalibDataID.TupleLength())).TupleNotEqual(1))) != 0)
                {
                    throw new HalconException("Wrong number of values of control parameter: 1");
                }
                if ((int)(new HTuple((new HTuple(hv_RotationTolerance.TupleLength())).TupleNotEqual(1))) != 0)
                {
                    throw new HalconException("Wrong number of values of control parameter: 2");
                }
                if ((int)(new HTuple((new HTuple(hv_TranslationTolerance.TupleLength())).TupleNotEqual(1))) != 0)
                {
                    throw new HalconException("Wrong number of values of control parameter: 3");
                }
                try
                {
                    hv_CalibrationType.Dispose();
                    // Reading the model type also confirms the handle is a calibration data model;
                    // any failure is reported as a wrong first parameter.
                    HOperatorSet.GetCalibData(hv_CalibDataID, "model", "general", "type", out hv_CalibrationType);
                }
                catch (HalconException HDevExpDefaultException1)
                {
                    HDevExpDefaultException1.ToHTuple(out hv_Exception);
                    throw new HalconException("Wrong value of control parameter: 1");
                }
                // Negative tolerances are rejected. Zero is accepted and makes any nonzero
                // difference exceed its tolerance.
                if ((int)(new HTuple(hv_RotationTolerance.TupleLess(0))) != 0)
                {
                    throw new HalconException("Wrong value of control parameter: 2");
                }
                if ((int)(new HTuple(hv_TranslationTolerance.TupleLess(0))) != 0)
                {
                    throw new HalconException("Wrong value of control parameter: 3");
                }

                //check the type of the calibration data model
                hv_IsHandEyeScara.Dispose();
                using (new HDevDisposeHelper())
                {
                    // Both the stationary and the moving camera variants are recognised for SCARA
                    // and for articulated robots. Any other type, such as a plain
                    // calibration_object model, throws below.
                    hv_IsHandEyeScara = new HTuple(hv_CalibrationType.TupleEqual(
                                                     "hand_eye_scara_stationary_cam")).TupleOr(
                                                     new HTuple(hv_CalibrationType.TupleEqual(
                                                     "hand_eye_scara_moving_cam")));
                }
                hv_IsHandEyeArticulated.Dispose();
                using (new HDevDisposeHelper())
                {
                    hv_IsHandEyeArticulated = new HTuple(hv_CalibrationType.TupleEqual("hand_eye_stationary_cam")).TupleOr(
                        new HTuple(hv_CalibrationType.TupleEqual("hand_eye_moving_cam")));
                }

                if ((int)((new HTuple(hv_IsHandEyeScara.TupleNot())).TupleAnd(hv_IsHandEyeArticulated.TupleNot())) != 0)
                {
                    throw new HalconException("check_hand_eye_calibration_input_poses only works for hand-eye calibrations");
                }
                hv_NumCameras.Dispose();
                HOperatorSet.GetCalibData(hv_CalibDataID, "model", "general", "num_cameras",
                    out hv_NumCameras);
                hv_NumCalibObjs.Dispose();
                HOperatorSet.GetCalibData(hv_CalibDataID, "model", "general", "num_calib_objs",
                    out hv_NumCalibObjs);

                hv_CameraIndices.Dispose(); hv_PoseIndices.Dispose();
                // Pose indices of camera 0's observations. Their order sets the order of the dual
                // quaternion vectors and the numbers shown in the warnings.
                HOperatorSet.QueryCalibDataObservIndices(hv_CalibDataID, "camera", 0, out hv_CameraIndices,
                    out hv_PoseIndices);
                hv_CalibID.Dispose();
                // hv_CalibID starts as the caller's model and is swapped for a temporary copy only
                // when calibrated plate poses are missing.
                hv_CalibID = new HTuple(hv_CalibDataID);
                hv_TmpCalibDataCreated.Dispose();
                hv_TmpCalibDataCreated = 0;
                // SCARA models get no temporary copy, so for them the loop below falls back to the
                // stored observation poses whenever calibrated plate poses are missing.
                if ((int)(hv_IsHandEyeArticulated) != 0)
                {
                    try
                    {
                        using (new HDevDisposeHelper())
                        {
                            hv_ObjInCamPose.Dispose();
                            // Probe: if the first plate pose can be read, the model is already
                            // calibrated and is used as it is.
                            HOperatorSet.GetCalibData(hv_CalibDataID, "calib_obj_pose", new HTuple(0).TupleConcat(
                                hv_PoseIndices.TupleSelect(0)), "pose", out hv_ObjInCamPose);
                        }
                    }
                    catch (HalconException HDevExpDefaultException1)
                    {
                        HDevExpDefaultException1.ToHTuple(out hv_Exception);
                        if ((int)((new HTuple(hv_NumCameras.TupleNotEqual(0))).TupleAnd(new HTuple(hv_NumCalibObjs.TupleNotEqual(0)))) != 0)
                        {
                            //Observations present but no calibration object poses:
                            //calibrate a copy of the calibration data model
                            hv_SerializedItem.Dispose();
                            // Serializing and deserializing makes an independent copy, so
                            // CalibrateCameras below adds plate poses without changing the
                            // caller's model. The copy is cleared once the poses are collected.
                            HOperatorSet.SerializeCalibData(hv_CalibDataID, out hv_SerializedItem);
                            hv_TmpCalibDataID.Dispose();
                            HOperatorSet.DeserializeCalibData(hv_SerializedItem, out hv_TmpCalibDataID);
                            HOperatorSet.ClearSerializedItem(hv_SerializedItem);
                            hv_CalibID.Dispose();
                            hv_CalibID = new HTuple(hv_TmpCalibDataID);
                            hv_TmpCalibDataCreated.Dispose();
                            hv_TmpCalibDataCreated = 1;
                            hv_CalibrationError.Dispose();
                            HOperatorSet.CalibrateCameras(hv_TmpCalibDataID, out hv_CalibrationError);
                        }
                    }
                }

                //collect the calibration object poses and robot poses as dual quaternions
                for (hv_Index = 0; (int)hv_Index <= (int)((new HTuple(hv_PoseIndices.TupleLength())) - 1); hv_Index = (int)hv_Index + 1)
                {
                    // For each observation the calibrated plate pose is preferred; when it cannot
                    // be read, the raw pose stored with the observation is used instead.
                    try
                    {
                        using (new HDevDisposeHelper())
                        {
                            hv_ObjInCamPose.Dispose();
                            HOperatorSet.GetCalibData(hv_CalibID, "calib_obj_pose", new HTuple(0).TupleConcat(
                                hv_PoseIndices.TupleSelect(hv_Index)), "pose", out hv_ObjInCamPose);
                        }
                    }
                    catch (HalconException HDevExpDefaultException1)
                    {
                        HDevExpDefaultException1.ToHTuple(out hv_Exception);
                        using (new HDevDisposeHelper())
                        {
                            hv_ObjInCamPose.Dispose();
                            HOperatorSet.GetCalibDataObservPose(hv_CalibID, 0, 0, hv_PoseIndices.TupleSelect(
                                hv_Index), out hv_ObjInCamPose);
                        }
                    }
                    hv_ObjInCamDualQuat.Dispose();
                    // In dual quaternion form, a relative motion is just a conjugate and a
                    // composition, which the pair loop relies on.
                    HOperatorSet.PoseToDualQuat(hv_ObjInCamPose, out hv_ObjInCamDualQuat);
                    using (HDevDisposeHelper dh = new HDevDisposeHelper())
                    {
                        hvec_ObjInCamDualQuats[(int)hv_Index] = dh.Add(new HTupleVector(hv_ObjInCamDualQuat));
                    }

                    using (new HDevDisposeHelper())
                    {
                        hv_ToolInBasePose.Dispose();
                        // The tool pose is fetched by the same pose index, so entry k of both
                        // vectors belongs to the same robot position.
                        HOperatorSet.GetCalibData(hv_CalibID, "tool", hv_PoseIndices.TupleSelect(
                            hv_Index), "tool_in_base_pose", out hv_ToolInBasePose);
                    }
                    hv_ToolInBaseDualQuat.Dispose();
                    HOperatorSet.PoseToDualQuat(hv_ToolInBasePose, out hv_ToolInBaseDualQuat);
                    using (HDevDisposeHelper dh = new HDevDisposeHelper())
                    {
                        hvec_ToolInBaseDualQuats[(int)hv_Index] = dh.Add(new HTupleVector(hv_ToolInBaseDualQuat));
                    }
                }
                hv_NumPoses.Dispose();
                using (new HDevDisposeHelper())
                {
                    hv_NumPoses = new HTuple(hv_PoseIndices.TupleLength());
                }
                // The temporary copy is released as soon as all poses are collected; nothing after
                // this point reads it.
                if ((int)(hv_TmpCalibDataCreated) != 0)
                {
                    HOperatorSet.ClearCalibData(hv_TmpCalibDataID);
                }

                hv_Warnings.Dispose();
                hv_Warnings = new HTuple();
                hv_LX.Dispose();
                hv_LX = new HTuple();
                hv_LY.Dispose();
                hv_LY = new HTuple();
                hv_LZ.Dispose();
                hv_LZ = new HTuple();

                //squared tolerances
                hv_TranslationToleranceSquared.Dispose();
                using (new HDevDisposeHelper())
                {
                    // The squared tolerances enter the standard deviation of the dual scalar part
                    // further down.
                    hv_TranslationToleranceSquared = hv_TranslationTolerance * hv_TranslationTolerance;
                }
                hv_RotationToleranceSquared.Dispose();
                using (new HDevDisposeHelper())
                {
                    hv_RotationToleranceSquared = hv_RotationTolerance * hv_RotationTolerance;
                }

                //check the consistency of all pose pairs
                for (hv_I = 0; hv_I.Continue(hv_NumPoses - 2, 1); hv_I = hv_I.TupleAdd(1))
                {
                    hv_Cam1.Dispose();
                    using (new HDevDisposeHelper())
                    {
                        hv_Cam1 = new HTuple(hvec_ObjInCamDualQuats[(int)hv_I].T);
                    }
                    hv_Cam1Conj.Dispose();
                    HOperatorSet.DualQuatConjugate(hv_Cam1, out hv_Cam1Conj);
                    hv_Tool1.Dispose();
                    using (new HDevDisposeHelper())
                    {
                        hv_Tool1 = new HTuple(hvec_ToolInBaseDualQuats[(int)hv_I].T);
                    }
                    hv_Tool1Conj.Dispose();
                    HOperatorSet.DualQuatConjugate(hv_Tool1, out hv_Tool1Conj);

                    for (hv_J = hv_I + 1; hv_J.Continue(hv_NumPoses - 1, 1); hv_J = hv_J.TupleAdd(1))
                    {
                        //relative movement of the calibration object and of the tool
                        hv_Cam2.Dispose();
                        using (new HDevDisposeHelper())
                        {
                            hv_Cam2 = new HTuple(hvec_ObjInCamDualQuats[(int)hv_J].T);
                        }
                        hv_MovementOfObject.Dispose();
                        HOperatorSet.DualQuatCompose(hv_Cam1Conj, hv_Cam2, out hv_MovementOfObject);
                        hv_Tool2.Dispose();
                        using (new HDevDisposeHelper())
                        {
                            hv_Tool2 = new HTuple(hvec_ToolInBaseDualQuats[(int)hv_J].T);
                        }
                        hv_MovementOfTool.Dispose();
                        HOperatorSet.DualQuatCompose(hv_Tool1Conj, hv_Tool2, out hv_MovementOfTool);

                        //screw parameters of both movements
                        hv_ObjAxisX.Dispose(); hv_ObjAxisY.Dispose(); hv_ObjAxisZ.Dispose();
                        hv_ObjMomentX.Dispose(); hv_ObjMomentY.Dispose(); hv_ObjMomentZ.Dispose();
                        hv_ObjRotationAngle.Dispose(); hv_ObjTranslation.Dispose();
                        // The screw form splits each motion into axis, moment, rotation angle and
                        // translation along the axis. Of these, the checks use the angles, the
                        // translations and the tool axis.
                        HOperatorSet.DualQuatToScrew(hv_MovementOfObject, "moment", out hv_ObjAxisX, out hv_ObjAxisY,
                            out hv_ObjAxisZ, out hv_ObjMomentX, out hv_ObjMomentY, out hv_ObjMomentZ,
                            out hv_ObjRotationAngle, out hv_ObjTranslation);
                        hv_ToolAxisX.Dispose(); hv_ToolAxisY.Dispose(); hv_ToolAxisZ.Dispose();
                        hv_ToolMomentX.Dispose(); hv_ToolMomentY.Dispose(); hv_ToolMomentZ.Dispose();
                        hv_ToolRotationAngle.Dispose(); hv_ToolTranslation.Dispose();
                        HOperatorSet.DualQuatToScrew(hv_MovementOfTool, "moment", out hv_ToolAxisX, out hv_ToolAxisY,
                            out hv_ToolAxisZ, out hv_ToolMomentX, out hv_ToolMomentY, out hv_ToolMomentZ,
                            out hv_ToolRotationAngle, out hv_ToolTranslation);

                        // Angles above π are wrapped by subtracting 2π and then made absolute.
                        // Example: 200° becomes -160° and then 160°.
                        while ((int)(new HTuple(hv_ObjRotationAngle.TupleGreater(new HTuple(180.0).TupleRad()))) != 0)
                        {
                            using (new HDevDisposeHelper())
                            {
                                HTuple
                                  ExpTmpOutVar_0 = hv_ObjRotationAngle - new HTuple(360.0).TupleRad();
                                hv_ObjRotationAngle.Dispose();
                                hv_ObjRotationAngle = ExpTmpOutVar_0;
                            }
                        }
                        while ((int)(new HTuple(hv_ToolRotationAngle.TupleGreater(new HTuple(180.0).TupleRad()))) != 0)
                        {
                            using (new HDevDisposeHelper())
                            {
                                HTuple
                                  ExpTmpOutVar_0 = hv_ToolRotationAngle - new HTuple(360.0).TupleRad();
                                hv_ToolRotationAngle.Dispose();
                                hv_ToolRotationAngle = ExpTmpOutVar_0;
                            }
                        }
                        using (new HDevDisposeHelper())
                        {
                            HTuple
                              ExpTmpOutVar_0 = hv_ObjRotationAngle.TupleFabs();
                            hv_ObjRotationAngle.Dispose();
                            hv_ObjRotationAngle = ExpTmpOutVar_0;
                        }
                        using (new HDevDisposeHelper())
                        {
                            HTuple
                              ExpTmpOutVar_0 = hv_ObjTranslation.TupleFabs();
                            hv_ObjTranslation.Dispose();
                            hv_ObjTranslation = ExpTmpOutVar_0;
                        }
                        using (new HDevDisposeHelper())
                        {
                            HTuple
                              ExpTmpOutVar_0 = hv_ToolRotationAngle.TupleFabs();
                            hv_ToolRotationAngle.Dispose();
                            hv_ToolRotationAngle = ExpTmpOutVar_0;
                        }
                        using (new HDevDisposeHelper())
                        {
                            HTuple
                              ExpTmpOutVar_0 = hv_ToolTranslation.TupleFabs();
                            hv_ToolTranslation.Dispose();
                            hv_ToolTranslation = ExpTmpOutVar_0;
                        }

                        hv_MeanRotationAngle.Dispose();
                        using (new HDevDisposeHelper())
                        {
                            // Averaging the plate and tool values gives the operating point at
                            // which the expected spread is evaluated.
                            hv_MeanRotationAngle = 0.5 * (hv_ObjRotationAngle + hv_ToolRotationAngle);
                        }
                        hv_MeanTranslation.Dispose();
                        using (new HDevDisposeHelper())
                        {
                            hv_MeanTranslation = 0.5 * (hv_ObjTranslation + hv_ToolTranslation);
                        }
                        hv_SinTheta2.Dispose();
                        using (new HDevDisposeHelper())
                        {
                            hv_SinTheta2 = (0.5 * hv_MeanRotationAngle).TupleSin();
                        }
                        hv_CosTheta2.Dispose();
                        using (new HDevDisposeHelper())
                        {
                            hv_CosTheta2 = (0.5 * hv_MeanRotationAngle).TupleCos();
                        }
                        hv_SinTheta2Squared.Dispose();
                        using (new HDevDisposeHelper())
                        {
                            hv_SinTheta2Squared = hv_SinTheta2 * hv_SinTheta2;
                        }
                        hv_CosTheta2Squared.Dispose();
                        using (new HDevDisposeHelper())
                        {
                            hv_CosTheta2Squared = hv_CosTheta2 * hv_CosTheta2;
                        }

                        hv_AngleDiff.Dispose();
                        using (new HDevDisposeHelper())
                        {
                            hv_AngleDiff = (hv_ObjRotationAngle - hv_ToolRotationAngle).TupleFabs();
                        }
                        while ((int)(new HTuple(hv_AngleDiff.TupleGreater(new HTuple(180.0).TupleRad()))) != 0)
                        {
                            using (new HDevDisposeHelper())
                            {
                                HTuple
                                  ExpTmpOutVar_0 = hv_AngleDiff - new HTuple(360.0).TupleRad();
                                hv_AngleDiff.Dispose();
                                hv_AngleDiff = ExpTmpOutVar_0;
                            }
                        }
                        using (new HDevDisposeHelper())
                        {
                            HTuple
                              ExpTmpOutVar_0 = hv_AngleDiff.TupleFabs();
                            hv_AngleDiff.Dispose();
                            hv_AngleDiff = ExpTmpOutVar_0;
                        }

                        //tolerance of the scalar part of the rotation quaternion
                        hv_StdDevQ0.Dispose();
                        using (new HDevDisposeHelper())
                        {
                            // The rotation scalar part is q0 = cos(θ/2), whose spread is about
                            // 0.5·sin(θ/2)·σ. Example: θ = π/2 and RotationTolerance 0.05 give
                            // 0.5·0.707·0.05 ≈ 0.0177, and a tolerance of about 0.053.
                            hv_StdDevQ0 = 0.5 * hv_SinTheta2 * hv_RotationTolerance;
                        }
                        hv_ToleranceQ0.Dispose();
                        using (new HDevDisposeHelper())
                        {
                            hv_ToleranceQ0 = hv_StdDevFactor * hv_StdDevQ0;
                        }
                        hv_DiffQ0.Dispose();
                        using (new HDevDisposeHelper())
                        {
                            // Absolute values are compared because q and -q describe the same
                            // rotation.
                            hv_DiffQ0 = ((hv_MovementOfTool.TupleSelect(0)).TupleFabs() - (hv_MovementOfObject.TupleSelect(0)).TupleFabs()).TupleFabs();
                        }
                        //tolerance of the scalar part of the dual quaternion
                        hv_StdDevQ4.Dispose();
                        using (new HDevDisposeHelper())
                        {
                            // The spread of the dual scalar part combines the translation error,
                            // weighted by sin²(θ/2)/4, and the rotation error, weighted by
                            // d²·cos²(θ/2)/16, where d is the mean translation along the axis.
                            hv_StdDevQ4 = ((0.25 * hv_SinTheta2Squared * hv_TranslationToleranceSquared) +
                                           (0.0625 * hv_MeanTranslation * hv_MeanTranslation * hv_CosTheta2Squared * hv_RotationToleranceSquared)).TupleSqrt();
                        }
                        hv_ToleranceQ4.Dispose();
                        using (new HDevDisposeHelper())
                        {
                            hv_ToleranceQ4 = hv_StdDevFactor * hv_StdDevQ4;
                        }
                        hv_DiffQ4.Dispose();
                        using (new HDevDisposeHelper())
                        {
                            hv_DiffQ4 = ((hv_MovementOfTool.TupleSelect(4)).TupleFabs() - (hv_MovementOfObject.TupleSelect(4)).TupleFabs()).TupleFabs();
                        }

                        //Warnings for inconsistency between robot poses
                        if ((int)((new HTuple(hv_DiffQ0.TupleGreater(hv_ToleranceQ0))).TupleOr(
                            new HTuple(hv_DiffQ4.TupleGreater(hv_ToleranceQ4)))) != 0)
                        {
                            hv_Msg.Dispose();
                            using (new HDevDisposeHelper())
                            {
                                // The warning names the two observation pose indices, each
                                // formatted to a width of two, so the offending robot positions
                                // can be found.
                                hv_Msg = (("Inconsistent pose pair (" + (hv_PoseIndices.TupleSelect(
                                    hv_I)).TupleString("2d")) + ",") + (hv_PoseIndices.TupleSelect(
                                    hv_J)).TupleString("2d") + ")";
                            }
                            using (new HDevDisposeHelper())
                            {
                                HTuple
                                  ExpTmpOutVar_0 = hv_Warnings.TupleConcat(hv_Msg);
                                hv_Warnings.Dispose();
                                hv_Warnings = ExpTmpOutVar_0;
                            }
                        }

                        //remember the rotation axes of movements with a large rotation
                        if ((int)(new HTuple(hv_ToolRotationAngle.TupleGreater(hv_StdDevFactor * hv_RotationTolerance))) != 0)
                        {
                            // Only the tool motion decides whether a pair counts as a large
                            // rotation: its angle must exceed three times RotationTolerance. The
                            // tool's axis is kept for the axis-spread check.
                            using (new HDevDisposeHelper())
                            {
                                HTuple
                                  ExpTmpOutVar_0 = hv_LX.TupleConcat(hv_ToolAxisX);
                                hv_LX.Dispose();
                                hv_LX = ExpTmpOutVar_0;
                            }
                            using (new HDevDisposeHelper())
                            {
                                HTuple
                                  ExpTmpOutVar_0 = hv_LY.TupleConcat(hv_ToolAxisY);
                                hv_LY.Dispose();
                                hv_LY = ExpTmpOutVar_0;
                            }
                            using (new HDevDisposeHelper())
                            {
                                HTuple
                                  ExpTmpOutVar_0 = hv_LZ.TupleConcat(hv_ToolAxisZ);
                                hv_LZ.Dispose();
                                hv_LZ = ExpTmpOutVar_0;
                            }
                        }
                    }
                }

                hv_NumLargeRotations.Dispose();
                using (new HDevDisposeHelper())
                {
                    // Counts the large-rotation pairs; NumPairs is the total number of pose pairs.
                    // Example: 5 poses give 10 pairs.
                    hv_NumLargeRotations = new HTuple(hv_LX.TupleLength());
                }
                hv_NumPairs.Dispose();
                using (new HDevDisposeHelper())
                {
                    hv_NumPairs = (hv_NumPoses * (hv_NumPoses - 1)) / 2;
                }
                // With fewer than two large rotations, no angle between axes can be formed. This
                // warning is then the last one, and the method returns before the later checks.
                if ((int)(new HTuple(hv_NumLargeRotations.TupleLess(2))) != 0)
                {
                    hv_Msg.Dispose();
                    hv_Msg = "There are not enough rotated calibration poses available.";
                    using (new HDevDisposeHelper())
                    {
                        HTuple
                          ExpTmpOutVar_0 = hv_Warnings.TupleConcat(hv_Msg);
                        hv_Warnings.Dispose();
                        hv_Warnings = ExpTmpOutVar_0;
                    }
                    return;
                }
                hv_LargeRotationFraction.Dispose();
                using (new HDevDisposeHelper())
                {
                    hv_LargeRotationFraction = hv_NumLargeRotations.TupleReal() / hv_NumPairs;
                }
                // Example: 12 poses give 66 pairs. Six large rotations pass the minimum count of
                // 4, but their fraction of 0.09 is below 0.1, so this warning is still added.
                if ((int)((new HTuple(hv_NumLargeRotations.TupleLess(4))).TupleOr(
                    new HTuple(hv_LargeRotationFraction.TupleLess(hv_MinLargeRotationFraction)))) != 0)
                {
                    hv_Msg.Dispose();
                    hv_Msg = new HTuple("Only few rotated robot poses available, which might result in a reduced accuracy of the calibration results.");
                    using (new HDevDisposeHelper())
                    {
                        HTuple
                          ExpTmpOutVar_0 = hv_Warnings.TupleConcat(hv_Msg);
                        hv_Warnings.Dispose();
                        hv_Warnings = ExpTmpOutVar_0;
                    }
                }

                //angles between the rotation axes of all pairs of large rotations
                hv_NumPairsOfLargeRotations.Dispose();
                using (new HDevDisposeHelper())
                {
                    // NumPairsOfLargeRotations sizes the angle list. NumPairPairs, the number of
                    // pairs of all pose pairs, is the denominator of the fraction below. Example:
                    // 3 large rotations among 10 pairs give 3 axis angles and a denominator of 45.
                    hv_NumPairsOfLargeRotations = (hv_NumLargeRotations * (hv_NumLargeRotations - 1)) / 2;
                }
                hv_NumPairPairs.Dispose();
                using (new HDevDisposeHelper())
                {
                    hv_NumPairPairs = (hv_NumPairs * (hv_NumPairs - 1)) / 2;
                }
                hv_Angles.Dispose();
                using (new HDevDisposeHelper())
                {
                    hv_Angles = HTuple.TupleGenConst(hv_NumPairsOfLargeRotations, 0);
                }
                hv_AngleIdx.Dispose();
                hv_AngleIdx = 0;
                for (hv_I = 0; hv_I.Continue(hv_NumLargeRotations - 2, 1); hv_I = hv_I.TupleAdd(1))
                {
                    hv_LX1.Dispose();
                    using (new HDevDisposeHelper())
                    {
                        hv_LX1 = hv_LX.TupleSelect(hv_I);
                    }
                    hv_LY1.Dispose();
                    using (new HDevDisposeHelper())
                    {
                        hv_LY1 = hv_LY.TupleSelect(hv_I);
                    }
                    hv_LZ1.Dispose();
                    using (new HDevDisposeHelper())
                    {
                        hv_LZ1 = hv_LZ.TupleSelect(hv_I);
                    }
                    for (hv_J = hv_I + 1; hv_J.Continue(hv_NumLargeRotations - 1, 1); hv_J = hv_J.TupleAdd(1))
                    {
                        hv_LX2.Dispose();
                        using (new HDevDisposeHelper())
                        {
                            hv_LX2 = hv_LX.TupleSelect(hv_J);
                        }
                        hv_LY2.Dispose();
                        using (new HDevDisposeHelper())
                        {
                            hv_LY2 = hv_LY.TupleSelect(hv_J);
                        }
                        hv_LZ2.Dispose();
                        using (new HDevDisposeHelper())
                        {
                            hv_LZ2 = hv_LZ.TupleSelect(hv_J);
                        }
                        hv_ScalarProduct.Dispose();
                        using (new HDevDisposeHelper())
                        {
                            // The dot product of the two unit axes is clamped to [-1, 1] so
                            // rounding cannot push acos outside its domain. Its absolute value
                            // makes opposite axes count as parallel, so angles range from 0 to
                            // π/2. Example: axes (1, 0, 0) and (0, 0, 1) give 0, so the angle is
                            // π/2.
                            hv_ScalarProduct = (((hv_LX1 * hv_LX2) + (hv_LY1 * hv_LY2) + (hv_LZ1 * hv_LZ2)).TupleConcat(1)).TupleMin().TupleConcat(-1).TupleMax();
                        }
                        hv_Angles[hv_AngleIdx] = (hv_ScalarProduct.TupleFabs()).TupleAcos();
                        using (new HDevDisposeHelper())
                        {
                            HTuple
                              ExpTmpOutVar_0 = hv_AngleIdx + 1;
                            hv_AngleIdx.Dispose();
                            hv_AngleIdx = ExpTmpOutVar_0;
                        }
                    }
                }
                hv_NumLargeAngles.Dispose();
                using (new HDevDisposeHelper())
                {
                    // An axis angle counts as large under the same threshold as a large rotation,
                    // three times RotationTolerance.
                    hv_NumLargeAngles = (hv_Angles.TupleGreaterElem(hv_StdDevFactor * hv_RotationTolerance)).TupleSum();
                }
                hv_LargeAnglesFraction.Dispose();
                using (new HDevDisposeHelper())
                {
                    hv_LargeAnglesFraction = hv_NumLargeAngles.TupleReal() / hv_NumPairPairs;
                }

                //check the robot type against the robot movement
                if ((int)(hv_IsHandEyeScara.TupleAnd(new HTuple(hv_NumLargeAngles.TupleGreater(0)))) != 0)
                {
                    // Any tilt between rotation axes disagrees with SCARA motion, whose rotations
                    // share one axis direction.
                    hv_Msg.Dispose();
                    hv_Msg = new HTuple("The robot poses indicate that this might be an articulated robot, although a SCARA robot was selected in the calibration data model.");
                    using (new HDevDisposeHelper())
                    {
                        HTuple
                          ExpTmpOutVar_0 = hv_Warnings.TupleConcat(hv_Msg);
                        hv_Warnings.Dispose();
                        hv_Warnings = ExpTmpOutVar_0;
                    }
                }
                if ((int)(hv_IsHandEyeArticulated) != 0)
                {
                    // For articulated models the three cases are exclusive: no large axis angles,
                    // fewer than three, or a fraction below 0.1. At most one of these warnings is
                    // added.
                    if ((int)(new HTuple(hv_NumLargeAngles.TupleEqual(0))) != 0)
                    {
                        hv_Msg.Dispose();
                        hv_Msg = new HTuple("The robot poses indicate that this might be a SCARA robot (no tilted robot poses available), although an articulated robot was selected in the calibration data model.");
                        using (new HDevDisposeHelper())
                        {
                            HTuple
                              ExpTmpOutVar_0 = hv_Warnings.TupleConcat(hv_Msg);
                            hv_Warnings.Dispose();
                            hv_Warnings = ExpTmpOutVar_0;
                        }
                    }
                    else if ((int)(new HTuple(hv_NumLargeAngles.TupleLess(3))) != 0)
                    {
                        hv_Msg.Dispose();
                        hv_Msg = "Not enough tilted robot poses available for an accurate calibration of an articulated robot.";
                        using (new HDevDisposeHelper())
                        {
                            HTuple
                              ExpTmpOutVar_0 = hv_Warnings.TupleConcat(hv_Msg);
                            hv_Warnings.Dispose();
                            hv_Warnings = ExpTmpOutVar_0;
                        }
                    }
                    else if ((int)(new HTuple(hv_LargeAnglesFraction.TupleLess(hv_MinLargeAnglesFraction))) != 0)
                    {
                        hv_Msg.Dispose();
                        hv_Msg = new HTuple("Only few tilted robot poses available, which might result in a reduced accuracy of the calibration results.");
                        using (new HDevDisposeHelper())
                        {
                            HTuple
                              ExpTmpOutVar_0 = hv_Warnings.TupleConcat(hv_Msg);
                            hv_Warnings.Dispose();
                            hv_Warnings = ExpTmpOutVar_0;
                        }
                    }
                }
            }
            finally
            {
                // The finally block runs on every exit, including the early return after the
                // rotation-count warning and thrown exceptions; hv_Warnings is the output and is
                // not disposed.
                hv_MinLargeRotationFraction.Dispose();
                hv_MinLargeAnglesFraction.Dispose();
                hv_StdDevFactor.Dispose();
                hv_CalibrationType.Dispose();
                hv_Exception.Dispose();
                hv_IsHandEyeScara.Dispose();
                hv_IsHandEyeArticulated.Dispose();
                hv_NumCameras.Dispose();
                hv_NumCalibObjs.Dispose();
                hv_CameraIndices.Dispose();
                hv_PoseIndices.Dispose();
                hv_CalibID.Dispose();
                hv_TmpCalibDataCreated.Dispose();
                hv_ObjInCamPose.Dispose();
                hv_SerializedItem.Dispose();
                hv_TmpCalibDataID.Dispose();
                hv_CalibrationError.Dispose();
                hv_Index.Dispose();
                hv_ObjInCamDualQuat.Dispose();
                hv_ToolInBasePose.Dispose();
                hv_ToolInBaseDualQuat.Dispose();
                hv_NumPoses.Dispose();
                hv_LX.Dispose();
                hv_LY.Dispose();
                hv_LZ.Dispose();
                hv_TranslationToleranceSquared.Dispose();
                hv_RotationToleranceSquared.Dispose();
                hv_I.Dispose();
                hv_Cam1.Dispose();
                hv_Cam1Conj.Dispose();
                hv_Tool1.Dispose();
                hv_Tool1Conj.Dispose();
                hv_J.Dispose();
                hv_Cam2.Dispose();
                hv_MovementOfObject.Dispose();
                hv_Tool2.Dispose();
                hv_MovementOfTool.Dispose();
                hv_ObjAxisX.Dispose();
                hv_ObjAxisY.Dispose();
                hv_ObjAxisZ.Dispose();
                hv_ObjMomentX.Dispose();
                hv_ObjMomentY.Dispose();
                hv_ObjMomentZ.Dispose();
                hv_ObjRotationAngle.Dispose();
                hv_ObjTranslation.Dispose();
                hv_ToolAxisX.Dispose();
                hv_ToolAxisY.Dispose();
                hv_ToolAxisZ.Dispose();
                hv_ToolMomentX.Dispose();
                hv_ToolMomentY.Dispose();
                hv_ToolMomentZ.Dispose();
                hv_ToolRotationAngle.Dispose();
                hv_ToolTranslation.Dispose();
                hv_MeanRotationAngle.Dispose();
                hv_MeanTranslation.Dispose();
                hv_SinTheta2.Dispose();
                hv_CosTheta2.Dispose();
                hv_SinTheta2Squared.Dispose();
                hv_CosTheta2Squared.Dispose();
                hv_AngleDiff.Dispose();
                hv_StdDevQ0.Dispose();
                hv_ToleranceQ0.Dispose();
                hv_DiffQ0.Dispose();
                hv_StdDevQ4.Dispose();
                hv_ToleranceQ4.Dispose();
                hv_DiffQ4.Dispose();
                hv_Msg.Dispose();
                hv_NumLargeRotations.Dispose();
                hv_NumPairs.Dispose();
                hv_LargeRotationFraction.Dispose();
                hv_NumPairsOfLargeRotations.Dispose();
                hv_NumPairPairs.Dispose();
                hv_Angles.Dispose();
                hv_AngleIdx.Dispose();
                hv_LX1.Dispose();
                hv_LY1.Dispose();
                hv_LZ1.Dispose();
                hv_LX2.Dispose();
                hv_LY2.Dispose();
                hv_LZ2.Dispose();
                hv_ScalarProduct.Dispose();
                hv_NumLargeAngles.Dispose();
                hv_LargeAnglesFraction.Dispose();
                hvec_ObjInCamDualQuats.Dispose();
                hvec_ToolInBaseDualQuats.Dispose();
            }
        }



        /// <summary>
        /// Builds a map that resamples a camera image onto the plane of hv_ObjInCamPose, plus the
        /// metres-per-pixel scale and the adjusted plane pose that the map uses. The steps are:
        /// remove the plane's in-plane rotation, measure the finest projected pixel size, project
        /// the image border to find the plane's extent, move the origin to the extent's minimum
        /// corner and generate the map. Callers store the results in Map or EyeHandMap,
        /// MappingScale and ObjInCamPoseMapping.
        /// </summary>
        public void prepare_rectification_map(out HObject ho_Map, HTuple hv_CameraParameters,
                                              HTuple hv_ObjInCamPose, out HTuple hv_Scale, out HTuple hv_ObjInCamPoseMapping)
        {
            // Local iconic variables 

            HObject ho_GridRegion, ho_CircleXLD, ho_CircleWorldXLD;
            HObject ho_Rectangle, ho_Boundary;

            // Local control variables 

            HTuple hv_ObjInCamHomMat3D = new HTuple(), hv_ObjInCamPoseMapping0 = new HTuple();
            HTuple hv_ObjInCamPoseRotated = new HTuple();
            HTuple hv_CamParValue = new HTuple(), hv_Width = new HTuple(), hv_Height = new HTuple();
            HTuple hv_Row = new HTuple(), hv_Column = new HTuple();
            HTuple hv_NRow = new HTuple(), hv_NCol = new HTuple(), hv_Phi = new HTuple();
            HTuple hv_Length1 = new HTuple(), hv_Length2 = new HTuple();
            HTuple hv_StartPhi = new HTuple(), hv_EndPhi = new HTuple(), hv_PointOrder = new HTuple();
            HTuple hv_ClipRegion = new HTuple();
            HTuple hv_BorderRow = new HTuple(), hv_BorderColumn = new HTuple();
            HTuple hv_TranslationRow = new HTuple(), hv_TranslationColumn = new HTuple();
            // Initialize local and output iconic variables 
            HOperatorSet.GenEmptyObj(out ho_Map);
            HOperatorSet.GenEmptyObj(out ho_GridRegion);
            HOperatorSet.GenEmptyObj(out ho_CircleXLD);
            HOperatorSet.GenEmptyObj(out ho_CircleWorldXLD);
            HOperatorSet.GenEmptyObj(out ho_Rectangle);
            HOperatorSet.GenEmptyObj(out ho_Boundary);
            hv_Scale = new HTuple();
            hv_ObjInCamPoseMapping = new HTuple();
            try
            {
                //Rotate the plane pose about its z axis
                hv_ObjInCamHomMat3D.Dispose();
                HOperatorSet.PoseToHomMat3d(hv_ObjInCamPose, out hv_ObjInCamHomMat3D);
                using (new HDevDisposeHelper())
                {
                    hv_ObjInCamPoseMapping0.Dispose();
                    // Element 5 of a pose is its third rotation angle in degrees. Rotating by its
                    // negative about the plane's own z axis (for example -30° for 30°) keeps the
                    // plane but turns its x and y axes. Everything after this step uses the
                    // rotated pose.
                    HOperatorSet.HomMat3dRotateLocal(hv_ObjInCamHomMat3D, (-hv_ObjInCamPose.TupleSelect(
                        5)).TupleRad(), "z", out hv_ObjInCamPoseMapping0);
                }
                hv_ObjInCamPoseRotated.Dispose();
                HOperatorSet.HomMat3dToPose(hv_ObjInCamPoseMapping0, out hv_ObjInCamPoseRotated);

                //Generate a dense grid of image points
                hv_CamParValue.Dispose();
                // Width and height are read by name through get_cam_par_data, so tuples with or
                // without a leading type string both work.
                get_cam_par_data(hv_CameraParameters, "image_width", out hv_CamParValue);
                hv_Width.Dispose();
                using (new HDevDisposeHelper())
                {
                    hv_Width = hv_CamParValue.TupleSelect(0);
                }
                hv_CamParValue.Dispose();
                get_cam_par_data(hv_CameraParameters, "image_height", out hv_CamParValue);
                hv_Height.Dispose();
                using (new HDevDisposeHelper())
                {
                    hv_Height = hv_CamParValue.TupleSelect(0);
                }
                ho_GridRegion.Dispose();
                // Sample points every 20 pixels in both directions across the full image size.
                HOperatorSet.GenGridRegion(out ho_GridRegion, 20, 20, "points", hv_Width, hv_Height);
                hv_Row.Dispose(); hv_Column.Dispose();
                HOperatorSet.GetRegionPoints(ho_GridRegion, out hv_Row, out hv_Column);
                //
                //Project small circles around the points onto the 3D plane
                using (new HDevDisposeHelper())
                {
                    ho_CircleXLD.Dispose();
                    // Each circle has a radius of 1 pixel. On the plane it becomes an ellipse
                    // whose semi-axes show how far one pixel reaches there, in metres.
                    HOperatorSet.GenCircleContourXld(out ho_CircleXLD, hv_Row, hv_Column, HTuple.TupleGenConst(
                        new HTuple(hv_Row.TupleLength()), 1.0), 0, 6.28318, "positive", 0.1);
                }
                ho_CircleWorldXLD.Dispose();
                HOperatorSet.ContourToWorldPlaneXld(ho_CircleXLD, out ho_CircleWorldXLD, hv_CameraParameters,
                    hv_ObjInCamPoseRotated, "m");
                //
                //The scale is the smallest projected radius
                hv_NRow.Dispose(); hv_NCol.Dispose(); hv_Phi.Dispose(); hv_Length1.Dispose();
                hv_Length2.Dispose(); hv_StartPhi.Dispose(); hv_EndPhi.Dispose(); hv_PointOrder.Dispose();
                HOperatorSet.FitEllipseContourXld(ho_CircleWorldXLD, "fitzgibbon", -1, 0, 0, 200, 3, 2,
                    out hv_NRow, out hv_NCol, out hv_Phi, out hv_Length1, out hv_Length2, out hv_StartPhi,
                    out hv_EndPhi, out hv_PointOrder);
                hv_Scale.Dispose();
                using (new HDevDisposeHelper())
                {
                    // The smallest minor semi-axis over all sample points is the finest plane
                    // distance covered by a pixel, so using it as the map's pixel size avoids
                    // losing detail anywhere in the image. Example: a minimum of 0.0001 m makes
                    // one rectified pixel span 0.1 mm.
                    hv_Scale = hv_Length2.TupleMin();
                }
                //
                //Project the image border onto the 3D plane
                hv_ClipRegion.Dispose();
                HOperatorSet.GetSystem("clip_region", out hv_ClipRegion);
                // Clipping is switched off so the rectangle's outer boundary, one pixel outside
                // the image, is kept; the previous setting is restored right after.
                HOperatorSet.SetSystem("clip_region", "false");
                using (new HDevDisposeHelper())
                {
                    ho_Rectangle.Dispose();
                    HOperatorSet.GenRectangle1(out ho_Rectangle, 0, 0, hv_Height - 1, hv_Width - 1);
                }
                ho_Boundary.Dispose();
                HOperatorSet.Boundary(ho_Rectangle, out ho_Boundary, "outer");
                HOperatorSet.SetSystem("clip_region", hv_ClipRegion);
                hv_BorderRow.Dispose(); hv_BorderColumn.Dispose();
                HOperatorSet.GetRegionPoints(ho_Boundary, out hv_BorderRow, out hv_BorderColumn);
                hv_TranslationRow.Dispose(); hv_TranslationColumn.Dispose();
                // Projecting the border points onto the rotated plane gives its visible extent in
                // metres. Despite their names, TranslationRow holds plane x and TranslationColumn
                // holds plane y.
                HOperatorSet.ImagePointsToWorldPlane(hv_CameraParameters, hv_ObjInCamPoseRotated,
                    hv_BorderRow, hv_BorderColumn, "m", out hv_TranslationRow, out hv_TranslationColumn);
                //
                //Modified pose to ensure that all points on the 3D plane have positive coordinates.
                using (new HDevDisposeHelper())
                {
                    hv_ObjInCamPoseMapping.Dispose();
                    // Moves the origin to the smallest x and y, so every visible plane point has
                    // non-negative coordinates and falls inside the map.
                    HOperatorSet.SetOriginPose(hv_ObjInCamPoseRotated, hv_TranslationRow.TupleMin(),
                        hv_TranslationColumn.TupleMin(), 0, out hv_ObjInCamPoseMapping);
                }
                //
                //Generate the map
                using (new HDevDisposeHelper())
                {
                    ho_Map.Dispose();
                    // The map size is the extent divided by the scale, rounded. Example: an x
                    // range of 0.2 m at 0.0001 m per pixel gives 2000 columns, and the y range
                    // sets the rows the same way.
                    HOperatorSet.GenImageToWorldPlaneMap(out ho_Map, hv_CameraParameters, hv_ObjInCamPoseMapping,
                        hv_Width, hv_Height, (((hv_TranslationRow.TupleMax()) - (hv_TranslationRow.TupleMin()))
                        / hv_Scale + 0.5).TupleInt(), (((hv_TranslationColumn.TupleMax()) - (hv_TranslationColumn.TupleMin())) / hv_Scale + 0.5).TupleInt(),
                        hv_Scale, "bilinear");
                }
                ho_GridRegion.Dispose();
                ho_CircleXLD.Dispose();
                ho_CircleWorldXLD.Dispose();
                ho_Rectangle.Dispose();
                ho_Boundary.Dispose();

                hv_ObjInCamHomMat3D.Dispose();
                hv_ObjInCamPoseMapping0.Dispose();
                hv_ObjInCamPoseRotated.Dispose();
                hv_CamParValue.Dispose();
                hv_Width.Dispose();
                hv_Height.Dispose();
                hv_Row.Dispose();
                hv_Column.Dispose();
                hv_NRow.Dispose();
                hv_NCol.Dispose();
                hv_Phi.Dispose();
                hv_Length1.Dispose();
                hv_Length2.Dispose();
                hv_StartPhi.Dispose();
                hv_EndPhi.Dispose();
                hv_PointOrder.Dispose();
                hv_ClipRegion.Dispose();
                hv_BorderRow.Dispose();
                hv_BorderColumn.Dispose();
                hv_TranslationRow.Dispose();
                hv_TranslationColumn.Dispose();

                return;
            }
            catch (HalconException HDevExpDefaultException1)
            {
                ho_GridRegion.Dispose();
                ho_CircleXLD.Dispose();
                ho_CircleWorldXLD.Dispose();
                ho_Rectangle.Dispose();
                ho_Boundary.Dispose();

                hv_ObjInCamHomMat3D.Dispose();
                hv_ObjInCamPoseMapping0.Dispose();
                hv_ObjInCamPoseRotated.Dispose();
                hv_CamParValue.Dispose();
                hv_Width.Dispose();
                hv_Height.Dispose();
                hv_Row.Dispose();
                hv_Column.Dispose();
                hv_NRow.Dispose();
                hv_NCol.Dispose();
                hv_Phi.Dispose();
                hv_Length1.Dispose();
                hv_Length2.Dispose();
                hv_StartPhi.Dispose();
                hv_EndPhi.Dispose();
                hv_PointOrder.Dispose();
                hv_ClipRegion.Dispose();
                hv_BorderRow.Dispose();
                hv_BorderColumn.Dispose();
                hv_TranslationRow.Dispose();
                hv_TranslationColumn.Dispose();

                // Releases the locals and passes the HALCON error on to the caller.
                throw HDevExpDefaultException1;
            }
        }

        /// <summary>
        /// Returns values for one or more parameter names, in the order requested. The names come
        /// from get_cam_par_names, and a name's position in that list is its index in the tuple.
        /// Example: for ["area_scan_division", focus, kappa, sx, sy, cx, cy, 640, 480] the names
        /// start with camera_type, so image_width is at index 7 and yields 640.
        /// </summary>
        public void get_cam_par_data(HTuple hv_CameraParam, HTuple hv_ParamName, out HTuple hv_ParamValue)
        {
            // Local control variables 

            HTuple hv_CameraType = new HTuple(), hv_ParamNames = new HTuple();
            HTuple hv_I = new HTuple(), hv_Name = new HTuple(), hv_Pos = new HTuple();
            // Initialize local and output iconic variables 
            hv_ParamValue = new HTuple();
            try
            {
                //Determine the parameter names
                hv_CameraType.Dispose(); hv_ParamNames.Dispose();
                get_cam_par_names(hv_CameraParam, out hv_CameraType, out hv_ParamNames);
                hv_ParamValue.Dispose();
                hv_ParamValue = new HTuple();
                for (hv_I = 0; (int)hv_I <= (int)((new HTuple(hv_ParamName.TupleLength())) - 1); hv_I = (int)hv_I + 1)
                {
                    hv_Name.Dispose();
                    using (new HDevDisposeHelper())
                    {
                        hv_Name = hv_ParamName.TupleSelect(hv_I);
                    }
                    // camera_type is answered from the detected type, so it works even for old
                    // tuples that carry no type string.
                    if ((int)(new HTuple(hv_Name.TupleEqual("camera_type"))) != 0)
                    {
                        using (new HDevDisposeHelper())
                        {
                            {
                                HTuple
                                  ExpTmpOutVar_0 = hv_ParamValue.TupleConcat(hv_CameraType);
                                hv_ParamValue.Dispose();
                                hv_ParamValue = ExpTmpOutVar_0;
                            }
                        }
                    }
                    else
                    {
                        hv_Pos.Dispose();
                        using (new HDevDisposeHelper())
                        {
                            // TupleFind returns -1 for an absent name, and one unknown name aborts
                            // the whole request.
                            hv_Pos = hv_ParamNames.TupleFind(hv_Name);
                        }
                        if ((int)(new HTuple(hv_Pos.TupleNotEqual(-1))) != 0)
                        {
                            using (new HDevDisposeHelper())
                            {
                                {
                                    HTuple
                                      ExpTmpOutVar_0 = hv_ParamValue.TupleConcat(hv_CameraParam.TupleSelect(
                                        hv_Pos));
                                    hv_ParamValue.Dispose();
                                    hv_ParamValue = ExpTmpOutVar_0;
                                }
                            }
                        }
                        else
                        {
                            throw new HalconException("Unknown camera parameter " + hv_Name);
                        }
                    }
                }

                hv_CameraType.Dispose();
                hv_ParamNames.Dispose();
                hv_I.Dispose();
                hv_Name.Dispose();
                hv_Pos.Dispose();

                return;
            }
            catch (HalconException HDevExpDefaultException1)
            {
                hv_CameraType.Dispose();
                hv_ParamNames.Dispose();
                hv_I.Dispose();
                hv_Name.Dispose();
                hv_Pos.Dispose();

                throw HDevExpDefaultException1;
            }
        }

        /// <summary>
        /// Works out the camera model type and the ordered parameter names of a camera parameter
        /// tuple. It uses the leading type string or, for tuples without one, the tuple's length
        /// and whether the first value is zero.
        /// </summary>
        public void get_cam_par_names(HTuple hv_CameraParam, out HTuple hv_CameraType, out HTuple hv_ParamNames)
        {
            // Local control variables 

            HTuple hv_CameraParDivision = new HTuple(), hv_CameraParPoly = new HTuple();
            HTuple hv_CameraParTelecentricDivision = new HTuple(), hv_CameraParTelecentricPoly = new HTuple();
            HTuple hv_CameraParTiltDivision = new HTuple(), hv_CameraParTiltPoly = new HTuple();
            HTuple hv_CameraParTiltDivisionNoDist = new HTuple(), hv_CameraParTiltPolyNoDist = new HTuple();
            HTuple hv_CameraParBilateralTelecentricTiltDivision = new HTuple();
            HTuple hv_CameraParBilateralTelecentricTiltPoly = new HTuple();
            HTuple hv_CameraParObjectSideTelecentricTiltDivision = new HTuple();
            HTuple hv_CameraParObjectSideTelecentricTiltPoly = new HTuple();
            HTuple hv_CameraParLineScanDivision = new HTuple(), hv_CameraParLineScanPoly = new HTuple();
            HTuple hv_CameraParLineScanTelecentricDivision = new HTuple();
            HTuple hv_CameraParLineScanTelecentricPoly = new HTuple();
            HTuple hv_TypeParamNames = new HTuple(), hv_NumTypeValues = new HTuple();
            // Initialize local and output iconic variables 
            hv_CameraType = new HTuple();
            hv_ParamNames = new HTuple();
            try
            {
                //Parameter names of the camera models
                hv_CameraParDivision.Dispose();
                hv_CameraParDivision = new HTuple();
                // Each table lists the names in tuple order for one layout; layouts shared by
                // several model types are reused further down.
                hv_CameraParDivision[0] = "focus";
                hv_CameraParDivision[1] = "kappa";
                hv_CameraParDivision[2] = "sx";
                hv_CameraParDivision[3] = "sy";
                hv_CameraParDivision[4] = "cx";
                hv_CameraParDivision[5] = "cy";
                hv_CameraParDivision[6] = "image_width";
                hv_CameraParDivision[7] = "image_height";
                hv_CameraParPoly.Dispose();
                hv_CameraParPoly = new HTuple();
                hv_CameraParPoly[0] = "focus";
                hv_CameraParPoly[1] = "k1";
                hv_CameraParPoly[2] = "k2";
                hv_CameraParPoly[3] = "k3";
                hv_CameraParPoly[4] = "p1";
                hv_CameraParPoly[5] = "p2";
                hv_CameraParPoly[6] = "sx";
                hv_CameraParPoly[7] = "sy";
                hv_CameraParPoly[8] = "cx";
                hv_CameraParPoly[9] = "cy";
                hv_CameraParPoly[10] = "image_width";
                hv_CameraParPoly[11] = "image_height";
                hv_CameraParTelecentricDivision.Dispose();
                hv_CameraParTelecentricDivision = new HTuple();
                hv_CameraParTelecentricDivision[0] = "magnification";
                hv_CameraParTelecentricDivision[1] = "kappa";
                hv_CameraParTelecentricDivision[2] = "sx";
                hv_CameraParTelecentricDivision[3] = "sy";
                hv_CameraParTelecentricDivision[4] = "cx";
                hv_CameraParTelecentricDivision[5] = "cy";
                hv_CameraParTelecentricDivision[6] = "image_width";
                hv_CameraParTelecentricDivision[7] = "image_height";
                hv_CameraParTelecentricPoly.Dispose();
                hv_CameraParTelecentricPoly = new HTuple();
                hv_CameraParTelecentricPoly[0] = "magnification";
                hv_CameraParTelecentricPoly[1] = "k1";
                hv_CameraParTelecentricPoly[2] = "k2";
                hv_CameraParTelecentricPoly[3] = "k3";
                hv_CameraParTelecentricPoly[4] = "p1";
                hv_CameraParTelecentricPoly[5] = "p2";
                hv_CameraParTelecentricPoly[6] = "sx";
                hv_CameraParTelecentricPoly[7] = "sy";
                hv_CameraParTelecentricPoly[8] = "cx";
                hv_CameraParTelecentricPoly[9] = "cy";
                hv_CameraParTelecentricPoly[10] = "image_width";
                hv_CameraParTelecentricPoly[11] = "image_height";
                hv_CameraParTiltDivision.Dispose();
                hv_CameraParTiltDivision = new HTuple();
                hv_CameraParTiltDivision[0] = "focus";
                hv_CameraParTiltDivision[1] = "kappa";
                hv_CameraParTiltDivision[2] = "image_plane_dist";
                hv_CameraParTiltDivision[3] = "tilt";
                hv_CameraParTiltDivision[4] = "rot";
                hv_CameraParTiltDivision[5] = "sx";
                hv_CameraParTiltDivision[6] = "sy";
                hv_CameraParTiltDivision[7] = "cx";
                hv_CameraParTiltDivision[8] = "cy";
                hv_CameraParTiltDivision[9] = "image_width";
                hv_CameraParTiltDivision[10] = "image_height";
                hv_CameraParTiltPoly.Dispose();
                hv_CameraParTiltPoly = new HTuple();
                hv_CameraParTiltPoly[0] = "focus";
                hv_CameraParTiltPoly[1] = "k1";
                hv_CameraParTiltPoly[2] = "k2";
                hv_CameraParTiltPoly[3] = "k3";
                hv_CameraParTiltPoly[4] = "p1";
                hv_CameraParTiltPoly[5] = "p2";
                hv_CameraParTiltPoly[6] = "image_plane_dist";
                hv_CameraParTiltPoly[7] = "tilt";
                hv_CameraParTiltPoly[8] = "rot";
                hv_CameraParTiltPoly[9] = "sx";
                hv_CameraParTiltPoly[10] = "sy";
                hv_CameraParTiltPoly[11] = "cx";
                hv_CameraParTiltPoly[12] = "cy";
                hv_CameraParTiltPoly[13] = "image_width";
                hv_CameraParTiltPoly[14] = "image_height";
                hv_CameraParTiltDivisionNoDist.Dispose();
                hv_CameraParTiltDivisionNoDist = new HTuple();
                hv_CameraParTiltDivisionNoDist[0] = "focus";
                hv_CameraParTiltDivisionNoDist[1] = "kappa";
                hv_CameraParTiltDivisionNoDist[2] = "tilt";
                hv_CameraParTiltDivisionNoDist[3] = "rot";
                hv_CameraParTiltDivisionNoDist[4] = "sx";
                hv_CameraParTiltDivisionNoDist[5] = "sy";
                hv_CameraParTiltDivisionNoDist[6] = "cx";
                hv_CameraParTiltDivisionNoDist[7] = "cy";
                hv_CameraParTiltDivisionNoDist[8] = "image_width";
                hv_CameraParTiltDivisionNoDist[9] = "image_height";
                hv_CameraParTiltPolyNoDist.Dispose();
                hv_CameraParTiltPolyNoDist = new HTuple();
                hv_CameraParTiltPolyNoDist[0] = "focus";
                hv_CameraParTiltPolyNoDist[1] = "k1";
                hv_CameraParTiltPolyNoDist[2] = "k2";
                hv_CameraParTiltPolyNoDist[3] = "k3";
                hv_CameraParTiltPolyNoDist[4] = "p1";
                hv_CameraParTiltPolyNoDist[5] = "p2";
                hv_CameraParTiltPolyNoDist[6] = "tilt";
                hv_CameraParTiltPolyNoDist[7] = "rot";
                hv_CameraParTiltPolyNoDist[8] = "sx";
                hv_CameraParTiltPolyNoDist[9] = "sy";
                hv_CameraParTiltPolyNoDist[10] = "cx";
                hv_CameraParTiltPolyNoDist[11] = "cy";
                hv_CameraParTiltPolyNoDist[12] = "image_width";
                hv_CameraParTiltPolyNoDist[13] = "image_height";
                hv_CameraParBilateralTelecentricTiltDivision.Dispose();
                hv_CameraParBilateralTelecentricTiltDivision = new HTuple();
                hv_CameraParBilateralTelecentricTiltDivision[0] = "magnification";
                hv_CameraParBilateralTelecentricTiltDivision[1] = "kappa";
                hv_CameraParBilateralTelecentricTiltDivision[2] = "tilt";
                hv_CameraParBilateralTelecentricTiltDivision[3] = "rot";
                hv_CameraParBilateralTelecentricTiltDivision[4] = "sx";
                hv_CameraParBilateralTelecentricTiltDivision[5] = "sy";
                hv_CameraParBilateralTelecentricTiltDivision[6] = "cx";
                hv_CameraParBilateralTelecentricTiltDivision[7] = "cy";
                hv_CameraParBilateralTelecentricTiltDivision[8] = "image_width";
                hv_CameraParBilateralTelecentricTiltDivision[9] = "image_height";
                hv_CameraParBilateralTelecentricTiltPoly.Dispose();
                hv_CameraParBilateralTelecentricTiltPoly = new HTuple();
                hv_CameraParBilateralTelecentricTiltPoly[0] = "magnification";
                hv_CameraParBilateralTelecentricTiltPoly[1] = "k1";
                hv_CameraParBilateralTelecentricTiltPoly[2] = "k2";
                hv_CameraParBilateralTelecentricTiltPoly[3] = "k3";
                hv_CameraParBilateralTelecentricTiltPoly[4] = "p1";
                hv_CameraParBilateralTelecentricTiltPoly[5] = "p2";
                hv_CameraParBilateralTelecentricTiltPoly[6] = "tilt";
                hv_CameraParBilateralTelecentricTiltPoly[7] = "rot";
                hv_CameraParBilateralTelecentricTiltPoly[8] = "sx";
                hv_CameraParBilateralTelecentricTiltPoly[9] = "sy";
                hv_CameraParBilateralTelecentricTiltPoly[10] = "cx";
                hv_CameraParBilateralTelecentricTiltPoly[11] = "cy";
                hv_CameraParBilateralTelecentricTiltPoly[12] = "image_width";
                hv_CameraParBilateralTelecentricTiltPoly[13] = "image_height";
                hv_CameraParObjectSideTelecentricTiltDivision.Dispose();
                hv_CameraParObjectSideTelecentricTiltDivision = new HTuple();
                hv_CameraParObjectSideTelecentricTiltDivision[0] = "magnification";
                hv_CameraParObjectSideTelecentricTiltDivision[1] = "kappa";
                hv_CameraParObjectSideTelecentricTiltDivision[2] = "image_plane_dist";
                hv_CameraParObjectSideTelecentricTiltDivision[3] = "tilt";
                hv_CameraParObjectSideTelecentricTiltDivision[4] = "rot";
                hv_CameraParObjectSideTelecentricTiltDivision[5] = "sx";
                hv_CameraParObjectSideTelecentricTiltDivision[6] = "sy";
                hv_CameraParObjectSideTelecentricTiltDivision[7] = "cx";
                hv_CameraParObjectSideTelecentricTiltDivision[8] = "cy";
                hv_CameraParObjectSideTelecentricTiltDivision[9] = "image_width";
                hv_CameraParObjectSideTelecentricTiltDivision[10] = "image_height";
                hv_CameraParObjectSideTelecentricTiltPoly.Dispose();
                hv_CameraParObjectSideTelecentricTiltPoly = new HTuple();
                hv_CameraParObjectSideTelecentricTiltPoly[0] = "magnification";
                hv_CameraParObjectSideTelecentricTiltPoly[1] = "k1";
                hv_CameraParObjectSideTelecentricTiltPoly[2] = "k2";
                hv_CameraParObjectSideTelecentricTiltPoly[3] = "k3";
                hv_CameraParObjectSideTelecentricTiltPoly[4] = "p1";
                hv_CameraParObjectSideTelecentricTiltPoly[5] = "p2";
                hv_CameraParObjectSideTelecentricTiltPoly[6] = "image_plane_dist";
                hv_CameraParObjectSideTelecentricTiltPoly[7] = "tilt";
                hv_CameraParObjectSideTelecentricTiltPoly[8] = "rot";
                hv_CameraParObjectSideTelecentricTiltPoly[9] = "sx";
                hv_CameraParObjectSideTelecentricTiltPoly[10] = "sy";
                hv_CameraParObjectSideTelecentricTiltPoly[11] = "cx";
                hv_CameraParObjectSideTelecentricTiltPoly[12] = "cy";
                hv_CameraParObjectSideTelecentricTiltPoly[13] = "image_width";
                hv_CameraParObjectSideTelecentricTiltPoly[14] = "image_height";
                hv_CameraParLineScanDivision.Dispose();
                hv_CameraParLineScanDivision = new HTuple();
                hv_CameraParLineScanDivision[0] = "focus";
                hv_CameraParLineScanDivision[1] = "kappa";
                hv_CameraParLineScanDivision[2] = "sx";
                hv_CameraParLineScanDivision[3] = "sy";
                hv_CameraParLineScanDivision[4] = "cx";
                hv_CameraParLineScanDivision[5] = "cy";
                hv_CameraParLineScanDivision[6] = "image_width";
                hv_CameraParLineScanDivision[7] = "image_height";
                hv_CameraParLineScanDivision[8] = "vx";
                hv_CameraParLineScanDivision[9] = "vy";
                hv_CameraParLineScanDivision[10] = "vz";
                hv_CameraParLineScanPoly.Dispose();
                hv_CameraParLineScanPoly = new HTuple();
                hv_CameraParLineScanPoly[0] = "focus";
                hv_CameraParLineScanPoly[1] = "k1";
                hv_CameraParLineScanPoly[2] = "k2";
                hv_CameraParLineScanPoly[3] = "k3";
                hv_CameraParLineScanPoly[4] = "p1";
                hv_CameraParLineScanPoly[5] = "p2";
                hv_CameraParLineScanPoly[6] = "sx";
                hv_CameraParLineScanPoly[7] = "sy";
                hv_CameraParLineScanPoly[8] = "cx";
                hv_CameraParLineScanPoly[9] = "cy";
                hv_CameraParLineScanPoly[10] = "image_width";
                hv_CameraParLineScanPoly[11] = "image_height";
                hv_CameraParLineScanPoly[12] = "vx";
                hv_CameraParLineScanPoly[13] = "vy";
                hv_CameraParLineScanPoly[14] = "vz";
                hv_CameraParLineScanTelecentricDivision.Dispose();
                hv_CameraParLineScanTelecentricDivision = new HTuple();
                hv_CameraParLineScanTelecentricDivision[0] = "magnification";
                hv_CameraParLineScanTelecentricDivision[1] = "kappa";
                hv_CameraParLineScanTelecentricDivision[2] = "sx";
                hv_CameraParLineScanTelecentricDivision[3] = "sy";
                hv_CameraParLineScanTelecentricDivision[4] = "cx";
                hv_CameraParLineScanTelecentricDivision[5] = "cy";
                hv_CameraParLineScanTelecentricDivision[6] = "image_width";
                hv_CameraParLineScanTelecentricDivision[7] = "image_height";
                hv_CameraParLineScanTelecentricDivision[8] = "vx";
                hv_CameraParLineScanTelecentricDivision[9] = "vy";
                hv_CameraParLineScanTelecentricDivision[10] = "vz";
                hv_CameraParLineScanTelecentricPoly.Dispose();
                hv_CameraParLineScanTelecentricPoly = new HTuple();
                hv_CameraParLineScanTelecentricPoly[0] = "magnification";
                hv_CameraParLineScanTelecentricPoly[1] = "k1";
                hv_CameraParLineScanTelecentricPoly[2] = "k2";
                hv_CameraParLineScanTelecentricPoly[3] = "k3";
                hv_CameraParLineScanTelecentricPoly[4] = "p1";
                hv_CameraParLineScanTelecentricPoly[5] = "p2";
                hv_CameraParLineScanTelecentricPoly[6] = "sx";
                hv_CameraParLineScanTelecentricPoly[7] = "sy";
                hv_CameraParLineScanTelecentricPoly[8] = "cx";
                hv_CameraParLineScanTelecentricPoly[9] = "cy";
                hv_CameraParLineScanTelecentricPoly[10] = "image_width";
                hv_CameraParLineScanTelecentricPoly[11] = "image_height";
                hv_CameraParLineScanTelecentricPoly[12] = "vx";
                hv_CameraParLineScanTelecentricPoly[13] = "vy";
                hv_CameraParLineScanTelecentricPoly[14] = "vz";
                //
                //Determine the camera model from the camera type parameter
                //or from the number of values for compatibility with old data
                if ((int)(hv_CameraParam.TupleSelect(0).TupleIsString().TupleNot()) != 0)
                {
                    //Old processing for compatibility
                    switch (new HTuple(hv_CameraParam.TupleLength()).I)
                    {
                        // Old tuples carry no type string. Their length selects the layout, and a
                        // first value of 0, where the focus would sit, marks a telecentric model.
                        // Example: 8 values starting with 0.016 give area_scan_division; 8 values
                        // starting with 0 give area_scan_telecentric_division.
                        case 8:
                            if ((int)(new HTuple(((hv_CameraParam.TupleSelect(0))).TupleNotEqual(0.0))) != 0)
                            {
                                hv_ParamNames.Dispose();
                                hv_ParamNames = new HTuple(hv_CameraParDivision);
                                hv_CameraType.Dispose();
                                hv_CameraType = "area_scan_division";
                            }
                            else
                            {
                                hv_ParamNames.Dispose();
                                hv_ParamNames = new HTuple(hv_CameraParDivision);
                                hv_CameraType.Dispose();
                                hv_CameraType = "area_scan_telecentric_division";
                            }
                            break;
                        // Ten values use the tilt division layout without image_plane_dist and are
                        // reported as either plain tilt or bilateral telecentric tilt.
                        case 10:
                            if ((int)(new HTuple(((hv_CameraParam.TupleSelect(0))).TupleNotEqual(0.0))) != 0)
                            {
                                hv_ParamNames.Dispose();
                                hv_ParamNames = new HTuple(hv_CameraParTiltDivisionNoDist);
                                hv_CameraType.Dispose();
                                hv_CameraType = "area_scan_tilt_division";
                            }
                            else
                            {
                                hv_ParamNames.Dispose();
                                hv_ParamNames = new HTuple(hv_CameraParTiltDivisionNoDist);
                                hv_CameraType.Dispose();
                                hv_CameraType = "area_scan_tilt_bilateral_telecentric_division";
                            }
                            break;
                        case 12:
                            if ((int)(new HTuple(((hv_CameraParam.TupleSelect(0))).TupleNotEqual(0.0))) != 0)
                            {
                                hv_ParamNames.Dispose();
                                hv_ParamNames = new HTuple(hv_CameraParPoly);
                                hv_CameraType.Dispose();
                                hv_CameraType = "area_scan_polynomial";
                            }
                            else
                            {
                                hv_ParamNames.Dispose();
                                hv_ParamNames = new HTuple(hv_CameraParPoly);
                                hv_CameraType.Dispose();
                                hv_CameraType = "area_scan_telecentric_polynomial";
                            }
                            break;
                        case 14:
                            if ((int)(new HTuple(((hv_CameraParam.TupleSelect(0))).TupleNotEqual(0.0))) != 0)
                            {
                                hv_ParamNames.Dispose();
                                hv_ParamNames = new HTuple(hv_CameraParTiltPolyNoDist);
                                hv_CameraType.Dispose();
                                hv_CameraType = "area_scan_tilt_polynomial";
                            }
                            else
                            {
                                hv_ParamNames.Dispose();
                                hv_ParamNames = new HTuple(hv_CameraParTiltPolyNoDist);
                                hv_CameraType.Dispose();
                                hv_CameraType = "area_scan_tilt_bilateral_telecentric_polynomial";
                            }
                            break;
                        // Eleven values use the line-scan division layout, whose last three
                        // entries are the motion components vx, vy and vz.
                        case 11:
                            if ((int)(new HTuple(((hv_CameraParam.TupleSelect(0))).TupleNotEqual(0.0))) != 0)
                            {
                                hv_ParamNames.Dispose();
                                hv_ParamNames = new HTuple(hv_CameraParLineScanDivision);
                                hv_CameraType.Dispose();
                                hv_CameraType = "line_scan_division";
                            }
                            else
                            {
                                hv_ParamNames.Dispose();
                                hv_ParamNames = new HTuple(hv_CameraParLineScanTelecentricDivision);
                                hv_CameraType.Dispose();
                                hv_CameraType = "line_scan_telecentric_division";
                            }
                            break;
                        default:
                            // Any other length, such as 9 or 13, is rejected for a tuple without a
                            // type string.
                            throw new HalconException("Wrong number of values in CameraParam.");
                    }
                }
                else
                {
                    hv_CameraType.Dispose();
                    using (new HDevDisposeHelper())
                    {
                        hv_CameraType = hv_CameraParam.TupleSelect(0);
                    }
                    //Parameter names and number of values of the given camera type
                    hv_TypeParamNames.Dispose();
                    hv_TypeParamNames = new HTuple();
                    hv_NumTypeValues.Dispose();
                    hv_NumTypeValues = new HTuple();
                    if ((int)(new HTuple(hv_CameraType.TupleEqual("area_scan_division"))) != 0)
                    {
                        hv_TypeParamNames = new HTuple(hv_CameraParDivision);
                        // Each expected count is the number of names plus one for the type string;
                        // area_scan_division has 8 names, so a full tuple has 9 values.
                        hv_NumTypeValues = 9;
                    }
                    else if ((int)(new HTuple(hv_CameraType.TupleEqual("area_scan_polynomial"))) != 0)
                    {
                        hv_TypeParamNames = new HTuple(hv_CameraParPoly);
                        hv_NumTypeValues = 13;
                    }
                    else if ((int)(new HTuple(hv_CameraType.TupleEqual("area_scan_telecentric_division"))) != 0)
                    {
                        hv_TypeParamNames = new HTuple(hv_CameraParTelecentricDivision);
                        hv_NumTypeValues = 9;
                    }
                    else if ((int)(new HTuple(hv_CameraType.TupleEqual("area_scan_telecentric_polynomial"))) != 0)
                    {
                        hv_TypeParamNames = new HTuple(hv_CameraParTelecentricPoly);
                        hv_NumTypeValues = 13;
                    }
                    else if ((int)(new HTuple(hv_CameraType.TupleEqual("area_scan_tilt_division"))) != 0)
                    {
                        hv_TypeParamNames = new HTuple(hv_CameraParTiltDivision);
                        hv_NumTypeValues = 12;
                    }
                    else if ((int)(new HTuple(hv_CameraType.TupleEqual("area_scan_tilt_polynomial"))) != 0)
                    {
                        hv_TypeParamNames = new HTuple(hv_CameraParTiltPoly);
                        hv_NumTypeValues = 16;
                    }
                    else if ((int)(new HTuple(hv_CameraType.TupleEqual("area_scan_tilt_image_side_telecentric_division"))) != 0)
                    {
                        hv_TypeParamNames = new HTuple(hv_CameraParTiltDivisionNoDist);
                        hv_NumTypeValues = 11;
                    }
                    else if ((int)(new HTuple(hv_CameraType.TupleEqual("area_scan_tilt_image_side_telecentric_polynomial"))) != 0)
                    {
                        hv_TypeParamNames = new HTuple(hv_CameraParTiltPolyNoDist);
                        hv_NumTypeValues = 15;
                    }
                    else if ((int)(new HTuple(hv_CameraType.TupleEqual("area_scan_tilt_bilateral_telecentric_division"))) != 0)
                    {
                        hv_TypeParamNames = new HTuple(hv_CameraParBilateralTelecentricTiltDivision);
                        hv_NumTypeValues = 11;
                    }
                    else if ((int)(new HTuple(hv_CameraType.TupleEqual("area_scan_tilt_bilateral_telecentric_polynomial"))) != 0)
                    {
                        hv_TypeParamNames = new HTuple(hv_CameraParBilateralTelecentricTiltPoly);
                        hv_NumTypeValues = 15;
                    }
                    else if ((int)(new HTuple(hv_CameraType.TupleEqual("area_scan_tilt_object_side_telecentric_division"))) != 0)
                    {
                        hv_TypeParamNames = new HTuple(hv_CameraParObjectSideTelecentricTiltDivision);
                        hv_NumTypeValues = 12;
                    }
                    else if ((int)(new HTuple(hv_CameraType.TupleEqual("area_scan_tilt_object_side_telecentric_polynomial"))) != 0)
                    {
                        hv_TypeParamNames = new HTuple(hv_CameraParObjectSideTelecentricTiltPoly);
                        hv_NumTypeValues = 16;
                    }
                    else if ((int)(new HTuple(hv_CameraType.TupleEqual("area_scan_hypercentric_division"))) != 0)
                    {
                        hv_TypeParamNames = new HTuple(hv_CameraParDivision);
                        hv_NumTypeValues = 9;
                    }
                    else if ((int)(new HTuple(hv_CameraType.TupleEqual("area_scan_hypercentric_polynomial"))) != 0)
                    {
                        hv_TypeParamNames = new HTuple(hv_CameraParPoly);
                        hv_NumTypeValues = 13;
                    }
                    else if ((int)((new HTuple(hv_CameraType.TupleEqual("line_scan_division"))).TupleOr(
                        new HTuple(hv_CameraType.TupleEqual("line_scan")))) != 0)
                    {
                        // line_scan is accepted as another spelling of line_scan_division.
                        hv_TypeParamNames = new HTuple(hv_CameraParLineScanDivision);
                        hv_NumTypeValues = 12;
                    }
                    else if ((int)(new HTuple(hv_CameraType.TupleEqual("line_scan_polynomial"))) != 0)
                    {
                        hv_TypeParamNames = new HTuple(hv_CameraParLineScanPoly);
                        hv_NumTypeValues = 16;
                    }
                    else if ((int)(new HTuple(hv_CameraType.TupleEqual("line_scan_telecentric_division"))) != 0)
                    {
                        hv_TypeParamNames = new HTuple(hv_CameraParLineScanTelecentricDivision);
                        hv_NumTypeValues = 12;
                    }
                    else if ((int)(new HTuple(hv_CameraType.TupleEqual("line_scan_telecentric_polynomial"))) != 0)
                    {
                        hv_TypeParamNames = new HTuple(hv_CameraParLineScanTelecentricPoly);
                        hv_NumTypeValues = 16;
                    }

                    // An empty count means the type string matched none of the known types. The
                    // message includes the type only when the tuple holds nothing but that string.
                    if ((int)(new HTuple((new HTuple(hv_NumTypeValues.TupleLength())).TupleEqual(0))) != 0)
                    {
                        if ((int)(new HTuple((new HTuple(hv_CameraParam.TupleLength())).TupleEqual(1))) != 0)
                        {
                            throw new HalconException("Unknown camera type '" + hv_CameraType + "' passed in CameraParam.");
                        }
                        throw new HalconException("Unknown camera type in CameraParam.");
                    }
                    //Only the camera type given: no check of the number of values
                    if ((int)((new HTuple((new HTuple(hv_CameraParam.TupleLength())).TupleNotEqual(1))).TupleAnd(
                        new HTuple((new HTuple(hv_CameraParam.TupleLength())).TupleNotEqual(hv_NumTypeValues)))) != 0)
                    {
                        // A tuple holding only the type string is allowed and skips the length
                        // check; any other length must match exactly. Example: an
                        // area_scan_polynomial tuple needs 13 values.
                        throw new HalconException("Wrong number of values in CameraParam.");
                    }
                    hv_ParamNames.Dispose();
                    using (new HDevDisposeHelper())
                    {
                        // camera_type goes first so that name positions line up with tuple indices
                        // in get_cam_par_data.
                        hv_ParamNames = new HTuple("camera_type").TupleConcat(hv_TypeParamNames);
                    }
                }

                return;
            }
            finally
            {
                hv_CameraParDivision.Dispose();
                hv_CameraParPoly.Dispose();
                hv_CameraParTelecentricDivision.Dispose();
                hv_CameraParTelecentricPoly.Dispose();
                hv_CameraParTiltDivision.Dispose();
                hv_CameraParTiltPoly.Dispose();
                hv_CameraParTiltDivisionNoDist.Dispose();
                hv_CameraParTiltPolyNoDist.Dispose();
                hv_CameraParBilateralTelecentricTiltDivision.Dispose();
                hv_CameraParBilateralTelecentricTiltPoly.Dispose();
                hv_CameraParObjectSideTelecentricTiltDivision.Dispose();
                hv_CameraParObjectSideTelecentricTiltPoly.Dispose();
                hv_CameraParLineScanDivision.Dispose();
                hv_CameraParLineScanPoly.Dispose();
                hv_CameraParLineScanTelecentricDivision.Dispose();
                hv_CameraParLineScanTelecentricPoly.Dispose();
                hv_TypeParamNames.Dispose();
                hv_NumTypeValues.Dispose();
            }
        }
        /// <summary>
        /// Converts an image grasp point and an angle in radians into a base-frame pose. When
        /// hv_RectifyImages is nonzero, the point is in rectified-image pixels and only the scale
        /// and the mapping matrix are read. Otherwise the raw point is intersected with the plane
        /// of hv_MPInCamPose using hv_CameraParam. In both cases the result's rotation is replaced
        /// by a pure z rotation.
        /// </summary>
        void calculate_point_to_approach_scara_stationary(HTuple hv_GraspingPointRow, HTuple hv_GraspingPointColumn,
                                                            HTuple hv_GraspingPointAngle, HTuple hv_RectifyImages,
                                                            HTuple hv_MappingScale, HTuple hv_MPInCamHomMat3DMapping,
                                                            HTuple hv_CameraParam, HTuple hv_MPInCamPose, HTuple hv_CamInBasePose, 
                                                            out HTuple hv_ObjInBasePose)
        {
            // Local control variables 

            HTuple hv_GPInCamX = new HTuple(), hv_GPInCamY = new HTuple();
            HTuple hv_GPInCamZ = new HTuple(), hv_PlaneX = new HTuple();
            HTuple hv_PlaneY = new HTuple();
            HTuple hv_HomMat3D = new HTuple(), hv_GraspingPoseInCam = new HTuple();
            // Initialize local and output iconic variables 
            hv_ObjInBasePose = new HTuple();
            try
            {
                //Compute 3D grasp positions in the stationary camera
                if ((int)(hv_RectifyImages) != 0)
                {
                    hv_PlaneX.Dispose();
                    using (new HDevDisposeHelper())
                    {
                        // The rectified column becomes plane x and the row plane y. Example:
                        // column 500 and row 300 at scale 0.0001 give (0.05, 0.03) m on the
                        // mapping plane, with z = 0.
                        hv_PlaneX = hv_GraspingPointColumn * hv_MappingScale;
                    }
                    hv_PlaneY.Dispose();
                    using (new HDevDisposeHelper())
                    {
                        hv_PlaneY = hv_GraspingPointRow * hv_MappingScale;
                    }
                    hv_GPInCamX.Dispose(); hv_GPInCamY.Dispose(); hv_GPInCamZ.Dispose();
                    // The mapping matrix takes the plane point into camera coordinates.
                    HOperatorSet.AffineTransPoint3d(hv_MPInCamHomMat3DMapping, hv_PlaneX, hv_PlaneY,
                        0, out hv_GPInCamX, out hv_GPInCamY, out hv_GPInCamZ);
                }
                else
                {
                    hv_PlaneX.Dispose();
                    hv_PlaneY.Dispose();
                    // The raw image point is intersected with the plane of hv_MPInCamPose in
                    // metres, and the pose's matrix then moves it into the camera frame.
                    HOperatorSet.ImagePointsToWorldPlane(hv_CameraParam, hv_MPInCamPose, hv_GraspingPointRow,
                        hv_GraspingPointColumn, "m", out hv_PlaneX, out hv_PlaneY);
                    hv_HomMat3D.Dispose();
                    HOperatorSet.PoseToHomMat3d(hv_MPInCamPose, out hv_HomMat3D);
                    hv_GPInCamX.Dispose(); hv_GPInCamY.Dispose(); hv_GPInCamZ.Dispose();
                    HOperatorSet.AffineTransPoint3d(hv_HomMat3D, hv_PlaneX, hv_PlaneY, 0, out hv_GPInCamX,
                        out hv_GPInCamY, out hv_GPInCamZ);
                }
                //
                //Compute object in base pose
                hv_GraspingPoseInCam.Dispose();
                // A pose made of a translation only; composing camera-in-base with it moves the
                // point into the base frame.
                HOperatorSet.CreatePose(hv_GPInCamX, hv_GPInCamY, hv_GPInCamZ, 0, 0, 0, "Rp+T",
                    "gba", "point", out hv_GraspingPoseInCam);
                hv_ObjInBasePose.Dispose();
                HOperatorSet.PoseCompose(hv_CamInBasePose, hv_GraspingPoseInCam, out hv_ObjInBasePose);
                if ((object)hv_ObjInBasePose == null)
                    hv_ObjInBasePose = new HTuple();
                // Elements 3 to 5 are overwritten with 0, 0 and the angle in degrees modulo 360,
                // so only the position is kept from the composition. fmod keeps the sign: -π/2
                // gives -90, and 7.5 rad (about 429.7°) gives about 69.7.
                hv_ObjInBasePose[HTuple.TupleGenSequence(3, 5, 1)] = (new HTuple(0).TupleConcat(0)).TupleConcat(
                    (hv_GraspingPointAngle.TupleDeg()).TupleFmod(360));

                hv_PlaneX.Dispose();
                hv_PlaneY.Dispose();
                hv_GPInCamX.Dispose();
                hv_GPInCamY.Dispose();
                hv_GPInCamZ.Dispose();
                hv_HomMat3D.Dispose();
                hv_GraspingPoseInCam.Dispose();

                return;
            }
            catch (HalconException hv_Exception)
            {
                hv_PlaneX.Dispose();
                hv_PlaneY.Dispose();
                hv_GPInCamX.Dispose();
                hv_GPInCamY.Dispose();
                hv_GPInCamZ.Dispose();
                hv_HomMat3D.Dispose();
                hv_GraspingPoseInCam.Dispose();

                throw hv_Exception;
            }
        }


        /// <summary>
        /// Calibrates a camera from one plate image stored in a dictionary. It writes back the
        /// residual error, the calibrated camera parameters and the pose of the plate's surface
        /// plane. Inputs are read through read_dict_tuple and read_dict_object, and a temporary
        /// calibration model is created and cleared inside.
        /// </summary>
        void calibrate_camera_and_plane_single_image(HTuple hv_CalibObjectData)
        {
            // Local iconic variables 

            HObject ho_ImageCaltab;

            // Local control variables 

            HTuple hv_CalPlateDescr = new HTuple(), hv_CalPlateThickness = new HTuple();
            HTuple hv_CamParamOrig = new HTuple();
            HTuple hv_CalibrationID = new HTuple();
            HTuple hv_CalibrationError = new HTuple(), hv_CalibrationCamParams = new HTuple();
            HTuple hv_CameraPose = new HTuple(), hv_PlaneInCamPose = new HTuple();
            // Initialize local and output iconic variables 
            HOperatorSet.GenEmptyObj(out ho_ImageCaltab);
            try
            {
                ho_ImageCaltab.Dispose();
                read_dict_object(out ho_ImageCaltab, hv_CalibObjectData, "ImageCaltab");
                read_dict_tuple(hv_CalibObjectData, "CalPlateDescr", out hv_CalPlateDescr);
                read_dict_tuple(hv_CalibObjectData, "CalPlateThickness", out hv_CalPlateThickness);
                read_dict_tuple(hv_CalibObjectData, "StartCamParam", out hv_CamParamOrig);
                // The first element of the start parameters is taken as the camera type string;
                // any type containing line_scan is refused.
                if ((int)(((hv_CamParamOrig.TupleSelect(0))).TupleRegexpTest("line_scan")) != 0)
                {
                    throw new HalconException("Line scan cameras are not supported");
                }
                hv_CalibrationID.Dispose();
                HOperatorSet.CreateCalibData("calibration_object", 1, 1, out hv_CalibrationID);
                HOperatorSet.SetCalibDataCamParam(hv_CalibrationID, 0, new HTuple(), hv_CamParamOrig);
                HOperatorSet.SetCalibDataCalibObject(hv_CalibrationID, 0, hv_CalPlateDescr);
                // Locates the plate in the image for camera 0, plate 0 and pose index 0, using
                // default finder settings.
                HOperatorSet.FindCalibObject(ho_ImageCaltab, hv_CalibrationID, 0, 0, 0,
                    new HTuple(), new HTuple());
                // The focus is excluded from optimization and keeps its start value, so the single
                // view estimates only the remaining parameters.
                HOperatorSet.SetCalibData(hv_CalibrationID, "camera", 0, "excluded_settings", 
                    "focus");

                hv_CalibrationError.Dispose();
                HOperatorSet.CalibrateCameras(hv_CalibrationID, out hv_CalibrationError);
                hv_CalibrationCamParams.Dispose();
                HOperatorSet.GetCalibData(hv_CalibrationID, "camera", 0, "params", out hv_CalibrationCamParams);
                hv_CameraPose.Dispose();
                HOperatorSet.GetCalibData(hv_CalibrationID, "calib_obj_pose", new HTuple(0).TupleConcat(
                    0), "pose", out hv_CameraPose);
                //Shift the pose by the thickness of the calibration plate
                hv_PlaneInCamPose.Dispose();
                // Shifts the origin along the plate's z axis by the thickness, moving the
                // reference plane by that amount. The thickness is applied as given, in the pose's
                // length unit.
                HOperatorSet.SetOriginPose(hv_CameraPose, 0, 0, hv_CalPlateThickness, out hv_PlaneInCamPose);
                {
                    HTuple
                      ExpTmpOutVar_0;
                    // Converted to the Rp+T, gba, point representation so the stored pose has a
                    // fixed rotation convention.
                    HOperatorSet.ConvertPoseType(hv_PlaneInCamPose, "Rp+T", "gba", "point", out ExpTmpOutVar_0);
                    hv_PlaneInCamPose.Dispose();
                    hv_PlaneInCamPose = ExpTmpOutVar_0;
                }
                // Results go back into the same dictionary under new keys; the method returns
                // nothing.
                HOperatorSet.SetDictTuple(hv_CalibObjectData, "ErrorCamCalibInPixel", hv_CalibrationError);
                HOperatorSet.SetDictTuple(hv_CalibObjectData, "CamParam", hv_CalibrationCamParams);
                HOperatorSet.SetDictTuple(hv_CalibObjectData, "PlaneInCamPose", hv_PlaneInCamPose);
                HOperatorSet.ClearCalibData(hv_CalibrationID);

                ho_ImageCaltab.Dispose();

                hv_CalPlateDescr.Dispose();
                hv_CalPlateThickness.Dispose();
                hv_CamParamOrig.Dispose();
                hv_CalibrationID.Dispose();
                hv_CalibrationError.Dispose();
                hv_CalibrationCamParams.Dispose();
                hv_CameraPose.Dispose();
                hv_PlaneInCamPose.Dispose();

                return;
            }
            catch (HalconException hv_Exception)
            {
                ho_ImageCaltab.Dispose();

                hv_CalPlateDescr.Dispose();
                hv_CalPlateThickness.Dispose();
                hv_CamParamOrig.Dispose();
                hv_CalibrationID.Dispose();
                hv_CalibrationError.Dispose();
                hv_CalibrationCamParams.Dispose();
                hv_CameraPose.Dispose();
                hv_PlaneInCamPose.Dispose();

                throw hv_Exception;
            }
        }




        /// <summary>
        /// Reads one key from a dictionary. Any lookup failure becomes an error whose message names
        /// the key and the dictionary handle.
        /// </summary>
        void read_dict_tuple(HTuple hv_DictHandle, HTuple hv_Key, out HTuple hv_TupleData)
        {
            // Local control variables 

            HTuple hv_HasKey = new HTuple();

            // Initialize local and output iconic variables 
            hv_TupleData = new HTuple();
            try
            {
                hv_TupleData.Dispose();
                try
                {
                    HOperatorSet.GetDictTuple(hv_DictHandle, hv_Key, out hv_TupleData);
                }
                catch (HalconException HDevExpDefaultException1)
                {
                    HDevExpDefaultException1.ToHTuple(out hv_HasKey);

                    throw new HalconException("The key " + hv_Key + " is missing from the dict " + hv_DictHandle);
                }

                hv_HasKey.Dispose();

                return;
            }
            catch (HalconException hv_Exception)
            {
                hv_HasKey.Dispose();

                throw hv_Exception;
            }
        }

        /// <summary>
        /// Object counterpart of read_dict_tuple: it fetches an iconic object for a key and reports
        /// a missing key the same way.
        /// </summary>
        void read_dict_object(out HObject ho_ObjectData, HTuple hv_DictHandle, HTuple hv_Key)
        {
            // Local iconic variables 

            HOperatorSet.GenEmptyObj(out ho_ObjectData);
            // Local control variables 

            HTuple hv_HasKey = new HTuple();
            try
            {
                ho_ObjectData.Dispose();
                try
                {
                    HOperatorSet.GetDictObject(out ho_ObjectData, hv_DictHandle, hv_Key);
                }
                catch (HalconException HDevExpDefaultException1)
                {
                    HDevExpDefaultException1.ToHTuple(out hv_HasKey);

                    throw new HalconException("The key " + hv_Key + " is missing from the dict " + hv_DictHandle);
                }

                hv_HasKey.Dispose();

                return;
            }
            catch (HalconException hv_Exception)
            {
                hv_HasKey.Dispose();

                throw hv_Exception;
            }
        }

        #endregion
    }
}
