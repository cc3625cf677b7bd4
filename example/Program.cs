/*
 * Runs the Excel import from the command line. It reads a SysConfig JSON file named by the first
 * argument and wires ExcelSchemaService through Autofac. It prints the products of each further
 * file, and prints a file again whenever the service reports it changed, until Enter is pressed.
 */
using Autofac;
using NLog;
using SyvoVio.Commons.config;
using SyvoVio.Schema;
using SyvoVio.Schema.Excel;
using System;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace Example
{
    /// <summary>
    /// 示例：调用方的部分。参数一为SysConfig的JSON文件，其余参数为要导入的文件
    /// </summary>
    public class Program
    {
        public static void Main(string[] args)
        {
            LogManager.Setup().LoadConfiguration(c => c.ForLogger().WriteToConsole());
            // System.Text.Json matches names case-sensitively by default, so the JSON keys must be
            // spelled exactly as excelSchema, codeCol and so on; with no arguments args[0] throws
            // IndexOutOfRangeException.
            SysConfig sysConfig = JsonSerializer.Deserialize<SysConfig>(File.ReadAllText(args[0]));

            ContainerBuilder builder = new ContainerBuilder();
            builder.RegisterModule<AutofacExcelSchemaModule>();
            builder.RegisterInstance(sysConfig);
            using IContainer container = builder.Build();

            ExcelSchemaService service = container.Resolve<ExcelSchemaService>();
            // 文件变化后重新导入
            service.ExcelChangedEvent += (sender, e) => Print(service, e.FullPath);
            service.Init();

            // With only the config argument nothing is printed, but the program still waits for
            // change events.
            foreach (string file in args.Skip(1))
            {
                Print(service, file);
            }
            Console.WriteLine("监听中，回车退出");
            Console.ReadLine();
        }

        static void Print(ExcelSchemaService service, string file)
        {
            foreach (StoreProductDTO p in service.GetProducts(new ImportContext { FilePath = file }))
            {
                Console.WriteLine(string.Join(" | ", p.code, p.name, p.barCode, p.sellPrice, p.saleUnit, p.itemCode, p.traceCode,
                    string.Join(", ", p.productProperties.Select(x => x.name + "=" + x.value))));
            }
        }
    }
}
