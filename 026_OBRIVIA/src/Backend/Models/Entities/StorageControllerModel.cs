/*
 * Save wraps a single KeyValuePairs array and has no other state or behavior.
 */
using OBRIVIA.Utilities.General;

namespace OBRIVIA.Backend.Models.Entities
{
    public class StorageControllerModel
    {
        public class Save
        {
            public KeyValuePairs[] Properties { get; set; }
        }

    }
}
