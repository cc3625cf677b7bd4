/*
 * Wraps File.ReadAllBytes, so a missing file throws rather than returning null.
 */
using System.IO;

namespace SyvoVio.Commons.util
{
    public class IOUtil
    {
        /// <summary>
        /// 读取文件全部内容
        /// </summary>
        public static byte[] readFromFile(string path)
        {
            return File.ReadAllBytes(path);
        }
    }
}
