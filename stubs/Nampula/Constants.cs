// Stand-in for the Nampula framework's constants (the SAP Business One UI enums).
namespace Nampula.Framework.Globals.Constants
{
    public enum BoMenuType
    {
        mt_STRING,
        mt_POPUP
    }

    public enum BoMessageTime
    {
        bmt_Short
    }

    public enum BoStatusBarMessageType
    {
        smt_Success,
        smt_Warning,
        smt_Error
    }
}
