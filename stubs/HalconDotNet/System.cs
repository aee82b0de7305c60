// Stand-in for MVTec HALCON's system parameters, operator information and compute devices
// (HalconDotNet). System parameters are a store with HALCON's defaults; there are no compute
// devices, and the operators listed are the stand-in's own.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace HalconDotNet
{
    public static partial class HOperatorSet
    {
        /// <summary>
        /// Keeps four system parameters in a dictionary under a lock, lists this class's public
        /// static methods as operators and reports no compute devices.
        /// </summary>
        static readonly Dictionary<string, HTuple> SystemParams = new Dictionary<string, HTuple>
        {
            { "parallelize_operators", new HTuple("true") },
            { "thread_num", new HTuple(Environment.ProcessorCount) },
            { "thread_pool", new HTuple("true") },
            { "clip_region", new HTuple("true") },
        };

        public static void GetSystem(HTuple query, out HTuple information)
        {
            lock (SystemParams)
            {
                // Only these four names exist here; HALCON knows many more system parameters,
                // which here throw.
                if (!SystemParams.TryGetValue(query.S, out HTuple value))
                    throw new HalconException("Unknown system parameter: " + query.S);
                information = new HTuple(value);
            }
        }

        public static void SetSystem(HTuple systemParameter, HTuple value)
        {
            lock (SystemParams)
            {
                string name = systemParameter.S;
                if (!SystemParams.ContainsKey(name))
                    throw new HalconException("Unknown system parameter: " + name);
                if (name == "thread_num" && (value.Length != 1 || !value.IsNumber(0) || value.I < 1))
                    throw new HalconException("Wrong value of system parameter thread_num: " + value);
                if (name != "thread_num" && !(value.Length == 1 && (value.Values[0] as string == "true" || value.Values[0] as string == "false")))
                    throw new HalconException("Wrong value of system parameter " + name + ": " + value);
                SystemParams[name] = new HTuple(value);
            }
        }

        /// <summary>Names of the stand-in's operators that match the pattern (empty: all), sorted.</summary>
        public static void GetOperatorName(HTuple pattern, out HTuple operatorNames)
        {
            string[] names = typeof(HOperatorSet).GetMethods(BindingFlags.Public | BindingFlags.Static)
                .Select(m => m.Name).Distinct().Where(n => n.IndexOf(pattern.S, StringComparison.OrdinalIgnoreCase) >= 0)
                .OrderBy(n => n, StringComparer.Ordinal).ToArray();
            operatorNames = new HTuple(names);
        }

        /// <summary>"compute_device": the devices an operator runs on; the stand-in runs none on a compute device.</summary>
        public static void GetOperatorInfo(HTuple operatorName, HTuple slot, out HTuple information)
        {
            GetOperatorName(operatorName, out HTuple names);
            if (!names.ToSArr().Contains(operatorName.S))
                throw new HalconException("Unknown operator: " + operatorName.S);
            if (slot.S != "compute_device")
                throw new HalconException("Operator information not kept by the stand-in: " + slot.S);
            information = new HTuple("none");
        }

        public static void QueryAvailableComputeDevices(out HTuple deviceIdentifier)
        {
            // Always empty, so the compute device operators below all throw; HALCON lists the
            // devices it finds.
            deviceIdentifier = new HTuple();
        }

        static HalconException NoDevice(HTuple device) => new HalconException("No compute device " + device + " is available");

        public static void GetComputeDeviceInfo(HTuple deviceIdentifier, HTuple infoName, out HTuple info) => throw NoDevice(deviceIdentifier);
        public static void OpenComputeDevice(HTuple deviceIdentifier, out HTuple deviceHandle) => throw NoDevice(deviceIdentifier);
        public static void InitComputeDevice(HTuple deviceHandle, HTuple operators) => throw NoDevice(deviceHandle);
        public static void ActivateComputeDevice(HTuple deviceHandle) => throw NoDevice(deviceHandle);
        public static void DeactivateComputeDevice(HTuple deviceHandle) => throw NoDevice(deviceHandle);

        public static void TupleConcat(HTuple t1, HTuple t2, out HTuple concat) { concat = t1.TupleConcat(t2); }
        public static void TupleSort(HTuple tuple, out HTuple sorted) { sorted = tuple.TupleSort(); }
        public static void TupleRad(HTuple deg, out HTuple rad) { rad = deg.TupleRad(); }
        public static void TupleDeg(HTuple rad, out HTuple deg) { deg = rad.TupleDeg(); }
    }
}
