/*
 * Holds four library descriptor strings, each starting as "__default__". Every setter writes only
 * while Language still equals "__default__", so assigning any other Language locks all four
 * fields.
 */
using UnityEngine;

public class LibInfo
{
    private string author;
    private string libName;
    private string updateDate;
    private string language;
    public LibInfo()
    {
        author = "__default__";
        libName = "__default__";
        updateDate = "__default__";
        language = "__default__";
    }

    public string Author
    {
        get
        {
            return author;
        }
        set
        {
            // Set Author, LibName and UpdateDate before Language. After Language changes, this
            // check fails and later assignments are dropped without any error.
            if (language == "__default__")
                author = value;
        }
    }

    public string LibName
    {
        get
        {
            return libName;
        }
        set
        {
            if (language == "__default__")
                libName = value;
        }
    }

    public string UpdateDate
    {
        get
        {
            return updateDate;
        }
        set
        {
            if (language == "__default__")
                updateDate = value;
        }
    }

    public string Language
    {
        get
        {
            return language;
        }
        set
        {
            // Assigning "__default__" itself leaves the object writable.
            if (language == "__default__")
                language = value;
        }
    }
}
