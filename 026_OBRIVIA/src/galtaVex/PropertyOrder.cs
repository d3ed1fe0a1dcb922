/*
 * [Serializable] sort instruction naming an object and one of its properties; Asc true requests
 * ascending order.
 */
using System;

namespace OBRIVIA.galtaVex
{
    [Serializable]
    public class PropertyOrder
    {
        public string? ObjectName { get; set; }
        public string? PropertyName { get; set; }
        public bool Asc { get; set; }
    }
}
