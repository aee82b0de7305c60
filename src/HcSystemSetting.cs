/*
 * Reads and writes HALCON's global system parameters and manages compute devices. The instance
 * properties cache nothing: every get calls GetSystem and every set calls SetSystem, so they
 * reflect the current HALCON state. GpuInfo selects a device by name from the list HALCON reports
 * and remembers its position in that list; Initialize must run before Activate or Deactivate have
 * any effect. The static helpers convert system parameters between HTuple and int, string or bool,
 * and list devices and OpenCL-capable operators.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Newtonsoft.Json;

using HDevEngineCs = HalconDotNet.HDevEngine;

using HalconDotNet;

namespace Brarilia.Halcon
{
    /// <summary>
    /// Halcon参数设置类
    /// </summary>
    public class HcSystemSetting
    {
        /// <summary>
        /// One compute device chosen by name; it is opened by Initialize and then activated or
        /// deactivated through the stored handle.
        /// </summary>
        public class GpuInfo
        {
            /// <summary>
            /// 当前使用的GpuHalcon句柄
            /// </summary>
            public HTuple GpuHandle { get; private set; }

            /// <summary>
            /// Gpu名称
            /// </summary>
            public string GpuName
            {
                get => m_strUsingGPUName;
                set
                {                    
                    // The device list is queried on every assignment and the first matching name
                    // selects its position; with devices [A, B], assigning B stores index 1.
                    string[] allNames= GetGPUNames();
                    int index = 0;
                    foreach (var name in allNames)
                    {
                        if (name.Equals(value))
                        {
                            m_iUsingGPUIndex = index;
                            m_strUsingGPUName = value;
                            break;
                        }
                        index++;
                    }
                    // No match leaves index equal to the list length, including for an empty list,
                    // and the selection is reset to -1 and an empty name.
                    if (index == allNames.Length)
                    {
                        m_iUsingGPUIndex = -1;
                        m_strUsingGPUName = string.Empty;
                    }
                }
            }
            private string m_strUsingGPUName;
            /// <summary>
            /// -1 means no device is selected.
            /// </summary>
            private int m_iUsingGPUIndex = -1;
            public GpuInfo()
            {
                GpuHandle = null;
            }

            public GpuInfo(string gpuName):this()
            {
                GpuName = gpuName;
            }

            /// <summary>
            /// 初始化GPU
            /// </summary>
            public void Initialize()
            {
                // Without a selected device nothing is opened and the handle stays null.
                if (m_iUsingGPUIndex < 0)
                {
                    return;
                }

                // The device is opened and initialized only once; later calls keep the existing
                // handle.
                if (GpuHandle == null)
                {
                    HOperatorSet.OpenComputeDevice(m_iUsingGPUIndex, out HTuple gpu);
                    this.GpuHandle = gpu;
                    // "all" initializes the device for all operators.
                    HOperatorSet.InitComputeDevice(GpuHandle, "all");
                }
            }

            /// <summary>
            /// 激活当前GPU
            /// </summary>
            public void Activate()
            {
                // Does nothing until Initialize has opened the device.
                if (GpuHandle != null)
                {
                    HOperatorSet.ActivateComputeDevice(GpuHandle);
                }
            }

            /// <summary>
            /// 反激活当前GPU
            /// </summary>
            public void Deactivate()
            {
                if (GpuHandle != null)
                {
                    HOperatorSet.DeactivateComputeDevice(GpuHandle);
                }
            }
        }

        /// <summary>
        /// 开启操作符并行计算
        /// </summary>
        public bool ParallelizeOperators { get { GetSystem("parallelize_operators", out string setting); return setting.Equals("true"); } set { SetSystem("parallelize_operators", value); } }

        /// <summary>
        /// 线程个数
        /// </summary>
        public int ThreadNum { get { GetSystem("thread_num", out int setting); return setting; } set { SetSystem("thread_num", value); } }

        /// <summary>
        /// 使用线程池
        /// </summary>
        public bool ThreadPool { get { GetSystem("thread_pool", out bool setting); return setting; } set { SetSystem("thread_pool", value); } }

        /// <summary>
        /// Gpu信息
        /// </summary>
        [JsonIgnore]
        public GpuInfo[] Gpus { get; protected set; }

        /// <summary>
        /// 读取Gpu信息
        /// </summary>
        public void ReadGpus()
        {
            // Replaces Gpus with new, unopened GpuInfo objects; handles opened through earlier
            // entries are not carried over.
            Gpus = GetGpuInfos();
        }

        /// <summary>
        /// 获取GPU名称
        /// </summary>
        /// <returns></returns>
        public static GpuInfo[] GetGpuInfos()
        {
            List<GpuInfo> allGpus = new List<GpuInfo>();

            string[] gpunames = GetGPUNames();

            foreach (var name in gpunames)
            {
                // Each GpuInfo re-queries the device list to find its index, so duplicate names
                // all map to the first position.
                GpuInfo gpu = new GpuInfo(name);
                allGpus.Add(gpu);
            }

            return allGpus.ToArray();
        }

        /// <summary>
        /// 获取Gpu算子
        /// </summary>
        /// <param name="hv_OpenCLSupport"></param>
        public static void GetOpenclOperators(out HTuple hv_OpenCLSupport)
        {

            // Local control variables 
            HTuple hv_Operators = new HTuple();
            HTuple hv_I = new HTuple(), hv_ComputeDevice = new HTuple();

            hv_OpenCLSupport = new HTuple();
            hv_Operators.Dispose();
            // An empty pattern is passed to get every operator name.
            HOperatorSet.GetOperatorName("", out hv_Operators);
            hv_OpenCLSupport.Dispose();
            hv_OpenCLSupport = new HTuple();
            // Visits every operator index from 0 to length minus one.
            for (hv_I = 0; (int)hv_I <= (int)((new HTuple(hv_Operators.TupleLength())) - 1); hv_I = (int)hv_I + 1)
            {
                using (new HDevDisposeHelper())
                {
                    hv_ComputeDevice.Dispose();
                    // HDevDisposeHelper disposes the temporary tuple created by TupleSelect inside
                    // this scope.
                    HOperatorSet.GetOperatorInfo(hv_Operators.TupleSelect(hv_I), "compute_device",
                        out hv_ComputeDevice);
                }
                // An operator is kept only when its compute_device info equals "opencl".
                if ((int)(new HTuple(hv_ComputeDevice.TupleEqual("opencl"))) != 0)
                {
                    using (new HDevDisposeHelper())
                    {
                        {
                            HTuple ExpTmpOutVar_0;
                            // The old result tuple is disposed and replaced by the concatenation
                            // with the current operator name.
                            HOperatorSet.TupleConcat(hv_OpenCLSupport, hv_Operators.TupleSelect(hv_I),
                                out ExpTmpOutVar_0);
                            hv_OpenCLSupport.Dispose();
                            hv_OpenCLSupport = ExpTmpOutVar_0;
                        }
                    }
                }
            }
            using (new HDevDisposeHelper())
            {
                {
                    HTuple ExpTmpOutVar_0;
                    // The collected names are sorted before returning.
                    HOperatorSet.TupleSort(hv_OpenCLSupport, out ExpTmpOutVar_0);
                    hv_OpenCLSupport.Dispose();
                    hv_OpenCLSupport = ExpTmpOutVar_0;
                }
            }
            // The working tuples are disposed; only hv_OpenCLSupport goes to the caller.
            hv_Operators.Dispose();
            hv_I.Dispose();
            hv_ComputeDevice.Dispose();

            return;
        }

        /// <summary>
        /// 获取Gpu名称
        /// </summary>
        /// <returns></returns>
        public static string[] GetGPUNames()
        {
            List<string> gpus = new List<string>();
            // Names are collected in the order HALCON returns the devices, the order GpuInfo
            // indexes rely on.
            HOperatorSet.QueryAvailableComputeDevices(out HTuple computeHandles);

            for (int i = 0; i < computeHandles.Length; i++)
            {
                HOperatorSet.GetComputeDeviceInfo(computeHandles[i], "name", out HTuple gpuName);
                gpus.Add(gpuName);
            }

            return gpus.ToArray();
        }

        /// <summary>
        /// 获取系统运行参数
        /// </summary>
        /// <param name="keyName"></param>
        /// <param name="value"></param>
        public static void GetSystem(string keyName, out HTuple value)
        {
            HOperatorSet.GetSystem(new HTuple(keyName), out value);
        }

        /// <summary>
        /// 获取系统运行参数
        /// </summary>
        /// <param name="keyName"></param>
        /// <param name="value"></param>
        public static void GetSystem(string keyName, out int value)
        {
            GetSystem(keyName, out HTuple tuple);
            // tuple.I expects a single integer; a tuple of another type throws.
            value = tuple.I;
        }

        /// <summary>
        /// 获取系统运行参数
        /// </summary>
        /// <param name="keyName"></param>
        /// <param name="value"></param>
        public static void GetSystem(string keyName, out string value)
        {
            GetSystem(keyName, out HTuple tuple);
            // tuple.S expects a single string value.
            value = tuple.S;
        }

        /// <summary>
        /// 获取系统运行参数
        /// </summary>
        /// <param name="keyName"></param>
        /// <param name="value"></param>
        public static void GetSystem(string keyName, out bool value)
        {
            GetSystem(keyName, out HTuple tuple);
            // Only the exact string "true" gives true; any other string gives false.
            value = tuple.S.Equals("true");
        }

        /// <summary>
        /// 设置系统运行参数
        /// </summary>
        /// <param name="keyName"></param>
        /// <param name="value"></param>
        public static void SetSystem(string keyName, HTuple value)
        {
            HOperatorSet.SetSystem(keyName, value);
        }

        /// <summary>
        /// 设置系统运行参数
        /// </summary>
        /// <param name="keyName"></param>
        /// <param name="value"></param>
        public static void SetSystem(string keyName, int value)
        {
            HOperatorSet.SetSystem(keyName, new HTuple(value));
        }

        /// <summary>
        /// 设置系统运行参数
        /// </summary>
        /// <param name="keyName"></param>
        /// <param name="value"></param>
        public static void SetSystem(string keyName, bool value)
        {
            // Booleans are written as the strings "true" and "false", which the bool reader turns
            // back.
            HOperatorSet.SetSystem(keyName, new HTuple(value ? "true" : "false"));
        }

        public HcSystemSetting()
        {

        }
    }
}
