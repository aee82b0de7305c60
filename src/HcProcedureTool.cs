using HalconDotNet;
using Brarilia.Common;

namespace Brarilia.Halcon
{
    /// <summary>
    /// 调用HDevelop程序中过程的工具
    /// </summary>
    public class HcProcedureTool : Tool
    {
        /// <summary>
        /// 过程所属程序的名称
        /// </summary>
        public string OwnerProgramName { get; set; }

        /// <summary>
        /// 过程名称
        /// </summary>
        public string ProcedureName { get; set; }

        /// <summary>
        /// 生成参数的过程名称
        /// </summary>
        public string GenProcedureParamsName { get; set; }

        /// <summary>
        /// The procedures are not serialized. After loading from JSON, Initialize must be called
        /// again, or Procedure and ParamsProcedure stay null.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public HDevProcedure Procedure { get; protected set; }

        [Newtonsoft.Json.JsonIgnore]
        public HDevProcedure ParamsProcedure { get; protected set; }

        /// <summary>
        /// 用程序中的过程初始化工具，参数过程可为null
        /// </summary>
        public virtual void Initialize(HDevProcedure procedure, HDevProcedure paramsProcedure)
        {
            Procedure = procedure;
            ParamsProcedure = paramsProcedure;
        }
    }
}
