/*
 * Integer codes for device kinds, convert-and-sync steps, output formats, quality levels, encode
 * status and sync status; each enum gives eUnknown the value -1.
 */
namespace IxviNo
{
    public enum eDeviceType
    {
        eUnknown = -1,

        /// <summary>
        /// eLaptop is 0 and the members after it count up by one, so ePSP is 6.
        /// </summary>
        eLaptop = 0,
        ePocketPC,
        eiPodiPhone,
        eZune,
        eGigabeat,
        eTVArchive,
        ePSP,
    };

    public enum eConvertFlagsType
    {
        eUnknown = -1,

        eNeverSync = 0,
        eSyncAfterConvert,
        eDeleteAfterSync,
    };

    public enum eFormatType
    {
        eUnknown = -1,

        eWMV = 0,
        eAVC,
        eMPEG4,
    };



    public enum eQualityGroup
    {
        eUnknown = -1,

        /// <summary>
        /// These values, not 0 to 2, are what MediaProfiles table keys hold, for example "0,25".
        /// </summary>
        eQualityGood = 25,
        eQualityBetter = 50,
        eQualityBest = 75,
    };


    public enum eStatusType
    {
        eUnknown = -1,

        ePending = 0,        
        eEncoding,
        eComplete,
        eError,
        ePaused,
        eStopped,
        eError_PBDA,
    };


    public enum eSyncStatusType
    {
        eUnknown = -1,

        eSyncNone = 0,
        eSyncSyncing,
        eSyncComplete,
        eSyncError,
        eSyncErrorNoRoom,
    };


}
