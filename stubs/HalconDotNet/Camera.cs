// Stand-in for MVTec HALCON's pose, homogeneous-matrix, dual-quaternion and camera-model
// operators (HalconDotNet), written from the calls that Brarilia.Halcon makes. Poses are
// [tx, ty, tz, rx, ry, rz, type] with R = Rx(rx) * Ry(ry) * Rz(rz) (degrees, "Rp+T", "gba",
// "point": type 0). Only the area_scan_division camera model (HALCON's default) is rebuilt:
// ["area_scan_division", focus, kappa, sx, sy, cx, cy, width, height].
using System;
using System.Collections.Generic;
using System.Linq;

namespace HalconDotNet
{
    public static partial class HOperatorSet
    {
        #region matrices
        /// <summary>A 3D homogeneous matrix: 3 rows of 4, row by row.</summary>
        internal static double[] Mat3(HTuple homMat3D)
        {
            if (homMat3D == null || homMat3D.Length != 12)
                throw new HalconException("Wrong 3D homogeneous matrix: " + homMat3D);
            return homMat3D.ToDArr();
        }

        internal static double[] Mul3(double[] a, double[] b)
        {
            var m = new double[12];
            for (int r = 0; r < 3; r++)
            {
                for (int c = 0; c < 4; c++)
                    m[r * 4 + c] = a[r * 4] * b[c] + a[r * 4 + 1] * b[4 + c] + a[r * 4 + 2] * b[8 + c];
                m[r * 4 + 3] += a[r * 4 + 3];
            }
            return m;
        }

        internal static double[] Invert3(double[] m)
        {
            var inv = new double[12];
            for (int r = 0; r < 3; r++)
                for (int c = 0; c < 3; c++)
                    inv[r * 4 + c] = m[c * 4 + r];
            for (int r = 0; r < 3; r++)
                inv[r * 4 + 3] = -(inv[r * 4] * m[3] + inv[r * 4 + 1] * m[7] + inv[r * 4 + 2] * m[11]);
            return inv;
        }

        static double[] Rotation(string axis, double phi)
        {
            double c = Math.Cos(phi), s = Math.Sin(phi);
            switch (axis)
            {
                case "x": return new[] { 1, 0, 0, 0, 0, c, -s, 0, 0, s, c, 0.0 };
                case "y": return new[] { c, 0, s, 0, 0, 1, 0, 0, -s, 0, c, 0.0 };
                case "z": return new[] { c, -s, 0, 0, s, c, 0, 0, 0, 0, 1, 0.0 };
            }
            throw new HalconException("Wrong axis: " + axis);
        }

        static double[] Translation(double x, double y, double z) => new[] { 1, 0, 0, x, 0, 1, 0, y, 0, 0, 1, z };

        internal static double[] PoseMatrix(HTuple pose)
        {
            if (pose == null || pose.Length != 7)
                throw new HalconException("Wrong pose: " + pose);
            double[] p = pose.ToDArr();
            double a = p[3] * Math.PI / 180, b = p[4] * Math.PI / 180, g = p[5] * Math.PI / 180;
            if ((int)p[6] != 0)
                throw new HalconException("Pose type not supported by the stand-in: " + p[6]);
            double[] rot = Mul3(Mul3(Rotation("x", a), Rotation("y", b)), Rotation("z", g));
            rot[3] = p[0];
            rot[7] = p[1];
            rot[11] = p[2];
            return rot;
        }

        static double Degrees(double rad)
        {
            double deg = rad * 180 / Math.PI;
            deg %= 360;
            if (deg < 0)
                deg += 360;
            return Math.Abs(deg - 360) < 1e-12 ? 0 : deg;
        }

        /// <summary>The pose (type 0) of a rigid 3D homogeneous matrix.</summary>
        internal static HTuple MatrixPose(double[] m)
        {
            double b = Math.Asin(Math.Max(-1, Math.Min(1, m[2])));
            double a, g;
            if (Math.Abs(m[2]) < 1 - 1e-12)
            {
                a = Math.Atan2(-m[6], m[10]);
                g = Math.Atan2(-m[1], m[0]);
            }
            else
            {
                a = Math.Atan2(m[9], m[5]);
                g = 0;
            }
            return new HTuple(new object[] { m[3], m[7], m[11], Degrees(a), Degrees(b), Degrees(g), 0 }, true);
        }

