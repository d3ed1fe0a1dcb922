/*
 * Plain data holder for one search: object, collection, filter text, count and order; Active
 * starts true.
 */
namespace OBRIVIA.Filtering
{
    public class SearchCriteria
    {
        public string SearchId;
        public string ObjectName;
        public string CollectionName;
        public string Descrip;
        public string IconClass;
        public int Count;
        public string Filter;
        public int Order;
        public bool Active = true;
    }
}
