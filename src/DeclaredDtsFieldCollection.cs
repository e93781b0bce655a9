/*
 * Wraps a fixed array of declared fields and extracts their names or IDs in array order.
 */
using System.Linq;

namespace CyneZo
{
  public class DeclaredDtsFieldCollection
  {
    private DeclaredDtsField[] _dtsFields;

    /// <summary>
    /// The params array is stored as given, and Fields returns that same array.
    /// </summary>
    public DeclaredDtsFieldCollection(params DeclaredDtsField[] dtsFields)
    {
      _dtsFields = dtsFields;
    }

    public DeclaredDtsField[] Fields
    {
      get
      {
        return _dtsFields;
      }
    }

    /// <summary>
    /// Returns null rather than an empty array when there are no fields; GetFieldIDs below does the
    /// same for a null or empty argument.
    /// </summary>
    public string[] GetFieldNames()
    {
      string[] fieldNames = null;
      if (_dtsFields != null && _dtsFields.Count() > 0)
      {
        fieldNames = new string[_dtsFields.Count()];
        for (int n = 0; n < _dtsFields.Count(); n++)
        {
          fieldNames[n] = _dtsFields[n].Name;
        }
      }

      return fieldNames;
    }

    public static int[] GetFieldIDs(params DeclaredDtsField[] fields)
    {
      int[] fieldIDs = null;
      if (fields != null && fields.Length > 0)
      {
        fieldIDs = new int[fields.Length];
        int n = 0;
        foreach (var field in fields)
        {
          fieldIDs[n] = field.ID;
          n += 1;
        }
      }

      return fieldIDs;
    }


  }

}
