/*
 * Builds procedure tools from HDevelop programs. Each ProgramHelpers entry loads a program file,
 * and each tool in ProcudureTools is bound to procedures created from the helper named by its
 * OwnerProgramName. CreateTools must run after both collections are filled. It loads every helper
 * first and stops with an exception at the first one that fails, then initializes the tools. Tools
 * returns a newly built combined collection on each read.
 */
using HalconDotNet;
using Brarilia.Common;
using System.Collections.Generic;

namespace Brarilia.Halcon
{
    public class HDevprogramFactory
    {

        public virtual NCollection<HcProgramHelper> ProgramHelpers { get; protected set; }
        
        /// <summary>
        /// 这个类是将 引擎和工具结合在一起。
        /// </summary>

        [Newtonsoft.Json.JsonIgnore]
        public NCollection<Tool> Tools
        {
            get
            {
                NCollection<Tool> tools = new Common.NCollection<Common.Tool>();

                tools.AddRange(ProcudureTools);

                return tools;
            }
        }

        public virtual NCollection<HcProcedureTool> ProcudureTools { get; protected set; }

        public HDevprogramFactory()
        {
            ProgramHelpers = new Common.NCollection<HcProgramHelper>();
            ProcudureTools = new NCollection<HcProcedureTool>();
        }
        public virtual void CreateTools()
        {

            foreach (var Helper in ProgramHelpers)
            {
                try
                {
                    Helper.LoadFromFile();
                }
                catch (System.Exception ex)
                {
                    LogManage.LogException(LogLevel.Error, "加载." + "hdev文件(" + Helper.Name + ")失败!(" + Helper.FilePath + ")", ex, Helper.ToString());
                    throw new System.Exception(Helper.Name + "加载失败." + ex.Message, ex);
                }
            }

            foreach (HcProcedureTool tool in ProcudureTools)
            {
                // A local copy is needed because a foreach iteration variable cannot be passed by
                // ref.
                var procedureTool = tool;
                CreateTool(ref procedureTool);

            }
        }

        public void CreateTool(ref HcProcedureTool procedure)
        {

            // When the lookup yields null or the helper is not initialized, the tool is skipped
            // without error and stays uninitialized.
            var programHelper = this.ProgramHelpers[procedure.OwnerProgramName];

            if (programHelper != null && programHelper.IsInitialized)
            {
                HDevProcedure hDevProcedureFunc = programHelper.CreateHDevProcedure(procedure.ProcedureName);
                HDevProcedure hDevProcedureParam = null;
                try
                {
                    // The parameter-generating procedure is optional, so any failure creating it
                    // leaves it null. A failure creating the main procedure still propagates to
                    // the caller.
                    hDevProcedureParam = programHelper.CreateHDevProcedure(procedure.GenProcedureParamsName);
                }
                catch { }
                procedure.Initialize(hDevProcedureFunc, hDevProcedureParam);
            }

        }

    }
}
