/*
 * Loads an HDevelop program into an HDevProgram from a plain file, an AES-encrypted file or a byte
 * array, saves it back in plain or encrypted form, and runs its local procedures. Each load ends
 * in CreateHDevProgram(string). Byte arrays and decrypted text are first written to a temporary
 * .hdev file, loaded, and the file is then deleted. FilePath and IsEncryption describe the source
 * file and are shared by the parameterless LoadFromFile and SaveToFile overloads, so they must be
 * set before those are called. RunProcedureCall copies HObject and HTuple inputs into a procedure
 * call, executes it and collects every declared iconic and control output by name.
 */
using HalconDotNet;
using Brarilia.Common;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;


namespace Brarilia.Halcon
{
    /// <summary>
    /// Hdev程序助手类
    /// </summary>
    public class HcProgramHelper : NameObject, IFileLoadAndSave
    {
        /// <summary>
        /// 使用加密hdev时的Aes加密 key加密程序调用
        /// </summary>
        private static string m_strAESKey = "YOUR_AES_KEY_16B";

        /// <summary>
        /// Raw program bytes, set only by LoadFromStream. SaveToFile falls back to them when
        /// FilePath does not name an existing file.
        /// </summary>
        protected byte[] m_aryStream;

        protected HDevProgram m_hDevProgram;

        /// <summary>
        /// HByte程序对象
        /// </summary>
        [JsonIgnore]
        public HDevProgram DevProgram
        {
            get { return m_hDevProgram; }
        }

        [JsonIgnore]
        public bool IsInitialized
        {
            get
            {
                // False both when nothing has been loaded yet and when the HALCON object reports
                // that it is not initialized.
                return m_hDevProgram != null && m_hDevProgram.IsInitialized();
            }
        }

        /// <summary>
        /// 文件路径
        /// </summary>
        public string FilePath { get; set; }

        /// <summary>
        /// 是否加密HDevelop程序
        /// </summary>
        public bool IsEncryption { get; set; }
        /// <summary>
        /// 空对象
        /// </summary>
        public HcProgramHelper()
        { }
        /// <summary>
        /// 根据源程序文件路径初始化
        /// </summary>
        /// <param name="filepath"></param>
        public HcProgramHelper(string filepath, bool isEncryption = false)
        {
            // Sets FilePath and IsEncryption before loading, so a later parameterless SaveToFile
            // writes back to the same file in the same form.
            LoadFromFile(filepath, isEncryption);
        }
        /// <summary>
        /// 通过文件字节流初始化
        /// </summary>
        /// <param name="streams"></param>
        public HcProgramHelper(byte[] streams)
        {
            // FilePath stays unset here, so SaveToFile writes the kept bytes instead of copying a
            // file.
            LoadFromStream(streams);
        }

        // 保存HDevelop源代码  另存为其他文件路径的版本
        public virtual void SaveToFile(string targetFilepath, bool isEncryption)
        {
            // An existing source file takes priority over the kept bytes, and with neither the
            // call throws. For example, a plain file saved with isEncryption true is read as text,
            // AES-encrypted and written to the target.
            if (File.Exists(FilePath))
            {
                // 如果加密状态一样直接COPY文件; the file itself is already the target
                if (this.IsEncryption == isEncryption)
                {
                    // Full paths are compared case-insensitively, so the file is not copied onto
                    // itself. That is the case for the parameterless SaveToFile, where source and
                    // target are both FilePath.
                    if (!string.Equals(Path.GetFullPath(this.FilePath), Path.GetFullPath(targetFilepath), StringComparison.OrdinalIgnoreCase))
                        File.Copy(this.FilePath, targetFilepath, true);
                }
                else if (isEncryption)
                    HdevProgramFileSaveasEncrypt(FilePath, targetFilepath);
                else
                    EncryptedHdevProgramFileSaveasDecrypt(FilePath, targetFilepath);
            }
            else if (m_aryStream != null)
            {
                // Without encryption the bytes are written unchanged. With encryption they are
                // first decoded as UTF-8 text.
                if (!isEncryption)
                    File.WriteAllBytes(targetFilepath, m_aryStream);
                else
                {
                    HdevProgramFileSaveasEncrypt(m_aryStream, targetFilepath);
                }
            }
            else
            {
                throw new Exception("File path is not exists Or byte stream is null! can not save to file");
            }
        }
        public virtual void SaveToFile()
        {
            // When FilePath exists this does nothing, because source and target are the same file
            // with the same encryption flag.
            SaveToFile(FilePath, IsEncryption);
        }

        /// <summary>
        /// 通过字节流生成HALCON源代码
        /// </summary>
        /// <param name="stream">字节流</param>
        public virtual void LoadFromStream(byte[] stream)
        {
            // The bytes are stored before compiling, so they stay available to SaveToFile even if
            // CreateHDevProgram throws.
            this.m_aryStream = stream;
            m_hDevProgram = CreateHDevProgram(m_aryStream);
        }

