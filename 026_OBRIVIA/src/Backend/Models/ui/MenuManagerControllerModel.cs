/*
 * Menu-manager request shapes of one to three string properties; RelocateMenu passes the menu Id,
 * Order and ParentId, with Order typed as a string.
 */
namespace OBRIVIA.Backend.Models.ui
{
    public class MenuManagerControllerModel
    {
        public class GetAppMenus
        {
            public string? AppName { get; set; }
        }
        public class AddNew
        {
            public string? AppName { get; set; }
        }
        public class DeleteMenu
        {
            public string MenuId { get; set; }
        }
        public class RelocateMenu
        {
            public string? Id { get; set; }
            public string? Order { get; set; }
            public string? ParentId { get; set; }
        }
    }
}