        public static void CreatePose(HTuple transX, HTuple transY, HTuple transZ, HTuple rotX, HTuple rotY, HTuple rotZ,
            HTuple orderOfTransform, HTuple orderOfRotation, HTuple viewOfTransform, out HTuple pose)
        {
            if (orderOfTransform.S != "Rp+T" || viewOfTransform.S != "point" || orderOfRotation.S != "gba")
                throw new HalconException("Pose representation not supported by the stand-in");
            pose = new HTuple(new object[] { transX.D, transY.D, transZ.D, rotX.D, rotY.D, rotZ.D, 0 }, true);
        }

        public static void ConvertPoseType(HTuple poseIn, HTuple orderOfTransform, HTuple orderOfRotation, HTuple viewOfTransform, out HTuple poseOut)
        {
            if (orderOfTransform.S != "Rp+T" || orderOfRotation.S != "gba" || viewOfTransform.S != "point")
                throw new HalconException("Pose representation not supported by the stand-in");
            poseOut = MatrixPose(PoseMatrix(poseIn));
        }

        public static void PoseToHomMat3d(HTuple pose, out HTuple homMat3D) { homMat3D = new HTuple(PoseMatrix(pose)); }
        public static void HomMat3dToPose(HTuple homMat3D, out HTuple pose) { pose = MatrixPose(Mat3(homMat3D)); }
        public static void PoseInvert(HTuple pose, out HTuple poseInvert) { poseInvert = MatrixPose(Invert3(PoseMatrix(pose))); }

        public static void PoseCompose(HTuple poseLeft, HTuple poseRight, out HTuple poseCompose)
        {
            poseCompose = MatrixPose(Mul3(PoseMatrix(poseLeft), PoseMatrix(poseRight)));
        }

        /// <summary>Moves the origin of the pose's frame by (dx, dy, dz), given in that frame.</summary>
        public static void SetOriginPose(HTuple poseIn, HTuple dx, HTuple dy, HTuple dz, out HTuple poseNewOrigin)
        {
            poseNewOrigin = MatrixPose(Mul3(PoseMatrix(poseIn), Translation(dx.D, dy.D, dz.D)));
        }

        public static void HomMat3dIdentity(out HTuple homMat3DIdentity) { homMat3DIdentity = new HTuple(Translation(0, 0, 0)); }

        public static void HomMat3dCompose(HTuple homMat3DLeft, HTuple homMat3DRight, out HTuple homMat3DCompose)
        {
            homMat3DCompose = new HTuple(Mul3(Mat3(homMat3DLeft), Mat3(homMat3DRight)));
        }

        public static void HomMat3dTranslate(HTuple homMat3D, HTuple tx, HTuple ty, HTuple tz, out HTuple homMat3DTranslate)
        {
            homMat3DTranslate = new HTuple(Mul3(Translation(tx.D, ty.D, tz.D), Mat3(homMat3D)));
        }

        /// <summary>Adds a rotation by phi (radians) about the axis through (px, py, pz), in the fixed frame.</summary>
        public static void HomMat3dRotate(HTuple homMat3D, HTuple phi, HTuple axis, HTuple px, HTuple py, HTuple pz, out HTuple homMat3DRotate)
        {
            double[] about = Mul3(Mul3(Translation(px.D, py.D, pz.D), Rotation(axis.S, phi.D)), Translation(-px.D, -py.D, -pz.D));
            homMat3DRotate = new HTuple(Mul3(about, Mat3(homMat3D)));
        }

        /// <summary>Adds a rotation by phi (radians) about an axis of the matrix's own frame.</summary>
        public static void HomMat3dRotateLocal(HTuple homMat3D, HTuple phi, HTuple axis, out HTuple homMat3DRotate)
        {
            homMat3DRotate = new HTuple(Mul3(Mat3(homMat3D), Rotation(axis.S, phi.D)));
        }

