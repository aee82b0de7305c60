/*
 * Checks that the parallelisation and thread settings of HcSystemSetting can be changed and read
 * back, and how GPU lookup behaves on a machine with no compute devices.
 */
using HalconDotNet;
using Xunit;

namespace Brarilia.Halcon.Tests
{
    public class SystemSettingTests
    {
        [Fact]
        public void ParallelisationAndThreadSettingsAreSetAndReadBack()
        {
            var setting = new HcSystemSetting();
            // The current values are saved first and restored in finally, so later tests see the
            // settings as they were even when an assertion fails.
            bool parallel = setting.ParallelizeOperators, pool = setting.ThreadPool;
            int threads = setting.ThreadNum;
            try
            {
                setting.ParallelizeOperators = !parallel;
                setting.ThreadPool = !pool;
                setting.ThreadNum = threads + 1;
                Assert.Equal(!parallel, setting.ParallelizeOperators);
                Assert.Equal(!pool, setting.ThreadPool);
                Assert.Equal(threads + 1, setting.ThreadNum);
            }
            finally
            {
                setting.ParallelizeOperators = parallel;
                setting.ThreadPool = pool;
                setting.ThreadNum = threads;
            }
        }

        [Fact]
        public void WithoutComputeDevicesNoGpuIsFoundOrUsed()
        {
            // The test relies on the machine having no compute device, in which case ReadGpus must
            // find none.
            var setting = new HcSystemSetting();
            setting.ReadGpus();
            Assert.Empty(setting.Gpus);

            // An unknown name yields an empty GpuName. The lifecycle calls then run without error
            // and leave GpuHandle null.
            var gpu = new HcSystemSetting.GpuInfo("unknown GPU");
            Assert.Equal(string.Empty, gpu.GpuName);
            gpu.Initialize();
            gpu.Activate();
            gpu.Deactivate();
            Assert.Null(gpu.GpuHandle);

            // Without a device the operator list is an empty tuple.
            HcSystemSetting.GetOpenclOperators(out HTuple operators);
            Assert.Equal(0, operators.Length);
        }
    }
}
