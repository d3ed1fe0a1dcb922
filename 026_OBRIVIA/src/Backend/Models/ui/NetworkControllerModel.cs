/*
 * GetData identifies an object and its parent object, each by name and where string. It adds a
 * Details flag plus integer ParentId and MaxId, which read 0 when not set.
 */
namespace OBRIVIA.Backend.Models.ui
{
    public class NetworkControllerModel
    {
        public class GetData
        {
            public string ObjectName { get; set; }
            public string ObjectWhere { get; set; }
            public string ModuleName { get; set; }
            public bool Details { get; set; }
            public int ParentId { get; set; }
            public int MaxId { get; set; }
            public string ParentObjectName { get; set; }
            public string ParentObjectWhere { get; set; }
        }
    }
}
