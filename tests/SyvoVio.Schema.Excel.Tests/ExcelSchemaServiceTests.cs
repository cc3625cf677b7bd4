/*
 * Checks the Excel import end to end, with one config that maps the sample product files. The
 * tests cover container registration, reading xlsx, xls and csv, blank rows and upper-case
 * extensions, and the errors for an empty path or unknown type. They also cover change
 * notification after Init and the watcher passing on only new content. Sample files are opened
 * through the relative folder data, so the working directory must contain it.
 */
using Autofac;
using SyvoVio.Commons.config;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace SyvoVio.Schema.Excel.Tests
{
    public class ExcelSchemaServiceTests
    {
        // Maps the columns of tests/data/products.*
        static SysConfig Config(params string[] watchFiles)
        {
            // Columns 0 to 7 are mapped, and itemCode, traceCode and later columns stay null. The
            // unit table knows only "1", so a unit such as "斤" is expected back unchanged.
            return new SysConfig
            {
                excelSchema = new ExcelSchema
                {
                    watchFiles = watchFiles,
                    codeCol = "0", nameCol = "1", barCodeCol = "2", sellPriceCol = "3", saleUnitCol = "4",
                    madeInCol = "5", storageModeCol = "6", expiryDateCol = "7",
                    sellPriceRate = "0.01",
                    saleUnits = new Dictionary<string, string> { { "1", "个" } },
                }
            };
        }

        /// <summary>
        /// Same registration as the example program, so services resolve here as they do for
        /// callers.
        /// </summary>
        static IContainer Build(SysConfig sysConfig)
        {
            ContainerBuilder builder = new ContainerBuilder();
            builder.RegisterModule<AutofacExcelSchemaModule>();
            builder.RegisterInstance(sysConfig);
            return builder.Build();
        }

        [Fact]
        public void ModuleRegistersTheServiceOnceAndAsISchemaService()
        {
            using IContainer container = Build(Config());
            ExcelSchemaService service = container.Resolve<ExcelSchemaService>();

            // Two resolutions yield one object, so the module must register the service once per
            // container.
            Assert.Same(service, container.Resolve<ExcelSchemaService>());
            Assert.Equal("excel", service.getName());
            Assert.IsType<ExcelSchemaService>(container.Resolve<ISchemaService>());
        }

        [Theory]
        [InlineData("products.xlsx")]
        [InlineData("products.xls")]
        [InlineData("products.csv")]
        public void GetProductsReadsTheFirstSheetByConfiguredColumns(string file)
        {
            using IContainer container = Build(Config());
            List<StoreProductDTO> products = container.Resolve<ISchemaService>()
                .GetProducts(new ImportContext { FilePath = Path.Combine("data", file) });

            Assert.Equal(new[] { "1001", "1002" }, products.Select(p => p.code));
            Assert.Equal(new[] { "苹果", "香蕉" }, products.Select(p => p.name));
            Assert.Equal("6901234567890", products[0].barCode);
            Assert.Equal("0.125", products[0].sellPrice);
            Assert.Equal(new[] { "个", "斤" }, products.Select(p => p.saleUnit));
            Assert.Equal(new[] { "产地=山东", "储存方式=冷藏", "保质期=7天" },
                products[0].productProperties.Select(p => p.name + "=" + p.value));
        }

        [Fact]
        public void GetProductsTakesUpperCaseExtensionsAndBlankRows()
        {
            string file = Path.Combine(Directory.CreateTempSubdirectory().FullName, "PRODUCTS.CSV");
            // A header row, one product and a row of only commas. Two products are expected, so
            // the header is dropped, and the empty row still yields a product whose fields, price
            // included, are empty strings.
            File.WriteAllText(file, "code,name,bar,price,unit,a,b,c\n1001,x,690,12.5,1,a,b,c\n,,,,,,,\n");
            List<StoreProductDTO> products = new ExcelSchemaService(Config()).GetProducts(new ImportContext { FilePath = file });

            Assert.Equal(new[] { "1001", "" }, products.Select(p => p.code));
            Assert.Equal(new[] { "0.125", "" }, products.Select(p => p.sellPrice));
        }

        [Fact]
        public void GetProductsWithoutAFileOrOfAnUnknownTypeThrows()
        {
            ExcelSchemaService service = new ExcelSchemaService(Config());
            // Assert.Throws demands the exact type, so a plain Exception with this message is
            // required, not a subclass.
            Exception e = Assert.Throws<Exception>(() => service.GetProducts(new ImportContext { FilePath = "" }));
            Assert.Equal("文件不能为空", e.Message);

            string file = Path.Combine(Directory.CreateTempSubdirectory().FullName, "products.txt");
            File.WriteAllText(file, "1001");
            e = Assert.Throws<Exception>(() => service.GetProducts(new ImportContext { FilePath = file }));
            Assert.Equal("不支持的文件类型: txt", e.Message);
        }

        [Fact]
        public void InitWatchesConfiguredFilesAndRaisesExcelChangedEvent()
        {
            string file = Path.Combine(Directory.CreateTempSubdirectory().FullName, "watched.csv");
            File.WriteAllText(file, "编码\n1\n");
            using IContainer container = Build(Config("", file + ".missing", file));
            ExcelSchemaService service = container.Resolve<ExcelSchemaService>();
            string changed = null;
            service.ExcelChangedEvent += (sender, e) => changed = e.FullPath;
            service.Init();

            // Reading is no change
            File.ReadAllBytes(file);
            // Gives a spurious notification half a second to arrive before asserting none came.
            Thread.Sleep(500);
            Assert.Null(changed);

            File.WriteAllText(file, "编码\n2\n");
            // Polls for at most 50 × 100 ms, five seconds, and stops once the handler has fired.
            for (int i = 0; i < 50 && changed == null; i++)
            {
                Thread.Sleep(100);
            }
            Assert.Equal(file, changed);
        }

        [Fact]
        public void OnFileChangedReachesTheHandlerOnlyWhenTheContentChanges()
        {
            string file = Path.Combine(Directory.CreateTempSubdirectory().FullName, "watched.csv");
            File.WriteAllText(file, "a");
            int calls = 0;
            // The watcher gets a counting handler and OnFileChanged is called by hand, so no real
            // file-system events or timing are involved.
            ExcelSchemaFileWatcher watcher = new ExcelSchemaFileWatcher(Config(), (sender, e) => calls++);
            FileSystemEventArgs args = new FileSystemEventArgs(WatcherChangeTypes.Changed, Path.GetDirectoryName(file), "watched.csv");

            // With content "a", the first call reaches the handler and the identical second one
            // does not.
            watcher.OnFileChanged(null, args);
            watcher.OnFileChanged(null, args);
            Assert.Equal(1, calls);

            File.WriteAllText(file, "b");
            // The content is now "b", so the handler runs again.
            watcher.OnFileChanged(null, args);
            Assert.Equal(2, calls);
        }
    }
}
