/*
 * Collects, in one object, a search object's table, its key and property collections, and two
 * string-keyed lookups of PathObject and PropertySelects entries. PathObject pairs an object name
 * with its table and table keys. PropertySelects carries a SQL sentence with a display field and a
 * value field collection.
 */
using System.Collections.Generic;

public class WhereExistsBuilder
{
    private string _searchObjectTable;
    private OBRIVIA.Utilities.General.BaseCollection _searchObjectKeys;
    private OBRIVIA.Utilities.General.BaseCollection _searchProperties;
    private Dictionary<string, PathObject> _pathObjects;
    private Dictionary<string, PropertySelects> _propertySelects;

    public WhereExistsBuilder(
        string searchObjectTable, 
        OBRIVIA.Utilities.General.BaseCollection searchObjectKeys, 
        OBRIVIA.Utilities.General.BaseCollection searchProperties,
        Dictionary<string, PathObject> pathObjects,
        Dictionary<string, PropertySelects> propertySelects)
    {
        // Each argument is kept by reference without null checks, so later changes to the caller's
        // collections or dictionaries are seen here.
        this._searchObjectTable = searchObjectTable;
        this._searchObjectKeys = searchObjectKeys;
        this._searchProperties = searchProperties;
        this._pathObjects = pathObjects;
        this._propertySelects = propertySelects;
    }

    public string GetExists()
    {
        return "";
    }
}

public class PathObject
{
    public string ObjectName;
    public string ObjectTable;
    public OBRIVIA.Utilities.General.BaseCollection TableKeys;
}

public class PropertySelects
{
    public string SqlSentence;
    public string DisplayField;
    public OBRIVIA.Utilities.General.BaseCollection ValueField;
}
