using OBRIVIA.Utilities.General;
using System;

namespace OBRIVIA.Backend.Models.ui
{
    /// <summary>
    /// Request and response shapes for the record comment thread.
    /// </summary>
    public class ChatterControllerModel
    {
        public ChatterControllerModel() { }

        /// <summary>
        /// Clase que encapsula las propiedades necesarias para obtener los mensajes del chatter
        /// </summary>
        public class GetMessages
        {
            public string ObjectName { get; set; }
            /// <summary>
            /// Nullable, so a request with no record id binds to null rather than zero.
            /// </summary>
            public int? ObjectId { get; set; }
        }

        /// <summary>
        /// Clase que encapsula las propiedades necesarias para añadir un mensaje
        /// </summary>
        public class SetMessage
        {
            public string DestinationObjectName { get; set; }
            public int? DestinationObjectId { get; set; }
            /// <summary>
            /// Null for a top-level message; otherwise the id of the message being replied to.
            /// </summary>
            public Guid? DestinationParentMessage { get; set; }
            public string Content { get; set; }
            /// <summary>
            /// Each attachment carries its file name and Base64 content.
            /// </summary>
            public ChatterAttachment[] Attachments { get; set; }
            public string ContentMarked { get; set; }
            /// <summary>
            /// Mentions travel as one string, not as a list of Mention objects.
            /// </summary>
            public string Mentions { get; set; }
            public string ChatterLink { get; set; }
        }

        /// <summary>
        /// Clase que encapsula las propiedades necesarias para actualizar los mensajes del chatter
        /// </summary>
        public class UpdateMessage
        {
            /// <summary>
            /// The message id is a string here, while the parent message id in SetMessage is a
            /// Guid.
            /// </summary>
            public string MessageId { get; set; }
            public string Content { get; set; }
            public ChatterAttachment[] Attachments { get; set; }
            public string ContentMarked { get; set; }
            public string Mentions { get; set; }
            /// <summary>
            /// The destination is sent again with an update or delete, alongside the message id.
            /// </summary>
            public string DestinationObjectName { get; set; }
            public int? DestinationObjectId { get; set; }
            public string ChatterLink { get; set; }
        }

        /// <summary>
        /// Clase que encapsula las propiedades de los ficheros adjuntos 
        /// </summary>
        public class ChatterAttachment
        {
            public string name { get; set; }
            public string base64 { get; set; }
        }

        /// <summary>
        /// Clase que encapsula las propiedades necesarias para borrar los mensajes del chatter
        /// </summary>
        public class DeleteMessage
        {
            public string MessageId { get; set; }
            public string DestinationObjectName { get; set; }
            public int? DestinationObjectId { get; set; }
        }

        /// <summary>
        /// Clase que encapsula las propiedades necesarias para conseguir el listado de menciones
        /// </summary>
        public class SetMentions
        {
            public string ObjectName { get; set; }            
        }

        /// <summary>
        /// Clase que encapsula las propiedades de las etiquetas del chatter
        /// </summary>
        public class Mention
        {
            public string id { get; set; }
            public string name { get; set; }
            public string avatar { get; set; }
            public string type { get; set; }
            public string email { get; set; }
            public string value { get; set; }
        }

    }
}
