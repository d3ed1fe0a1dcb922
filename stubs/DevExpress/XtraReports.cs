// Stand-in for DevExpress Reporting (DevExpress.XtraReports.UI, .Parameters, .Services,
// .Web.ReportDesigner), which no registry serves here. No report engine or renderer is rebuilt:
// an XtraReport only keeps the layout XML it is given and saves that same XML back; a report
// made new, with nothing given, saves an empty <XtraReport Name="..."/> element. The layout is
// not parsed, so Parameters, DataSource, DataMember and FilterString hold only what code sets. ExportToPdf, ExportToXlsx and
// ExportToDocx throw NotSupportedException, because there is no renderer to draw the report.
using System.ComponentModel.Design;
using System.Collections.ObjectModel;
using System.Text;
using System.Xml.Linq;
using DevExpress.XtraReports.Parameters;

namespace DevExpress.XtraReports.UI
{
    public class XtraReport : IServiceContainer, IDisposable
    {
        private readonly ServiceContainer services = new ServiceContainer();
        private byte[] layout;

        public string Name { get; set; }

        public ParameterCollection Parameters { get; } = new ParameterCollection();

        public object DataSource { get; set; }

        public string DataMember { get; set; }

        public string FilterString { get; set; }

        public static XtraReport FromStream(Stream stream, bool loadState)
        {
            var report = new XtraReport();
            report.LoadLayout(stream);
            return report;
        }

        public static XtraReport FromFile(string path, bool loadState)
        {
            using (var stream = File.OpenRead(path))
            {
                return FromStream(stream, loadState);
            }
        }

        public static XtraReport FromXmlFile(string path, bool loadState)
        {
            return FromFile(path, loadState);
        }

        public void LoadLayout(Stream stream)
        {
            using (var copy = new MemoryStream())
            {
                stream.CopyTo(copy);
                layout = copy.ToArray();
            }
        }

        public void SaveLayoutToXml(Stream stream)
        {
            // Changes made to Name, Parameters, DataSource or FilterString after loading never
            // reach the saved XML, where DevExpress saves the report as it stands.
            var bytes = layout ?? Encoding.UTF8.GetBytes(new XElement("XtraReport", new XAttribute("Name", Name ?? "")).ToString());
            stream.Write(bytes, 0, bytes.Length);
        }

        public void SaveLayoutToXml(string path)
        {
            using (var stream = File.Create(path))
            {
                SaveLayoutToXml(stream);
            }
        }

        public void ExportToPdf(Stream stream)
        {
            throw new NotSupportedException("No DevExpress report renderer is available in this build.");
        }

        public void ExportToXlsx(Stream stream)
        {
            throw new NotSupportedException("No DevExpress report renderer is available in this build.");
        }

        public void ExportToDocx(Stream stream)
        {
            throw new NotSupportedException("No DevExpress report renderer is available in this build.");
        }

        public void Dispose()
        {
            services.Dispose();
        }

        void IServiceContainer.AddService(Type serviceType, object serviceInstance) => services.AddService(serviceType, serviceInstance);
        void IServiceContainer.AddService(Type serviceType, object serviceInstance, bool promote) => services.AddService(serviceType, serviceInstance, promote);
        void IServiceContainer.AddService(Type serviceType, ServiceCreatorCallback callback) => services.AddService(serviceType, callback);
        void IServiceContainer.AddService(Type serviceType, ServiceCreatorCallback callback, bool promote) => services.AddService(serviceType, callback, promote);
        void IServiceContainer.RemoveService(Type serviceType) => services.RemoveService(serviceType);
        void IServiceContainer.RemoveService(Type serviceType, bool promote) => services.RemoveService(serviceType, promote);
        object IServiceProvider.GetService(Type serviceType) => services.GetService(serviceType);
    }
}

namespace DevExpress.XtraReports.Parameters
{
    public class Parameter
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public Type Type { get; set; } = typeof(string);
        public object Value { get; set; }
    }

    public class ParameterCollection : Collection<Parameter>
    {
    }
}

namespace DevExpress.XtraReports.Services
{
    public interface IReportProvider
    {
    }
}

namespace DevExpress.XtraReports.Web.ReportDesigner
{
    public class ReportDesignerModel
    {
    }
}