        public static void AffineTransPoint3d(HTuple homMat3D, HTuple px, HTuple py, HTuple pz, out HTuple qx, out HTuple qy, out HTuple qz)
        {
            double[] m = Mat3(homMat3D);
            int n = Math.Max(px.Length, Math.Max(py.Length, pz.Length));
            var x = new double[n];
            var y = new double[n];
            var z = new double[n];
            for (int i = 0; i < n; i++)
            {
                double a = px.DoubleAt(px.Length == 1 ? 0 : i), b = py.DoubleAt(py.Length == 1 ? 0 : i), c = pz.DoubleAt(pz.Length == 1 ? 0 : i);
                x[i] = m[0] * a + m[1] * b + m[2] * c + m[3];
                y[i] = m[4] * a + m[5] * b + m[6] * c + m[7];
                z[i] = m[8] * a + m[9] * b + m[10] * c + m[11];
            }
            qx = new HTuple(x);
            qy = new HTuple(y);
            qz = new HTuple(z);
        }

        /// <summary>A 2D homogeneous matrix: [a, b, c, d, e, f] maps (x, y) to (a x + b y + c, d x + e y + f).</summary>
        public static void HomMat2dIdentity(out HTuple homMat2DIdentity) { homMat2DIdentity = new HTuple(1.0, 0.0, 0.0, 0.0, 1.0, 0.0); }

        public static void HomMat2dRotate(HTuple homMat2D, HTuple phi, HTuple px, HTuple py, out HTuple homMat2DRotate)
        {
            double[] h = homMat2D.ToDArr();
            double c = Math.Cos(phi.D), s = Math.Sin(phi.D), x = px.D, y = py.D;
            double[] r = { c, -s, x - c * x + s * y, s, c, y - s * x - c * y };
            homMat2DRotate = new HTuple(new[]
            {
                r[0] * h[0] + r[1] * h[3], r[0] * h[1] + r[1] * h[4], r[0] * h[2] + r[1] * h[5] + r[2],
                r[3] * h[0] + r[4] * h[3], r[3] * h[1] + r[4] * h[4], r[3] * h[2] + r[4] * h[5] + r[5]
            });
        }

        public static void AffineTransPoint2d(HTuple homMat2D, HTuple px, HTuple py, out HTuple qx, out HTuple qy)
        {
            double[] h = homMat2D.ToDArr();
            if (h.Length != 6)
                throw new HalconException("Wrong 2D homogeneous matrix: " + homMat2D);
            int n = Math.Max(px.Length, py.Length);
            var x = new double[n];
            var y = new double[n];
            for (int i = 0; i < n; i++)
            {
                double a = px.DoubleAt(px.Length == 1 ? 0 : i), b = py.DoubleAt(py.Length == 1 ? 0 : i);
                x[i] = h[0] * a + h[1] * b + h[2];
                y[i] = h[3] * a + h[4] * b + h[5];
            }
            qx = new HTuple(x);
            qy = new HTuple(y);
        }
        #endregion

        #region dual quaternions
        static double[] QMul(double[] p, double[] q) => new[]
        {
            p[0] * q[0] - p[1] * q[1] - p[2] * q[2] - p[3] * q[3],
            p[0] * q[1] + p[1] * q[0] + p[2] * q[3] - p[3] * q[2],
            p[0] * q[2] - p[1] * q[3] + p[2] * q[0] + p[3] * q[1],
            p[0] * q[3] + p[1] * q[2] - p[2] * q[1] + p[3] * q[0]
        };

        static double[] QConj(double[] q) => new[] { q[0], -q[1], -q[2], -q[3] };

