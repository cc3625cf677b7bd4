/*
 * Describes how spreadsheet rows become products: the files to watch, the column of each field, a
 * price multiplier and a lookup from cell text to unit names.
 */
using System.Collections.Generic;

namespace SyvoVio.Commons.config
{
    /// <summary>
    /// Excel导入配置：监听的文件，以及各字段所在的列（从0开始，空则不读）
    /// </summary>
    public class ExcelSchema
    {
        public string[] watchFiles { get; set; }

        public string codeCol { get; set; }
        public string nameCol { get; set; }
        public string barCodeCol { get; set; }
        /// <summary>
        /// The cell here is multiplied by sellPriceRate; the tests pair a rate of "0.01" with 12.5
        /// and expect "0.125".
        /// </summary>
        public string sellPriceCol { get; set; }
        public string saleUnitCol { get; set; }
        public string itemCodeCol { get; set; }
        public string traceCodeCol { get; set; }
        public string madeInCol { get; set; }
        public string storageModeCol { get; set; }
        public string expiryDateCol { get; set; }
        public string mixtureCol { get; set; }
        public string produceDateCol { get; set; }
        public string vendorNameCol { get; set; }
        public string vendorAddressCol { get; set; }
        public string levelCol { get; set; }

        /// <summary>
        /// 售价倍率，乘以单元格中的价格
        /// </summary>
        public string sellPriceRate { get; set; }

        /// <summary>
        /// 单位对照表：单元格原文 -> 单位名称
        /// </summary>
        public Dictionary<string, string> saleUnits { get; set; }

        /// <summary>
        /// 对照表中没有的原文原样返回
        /// </summary>
        public string getSaleUnitName(string saleUnit)
        {
            // A null table returns the input unchanged, while a null saleUnit with a table present
            // makes TryGetValue throw ArgumentNullException. With {"1":"个"}, "1" gives "个" and "斤"
            // comes back as "斤".
            if (saleUnits != null && saleUnits.TryGetValue(saleUnit, out string name))
            {
                return name;
            }
            return saleUnit;
        }
    }
}
