/*
 * Exposes the "ConnectionStrings" configuration section as a dictionary of connection string
 * objects keyed by entry name. The dictionary is built on first read and kept in
 * _ConnectionStrings. Each later read counts the empty values in the cache and in the file, and
 * rebuilds the whole dictionary when the cache holds more empties, so values filled in after the
 * first read are picked up. Any exception during the read makes the property return null.
 */
using OBRIVIA.Interfaces.Datamanager;
using Microsoft.Extensions.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;

namespace OBRIVIA.Context
{
    public class Application : IApplication
    {
        private IConfigurationRoot _ConfigFile;
        
        public Application(Microsoft.Extensions.Configuration.IConfiguration configuration) {
            // The cast throws InvalidCastException when the injected configuration is not a root,
            // for example a section.
            _ConfigFile = (IConfigurationRoot)configuration;
        }
        public IDictionary<string, IConnectionString> ConnectionStrings
        {
            get
            {
                try
                {
                    var connections = _ConfigFile.GetSection("ConnectionStrings");
                    // Example: the cache was built while two entries were empty and the file now
                    // has one empty value, so 2 > 1 triggers a rebuild. Equal or fewer empties
                    // keep the cached dictionary, even if other values changed.
                    int emptyCachedCount = _ConnectionStrings == null ? 0 : _ConnectionStrings.Values.Count(cnn => string.IsNullOrEmpty(cnn.ConnectionString.ToString()));
                    int emptyInFileCount = connections.GetChildren().Count(cnn => string.IsNullOrEmpty(cnn.Value));

                    if (_ConnectionStrings == null || emptyCachedCount > emptyInFileCount)
                    {
                        _ConnectionStrings = new Dictionary<string, IConnectionString>();
                        // Each entry takes its provider from ConnectionStringProviders, else
                        // "System.Data.SqlClient", and a missing value is stored as an empty string.
                        foreach (var cnn in connections.GetChildren())
                        {
                            _ConnectionStrings.Add(
                                cnn.Key, new cnnString
                                {
                                    ConnectionString = cnn.Value ?? "",
                                    Name = cnn.Key,
                                    ProviderName = _ConfigFile.GetSection("ConnectionStringProviders:" + cnn.Key).Value ?? "System.Data.SqlClient"
                                }
                            );
                        }
                    }
                    return _ConnectionStrings;
                }
                catch (Exception ex)
                {
                    return null;
                }
            }
        }
        private Dictionary<string, IConnectionString> _ConnectionStrings;
        /// <summary>
        /// A settable holder for the three values read from configuration.
        /// </summary>
        private class cnnString : IConnectionString
        {
            private string _ConnectionString;
            private string _Name;
            private string _ProviderName;

            public string ConnectionString { get => _ConnectionString; set => _ConnectionString = value; }
            public string Name { get => _Name; set => _Name = value; }
            public string ProviderName { get => _ProviderName; set => _ProviderName = value; }
        }
    }
}