        /// <summary>A unit dual quaternion [real w, x, y, z, dual w, x, y, z] with a non-negative real w.</summary>
        public static void PoseToDualQuat(HTuple pose, out HTuple dualQuaternion)
        {
            double[] m = PoseMatrix(pose);
            double[] q = new double[4];
            double trace = m[0] + m[5] + m[10];
            if (trace > 0)
            {
                double s = Math.Sqrt(trace + 1) * 2;
                q = new[] { s / 4, (m[9] - m[6]) / s, (m[2] - m[8]) / s, (m[4] - m[1]) / s };
            }
            else if (m[0] > m[5] && m[0] > m[10])
            {
                double s = Math.Sqrt(1 + m[0] - m[5] - m[10]) * 2;
                q = new[] { (m[9] - m[6]) / s, s / 4, (m[1] + m[4]) / s, (m[2] + m[8]) / s };
            }
            else if (m[5] > m[10])
            {
                double s = Math.Sqrt(1 + m[5] - m[0] - m[10]) * 2;
                q = new[] { (m[2] - m[8]) / s, (m[1] + m[4]) / s, s / 4, (m[6] + m[9]) / s };
            }
            else
            {
                double s = Math.Sqrt(1 + m[10] - m[0] - m[5]) * 2;
                q = new[] { (m[4] - m[1]) / s, (m[2] + m[8]) / s, (m[6] + m[9]) / s, s / 4 };
            }
            if (q[0] < 0)
                q = q.Select(v => -v).ToArray();
            double[] d = QMul(new[] { 0, m[3], m[7], m[11] }, q).Select(v => v / 2).ToArray();
            dualQuaternion = new HTuple(q.Concat(d).ToArray());
        }

        static double[] DualQuat(HTuple dq)
        {
            if (dq == null || dq.Length != 8)
                throw new HalconException("Wrong dual quaternion: " + dq);
            return dq.ToDArr();
        }

        public static void DualQuatCompose(HTuple dualQuaternionLeft, HTuple dualQuaternionRight, out HTuple dualQuaternionComposed)
        {
            double[] a = DualQuat(dualQuaternionLeft), b = DualQuat(dualQuaternionRight);
            double[] ar = a.Take(4).ToArray(), ad = a.Skip(4).ToArray(), br = b.Take(4).ToArray(), bd = b.Skip(4).ToArray();
            double[] real = QMul(ar, br);
            double[] dual = QMul(ar, bd).Zip(QMul(ad, br), (x, y) => x + y).ToArray();
            dualQuaternionComposed = new HTuple(real.Concat(dual).ToArray());
        }

        public static void DualQuatConjugate(HTuple dualQuaternion, out HTuple dualQuaternionConjugate)
        {
            double[] a = DualQuat(dualQuaternion);
            dualQuaternionConjugate = new HTuple(QConj(a.Take(4).ToArray()).Concat(QConj(a.Skip(4).ToArray())).ToArray());
        }

        /// <summary>
        /// The screw of a unit dual quaternion: axis direction, moment of the axis ("moment"),
        /// rotation angle (radians) and translation along the axis.
        /// </summary>
        public static void DualQuatToScrew(HTuple dualQuaternion, HTuple screwFormat, out HTuple axisDirectionX, out HTuple axisDirectionY,
            out HTuple axisDirectionZ, out HTuple axisMomentOrPointX, out HTuple axisMomentOrPointY, out HTuple axisMomentOrPointZ,
            out HTuple rotation, out HTuple translation)
        {
            double[] q = DualQuat(dualQuaternion);
            double[] r = q.Take(4).ToArray(), d = q.Skip(4).ToArray();
            double[] t = QMul(d, QConj(r)).Select(v => v * 2).ToArray();
            double angle = 2 * Math.Acos(Math.Max(-1, Math.Min(1, r[0])));
            double s = Math.Sin(angle / 2);
            double[] l, m;
            double shift;
            if (Math.Abs(s) < 1e-12)
            {
                double length = Math.Sqrt(t[1] * t[1] + t[2] * t[2] + t[3] * t[3]);
                l = length < 1e-15 ? new[] { 0, 0, 1.0 } : new[] { t[1] / length, t[2] / length, t[3] / length };
                m = new[] { 0, 0, 0.0 };
                shift = length;
                angle = 0;
            }
            else
            {
                l = new[] { r[1] / s, r[2] / s, r[3] / s };
                shift = -2 * d[0] / s;
                double c = Math.Cos(angle / 2);
                m = new[] { (d[1] - shift / 2 * c * l[0]) / s, (d[2] - shift / 2 * c * l[1]) / s, (d[3] - shift / 2 * c * l[2]) / s };
            }
            axisDirectionX = new HTuple(l[0]);
            axisDirectionY = new HTuple(l[1]);
            axisDirectionZ = new HTuple(l[2]);
            axisMomentOrPointX = new HTuple(m[0]);
            axisMomentOrPointY = new HTuple(m[1]);
            axisMomentOrPointZ = new HTuple(m[2]);
            rotation = new HTuple(angle);
            translation = new HTuple(shift);
        }
        #endregion