        /// <summary>
        /// 通过文件路径加载HALCON源代码
        /// </summary>
        /// <param name="filepath">源代码路径</param>
        public virtual void LoadFromFile(string filepath, bool isEncryption)
        {
            // Both properties change before loading, so they keep the new values even if the load
            // throws.
            FilePath = filepath;
            IsEncryption = isEncryption;
            LoadFromFile();
        }
        /// <summary>
        /// 通过文件路径加载HALCON源代码
        /// </summary>
        public virtual void LoadFromFile()
        {
            // An encrypted file is decrypted to text and loaded through a temporary file. A plain
            // file is loaded directly from FilePath.
            if (IsEncryption)
                m_hDevProgram = CreateHDevProgramEncrypted(FilePath);
            else
                m_hDevProgram = CreateHDevProgram(FilePath);
        }

        /// <summary>
        /// 获取所有本地函数名称
        /// </summary>
        /// <returns></returns>
        public string[] GetLocalProcedureNames()
        {
            List<string> list = new List<string>();
            // Requires a loaded program, because m_hDevProgram is used without a null check. Each
            // element of the returned tuple is then read as a string.
            HTuple names = m_hDevProgram.GetLocalProcedureNames();
            for (int i = 0; i < names.Length; i++)
            {
                list.Add(names[i].S);
            }
            return list.ToArray();
        }

        /// <summary>
        /// 运行程序
        /// </summary>
        /// <param name="procedureName">过程名称</param>
        /// <param name="inputs">过程调用输入参数</param>
        /// <param name="outputs">过程调用输出值</param>
        public void RunProcedureCall(string procedureName, ToolTerminalCollection inputs, out ToolTerminalCollection outputs)
        {
            // Null here means no program has been loaded. The exception message names the
            // requested procedure.
            HDevProcedure devProcedure = CreateHDevProcedure(procedureName);
            if (devProcedure == null)
            {
                throw new NullReferenceException("未找到名为" + procedureName + "的函数，请确认函数名称");
            }
            // The procedure and its call are released once the outputs are read, even on failure.
            using (devProcedure)
            using (HDevProcedureCall procedureCall = devProcedure.CreateCall())
            {
                this.RunProcedureCall(procedureCall, inputs, out outputs);
            }
        }

        public void RunProcedureCall(HDevProcedureCall procedureCall, ToolTerminalCollection inputs, out ToolTerminalCollection outputs)
        {
            // Inputs are bound by Name to the procedure's parameter names. A value that is neither
            // HObject nor HTuple throws before Execute, leaving the earlier inputs set on the
            // call.
            foreach (ToolTerminal input in inputs)
            {
                if (input.Value is HObject)
                    procedureCall.SetInputIconicParamObject(input.Name, input.Value as HObject);
                else if (input.Value is HTuple)
                {
                    procedureCall.SetInputCtrlParamTuple(input.Name, input.Value as HTuple);
                }
                else
                {
                    throw new HalconException("输入参数类型必须为HTuple或HObject");
                }
            }
            // Execute runs after all inputs are set, and outputs are read only after it returns.
            procedureCall.Execute();
            outputs = new ToolTerminalCollection();
            HDevProcedure procedure = procedureCall.GetProcedure();
            // Output names come from the procedure definition, so every declared output is
            // returned, iconic ones first and then control ones.
            int outputCount = procedure.GetOutputIconicParamCount();
            for (int i = 0; i < outputCount; i++)
            {
                // HALCON parameter indices start at 1, hence i + 1. With two iconic outputs,
                // indices 1 and 2 are read.
                string key = procedure.GetOutputIconicParamName(i + 1);
                HObject obj = procedureCall.GetOutputIconicParamObject(key);
                // Each output is stored with an explicit HObject or HTuple type; ToDetectionInfo
                // checks ValueType against HTuple.
                outputs.Add(new HcToolTerminal(key, obj, typeof(HObject)));
            }
            outputCount = procedure.GetOutputCtrlParamCount();
            for (int i = 0; i < outputCount; i++)
            {
                string key = procedure.GetOutputCtrlParamName(i + 1);
                HTuple tuple = procedureCall.GetOutputCtrlParamTuple(key);
                outputs.Add(new HcToolTerminal(key, tuple, typeof(HTuple)));
            }
        }

        /// <summary>
        /// 创建或得到函数
        /// </summary>
        /// <param name="procedureName"></param>
        /// <returns></returns>
        public HDevProcedure CreateHDevProcedure(string procedureName)
        {
            // Returns null instead of throwing when no program is loaded; RunProcedureCall checks
            // for this.
            if (m_hDevProgram == null)
            {
                return null;
            }
            // A new HDevProcedure is created on every call, and the caller is responsible for
            // disposing it.
            return new HDevProcedure(m_hDevProgram, procedureName);
        }

