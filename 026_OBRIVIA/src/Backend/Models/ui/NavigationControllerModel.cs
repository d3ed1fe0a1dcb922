/*
 * Navigation-tree request shapes, each keyed by a node, parent or area id string.
 */
namespace OBRIVIA.Backend.Models.ui
{
    public class NavigationControllerModel
    {
        public class GetNodesById
        {
            public string ParentId { get; set; }
            public bool HideAutoSQLNodes { get; set; }
        }
        public class GetAreaNode
        {
            public string ParentId { get; set; }
        }
        public class GetProcessesNodes
        {
            public string AreaId { get; set; }
            public string? Source { get; set; }
            public string? Target { get; set; }
        }
        public class DeleteNode
        {
            public string NodeId { get; set; }
        }
        /// <summary>
        /// Order is an int? here, whereas MenuManagerControllerModel.RelocateMenu takes its Order
        /// as a string, so the two relocate shapes are not interchangeable.
        /// </summary>
        public class RelocateNode
        {
            public string? Id { get; set; }
            public string? ParentId { get; set; }
            public int? Order { get; set; }
        }
    }
}