        #region camera model
        /// <summary>Only the area_scan_division model (HALCON's default) is rebuilt.</summary>
        internal static void CheckCamPar(HTuple camParam)
        {
            if (camParam == null || camParam.Length != 9 || camParam.Values[0] as string != "area_scan_division")
                throw new HalconException("Camera parameters not supported by the stand-in: " + camParam);
        }

        internal struct Camera
        {
            public double Focus, Kappa, Sx, Sy, Cx, Cy;
            public int Width, Height;

            public Camera(HTuple camParam)
            {
                CheckCamPar(camParam);
                Focus = camParam.DoubleAt(1);
                Kappa = camParam.DoubleAt(2);
                Sx = camParam.DoubleAt(3);
                Sy = camParam.DoubleAt(4);
                Cx = camParam.DoubleAt(5);
                Cy = camParam.DoubleAt(6);
                Width = camParam.IntAt(7);
                Height = camParam.IntAt(8);
                if (Focus <= 0 || Sx <= 0 || Sy <= 0)
                    throw new HalconException("Wrong camera parameters: " + camParam);
            }

            public HTuple ToTuple() => new HTuple(new object[] { "area_scan_division", Focus, Kappa, Sx, Sy, Cx, Cy, Width, Height }, true);

            /// <summary>Image row and column of a point in camera coordinates.</summary>
            public void Project(double x, double y, double z, out double row, out double col)
            {
                double u = Focus * x / z, v = Focus * y / z;
                double r2 = u * u + v * v;
                double k = 4 * Kappa * r2 < 1 ? 2 / (1 + Math.Sqrt(1 - 4 * Kappa * r2)) : double.NaN;
                col = u * k / Sx + Cx;
                row = v * k / Sy + Cy;
            }

            /// <summary>Direction (x, y, 1) of the ray through an image point, in camera coordinates.</summary>
            public void Ray(double row, double col, out double x, out double y)
            {
                double u = (col - Cx) * Sx, v = (row - Cy) * Sy;
                double k = 1 / (1 + Kappa * (u * u + v * v));
                x = u * k / Focus;
                y = v * k / Focus;
            }
        }

        /// <summary>Factor from metres to the unit ("m", "mm", or a number: metres per unit).</summary>
        static double UnitFactor(HTuple scale)
        {
            if (scale.Length == 1 && scale.IsNumber(0))
                return 1 / scale.D;
            switch (scale.S)
            {
                case "m": return 1;
                case "mm": return 1000;
            }
            throw new HalconException("Wrong scale: " + scale);
        }

        /// <summary>Crossing of the ray through an image point with the plane z = 0 of the pose's frame.</summary>
        static void ToPlane(Camera camera, double[] planeToCam, double[] camToPlane, double row, double col, out double x, out double y)
        {
            camera.Ray(row, col, out double rx, out double ry);
            double ox = camToPlane[3], oy = camToPlane[7], oz = camToPlane[11];
            double dx = camToPlane[0] * rx + camToPlane[1] * ry + camToPlane[2];
            double dy = camToPlane[4] * rx + camToPlane[5] * ry + camToPlane[6];
            double dz = camToPlane[8] * rx + camToPlane[9] * ry + camToPlane[10];
            if (Math.Abs(dz) < 1e-15)
                throw new HalconException("Ray parallel to the world plane");
            double lambda = -oz / dz;
            x = ox + lambda * dx;
            y = oy + lambda * dy;
        }

