/*
 * Holds whether the node with a given id may be viewed; starts false.
 */
using System;

namespace OBRIVIA.Security
{
    [Serializable]
    public class UserNodeSecurity
    {
        internal string _NodeId;
        internal bool _CanView;

        public UserNodeSecurity()
        {
        }
    }
}