        /// <summary>
        /// 从HDevelop程序源文件加载HDvlp程序对象，按当前加密状态读取
        /// </summary>
        /// <param name="filepath"></param>
        public void LoadFromFile(string filepath)
        {
            // Reuses the current IsEncryption, so a helper last used with an encrypted file also
            // reads the new path as encrypted.
            LoadFromFile(filepath, IsEncryption);
        }
        public void SaveToFile(string filepath)
        {
            SaveToFile(filepath, IsEncryption);
        }

        /// <summary>
        /// 从HDevelop程序源文件加载HDvlp程序对象 加密算法的方式实现
        /// </summary>
        /// <param name="filepath"></param>
        /// <returns></returns>
        public static HDevProgram CreateHDevProgramEncrypted(string filepath)
        {
            string srcCode = DecryptHDevProgramEncryptedContents(filepath);
            // The decrypted source is encoded as UTF-8 and compiled through the temporary-file
            // route of CreateHDevProgram(byte[]).
            return CreateHDevProgram(Encoding.UTF8.GetBytes(srcCode));
        }

        /// <summary>
        /// 解密HDevelop源代码
        /// </summary>
        /// <param name="filepath"></param>
        /// <returns></returns>
        public static string DecryptHDevProgramEncryptedContents(string filepath)
        {
            // The whole file is read as text, so an encrypted file holds the AES output as a
            // string.
            string strHDevCode = File.ReadAllText(filepath);
            return DecryptHDevProgramContents(strHDevCode);
        }

        /// <summary>
        /// 解密HDevelop源代码另存到非加密文件
        /// </summary>
        /// <param name="srcFilePath"></param>
        /// <param name="targetFilepath"></param>
        public static void EncryptedHdevProgramFileSaveasDecrypt(string srcFilePath, string targetFilepath)
        {
            // Creates the target directory if needed, then writes the decrypted text.
            LhxFile.CheckAndCreateFilepathDirectory(targetFilepath);
            LhxFile.WriteText(targetFilepath, DecryptHDevProgramEncryptedContents(srcFilePath), false);
        }

        // 将HDevelop原代使用Aes加密后（字节流类型）另存为要的文件路径
        public static void HdevProgramFileSaveasEncrypt(byte[] stream, string targetFilepath)
        {
            // The bytes are decoded as UTF-8 before encryption, so the encrypted file stores text
            // rather than raw bytes.
            string strEncrypt = EncryptHDevProgramContents(Encoding.UTF8.GetString(stream));
            LhxFile.CheckAndCreateFilepathDirectory(targetFilepath);
            File.WriteAllText(targetFilepath, strEncrypt);
        }

        // 将HDevelop原代使用Aes加密后另存为要的文件路径
        public static void HdevProgramFileSaveasEncrypt(string filepath, string targetFilepath)
        {
            string strEncrypt = EncryptHDevProgramContents(File.ReadAllText(filepath));
            LhxFile.CheckAndCreateFilepathDirectory(targetFilepath);
            File.WriteAllText(targetFilepath, strEncrypt);
        }

        /// <summary>
        /// 加密ASE算法
        /// </summary>
        /// <param name="contents"></param>
        /// <returns></returns>
        public static string EncryptHDevProgramContents(string contents)
        {
            // The same static key is used here and in DecryptHDevProgramContents, so text
            // encrypted by one can be read back by the other.
            return Encryption.AESEncrypt(contents, m_strAESKey);
        }

        /// <summary>
        /// 解密算法
        /// </summary>
        /// <param name="encryptContents"></param>
        /// <returns></returns>
        public static string DecryptHDevProgramContents(string encryptContents)
        {
            return Encryption.AESDecrypt(encryptContents, m_strAESKey);
        }

        /// <summary>
        /// 从HDevelop程序源文件加载HDvlp程序对象
        /// </summary>
        /// <param name="filepath"></param>
        /// <returns></returns>
        public static HDevProgram CreateHDevProgram(string filepath)
        {
            // The working directory is captured before loading and restored in finally. Whatever
            // the HALCON load does to it, the caller sees its original directory.
            string curDir = Environment.CurrentDirectory;
            try
            {
                return new HDevProgram(filepath);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                Environment.CurrentDirectory = curDir;
            }
        }

        /// <summary>
        /// 字节流生成HALCON程序
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public static HDevProgram CreateHDevProgram(byte[] bytes)
        {
            HDevProgram program = null;
            // The path is relative to the current working directory, and the file name is the
            // current time down to milliseconds.
            string realPath = ".\\temporary\\" + DateTime.Now.ToString("yyyyMMddHHmmssfff") + ".hdev";
            LhxFile.CheckAndCreateFilepathDirectory(realPath, true);
            try
            {
                File.WriteAllBytes(realPath, bytes);
                program = CreateHDevProgram(realPath);
            }
            catch (Exception ex)
            {
                // Failures are logged and thrown on, so no caller keeps a null program.
                LogManage.LogException(LogLevel.Fatal, "CreateHDevProgram faild!", ex);
                throw;
            }
            finally
            {
                // The temporary file is deleted whether or not loading succeeded; the returned
                // program is used after the file is gone.
                File.Delete(realPath);
            }
            return program;
        }
    }
}
