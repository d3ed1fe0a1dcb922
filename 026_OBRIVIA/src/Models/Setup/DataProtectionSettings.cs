/*
 * Holds an optional id and key for data protection; either may be null.
 */
using System;

namespace OBRIVIA.Models.Setup
{
    public class DataProtectionSettings
    {
		public Guid? Id { get; set; }
		public string? Key { get; set; }
	}
}
