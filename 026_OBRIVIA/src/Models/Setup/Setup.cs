/*
 * Describes the app's hosting, either IIS by instance, pool and virtual path, or Kestrel by
 * process and port; object initializers must set every required member.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;

namespace OBRIVIA.Models.Setup
{
    public class IISConfig
    {

        public required int InstanceId { get; set; }
        public required string PoolName { get; set; } 
        public required string VirtualPath { get; set; } 
    }


    public class KestrelConfig
    {

        public required int ProcessId { get; set; } 
        public required string PortNumber { get; set; } 
    }

  
}