        public static void Project3dPoint(HTuple x, HTuple y, HTuple z, HTuple cameraParam, out HTuple row, out HTuple column)
        {
            var camera = new Camera(cameraParam);
            var rows = new double[x.Length];
            var cols = new double[x.Length];
            for (int i = 0; i < x.Length; i++)
                camera.Project(x.DoubleAt(i), y.DoubleAt(i), z.DoubleAt(i), out rows[i], out cols[i]);
            row = new HTuple(rows);
            column = new HTuple(cols);
        }

        public static void ImagePointsToWorldPlane(HTuple cameraParam, HTuple worldPose, HTuple rows, HTuple cols, HTuple scale, out HTuple x, out HTuple y)
        {
            var camera = new Camera(cameraParam);
            double[] planeToCam = PoseMatrix(worldPose), camToPlane = Invert3(planeToCam);
            double factor = UnitFactor(scale);
            int n = Math.Max(rows.Length, cols.Length);
            var xs = new double[n];
            var ys = new double[n];
            for (int i = 0; i < n; i++)
            {
                ToPlane(camera, planeToCam, camToPlane, rows.DoubleAt(rows.Length == 1 ? 0 : i), cols.DoubleAt(cols.Length == 1 ? 0 : i), out xs[i], out ys[i]);
                xs[i] *= factor;
                ys[i] *= factor;
            }
            x = new HTuple(xs);
            y = new HTuple(ys);
        }

        /// <summary>Each contour point (row, column) becomes the plane point (x, y), kept as (row = x, column = y).</summary>
        public static void ContourToWorldPlaneXld(HObject contours, out HObject contoursTrans, HTuple cameraParam, HTuple worldPose, HTuple scale)
        {
            var camera = new Camera(cameraParam);
            double[] planeToCam = PoseMatrix(worldPose), camToPlane = Invert3(planeToCam);
            double factor = UnitFactor(scale);
            contoursTrans = HObject.Of(ContoursOf(contours).Select(c =>
            {
                var xs = new double[c.Rows.Length];
                var ys = new double[c.Rows.Length];
                for (int i = 0; i < xs.Length; i++)
                {
                    ToPlane(camera, planeToCam, camToPlane, c.Rows[i], c.Cols[i], out xs[i], out ys[i]);
                    xs[i] *= factor;
                    ys[i] *= factor;
                }
                return (HIconic)new HXldData(xs, ys);
            }));
        }

        /// <summary>
        /// A least-squares ellipse through each contour (conic fit about the centroid): centre,
        /// angle of the major axis and the two half axes; a closed ellipse is reported.
        /// </summary>
        public static void FitEllipseContourXld(HObject contours, HTuple algorithm, HTuple maxNumPoints, HTuple maxClosureDist,
            HTuple clippingEndPoints, HTuple iterations, HTuple clippingFactor, HTuple classifier, out HTuple row, out HTuple column,
            out HTuple phi, out HTuple radius1, out HTuple radius2, out HTuple startPhi, out HTuple endPhi, out HTuple pointOrder)
        {
            var results = ContoursOf(contours).Select(FitEllipse).ToList();
            row = new HTuple(results.Select(e => e[0]).ToArray());
            column = new HTuple(results.Select(e => e[1]).ToArray());
            phi = new HTuple(results.Select(e => e[2]).ToArray());
            radius1 = new HTuple(results.Select(e => e[3]).ToArray());
            radius2 = new HTuple(results.Select(e => e[4]).ToArray());
            startPhi = new HTuple(results.Select(e => 0.0).ToArray());
            endPhi = new HTuple(results.Select(e => 2 * Math.PI).ToArray());
            pointOrder = new HTuple(results.Select(e => "positive").ToArray());
        }

