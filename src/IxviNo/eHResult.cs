/*
 * Holds one result code, 0x8001, as a named enum member.
 */
namespace IxviNo
{
    public enum eHResult
    {
        eHR_PBDA_CONTENT = 0x8001,
    };
}
