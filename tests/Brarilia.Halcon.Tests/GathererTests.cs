/*
 * Tests the gatherers that join images from other gatherers, which look their sources up by name
 * in a GatherersManager during Initialize and then combine what the sources grab. Each source is
 * an HcFileImageGatherers over a folder of numbered bmp files written by Source into a
 * per-instance temporary folder, and each is registered with the shared manager. The constructor
 * creates the folder and Dispose deletes it with its contents.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Brarilia.Common;
using Brarilia.Common.Task;
using HalconDotNet;
using Xunit;
using static Brarilia.Halcon.Tests.TestImages;

namespace Brarilia.Halcon.Tests
{
    /// <summary>The joining gatherers, fed by file gatherers over folders made for the run.</summary>
    public class GathererTests : IDisposable
    {
        readonly string m_dir = Path.Combine(Path.GetTempPath(), "gatherer-tests-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// xUnit makes a new instance for each test, so every test gets its own manager and folder.
        /// </summary>
        readonly GatherersManager m_manager = new GatherersManager();

        public GathererTests() { Directory.CreateDirectory(m_dir); }

        public void Dispose() { Directory.Delete(m_dir, true); }

        /// <summary>A manager entry for a gatherer, as the host program makes one.</summary>
        class Item : GatherersItem
        {
            public Item(IImageGatherers gatherers)
            {
                Gatherers = gatherers;
                // The entry takes the gatherer's name, which is the key the joining gatherers
                // search for.
                Name = gatherers.Name;
            }
        }

        /// <summary>A file gatherer named name over a folder holding one image per given image.</summary>
        HcFileImageGatherers Source(string name, params HImage[] images)
        {
            string folder = Path.Combine(m_dir, name);
            Directory.CreateDirectory(folder);
            for (int i = 0; i < images.Length; i++)
                new HcImageSaveHelper().Write2File(images[i], Path.Combine(folder, i + ".bmp"));
            var gatherer = new HcFileImageGatherers(folder) { Name = name };
            m_manager.Add(new Item(gatherer));
            return gatherer;
        }

        [Fact]
        public void TwoSidesAreJoinedSideBySide()
        {
            Source("left", Gray(4, 6, (r, c) => 10 + r));
            Source("right", Gray(8, 6, (r, c) => 100 + r * 10 + c));
            var joining = new HorizontalImageConcatGatherers();
            joining.GatherersLeft.Name = "left";
            // Worked example: the left side contributes 4 columns and the right its 8, giving
            // width 12; at row 5 column 3 is left 10 + 5 = 15, column 5 is right column 1, 100 +
            // 50 + 1 = 151, and column 11 is right column 7, 157.
            joining.GatherersLeft.Column = 4;
            joining.GatherersRight.Name = "right";
            var results = new List<WorkCompletedEventArgs<object>>();
            joining.GrabImageCompleted += (s, e) => results.Add(e);

            joining.Initialize(m_manager);
            joining.ExecuteGrab();

            var joined = (HImage)Assert.Single(results).Data;
            Assert.True(results[0].Result);
            Assert.Equal(new[] { 12, 6 }, Size(joined));
            Assert.Equal(15, Gray(joined, 5, 3).I);
            Assert.Equal(151, Gray(joined, 5, 5).I);
            Assert.Equal(157, Gray(joined, 5, 11).I);
        }

        [Fact]
        public void ResetStopAndMissingSidesBehaveAsWritten()
        {
            HcFileImageGatherers left = Source("left", Gray(4, 4, (r, c) => 1));
            HcFileImageGatherers right = Source("right", Gray(4, 4, (r, c) => 2));
            var joining = new HorizontalImageConcatGatherers();
            // Without a left name ExecuteGrab throws before any lookup; the message text is
            // compared as written.
            Assert.Equal("未设置左侧图像输入源", Assert.Throws<Exception>(() => joining.ExecuteGrab()).Message);
            joining.GatherersLeft.Name = "left";
            joining.GatherersRight.Name = "absent";
            // An unknown source name fails at Initialize, not at grab time.
            Assert.Equal("未找到名称为:absent的采集器.", Assert.Throws<Exception>(() => joining.Initialize(m_manager)).Message);
            joining.GatherersRight.Name = "right";

            int events = 0;
            joining.GrabImageCompleted += (s, e) => events++;
            joining.Initialize(m_manager);
            // Initialize leaves the joining gatherer grabbing.
            Assert.True(joining.IsGrabbing);

            left.ExecuteGrab();
            // Reset drops the left image already received, so the right image alone completes
            // nothing until left grabs again.
            joining.Reset();
            right.ExecuteGrab();
            Assert.Equal(0, events);
            left.ExecuteGrab();
            Assert.Equal(1, events);

            joining.StopGrab();
            Assert.False(joining.IsGrabbing);
            // After StopGrab a grab raises no further event.
            joining.ExecuteGrab();
            Assert.Equal(1, events);
        }

        [Fact]
        public void EachSideConvertsPixelsWithItsOwnConverter()
        {
            var joining = new HorizontalImageConcatGatherers();
            joining.GatherersLeft.Column = 100;
            joining.GatherersLeft.PixelAccuracy.XAccuracy = 0.5;
            joining.GatherersRight.PixelAccuracy.XAccuracy = 2;
            // Below Column 100 the left converter applies: 50 × 0.5 = 25; at 150 the expected 300
            // is 150 × 2, so the right converter gets the whole coordinate.
            Assert.Equal(25, joining.XPixel2Physics(50));
            Assert.Equal(300, joining.XPixel2Physics(150));
        }

        [Fact]
        public void FourSourcesAreComposedInListOrder()
        {
            var composing = new ComposeImageConcatGatherers();
            var sources = new List<HcFileImageGatherers>();
            for (int i = 0; i < 4; i++)
            {
                // Each source holds two images whose pixels are 10 × i + 1 and 10 × i + 2.
                sources.Add(Source("s" + i, Gray(4, 4, (r, c) => 10 * i + 1), Gray(4, 4, (r, c) => 10 * i + 2)));
                composing.GatherersList.Add(new ComposeImageConcatGatherers.GatherersInfo { Name = "s" + i });
            }
            var results = new List<WorkCompletedEventArgs<object>>();
            composing.GrabImageCompleted += (s, e) => results.Add(e);
            composing.Initialize(m_manager);

            // The set completes only when all four sources have delivered, whatever order they
            // grab in.
            sources[2].ExecuteGrab();
            sources[0].ExecuteGrab();
            sources[0].ExecuteGrab();   // dropped: source 0 already delivered to this set
            sources[3].ExecuteGrab();
            Assert.Empty(results);
            sources[1].ExecuteGrab();

            var composed = (HImage)Assert.Single(results).Data;
            Assert.Equal(4, composed.CountObj());
            // SelectObj is 1-based; the first images 1, 11, 21, 31 show the composition follows
            // list order, not grab order, and that the repeated grab of source 0 was dropped.
            Assert.Equal(new[] { 1, 11, 21, 31 }, Enumerable.Range(1, 4).Select(i => Gray(composed.SelectObj(i), 0, 0).I));

            composing.GatherersList.RemoveAt(3);
            // With fewer than four entries ExecuteGrab throws; the message text is compared as
            // written.
            Assert.Equal("设置的组合图像源最少为4", Assert.Throws<Exception>(() => composing.ExecuteGrab()).Message);
        }
    }
}
