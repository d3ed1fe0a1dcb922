using System.Collections.Generic;

namespace OBRIVIA
{
    /// <summary>
    /// The application's connection strings, by name (Context.Application reads them from the
    /// configuration's ConnectionStrings section).
    /// </summary>
    public interface IApplication
    {
        IDictionary<string, OBRIVIA.Interfaces.Datamanager.IConnectionString> ConnectionStrings { get; }
    }
}

namespace OBRIVIA.Interfaces.Datamanager
{
    public interface IConnectionString
    {
        string ConnectionString { get; set; }
        string Name { get; set; }
        string ProviderName { get; set; }
    }
}
