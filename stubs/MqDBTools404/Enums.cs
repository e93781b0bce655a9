// Stand-in for the enums of MqDBTools404 (the maker's COM data-store library), which is not to be
// had here, with the members the library names. The library only casts its own numbers to
// cenDataStoreType and cenProviderType, so those name no members.
namespace MqDBTools404
{
    public enum cenDataStoreType
    {
    }

    public enum cenProviderType
    {
    }

    public enum cenConnectionOperation
    {
        cenConnAppend = 1
    }

    public enum cenDSConnectionReturnEnum
    {
        cenDSEnsureOpenConnection = 1
    }
}
