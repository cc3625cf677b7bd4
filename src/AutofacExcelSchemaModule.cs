/*
 * Registers the Excel schema service with Autofac as one shared instance, and registers every type
 * in this assembly whose name ends in "Service" under its interfaces.
 */
using Autofac;
using System.Reflection;

namespace SyvoVio.Schema.Excel
{
    public class AutofacExcelSchemaModule : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            builder.RegisterType<ExcelSchemaService>().AsSelf().SingleInstance();
            // PreserveExistingDefaults keeps an earlier registration of the same interface as the
            // default, so this scan does not override it.
            builder
                .RegisterAssemblyTypes(assembly)
                .Where(t => t.Name.EndsWith("Service"))
                .AsImplementedInterfaces()
                .PreserveExistingDefaults()
                .SingleInstance();
        }
    }
}
