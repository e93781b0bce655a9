// Stand-in for the ADODB enums (Windows COM) that the library names, at ADO's documented values.
namespace ADODB
{
    public enum CursorLocationEnum
    {
        adUseClient = 3
    }

    public enum CursorTypeEnum
    {
        adOpenUnspecified = -1,
        adOpenDynamic = 2
    }

    public enum LockTypeEnum
    {
        adLockUnspecified = -1,
        adLockOptimistic = 3
    }

    public enum DataTypeEnum
    {
        adVarWChar = 202
    }

    public enum FieldAttributeEnum
    {
        adFldUnspecified = -1
    }
}
