/*
 * Root configuration object; its one setting is the Excel import schema.
 */
namespace SyvoVio.Commons.config
{
    /// <summary>
    /// 系统配置，由调用方传入
    /// </summary>
    public class SysConfig
    {
        public ExcelSchema excelSchema { get; set; }
    }
}