        static double[] FitEllipse(HXldData c)
        {
            int n = c.Rows.Length;
            if (n < 5)
                throw new HalconException("Too few points to fit an ellipse");
            double mr = c.Rows.Average(), mc = c.Cols.Average();
            double scale = Math.Sqrt(c.Rows.Select((r, i) => (r - mr) * (r - mr) + (c.Cols[i] - mc) * (c.Cols[i] - mc)).Average());
            if (scale == 0)
                throw new HalconException("Degenerate contour");
            // A x^2 + B x y + C y^2 + D x + E y = 1 on normalised coordinates (x: row, y: column).
            var ata = new double[5, 5];
            var atb = new double[5];
            for (int i = 0; i < n; i++)
            {
                double x = (c.Rows[i] - mr) / scale, y = (c.Cols[i] - mc) / scale;
                double[] v = { x * x, x * y, y * y, x, y };
                for (int p = 0; p < 5; p++)
                {
                    atb[p] += v[p];
                    for (int q = 0; q < 5; q++)
                        ata[p, q] += v[p] * v[q];
                }
            }
            double[] s = Solve(ata, atb);
            double A = s[0], B = s[1], C = s[2], D = s[3], E = s[4];
            double det = 4 * A * C - B * B;
            double x0 = (B * E - 2 * C * D) / det, y0 = (B * D - 2 * A * E) / det;
            // Moved to the centre the conic reads A u^2 + B u v + C v^2 = f.
            double f = 1 - (A * x0 * x0 + B * x0 * y0 + C * y0 * y0 + D * x0 + E * y0);
            // Eigenvalues of [[A, B/2], [B/2, C]] give the half axes.
            double mean = (A + C) / 2, diff = Math.Sqrt((A - C) * (A - C) / 4 + B * B / 4);
            double l1 = mean - diff, l2 = mean + diff;
            double major = Math.Sqrt(f / l1) * scale, minor = Math.Sqrt(f / l2) * scale;
            // Direction of the major axis (eigenvector of l1) in (row, column); the angle counts from the column axis, rows pointing down.
            double er = B / 2, ec = l1 - A;
            if (Math.Abs(er) < 1e-15 && Math.Abs(ec) < 1e-15)
            {
                er = l1 - C;
                ec = B / 2;
            }
            double angle = Math.Atan2(-er, ec);
            if (angle > Math.PI / 2) angle -= Math.PI;
            if (angle <= -Math.PI / 2) angle += Math.PI;
            return new[] { mr + x0 * scale, mc + y0 * scale, angle, major, minor };
        }

        /// <summary>Gaussian elimination with partial pivoting.</summary>
        static double[] Solve(double[,] a, double[] b)
        {
            int n = b.Length;
            var m = (double[,])a.Clone();
            var x = (double[])b.Clone();
            for (int col = 0; col < n; col++)
            {
                int pivot = Enumerable.Range(col, n - col).OrderByDescending(r => Math.Abs(m[r, col])).First();
                if (Math.Abs(m[pivot, col]) < 1e-300)
                    throw new HalconException("Singular equation system");
                for (int k = 0; k < n; k++)
                {
                    double t = m[col, k]; m[col, k] = m[pivot, k]; m[pivot, k] = t;
                }
                double tb = x[col]; x[col] = x[pivot]; x[pivot] = tb;
                for (int r = col + 1; r < n; r++)
                {
                    double factor = m[r, col] / m[col, col];
                    for (int k = col; k < n; k++)
                        m[r, k] -= factor * m[col, k];
                    x[r] -= factor * x[col];
                }
            }
            for (int r = n - 1; r >= 0; r--)
            {
                for (int k = r + 1; k < n; k++)
                    x[r] -= m[r, k] * x[k];
                x[r] /= m[r, r];
            }
            return x;
        }

