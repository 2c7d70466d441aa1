/*
 * Kinds of encode check; eUnknown is -1, so the rest are 0, 1 and 2.
 */
namespace IxviNo
{
    public enum eEncodeCheck
    {
        eUnknown = -1,

        eCheckAvivo,
        eCheckAC3,
        eCheckWtv
    };
}
