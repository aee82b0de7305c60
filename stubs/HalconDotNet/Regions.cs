// Stand-in for MVTec HALCON's region and XLD operators (HalconDotNet): regions as pixel sets,
// contours as point lists, written from the calls that Brarilia.Halcon makes.
using System;
using System.Collections.Generic;
using System.Linq;

namespace HalconDotNet
{
    public static partial class HOperatorSet
    {
        /// <summary>
        /// Builds HALCON regions as sets of integer pixel keys and XLD contours as row and column
        /// arrays, then combines, outlines and reads them back, wrapping region and contour results
        /// in an HObject.
        /// </summary>
        static IEnumerable<HRegionData> RegionsOf(HObject obj) => obj.All<HRegionData>("region");

        static HObject One(HIconic element) => HObject.Of(new[] { element });

        #region regions
        public static void GenRectangle1(out HObject rectangle, HTuple row1, HTuple column1, HTuple row2, HTuple column2)
        {
            rectangle = One(HRegionData.Rectangle((int)Math.Round(row1.D), (int)Math.Round(column1.D), (int)Math.Round(row2.D), (int)Math.Round(column2.D)));
        }

        /// <summary>The pixels whose centre lies in the rectangle of centre (row, column), angle phi and half lengths.</summary>
        public static void GenRectangle2(out HObject rectangle, HTuple row, HTuple column, HTuple phi, HTuple length1, HTuple length2)
        {
            double r0 = row.D, c0 = column.D, l1 = length1.D, l2 = length2.D;
            double cos = Math.Cos(phi.D), sin = Math.Sin(phi.D);
            int reach = (int)Math.Ceiling(Math.Sqrt(l1 * l1 + l2 * l2)) + 1;
            var region = new HRegionData();
            for (int r = (int)Math.Floor(r0) - reach; r <= (int)Math.Ceiling(r0) + reach; r++)
                for (int c = (int)Math.Floor(c0) - reach; c <= (int)Math.Ceiling(c0) + reach; c++)
                {
                    // Along the angle: column grows with cos, row falls with sin (rows point down).
                    double u = (c - c0) * cos - (r - r0) * sin;
                    double v = (c - c0) * sin + (r - r0) * cos;
                    if (Math.Abs(u) <= l1 + 1e-9 && Math.Abs(v) <= l2 + 1e-9)
                        region.Add(r, c);
                }
            rectangle = One(region);
        }

        public static void GenCircle(out HObject circle, HTuple row, HTuple column, HTuple radius)
        {
            double r0 = row.D, c0 = column.D, rad = radius.D;
            var region = new HRegionData();
            for (int r = (int)Math.Floor(r0 - rad); r <= (int)Math.Ceiling(r0 + rad); r++)
                for (int c = (int)Math.Floor(c0 - rad); c <= (int)Math.Ceiling(c0 + rad); c++)
                    if ((r - r0) * (r - r0) + (c - c0) * (c - c0) <= rad * rad + 1e-9)
                        region.Add(r, c);
            circle = One(region);
        }

        /// <summary>The pixels of the digital line from (row1, column1) to (row2, column2), in order.</summary>
        public static void GenRegionLine(out HObject regionLines, HTuple beginRow, HTuple beginCol, HTuple endRow, HTuple endCol)
        {
            regionLines = One(new HRegionData(LinePixels(beginRow.I, beginCol.I, endRow.I, endCol.I)));
        }

        static IEnumerable<long> LinePixels(int r1, int c1, int r2, int c2)
        {
            int n = Math.Max(Math.Abs(r2 - r1), Math.Abs(c2 - c1));
            for (int i = 0; i <= n; i++)
                yield return HRegionData.Key(n == 0 ? r1 : (int)Math.Round(r1 + (r2 - r1) * (double)i / n), n == 0 ? c1 : (int)Math.Round(c1 + (c2 - c1) * (double)i / n));
        }

        /// <summary>"points": the crossings of every rowSteps-th row with every columnSteps-th column.</summary>
        public static void GenGridRegion(out HObject regionGrid, HTuple rowSteps, HTuple columnSteps, HTuple type, HTuple width, HTuple height)
        {
            // Only "points" grids are built; HALCON's gen_grid_region also takes "lines", which
            // here throws a HalconException.
            if (type.S != "points")
                throw new HalconException("Grid type not supported by the stand-in: " + type.S);
            var region = new HRegionData();
            for (int r = 0; r < height.I; r += rowSteps.I)
                for (int c = 0; c < width.I; c += columnSteps.I)
                    region.Add(r, c);
            regionGrid = One(region);
        }

