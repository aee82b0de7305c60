/*
 * Checks the HALCON program helper and the factory that builds procedure tools from it. The
 * constructor writes a small HDevelop program to a temporary folder, and Dispose removes it with
 * the folder. The program holds three procedures: detect declares two iconic and two control
 * outputs, and detect_params declares one control output. Tests load the program from a path, an
 * encrypted file or a byte array, call detect through terminals, and let the factory match tools
 * to programs by name.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Brarilia.Common;
using HalconDotNet;
using Xunit;

namespace Brarilia.Halcon.Tests
{
    public class ProgramTests : IDisposable
    {
        /// <summary>
        /// Source must stay exactly as written, trailing newline included, because two tests
        /// compare saved files against it character for character.
        /// </summary>
        const string Source = @"<?xml version=""1.0"" encoding=""UTF-8""?>
<hdevelop file_version=""1.1"" halcon_version=""20.11.0.0"">
<procedure name=""main"">
<interface/>
<body>
<l>read_image (Image, 'fabrik')</l>
</body>
</procedure>
<procedure name=""detect"">
<interface>
<io><par name=""Image"" base_type=""iconic"" dimension=""0""/></io>
<oo><par name=""Regions"" base_type=""iconic"" dimension=""0""/><par name=""Edges"" base_type=""iconic"" dimension=""0""/></oo>
<ic><par name=""Threshold"" base_type=""ctrl"" dimension=""0""/></ic>
<oc><par name=""Area"" base_type=""ctrl"" dimension=""0""/><par name=""Count"" base_type=""ctrl"" dimension=""0""/></oc>
</interface>
<body>
<l>threshold (Image, Regions, Threshold, 255)</l>
</body>
</procedure>
<procedure name=""detect_params"">
<interface>
<oc><par name=""Params"" base_type=""ctrl"" dimension=""0""/></oc>
</interface>
<body/>
</procedure>
</hdevelop>
";
        /// <summary>
        /// The order in which Source declares its procedures, which GetLocalProcedureNames is
        /// expected to keep.
        /// </summary>
        static readonly string[] Procedures = { "main", "detect", "detect_params" };

        readonly string m_dir = Path.Combine(Path.GetTempPath(), "program-tests-" + Guid.NewGuid().ToString("N"));
        readonly string m_plain;

        public ProgramTests()
        {
            Directory.CreateDirectory(m_dir);
            m_plain = Path.Combine(m_dir, "detect.hdev");
            File.WriteAllText(m_plain, Source);
        }

        public void Dispose()
        {
            Directory.Delete(m_dir, true);
        }

        string PathOf(string name) => Path.Combine(m_dir, name);

        [Fact]
        public void ProcedureCallsPassInputsAndGiveOneTerminalPerOutput()
        {
            var helper = new HcProgramHelper(m_plain);
            Assert.Equal(Procedures, helper.GetLocalProcedureNames());

            HOperatorSet.GenImageConst(out HObject image, "byte", 8, 8);
            // Inputs are matched by name, with the image as an HObject and the threshold as an
            // HTuple.
            var inputs = new ToolTerminalCollection { new HcToolTerminal("Image", image), new HcToolTerminal("Threshold", new HTuple(128)) };
            helper.RunProcedureCall("detect", inputs, out ToolTerminalCollection outputs);

            // There is one terminal per declared output, iconic outputs first and control outputs
            // after, each in interface order and typed HObject or HTuple by kind.
            Assert.Equal(new[] { "Regions", "Edges", "Area", "Count" }, outputs.Select(o => o.Name));
            Assert.Equal(new[] { typeof(HObject), typeof(HObject), typeof(HTuple), typeof(HTuple) }, outputs.Select(o => o.ValueType));
        }

        [Fact]
        public void ProcedureCallsRejectOtherValuesAndUnknownProcedures()
        {
            var helper = new HcProgramHelper(m_plain);
            // A plain int instead of an HTuple makes the call throw exactly HalconException, while
            // an unknown procedure may throw any subtype.
            var plainValue = new ToolTerminalCollection { new HcToolTerminal("Threshold", 128) };
            Assert.Throws<HalconException>(() => helper.RunProcedureCall("detect", plainValue, out _));
            Assert.ThrowsAny<HalconException>(() => helper.RunProcedureCall("missing", new ToolTerminalCollection(), out _));
        }

        [Fact]
        public void ProgramsAreSavedEncryptedAndLoadedBack()
        {
            string encrypted = PathOf("encrypted.hdev");
            new HcProgramHelper(m_plain).SaveToFile(encrypted, true);
            // The encrypted file no longer shows the root element's name as text, and opening it
            // as unencrypted must fail.
            Assert.DoesNotContain("hdevelop", File.ReadAllText(encrypted));
            Assert.ThrowsAny<Exception>(() => new HcProgramHelper(encrypted, false));

            var loaded = new HcProgramHelper(encrypted, true);
            Assert.Equal(Procedures, loaded.GetLocalProcedureNames());

            string decrypted = PathOf("decrypted.hdev");
            loaded.SaveToFile(decrypted, false);
            // Saving the loaded program unencrypted gives back the exact source text.
            Assert.Equal(Source, File.ReadAllText(decrypted));

            string copy = PathOf("copy.hdev");
            loaded.SaveToFile(copy, true);
            // Encrypting the same program twice gives identical bytes, which lets the checks below
            // compare files directly.
            Assert.Equal(File.ReadAllBytes(encrypted), File.ReadAllBytes(copy));

            // Saved onto the file it came from, the program stays as it was and loads again.
            loaded.SaveToFile();
            Assert.Equal(File.ReadAllBytes(copy), File.ReadAllBytes(encrypted));
            Assert.Equal(Procedures, new HcProgramHelper(encrypted, true).GetLocalProcedureNames());
        }

        [Fact]
        public void ProgramsAreLoadedAndSavedFromStreams()
        {
            // Loads the program from the bytes of Source, with no file involved.
            var helper = new HcProgramHelper(Encoding.UTF8.GetBytes(Source));
            Assert.Equal(Procedures, helper.GetLocalProcedureNames());

            string plain = PathOf("plain.hdev");
            helper.SaveToFile(plain, false);
            Assert.Equal(Source, File.ReadAllText(plain));

            // A helper with no program loaded cannot save, and the exact type Exception is
            // expected, not a subtype.
            Assert.Throws<Exception>(() => new HcProgramHelper().SaveToFile(PathOf("none.hdev"), false));
        }

        /// <summary>
        /// Builds a tool named after its procedure. owner picks the program by its Name, and
        /// paramsProcedure names the procedure that gives the tool's parameters.
        /// </summary>
        static HcProcedureTool Tool(string owner, string procedure, string paramsProcedure) =>
            new HcProcedureTool { Name = procedure, OwnerProgramName = owner, ProcedureName = procedure, GenProcedureParamsName = paramsProcedure };

        [Fact]
        public void FactoryInitializesTheToolsOfLoadedPrograms()
        {
            var factory = new HDevprogramFactory();
            // The factory loads each program from its Name and FilePath when CreateTools runs.
            factory.ProgramHelpers.Add(new HcProgramHelper { Name = "prog", FilePath = m_plain });
            HcProcedureTool withParams = Tool("prog", "detect", "detect_params");
            // none is not a procedure of the program, so this tool gets its procedure but no
            // parameter procedure.
            HcProcedureTool withoutParams = Tool("prog", "detect", "none");
            // other names no registered program, so this tool is left without any procedure.
            HcProcedureTool absent = Tool("other", "detect", "detect_params");
            factory.ProcudureTools.AddRange(new[] { withParams, withoutParams, absent });

            factory.CreateTools();

            Assert.Equal("detect", withParams.Procedure.Name);
            Assert.Equal("detect_params", withParams.ParamsProcedure.Name);
            Assert.Equal("detect", withoutParams.Procedure.Name);
            Assert.Null(withoutParams.ParamsProcedure);
            Assert.Null(absent.Procedure);
            // A tool's settings go to JSON without its engine procedures.
            var json = Newtonsoft.Json.Linq.JObject.FromObject(withParams);
            Assert.Equal("detect_params", (string)json["GenProcedureParamsName"]);
            Assert.Null(json["Procedure"]);
            Assert.Null(json["ParamsProcedure"]);

            NCollection<Tool> tools = factory.Tools;
            // Tools lists the procedure tools in the order they were added.
            Assert.Equal(new Tool[] { withParams, withoutParams, absent }, tools);
            tools.Clear();
            // Clearing that list leaves ProcudureTools at three, so Tools hands out a separate
            // collection.
            Assert.Equal(3, factory.ProcudureTools.Count);
        }

        [Fact]
        public void FactoryRethrowsAProgramThatFailsToLoad()
        {
            var factory = new HDevprogramFactory();
            factory.ProgramHelpers.Add(new HcProgramHelper { Name = "broken", FilePath = PathOf("missing.hdev") });
            HcProcedureTool tool = Tool("broken", "detect", "detect_params");
            factory.ProcudureTools.Add(tool);

            // A missing file surfaces as a plain Exception whose message starts with the program's
            // Name followed by the text shown, and the tool is left without a procedure.
            Exception ex = Assert.Throws<Exception>(() => factory.CreateTools());
            Assert.StartsWith("broken加载失败.", ex.Message);
            Assert.Null(tool.Procedure);
        }
    }
}
