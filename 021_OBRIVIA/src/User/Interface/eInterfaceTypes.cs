namespace OBRIVIA.User.Interface
{
    /// This is the enumerator that defines different types
    #region eInterfaceTypes
    enum eInterfaceTypes
    {
        /// <summary>
        /// All values are negative, with All being -1.
        /// </summary>
        Web = -3,
        Mobile = -2,
        All = -1
    }
    #endregion //eInterfaceTypes
}
