/*
 * Reply after configuring a connection: optional confirmation text, the action taken, whether a
 * project exists, and its name.
 */
using System;

namespace OBRIVIA.Models.Setup
{
    public class ResponseConfigureConnection
    {
        public string? ConfirmationMessage { get; set; }
        public ConfigureDatabaseAction Action { get; set; }
        public bool HasProjectConfigured { get; set; }
        public string ProjectName { get; set; } = string.Empty;
    }
}
