using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Brarilia.Common
{
    public enum LogLevel { Notice, Error, Fatal }

    /// <summary>Writes log entries to the trace listeners.</summary>
    public static class LogManage
    {
        public static void LogException(LogLevel level, string message, Exception ex, string source = null)
        {
            Trace.WriteLine(string.Format("[{0}] {1:yyyy-MM-dd HH:mm:ss.fff} {2}{3}: {4}", level, DateTime.Now, message,
                string.IsNullOrEmpty(source) ? "" : " (" + source + ")", ex));
        }
    }

    /// <summary>Type questions about values.</summary>
    public static class TypeInfo
    {
        public static bool IsFloat(Type type)
        {
            return type == typeof(float) || type == typeof(double) || type == typeof(decimal);
        }

        public static bool IsNumber(Type type)
        {
            return IsFloat(type) || type == typeof(byte) || type == typeof(sbyte) || type == typeof(short) || type == typeof(ushort)
                || type == typeof(int) || type == typeof(uint) || type == typeof(long) || type == typeof(ulong);
        }
    }

    public static class DataConvert
    {
        /// <summary>The value as an int, or defaultValue when it cannot be converted.</summary>
        public static int ToInt32(object value, int defaultValue)
        {
            try
            {
                return Convert.ToInt32(value);
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }
    }

    /// <summary>AES (CBC, PKCS7) with a 16-byte text key; the cipher text is base64, the random IV in front of it.</summary>
    public static class Encryption
    {
        public static string AESEncrypt(string plainText, string key)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = Encoding.UTF8.GetBytes(key);
                aes.GenerateIV();
                byte[] plain = Encoding.UTF8.GetBytes(plainText);
                using (ICryptoTransform encryptor = aes.CreateEncryptor())
                {
                    byte[] cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
                    byte[] result = new byte[aes.IV.Length + cipher.Length];
                    aes.IV.CopyTo(result, 0);
                    cipher.CopyTo(result, aes.IV.Length);
                    return Convert.ToBase64String(result);
                }
            }
        }

        public static string AESDecrypt(string cipherText, string key)
        {
            byte[] data = Convert.FromBase64String(cipherText.Trim());
            using (Aes aes = Aes.Create())
            {
                aes.Key = Encoding.UTF8.GetBytes(key);
                byte[] iv = new byte[aes.BlockSize / 8];
                Array.Copy(data, iv, iv.Length);
                aes.IV = iv;
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                    return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, iv.Length, data.Length - iv.Length));
            }
        }
    }

    /// <summary>File helpers.</summary>
    public class FenvozaFile
    {
        /// <summary>
        /// Creates the directory of a file path when it is missing; deleteExistingFile removes a file
        /// already at the path. Backslashes separate folders on every system.
        /// </summary>
        public static void CheckAndCreateFilepathDirectory(string filepath, bool deleteExistingFile = false)
        {
            string directory = Path.GetDirectoryName(Path.GetFullPath(filepath.Replace('\\', Path.DirectorySeparatorChar)));
            if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                Directory.CreateDirectory(directory);
            if (deleteExistingFile && File.Exists(filepath))
                File.Delete(filepath);
        }

        public static void WriteText(string filepath, string text, bool append)
        {
            if (append)
                File.AppendAllText(filepath, text);
            else
                File.WriteAllText(filepath, text);
        }

        /// <summary>Reads an image from memory, so the file is not kept open.</summary>
        public static Image ReadImage(string filepath)
        {
            return Image.FromStream(new MemoryStream(File.ReadAllBytes(filepath)));
        }
    }

    /// <summary>The same file helpers under their other name.</summary>
    public class LhxFile : FenvozaFile { }
}
