// Stand-in for MVTec HALCON's HDevEngine (HalconDotNet). The engine is not rebuilt: HDevProgram
// reads the .hdev file (XML: its procedures and their parameter interfaces), HDevProcedure fails
// for a name the program does not hold, and a procedure call takes its inputs, executes nothing
// and gives empty outputs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace HalconDotNet
{
    public class HDevEngineException : HalconException
    {
        public HDevEngineException(string message) : base(message) { }
    }

    /// <summary>The engine itself; the stand-in keeps no state in it.</summary>
    public class HDevEngine
    {
    }

    /// <summary>A procedure's parameters by kind: iconic and control, input and output.</summary>
    internal class HDevInterface
    {
        public readonly string Name;
        public readonly List<string> IconicInputs = new List<string>();
        public readonly List<string> IconicOutputs = new List<string>();
        public readonly List<string> CtrlInputs = new List<string>();
        public readonly List<string> CtrlOutputs = new List<string>();

        public HDevInterface(XElement procedure)
        {
            Name = (string)procedure.Attribute("name");
            XElement iface = procedure.Element("interface");
            if (iface == null)
                return;
            Fill(iface, "io", IconicInputs);
            Fill(iface, "oo", IconicOutputs);
            Fill(iface, "ic", CtrlInputs);
            Fill(iface, "oc", CtrlOutputs);
        }

        static void Fill(XElement iface, string kind, List<string> names)
        {
            foreach (var group in iface.Elements(kind))
                names.AddRange(group.Elements("par").Select(p => (string)p.Attribute("name")));
        }
    }

    public class HDevProgram : IDisposable
    {
        internal readonly List<HDevInterface> Procedures = new List<HDevInterface>();

        public HDevProgram(string fileName)
        {
            if (!File.Exists(fileName))
                throw new HDevEngineException("Program file not found: " + fileName);
            XDocument document;
            try
            {
                using (var stream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                    document = XDocument.Load(stream);
            }
            catch (XmlException ex)
            {
                throw new HDevEngineException("Not an HDevelop program: " + fileName + " (" + ex.Message + ")");
            }
            if (document.Root == null || document.Root.Name != "hdevelop")
                throw new HDevEngineException("Not an HDevelop program: " + fileName);
            Procedures.AddRange(document.Root.Elements("procedure").Select(p => new HDevInterface(p)));
        }

        public bool IsInitialized() => Procedures.Count > 0;

        public HTuple GetLocalProcedureNames() => new HTuple(Procedures.Select(p => p.Name).ToArray());

        internal HDevInterface Find(string name) =>
            Procedures.FirstOrDefault(p => p.Name == name) ?? throw new HDevEngineException("Procedure not found: " + name);

        /// <summary>
        /// HDevEngine's Dispose releases the loaded program; this stub has nothing to free and does
        /// nothing.
        /// </summary>
        public void Dispose() { }
    }

    public class HDevProcedure : IDisposable
    {
        internal readonly HDevInterface Interface;

        public HDevProcedure(HDevProgram program, string procedureName)
        {
            if (program == null)
                throw new HDevEngineException("No program given");
            Interface = program.Find(procedureName);
        }

        public string Name => Interface.Name;

        public HDevProcedureCall CreateCall() => new HDevProcedureCall(this);

        public int GetOutputIconicParamCount() => Interface.IconicOutputs.Count;
        public int GetOutputCtrlParamCount() => Interface.CtrlOutputs.Count;

        /// <summary>Parameter names are counted from 1.</summary>
        public string GetOutputIconicParamName(int index) => At(Interface.IconicOutputs, index);
        public string GetOutputCtrlParamName(int index) => At(Interface.CtrlOutputs, index);

        static string At(List<string> names, int index)
        {
            if (index < 1 || index > names.Count)
                throw new HDevEngineException("Wrong parameter index: " + index);
            return names[index - 1];
        }

        public void Dispose() { }
    }

    public class HDevProcedureCall : IDisposable
    {
        readonly HDevProcedure m_procedure;
        internal readonly Dictionary<string, HObject> IconicInputs = new Dictionary<string, HObject>();
        internal readonly Dictionary<string, HTuple> CtrlInputs = new Dictionary<string, HTuple>();
        bool m_executed;

        public HDevProcedureCall(HDevProcedure procedure)
        {
            m_procedure = procedure;
        }

        public HDevProcedure GetProcedure() => m_procedure;

        public void SetInputIconicParamObject(string name, HObject obj)
        {
            if (!m_procedure.Interface.IconicInputs.Contains(name))
                throw new HDevEngineException("No iconic input parameter " + name + " in procedure " + m_procedure.Name);
            IconicInputs[name] = obj;
        }

        public void SetInputCtrlParamTuple(string name, HTuple tuple)
        {
            if (!m_procedure.Interface.CtrlInputs.Contains(name))
                throw new HDevEngineException("No control input parameter " + name + " in procedure " + m_procedure.Name);
            CtrlInputs[name] = tuple;
        }

        /// <summary>The engine is not rebuilt: the procedure body is not executed.</summary>
        public void Execute()
        {
            m_executed = true;
        }

        public HObject GetOutputIconicParamObject(string name)
        {
            Output(m_procedure.Interface.IconicOutputs, name);
            // Unlike HDevEngine, which hands back the object the procedure computed, this stub
            // always gives a fresh empty but initialized object, so CountObj on it gives 0.
            HOperatorSet.GenEmptyObj(out HObject empty);
            return empty;
        }

        public HTuple GetOutputCtrlParamTuple(string name)
        {
            Output(m_procedure.Interface.CtrlOutputs, name);
            // The control output is likewise always an empty tuple here (Length 0), where
            // HDevEngine would return the value the procedure set.
            return new HTuple();
        }

        void Output(List<string> names, string name)
        {
            if (!m_executed)
                throw new HDevEngineException("Procedure " + m_procedure.Name + " has not been executed");
            if (!names.Contains(name))
                throw new HDevEngineException("No output parameter " + name + " in procedure " + m_procedure.Name);
        }

        public void Dispose() { }
    }
}