        public static void Union2(HObject region1, HObject region2, out HObject regionUnion)
        {
            HRegionData second = new HRegionData(RegionsOf(region2).SelectMany(r => r.Pixels));
            regionUnion = HObject.Of(RegionsOf(region1).Select(r => (HIconic)new HRegionData(r.Pixels.Concat(second.Pixels))));
        }

        public static void Difference(HObject region, HObject sub, out HObject regionDifference)
        {
            var remove = new HashSet<long>(RegionsOf(sub).SelectMany(r => r.Pixels));
            regionDifference = HObject.Of(RegionsOf(region).Select(r => (HIconic)new HRegionData(r.Pixels.Where(k => !remove.Contains(k)))));
        }

        /// <summary>The pixels of a region that have a 4-neighbour outside it.</summary>
        internal static HRegionData Border(HRegionData region) =>
            new HRegionData(region.Pixels.Where(k =>
            {
                int r = HRegionData.Row(k), c = HRegionData.Col(k);
                return !region.Contains(r - 1, c) || !region.Contains(r + 1, c) || !region.Contains(r, c - 1) || !region.Contains(r, c + 1);
            }));

        /// <summary>"inner": the region's own border pixels; "outer": the pixels just outside it (4-neighbours).</summary>
        public static void Boundary(HObject region, out HObject regionBorder, HTuple boundaryType)
        {
            regionBorder = HObject.Of(RegionsOf(region).Select(r => (HIconic)(boundaryType.S == "outer" ? Outer(r) : Border(r))));
        }

        static HRegionData Outer(HRegionData region)
        {
            var outer = new HRegionData();
            foreach (long k in region.Pixels)
            {
                int r = HRegionData.Row(k), c = HRegionData.Col(k);
                foreach (var (dr, dc) in new[] { (-1, 0), (1, 0), (0, -1), (0, 1) })
                    if (!region.Contains(r + dr, c + dc))
                        outer.Add(r + dr, c + dc);
            }
            return outer;
        }

        public static void GetRegionPoints(HObject region, out HTuple rows, out HTuple columns)
        {
            long[] keys = RegionsOf(region).First().Sorted.ToArray();
            rows = new HTuple(keys.Select(HRegionData.Row).ToArray());
            columns = new HTuple(keys.Select(HRegionData.Col).ToArray());
        }

        /// <summary>The border pixels of the region, walked from the top-left pixel round the region.</summary>
        public static void GetRegionContour(HObject region, out HTuple rows, out HTuple columns)
        {
            HRegionData data = RegionsOf(region).First();
            var order = ContourOrder(data);
            rows = new HTuple(order.Select(HRegionData.Row).ToArray());
            columns = new HTuple(order.Select(HRegionData.Col).ToArray());
        }

        /// <summary>Border pixels in the order of a walk along 8-neighbours; a thin line is walked from one end to the other.</summary>
        static List<long> ContourOrder(HRegionData region)
        {
            var border = new HashSet<long>(Border(region).Pixels);
            var order = new List<long>();
            if (border.Count == 0)
                return order;
            long current = border.Min();
            int[] dr = { 0, 1, 1, 1, 0, -1, -1, -1 }, dc = { 1, 1, 0, -1, -1, -1, 0, 1 };
            var visited = new HashSet<long>();
            while (true)
            {
                order.Add(current);
                visited.Add(current);
                long next = -1;
                int r = HRegionData.Row(current), c = HRegionData.Col(current);
                for (int i = 0; i < 8 && next < 0; i++)
                {
                    long k = HRegionData.Key(r + dr[i], c + dc[i]);
                    if (border.Contains(k) && !visited.Contains(k))
                        next = k;
                }
                if (next < 0)
                    break;
                current = next;
            }
            order.AddRange(border.Where(k => !visited.Contains(k)).OrderBy(k => k));
            return order;
        }

        public static void GetDomain(HObject image, out HObject domain)
        {
            domain = HObject.Of(ImagesOf(image).Select(i => (HIconic)(i.Domain != null ? i.Domain.Copy() : HRegionData.Rectangle(0, 0, i.Height - 1, i.Width - 1))));
        }
        #endregion

        #region XLD
        static IEnumerable<HXldData> ContoursOf(HObject obj) => obj.All<HXldData>("xld_cont");

        /// <summary>Two strokes of the given size crossing at (row, column), turned by angle.</summary>
        public static void GenCrossContourXld(out HObject cross, HTuple row, HTuple column, HTuple size, HTuple angle)
        {
            double h = size.D / 2, cos = Math.Cos(angle.D), sin = Math.Sin(angle.D), r = row.D, c = column.D;
            cross = HObject.Of(new HIconic[]
            {
                new HXldData(new[] { r + h * sin, r - h * sin }, new[] { c - h * cos, c + h * cos }),
                new HXldData(new[] { r - h * cos, r + h * cos }, new[] { c - h * sin, c + h * sin })
            });
        }

