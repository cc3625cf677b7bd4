/*
 * Reads product rows from an Excel or CSV file into product objects, using the column indexes in
 * the configured excel schema. It also relays file-change events from the watcher to its own
 * public event. Init must run before any change is reported, because it creates the watcher with
 * OnExcelChanged as the handler. GetProducts reads only the first sheet, skips its first row and
 * maps each later row through ParseLine.
 */
using ExcelDataReader;
using NLog;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using SyvoVio.Commons.config;
using SyvoVio.Commons.util;

namespace SyvoVio.Schema.Excel
{
    public class ExcelSchemaService : ISchemaService
    {
        private static Logger log = LogManager.GetCurrentClassLogger();

        SysConfig _sysConfig;
        ExcelSchemaFileWatcher _autoWatch;

        /// <summary>
        /// Raised for each change the watcher forwards, with the watcher's sender and event args
        /// passed through unchanged.
        /// </summary>
        public event FileSystemEventHandler ExcelChangedEvent;

        // ExcelDataReader需要代码页1252，.NET默认不带
        static ExcelSchemaService()
        {
            // This runs once per process in the static constructor, before any instance can create
            // a reader.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        public ExcelSchemaService(SysConfig sysConfig)
        {
            this._sysConfig = sysConfig;
        }

        public string getName()
        {
            return "excel";
        }

        public void Init()
        {
            // The watchers are built from the config as it stands at this call, so later edits to
            // the watch list are not seen.
            _autoWatch = new ExcelSchemaFileWatcher(_sysConfig, OnExcelChanged);
        }

        public List<StoreProductDTO> GetProducts(ImportContext context)
        {
            // This check comes first so that an empty path fails with this message rather than
            // with a file-open error.
            if (string.IsNullOrEmpty(context.FilePath))
            {
                throw new Exception("文件不能为空");
            }

            List<StoreProductDTO> list = new List<StoreProductDTO>();
            // The file is opened read-only, and FileMode.Open throws if the file does not exist.
            using (FileStream streamData = File.Open(context.FilePath, FileMode.Open, FileAccess.Read))
            {
                using (IExcelDataReader excelReaderData = getDataReader(streamData))
                {
                    // With default settings, AsDataSet keeps the sheet's first row as a data row,
                    // and the loop below skips it as a header. A sheet with one row or none gives
                    // an empty list.
                    DataTable dtData = excelReaderData.AsDataSet().Tables[0];

                    log.Info("正在上传文件" + context.FilePath + "的表格0中的数据....");

                    for (int i = 1; i < dtData.Rows.Count; i++)
                    {
                        //一行一行 读取并解析
                        DataRow row = dtData.Rows[i];
                        // ParseLine never gets a null row here, so each table row after the first
                        // yields one entry, even if its cells are empty.
                        StoreProductDTO storeProduct = ParseLine(_sysConfig.excelSchema, row);
                        list.Add(storeProduct);
                    }
                    log.Info("\n上传完成");
                }
            }

            return list;
        }

        /// <summary>
        /// 获取数据流
        /// </summary>
        /// <param name="streamData">文件数据流</param>
        /// <returns></returns>
        private IExcelDataReader getDataReader(FileStream streamData)
        {
            //获取数据流
            string extension = streamData.Name.Substring(streamData.Name.LastIndexOf(".") + 1).ToLower();
            // The extension is the text after the last dot, lowercased, so "Stock.XLSX" gives
            // "xlsx"; a path with no dot yields the whole path and falls through to the exception.
            if (extension.Equals("xlsx"))
            {
                return ExcelReaderFactory.CreateOpenXmlReader(streamData);
            }
            else if (extension.Equals("xls"))
            {
                // The binary xls reader relies on the code page provider registered in the static
                // constructor.
                return ExcelReaderFactory.CreateBinaryReader(streamData);
            }
            else if (extension.Equals("csv"))
            {
                return ExcelReaderFactory.CreateCsvReader(streamData);
            }
            // No reader is made for other types, and the caller's using block still closes the
            // stream.
            throw new Exception("不支持的文件类型: " + extension);
        }

        /// <summary>
        /// 一行行解析excel数据
        /// </summary>
        /// <param name="schema"></param>
        /// <param name="row"></param>
        /// <returns></returns>
        private StoreProductDTO ParseLine(ExcelSchema schema, DataRow row)
        {
            if (row == null)
            {
                return null;
            }

            StoreProductDTO storeProduct = new StoreProductDTO();
            // Each schema field holds a zero-based column index as text. An empty field leaves the
            // product field unset. Non-numeric text makes Convert.ToInt32 throw, and so does an
            // index past the row's last column.
            if (!string.IsNullOrEmpty(schema.codeCol))
            {
                // A DBNull cell becomes an empty string through ToString.
                storeProduct.code = row[Convert.ToInt32(schema.codeCol)].ToString();
            }
            if (!string.IsNullOrEmpty(schema.nameCol))
            {
                storeProduct.name = row[Convert.ToInt32(schema.nameCol)].ToString();
            }
            if (!string.IsNullOrEmpty(schema.barCodeCol))
            {
                storeProduct.barCode = row[Convert.ToInt32(schema.barCodeCol)].ToString();
            }
            if (!string.IsNullOrEmpty(schema.sellPriceCol))
            {
                // The rate scales the cell's price, e.g. price "12.5" with rate "0.01" gives
                // "0.125"; an empty price cell is passed through, a non-numeric one throws.
                string price = row[Convert.ToInt32(schema.sellPriceCol)].ToString();
                if (!string.IsNullOrEmpty(schema.sellPriceRate) && !string.IsNullOrEmpty(price))
                {
                    // Both conversions use the current culture, so whether a comma or a point is
                    // read as the decimal separator depends on the machine setting.
                    storeProduct.sellPrice = (Convert.ToDecimal(price) * Convert.ToDecimal(schema.sellPriceRate)).ToString();
                }
                else
                {
                    // Without a rate or a price the cell text is passed through unchecked.
                    storeProduct.sellPrice = price;
                }
            }
            if (!string.IsNullOrEmpty(schema.saleUnitCol))
            {
                // The unit cell text goes through the schema's getSaleUnitName instead of being
                // copied as is.
                storeProduct.saleUnit = schema.getSaleUnitName(row[Convert.ToInt32(schema.saleUnitCol)].ToString());
            }
            if (!string.IsNullOrEmpty(schema.itemCodeCol))
            {
                storeProduct.itemCode = row[Convert.ToInt32(schema.itemCodeCol)].ToString();
            }
            if (!string.IsNullOrEmpty(schema.traceCodeCol))
            {
                storeProduct.traceCode = row[Convert.ToInt32(schema.traceCodeCol)].ToString();
            }
            if (!string.IsNullOrEmpty(schema.madeInCol))
            {
                // The remaining optional columns become name-value properties, appended in this
                // fixed order: origin, storage method, shelf life, ingredients, production date,
                // supplier name, supplier address and grade. The Chinese labels are stored as the
                // keys.
                storeProduct.productProperties.Add(new ProductPropertyDTO("产地", row[Convert.ToInt32(schema.madeInCol)].ToString()));
            }
            if (!string.IsNullOrEmpty(schema.storageModeCol))
            {
                storeProduct.productProperties.Add(new ProductPropertyDTO("储存方式", row[Convert.ToInt32(schema.storageModeCol)].ToString()));
            }
            if (!string.IsNullOrEmpty(schema.expiryDateCol))
            {
                storeProduct.productProperties.Add(new ProductPropertyDTO("保质期", row[Convert.ToInt32(schema.expiryDateCol)].ToString()));
            }
            if (!string.IsNullOrEmpty(schema.mixtureCol))
            {
                storeProduct.productProperties.Add(new ProductPropertyDTO("配料", row[Convert.ToInt32(schema.mixtureCol)].ToString()));
            }
            if (!string.IsNullOrEmpty(schema.produceDateCol))
            {
                storeProduct.productProperties.Add(new ProductPropertyDTO("生产日期", row[Convert.ToInt32(schema.produceDateCol)].ToString()));
            }
            if (!string.IsNullOrEmpty(schema.vendorNameCol))
            {
                storeProduct.productProperties.Add(new ProductPropertyDTO("供应商名称", row[Convert.ToInt32(schema.vendorNameCol)].ToString()));
            }
            if (!string.IsNullOrEmpty(schema.vendorAddressCol))
            {
                storeProduct.productProperties.Add(new ProductPropertyDTO("供应商地址", row[Convert.ToInt32(schema.vendorAddressCol)].ToString()));
            }
            if (!string.IsNullOrEmpty(schema.levelCol))
            {
                storeProduct.productProperties.Add(new ProductPropertyDTO("等级", row[Convert.ToInt32(schema.levelCol)].ToString()));
            }

            return storeProduct;
        }

        private void OnExcelChanged(object sender, FileSystemEventArgs e)
        {
            // With no subscribers the change is dropped, yet the watcher has already recorded the
            // file's hash, so the same content is not raised again.
            if (ExcelChangedEvent != null)
            {
                ExcelChangedEvent(sender, e);
            }
        }
    }
}