        /// <summary>
        /// The stand-in's map: a two-channel real image of the mapped size holding, for each mapped
        /// pixel, the source row and column. Mapped pixel (r, c) is the plane point
        /// (x = c * scale, y = r * scale) of the world pose.
        /// </summary>
        public static void GenImageToWorldPlaneMap(out HObject map, HTuple cameraParam, HTuple worldPose, HTuple widthIn, HTuple heightIn,
            HTuple widthMapped, HTuple heightMapped, HTuple scale, HTuple mapType)
        {
            var camera = new Camera(cameraParam);
            double[] planeToCam = PoseMatrix(worldPose);
            double s = 1 / UnitFactor(scale);
            var data = new HImageData("real", widthMapped.I, heightMapped.I, 2);
            for (int r = 0; r < data.Height; r++)
                for (int c = 0; c < data.Width; c++)
                {
                    double x = c * s, y = r * s;
                    double cx = planeToCam[0] * x + planeToCam[1] * y + planeToCam[3];
                    double cy = planeToCam[4] * x + planeToCam[5] * y + planeToCam[7];
                    double cz = planeToCam[8] * x + planeToCam[9] * y + planeToCam[11];
                    camera.Project(cx, cy, cz, out double row, out double col);
                    data.Set(0, r * data.Width + c, row);
                    data.Set(1, r * data.Width + c, col);
                }
            map = HObject.Of(new[] { data });
        }

        /// <summary>Bilinear value of a channel at a sub-pixel position; outside the image 0.</summary>
        static double Sample(HImageData image, int channel, double row, double col)
        {
            if (double.IsNaN(row) || double.IsNaN(col) || row < 0 || col < 0 || row > image.Height - 1 || col > image.Width - 1)
                return 0;
            int r0 = (int)Math.Floor(row), c0 = (int)Math.Floor(col);
            int r1 = Math.Min(r0 + 1, image.Height - 1), c1 = Math.Min(c0 + 1, image.Width - 1);
            double fr = row - r0, fc = col - c0;
            double top = image.Get(channel, r0 * image.Width + c0) * (1 - fc) + image.Get(channel, r0 * image.Width + c1) * fc;
            double bottom = image.Get(channel, r1 * image.Width + c0) * (1 - fc) + image.Get(channel, r1 * image.Width + c1) * fc;
            return top * (1 - fr) + bottom * fr;
        }

        public static void MapImage(HObject image, HObject map, out HObject imageMapped)
        {
            HImageData m = ImagesOf(map).First();
            if (m.Channels.Length != 2 || m.PixelType != "real")
                throw new HalconException("Wrong map");
            imageMapped = HObject.Of(ImagesOf(image).Select(src =>
            {
                var dst = new HImageData(src.PixelType, m.Width, m.Height, src.Channels.Length);
                for (int i = 0; i < m.Width * m.Height; i++)
                    for (int ch = 0; ch < src.Channels.Length; ch++)
                        dst.Set(ch, i, Sample(src, ch, m.Get(0, i), m.Get(1, i)));
                return (HIconic)dst;
            }));
        }

        /// <summary>The camera with the new kappa; focus, cell size, centre and image size stay.</summary>
        public static void ChangeRadialDistortionCamPar(HTuple mode, HTuple camParamIn, HTuple distortionCoeffs, out HTuple camParamOut)
        {
            var camera = new Camera(camParamIn);
            camera.Kappa = distortionCoeffs.D;
            camParamOut = camera.ToTuple();
        }

        /// <summary>Each pixel of the output camera's image takes the input image's value along the same ray.</summary>
        public static void ChangeRadialDistortionImage(HObject image, HObject region, out HObject imageRectified, HTuple camParamIn, HTuple camParamOut)
        {
            var cameraIn = new Camera(camParamIn);
            var cameraOut = new Camera(camParamOut);
            imageRectified = HObject.Of(ImagesOf(image).Select(src =>
            {
                var dst = new HImageData(src.PixelType, cameraOut.Width, cameraOut.Height, src.Channels.Length);
                for (int r = 0; r < dst.Height; r++)
                    for (int c = 0; c < dst.Width; c++)
                    {
                        cameraOut.Ray(r, c, out double x, out double y);
                        cameraIn.Project(x, y, 1, out double row, out double col);
                        for (int ch = 0; ch < src.Channels.Length; ch++)
                            dst.Set(ch, r * dst.Width + c, Sample(src, ch, row, col));
                    }
                return (HIconic)dst;
            }));
        }
        #endregion
    }
}
