/*
 * Contract for a product import source: a name, a setup call, and file-to-product conversion.
 */
using System.Collections.Generic;

namespace SyvoVio.Schema
{
    /// <summary>
    /// 商品导入方式
    /// </summary>
    public interface ISchemaService
    {
        string getName();

        void Init();

        List<StoreProductDTO> GetProducts(ImportContext context);
    }
}
