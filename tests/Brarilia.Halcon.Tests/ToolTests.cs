/*
 * Checks how tool terminals and parameters move values between HALCON tuples, dictionaries and
 * plain .NET values. HTuple2Object and Object2HTuple convert by element type, ToDetectionInfo
 * turns a terminal into a detection value or a flaw record, and HcToolParameter wraps a dictionary
 * handle that Clone and Copy duplicate.
 */
using System;
using Brarilia.Common;
using HalconDotNet;
using Xunit;

namespace Brarilia.Halcon.Tests
{
    public class ToolTests
    {
        [Fact]
        public void TuplesAndObjectsConvertByType()
        {
            // One element becomes a scalar and several become an array, for double, int, long and
            // string alike. A tuple mixing types, or an empty one, gives null.
            Assert.Equal(2.5, HcToolTerminal.HTuple2Object(new HTuple(2.5)));
            Assert.Equal(new[] { 1.0, 2.0 }, HcToolTerminal.HTuple2Object(new HTuple(1.0, 2.0)));
            Assert.Equal(3, HcToolTerminal.HTuple2Object(new HTuple(3)));
            Assert.Equal(new[] { 1, 2 }, HcToolTerminal.HTuple2Object(new HTuple(1, 2)));
            Assert.Equal(4L, HcToolTerminal.HTuple2Object(new HTuple(4L)));
            Assert.Equal(new[] { 4L, 5L }, HcToolTerminal.HTuple2Object(new HTuple(4L, 5L)));
            Assert.Equal("a", HcToolTerminal.HTuple2Object(new HTuple("a")));
            Assert.Equal(new[] { "a", "b" }, HcToolTerminal.HTuple2Object(new HTuple("a", "b")));
            Assert.Null(HcToolTerminal.HTuple2Object(new HTuple(1).TupleConcat("a")));
            Assert.Null(HcToolTerminal.HTuple2Object(new HTuple()));

            // Each supported value survives the trip to a tuple and back unchanged.
            foreach (object value in new object[] { 2.5, new[] { 1.0, 2.0 }, 3, new[] { 1, 2 }, 4L, new[] { 4L, 5L }, "a", new[] { "a", "b" } })
                Assert.Equal(value, HcToolTerminal.HTuple2Object(HcToolTerminal.Object2HTuple(value)));
            // float, short and null have no tuple form and give null.
            Assert.Null(HcToolTerminal.Object2HTuple(1.5f));
            Assert.Null(HcToolTerminal.Object2HTuple((short)1));
            Assert.Null(HcToolTerminal.Object2HTuple(null));
        }

        [Fact]
        public void PlainValuesGiveDetectionValues()
        {
            // A plain terminal yields a DetectionValueInfomation carrying its name and the tuple's
            // single value as an int.
            var number = (DetectionValueInfomation)new HcToolTerminal("width", new HTuple(12)).ToDetectionInfo();
            Assert.Equal("width", number.Name);
            Assert.Equal(12, number.Value);

            var text = (DetectionValueInfomation)new HcToolTerminal("state", "ok").ToDetectionInfo();
            Assert.Equal("ok", text.Value);
            // A bool value is also accepted as a plain detection value.
            Assert.IsType<DetectionValueInfomation>(new HcToolTerminal("pass", true).ToDetectionInfo());
        }

        [Fact]
        public void DefectDictionariesGiveFlawInformation()
        {
            var defect = new HDictionary();
            defect.Set("area", new HTuple(12.5, 3.0));
            defect.Set("count", new HTuple(2));
            defect.Set("id", new HTuple(5L));
            defect.Set("kind", new HTuple("scratch"));
            HOperatorSet.GenRectangle1(out HObject first, 0, 0, 1, 1);
            HOperatorSet.GenRectangle1(out HObject last, 0, 0, 2, 2);
            defect.Set("first", first);
            defect.Set("last", last);

            // Named defect_1 and given as a dictionary handle typed HTuple, the terminal becomes a
            // FlawInformation.
            var flaw = (FlawInformation)new HcToolTerminal("defect_1", defect.DictHandle, typeof(HTuple)).ToDetectionInfo();
            // A multi-element entry gives its first element, 12.5 out of (12.5, 3.0).
            Assert.Equal(12.5, flaw.Values["area"].Value);
            Assert.Equal(2, flaw.Values["count"].Value);
            // A long entry comes back as the double 5.0, not as 5L.
            Assert.Equal(5.0, flaw.Values["id"].Value);
            Assert.Equal("scratch", flaw.Values["kind"].Value);
            // Tag holds a region. The 3 x 3 square from (0, 0) to (2, 2) has 9 points, which
            // matches last, not first with its 4.
            HOperatorSet.GetRegionPoints((HObject)flaw.Tag, out HTuple rows, out HTuple cols);
            Assert.Equal(9, rows.Length);

            // The same dictionary under the name result gives no detection information.
            Assert.Null(new HcToolTerminal("result", defect.DictHandle, typeof(HTuple)).ToDetectionInfo());
        }

        [Fact]
        public void ParameterDictionariesBecomeTerminalsOfPlainEntries()
        {
            var dict = new HDictionary();
            dict.Set("threshold", new HTuple(128, 200));
            dict.Set("scale", new HTuple(0.5));
            dict.Set("mode", new HTuple("fast"));
            dict.Set("empty", new HTuple());
            dict.Set("mixed", new HTuple(1).TupleConcat("a"));
            HOperatorSet.GenRectangle1(out HObject region, 0, 0, 1, 1);
            dict.Set("region", region);

            // Only entries holding a tuple of one element type become terminals. The empty, mixed
            // and region entries are dropped, leaving three of six.
            ToolTerminalCollection terminals = HcToolParameter.ConvertDictToToolTerminalCollection(dict.DictHandle);
            Assert.Equal(3, terminals.Count);
            // A multi-element entry keeps only its first value, 128 out of (128, 200).
            Assert.Equal(128, terminals["threshold"].Value);
            Assert.Equal(0.5, terminals["scale"].Value);
            Assert.Equal("fast", terminals["mode"].Value);
        }

        [Fact]
        public void CloneAndCopyGiveIndependentDictionaries()
        {
            var dict = new HDictionary();
            dict.Set("gain", new HTuple(2));
            var parameter = new HcToolParameter(dict.DictHandle);

            // Clone and Copy each give a parameter with its own dictionary, so setting gain on one
            // leaves the others as they were.
            var clone = (HcToolParameter)parameter.Clone();
            var copy = new HcToolParameter();
            copy.Copy(parameter);
            clone.ParamsDict.Set("gain", new HTuple(3));
            copy.ParamsDict.Set("gain", new HTuple(4));

            Assert.Equal(2, parameter.ParamsDict.GetTuple("gain").I);
            Assert.Equal(3, clone.ParamsDict.GetTuple("gain").I);
            Assert.Equal(4, copy.ParamsDict.GetTuple("gain").I);

            // Copied from a parameter without a dictionary, as Clone of one gives.
            copy.Copy(new HcToolParameter());
            Assert.Null(copy.ParamsDict);
        }
    }
}
