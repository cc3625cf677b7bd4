/*
 * Carries the input for one import: the path of the file to read.
 */
namespace SyvoVio.Schema
{
    public class ImportContext
    {
        /// <summary>
        /// 要导入的文件
        /// </summary>
        public string FilePath { get; set; }
    }
}
