using System;
using System.Collections.Generic;
using System.Linq;


namespace Security
{
    /// <summary>
    /// Very simple class
    /// </summary>
    [Serializable()]
    public class UserFilterPropertySecurity
    {
        internal string _SearchId;
        internal string _ObjectName;
        internal string _PropertyName;
        internal bool _CanView;

        public bool CanView { get { return _CanView; } }
 
        internal string CombinedKey
        {
            // Key parts are joined with '-'; the three-part Remove and Contains must build keys in
            // this same format to find an entry.
            get { return (_SearchId + "-" + _ObjectName + "-" + _PropertyName); }
        }

        public UserFilterPropertySecurity()
        {
        }
    }


    /// <summary>
    /// A Dictionary of String/UserFilterPropertySecurity pairs.
    /// </summary>
    [global::System.Serializable()]
    public class UserFilterPropertySecurityCollection : OBRIVIA.Utilities.General.ClassCollection<UserFilterPropertySecurity>
    {
        /// <summary>
        /// Adds an element to the Dictionary.
        /// </summary>
        /// <param name="UserFilterPropertySecurity">UserFilterPropertySecurity to add to the dictionary.</param>
        /// <returns>Returns true.</returns>
        public bool Add(UserFilterPropertySecurity UserFilterPropertySecurity)
        {

            try
            {
                // Any exception from the base Add, such as one thrown when the key is already
                // present, is turned into false instead of being raised.
                this.Add(UserFilterPropertySecurity.CombinedKey, UserFilterPropertySecurity);
                return true;
            }
            catch (Exception )
            {

                return false;
            }
        }
        /// <summary>
        /// Remove a a element on the dictionary by his UserFilterPropertySecurity
        /// </summary>
        /// <param name="UserFilterPropertySecurity">The UserFilterPropertySecurity to remove</param>
        /// <returns>True if the operation was succesfull</returns>
        public bool Remove(UserFilterPropertySecurity UserFilterPropertySecurity)
        {
            try
            {
                // Removal is by the computed key only, so any instance with the same three parts
                // removes the stored entry.
                this.Remove(UserFilterPropertySecurity.CombinedKey);
                return true;
            }
            catch (Exception )
            {

                return false;
            }
        }

        /// <summary>
        /// Remove an element from the dictionary
        /// </summary>
        /// <param name="SearchId">Id of the Search</param>
        /// <param name="ObjectName">Name of the object</param>
        /// <param name="PropertyName">Name of the Property</param>
        /// <returns>True if the operation was succesfull</returns>
        public bool Remove(string SearchId, string ObjectName, string PropertyName)
        {
            try
            {
                // Same key format as CombinedKey, so this finds entries added by Add without
                // needing an instance.
                this.Remove(SearchId + "-" + ObjectName + "-" + PropertyName);
                return true;
            }
            catch (Exception)
            {

                return false;
            }
        }

        public bool Contains(string SearchId, string ObjectName, string PropertyName)
        {
            try
            {
                // Only the key is checked, not CanView, so a present entry may still deny viewing.
                return (this.Keys.Contains(SearchId + "-" + ObjectName + "-" + PropertyName));
            }
            catch (Exception)
            {

                // Any lookup failure is treated as not present.
                return false;
            }
        }
    }
}
