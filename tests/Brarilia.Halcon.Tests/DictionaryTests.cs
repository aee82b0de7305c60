/*
 * Exercises the project's HDictionary and HDictionaryNew wrappers, which store HALCON tuples,
 * iconic objects and nested dictionaries under string keys. Sample builds one dictionary holding
 * each kind of value, and AssertSample checks every key and value of it, so the read, clone,
 * binary file, JSON file and Newtonsoft tests all compare against the same expected content. Each
 * test instance names its own temporary folder, which only the file tests create and which Dispose
 * removes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Brarilia.Common;
using HalconDotNet;
using Newtonsoft.Json;
using Xunit;
using static Brarilia.Halcon.Tests.TestImages;

namespace Brarilia.Halcon.Tests
{
    public class DictionaryTests : IDisposable
    {
        /// <summary>
        /// The "N" format gives 32 hex digits without dashes, so folders of separate test instances
        /// never share a name.
        /// </summary>
        readonly string m_dir = Path.Combine(Path.GetTempPath(), "dict-tests-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            // Most tests never create the folder, so it is deleted only when it exists.
            if (Directory.Exists(m_dir))
                Directory.Delete(m_dir, true);
        }

        /// <summary>A dictionary with every kind of value the project stores, one level nested.</summary>
        static HDictionaryNew Sample()
        {
            var dict = new HDictionaryNew();
            dict.Set("int", new HTuple(7));
            dict.Set("real", new HTuple(2.5));
            dict.Set("text", new HTuple("abc"));
            dict.Set("ints", new HTuple(1, 2, 3));
            // This tuple mixes an integer, a string and a real, which is why the JSON test expects
            // it to stay an HTuple instead of becoming a typed array.
            dict.Set("mixed", new HTuple(1).TupleConcat("a").TupleConcat(2.5));
            // A small constant image whose pixels are all 9, so the single pixel AssertSample
            // reads must come back as 9.
            dict.Set("image", Gray(4, 3, (r, c) => 9));
            // The three-argument Set writes "depth" inside a dictionary stored under "sub", which
            // is why "sub" is the seventh top-level key.
            dict.Set("sub", "depth", new HTuple(1.25));
            return dict;
        }

        static void AssertSample(HDictionary dict)
        {
            // Both sides are sorted, so only the set of keys is checked and not the order Keys
            // returns them in.
            Assert.Equal(new[] { "int", "real", "text", "ints", "mixed", "image", "sub" }.OrderBy(k => k), dict.Keys().OrderBy(k => k));
            Assert.Equal(7, dict.GetTuple("int").I);
            Assert.Equal(2.5, dict.GetTuple("real").D);
            Assert.Equal("abc", dict.GetTuple("text").S);
            Assert.Equal(new[] { 1, 2, 3 }, dict.GetTuple("ints").IArr);
            Assert.Equal(new HTuple(1).TupleConcat("a").TupleConcat(2.5), dict.GetTuple("mixed"));
            HOperatorSet.GetGrayval(dict.GetObject("image"), 2, 3, out HTuple gray);
            Assert.Equal(9, gray.I);
            Assert.Equal(1.25, dict.GetDictTuple("sub", "depth").D);
        }

        [Fact]
        public void ValuesAreStoredAndReadBack()
        {
            HDictionaryNew dict = Sample();
            AssertSample(dict);
            // A tuple read is a copy: changing it leaves the dictionary as it was.
            HTuple ints = dict.GetTuple("ints");
            ints[0] = 99;
            Assert.Equal(new[] { 1, 2, 3 }, dict.GetTuple("ints").IArr);
        }

        [Fact]
        public void MissingKeysAndWrongKindsReadAsNull()
        {
            HDictionaryNew dict = Sample();
            // Every case here is expected to return null instead of throwing: missing keys, a
            // tuple read of an image key, an object read of a tuple key, and an object read of a
            // nested tuple.
            Assert.Null(dict.GetTuple("missing"));
            Assert.Null(dict.GetTuple("image"));
            Assert.Null(dict.GetObject("int"));
            Assert.Null(dict.GetDict("missing"));
            Assert.Null(dict.GetDictTuple("missing", "depth"));
            Assert.Null(dict.GetDictObject("sub", "depth"));
        }

        [Fact]
        public void DefaultOverloadsFallBackAsTheirCommentsSay()
        {
            var dict = new HDictionary();
            dict.Set("empty", new HTuple());
            Assert.Equal(1.5, dict.GetTuple("missing", 1.5).D);
            // Worked example: on an empty tuple only the real default applies (1.5 is returned),
            // while the int and string overloads below return the empty tuple with Length 0.
            Assert.Equal(1.5, dict.GetTuple("empty", 1.5).D);
            Assert.Equal(3, dict.GetTuple("missing", 3).I);
            Assert.Equal(0, dict.GetTuple("empty", 3).Length);
            Assert.Equal("x", dict.GetTuple("missing", "x").S);
            Assert.Equal(0, dict.GetTuple("empty", "x").Length);
        }

        [Fact]
        public void NestedValuesAreCreatedAndReachedByPath()
        {
            var dict = new HDictionary();
            dict.Set("parameter", "region", new HTuple(5));
            dict.Set("parameter", "width", new HTuple(8));
            dict.Set("parameter", "mask", Gray(2, 2, (r, c) => 1));

            Assert.Equal(5, dict.GetDictTuple("parameter", "region").I);
            Assert.Equal(8, dict.GetTuple(new[] { "parameter", "width" }).I);
            Assert.NotNull(dict.GetDictObject("parameter", "mask"));
            Assert.Null(dict.GetTuple(new[] { "parameter", "missing" }));
            // With an unknown outer key the path overload throws ArgumentNullException; the
            // trailing true argument makes the same path read return null instead.
            Assert.Throws<ArgumentNullException>(() => dict.GetTuple(new[] { "missing", "width" }));
            Assert.Null(dict.GetTuple(new[] { "missing", "width" }, true));
        }

        [Fact]
        public void KeysCanBeCountedRemovedAndCleared()
        {
            HDictionaryNew dict = Sample();
            Assert.True(dict.Contains("text"));
            Assert.False(dict.Contains("missing"));
            // Seven matches the seven keys of Sample; the nested "sub" dictionary counts as one
            // key.
            Assert.Equal(7, dict.Count());
            dict.RemoveKey("text");
            Assert.False(dict.Contains("text"));
            Assert.Equal(6, dict.Count());
            dict.Clear();
            Assert.Equal(0, dict.Count());
            Assert.Empty(dict.Keys());
        }

        [Fact]
        public void CloneIsIndependentOfTheOriginal()
        {
            HDictionaryNew dict = Sample();
            // Clone returns object, so it is cast; the changes below, including the nested
            // "depth", must leave the original passing AssertSample, which shows the nested
            // dictionary is not shared.
            var clone = (HDictionary)dict.Clone();
            clone.Set("int", new HTuple(8));
            clone.Set("sub", "depth", new HTuple(9.0));
            clone.RemoveKey("text");

            AssertSample(dict);
            Assert.Equal(8, clone.GetTuple("int").I);
        }

        [Fact]
        public void FilesRoundTripTuplesObjectsAndNestedDictionaries()
        {
            string path = Path.Combine(m_dir, "a.hdict");
            // The folder must exist before SaveToFile; the JSON test creates none, so it relies on
            // Write2JsonFile making the missing directories.
            Directory.CreateDirectory(m_dir);
            Sample().SaveToFile(path);

            var loaded = new HDictionary();
            loaded.LoadFromFile(path);
            AssertSample(loaded);
            // The path constructor is checked as a second way of loading the same file.
            AssertSample(new HDictionaryNew(path));
        }

        [Fact]
        public void JsonFilesKeepKeysAndValueTypes()
        {
            string path = Path.Combine(m_dir, "json", "a.json");
            Sample().Write2JsonFile(path);

            var loaded = new HDictionaryNew();
            loaded.ReadFromJsonFile(path);
            AssertSample(loaded);
            // Data exposes the typed values: a single real as double, an integer tuple as int[],
            // the mixed tuple as HTuple and the nested dictionary as its own Dictionary.
            Dictionary<string, HDictionaryValue> data = loaded.Data;
            Assert.IsType<double>(data["real"].Value);
            Assert.IsType<int[]>(data["ints"].Value);
            Assert.IsType<HTuple>(data["mixed"].Value);
            Assert.IsType<Dictionary<string, HDictionaryValue>>(data["sub"].Value);
        }

        [Fact]
        public void NewtonsoftSerialisesTheDataOfAnHDictionaryNew()
        {
            string json = JsonConvert.SerializeObject(Sample());
            // The serialised text must not carry the native handle; the dictionary is rebuilt from
            // its data alone.
            Assert.DoesNotContain("DictHandle", json);

            var back = JsonConvert.DeserializeObject<HDictionaryNew>(json);
            AssertSample(back);
        }

        [Fact]
        public void DetectionValuesAndTerminalsListTuplesThenObjects()
        {
            var dict = new HDictionary();
            dict.Set("image", Gray(2, 2, (r, c) => 0));
            dict.Set("area", new HTuple(12.5));

            DetectionValueInfomationCollection values = dict.ToDetectionValues();
            // "image" was set first, yet both lists are expected with the tuple "area" ahead of
            // the object.
            Assert.Equal(new[] { "area", "image" }, values.Select(v => v.Name));
            Assert.Equal(12.5, ((HTuple)values[0].Value).D);

            ToolTerminalCollection terminals = dict.ToToolTerminal();
            Assert.Equal(new[] { "area", "image" }, terminals.Select(t => t.Name));
            Assert.Equal(typeof(HTuple), terminals["area"].ValueType);
            Assert.NotNull(terminals["image"].Value as HObject);
        }
    }
}