        /// <summary>One circle (arc) for each row, column and radius; a single value serves every circle.</summary>
        public static void GenCircleContourXld(out HObject contCircle, HTuple row, HTuple column, HTuple radius, HTuple startPhi,
            HTuple endPhi, HTuple pointOrder, HTuple resolution)
        {
            int count = Math.Max(row.Length, Math.Max(column.Length, radius.Length));
            contCircle = HObject.Of(Enumerable.Range(0, count).Select(k =>
            {
                double r = row.DoubleAt(row.Length == 1 ? 0 : k), c = column.DoubleAt(column.Length == 1 ? 0 : k);
                double rad = radius.DoubleAt(radius.Length == 1 ? 0 : k);
                double step = Math.Max(resolution.D, 0.01) / Math.Max(rad, 1e-9);
                double from = startPhi.D, to = endPhi.D, sign = pointOrder.S == "negative" ? -1 : 1;
                int n = Math.Max(2, (int)Math.Ceiling(Math.Abs(to - from) / step) + 1);
                var rows = new double[n];
                var cols = new double[n];
                for (int i = 0; i < n; i++)
                {
                    double phi = from + sign * Math.Abs(to - from) * i / (n - 1);
                    rows[i] = r - rad * Math.Sin(phi);
                    cols[i] = c + rad * Math.Cos(phi);
                }
                return (HIconic)new HXldData(rows, cols);
            }));
        }

        public static void GenRectangle2ContourXld(out HObject rectangle, HTuple row, HTuple column, HTuple phi, HTuple length1, HTuple length2)
        {
            double cos = Math.Cos(phi.D), sin = Math.Sin(phi.D), l1 = length1.D, l2 = length2.D;
            double[] u = { l1, -l1, -l1, l1, l1 }, v = { l2, l2, -l2, -l2, l2 };
            rectangle = One(new HXldData(
                u.Select((x, i) => row.D - x * sin + v[i] * cos).ToArray(),
                u.Select((x, i) => column.D + x * cos + v[i] * sin).ToArray()));
        }

        /// <summary>"border": the outline of each region, through the corners of its outer pixels.</summary>
        public static void GenContourRegionXld(HObject regions, out HObject contours, HTuple mode)
        {
            // The mode argument is not read: every contour runs through the pixel centres that
            // ContourOrder yields, closed by repeating the first point, whereas HALCON's "border"
            // contour runs along the pixels' outer edges.
            contours = HObject.Of(RegionsOf(regions).Select(region =>
            {
                var order = ContourOrder(region);
                order.Add(order.FirstOrDefault());
                return (HIconic)new HXldData(order.Select(k => (double)HRegionData.Row(k)).ToArray(), order.Select(k => (double)HRegionData.Col(k)).ToArray());
            }));
        }

        /// <summary>The crossings of the infinite line through the two points with the contour's segments.</summary>
        public static void IntersectionLineContourXld(HObject contour, HTuple lineRow1, HTuple lineColumn1, HTuple lineRow2,
            HTuple lineColumn2, out HTuple row, out HTuple column, out HTuple isOverlapping)
        {
            var rows = new List<double>();
            var cols = new List<double>();
            double ar = lineRow1.D, ac = lineColumn1.D, br = lineRow2.D - ar, bc = lineColumn2.D - ac;
            foreach (var xld in ContoursOf(contour))
                for (int i = 0; i + 1 < xld.Rows.Length; i++)
                {
                    double sr = xld.Rows[i + 1] - xld.Rows[i], sc = xld.Cols[i + 1] - xld.Cols[i];
                    double det = bc * sr - br * sc;
                    if (Math.Abs(det) < 1e-12)
                        continue;
                    double t = ((xld.Rows[i] - ar) * bc - (xld.Cols[i] - ac) * br) / -det;
                    if (t < -1e-9 || t > 1 + 1e-9)
                        continue;
                    double pr = xld.Rows[i] + t * sr, pc = xld.Cols[i] + t * sc;
                    if (rows.Where((r, k) => Math.Abs(r - pr) < 1e-6 && Math.Abs(cols[k] - pc) < 1e-6).Any())
                        continue;
                    rows.Add(pr);
                    cols.Add(pc);
                }
            row = new HTuple(rows.ToArray());
            column = new HTuple(cols.ToArray());
            // IsOverlapping is always 0 and segments parallel to the line are skipped, whereas
            // HALCON sets it to 1 when the line overlaps the contour.
            isOverlapping = new HTuple(0);
        }
        #endregion
    }
}
