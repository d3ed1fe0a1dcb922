/*
 * Declares two property-only shapes for security settings that share SecurityType, SecurityKey and
 * the optional SecurityKey2 and SecurityKey3; SetSecurity adds the item, its value and an id.
 * Nothing links the two classes, so a change to the shared properties must be made in both.
 */
namespace OBRIVIA.Backend.Models.Entities
{
    public class SecurityControllerModel
    {
        public class SetSecurity
        {
            public string SecurityType { get; set; }
            public string SecurityKey { get; set; }
            public string? SecurityKey2 { get; set; }
            public string SecurityItem { get; set; }
            public string SecurityItemValue { get; set; }
            public string SecurityId { get; set; }
            public string? SecurityKey3 { get; set; }
        }
        public class getObjectKey
        {
            public string SecurityType { get; set; }
            public string SecurityKey { get; set; }
            public string? SecurityKey2 { get; set; }
            public string? SecurityKey3 { get; set; }
        }
    }
}
