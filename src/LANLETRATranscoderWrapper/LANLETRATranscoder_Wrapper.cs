using System;
using System.Runtime.InteropServices;				// To access DllImport methods


namespace LANLETRATranscoderWrapper
{
    /// <summary>
    /// Field order and types must match the native TranscodeConfig exactly, because the layout is
    /// sequential. String fields are passed as pointers to UTF-16 strings.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct LANLETRA_TranscodeConfig
    {
        public uint			uiConfigVersion;
        public String			pszProfile;

        /// <summary>
        /// A null string is passed to native code as a null pointer.
        /// </summary>
        public String			pszEngine;
        public uint			uiQuality;

        // Video parameters
        public uint			uiVProfile;			// Required target video profile
        public uint			uiVFlags;			// Required target video encoder
        public uint			uiVTargetBitrate;	// Required target video bitrate in bits
        public uint			uiVPeakBitrate;		// Preferred peak video bitrate in bits
                                        // Set resolution to 0 to use the source resolution. 
        public uint			uiVWidth;			// Target width in pixels. If zero, determined based on source resolution
        public uint			uiVHeight;			// Target height  in pixels. If zero, determined based on source resolution
        public uint			uiVFramesPerGOP;		// Set to 0 for automatic
        public uint			uiVNumBFrames;		// Set to 0 for automatic
        /// <summary>
        /// Example: 29.97 frames per second is stored as 2997.
        /// </summary>
        public uint			uiVFrameRate100;		// Target framerate * 100, e.g. 3000 for 30 frames/second

        // Audio parameters
        public uint			uiAFlags;			// Required target audio profile
        public uint			uiATargetBitrate;	// Required target audio bitrate in bits
        public uint			uiAPeakBitrate;		// Preferred peak audio bitrate in bits
        public uint			uiAChannels;		// Required target number of audio channels, 0 - Any, 1 - Mono, 2 - Stereo, 5 - 5.1

        // Preferred encoder/decoders
        public String			pszPrefVDecoder;		// NULL is Don't care. If not empty and is unavailable, pick the default one
        public String			pszPrefADecoder;		// NULL is Don't care. If not empty and is unavailable, pick the default one
        public String			pszPrefVEncoder;		// NULL is Don't care. If not empty and is unavailable, pick the default one
        public String			pszPrefAEncoder;		// NULL is Don't care. If not empty and is unavailable, pick the default one
        public String			pszPrefMux;			// NULL is Don't care. If not empty and is unavailable, pick the default one
    };

    /// <summary>
    /// This struct has no StructLayout attribute, so it uses the default sequential layout. Each
    /// bool is marshalled as a 4-byte Win32 BOOL.
    /// </summary>
    public struct LANLETRA_TranscodeProgress
    {
        public bool 			bBusy;
        public bool			bCompleted;
        public uint			uiLastError;
        public uint			uiReserved;

        // Ratio of finish position between current and end positions
        public uint			uiCurrentPos;
        public uint			uiEndPos;

        // Duration between current and end position
        public UInt64			tCurrentPos;
        public UInt64			tEndPos;
    };

    /// <summary>
    /// Raw entry points of LANLETRATranscoderLib.dll. Each one returns the native error code as an int,
    /// and the wrapper passes it straight through without checking it, but for Create's.
    /// </summary>
    class LANLETRATranscoder_Wrapper
    {
        [DllImport("LANLETRATranscoderLib.dll", EntryPoint = "LANLETRATranscoderCreate", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int LANLETRATranscoderCreate(out IntPtr phLANLETRATranscoder); 

        [DllImport("LANLETRATranscoderLib.dll", EntryPoint = "LANLETRATranscoderDestroy", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int LANLETRATranscoderDestroy(IntPtr hLANLETRATranscoder); 

        [DllImport("LANLETRATranscoderLib.dll", EntryPoint = "LANLETRATranscoderSetFileNames", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int LANLETRATranscoderSetFileNames(IntPtr hLANLETRATranscoder, String sInputFileName, String sOutputFileName); 

        [DllImport("LANLETRATranscoderLib.dll", EntryPoint = "LANLETRATranscoderSetConfig", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int LANLETRATranscoderSetConfig(IntPtr hLANLETRATranscoder, ref LANLETRA_TranscodeConfig transcodeConfig); 

        [DllImport("LANLETRATranscoderLib.dll", EntryPoint = "LANLETRATranscoderGetProgress", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int LANLETRATranscoderGetProgress(IntPtr hLANLETRATranscoder, out LANLETRA_TranscodeProgress transcodeProgressOut);

        [DllImport("LANLETRATranscoderLib.dll", EntryPoint = "LANLETRATranscoderCheckSupport", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int LANLETRATranscoderCheckSupport(IntPtr hLANLETRATranscoder, String sSupportFor); 

        [DllImport("LANLETRATranscoderLib.dll", EntryPoint = "LANLETRATranscoderOpenSession", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int LANLETRATranscoderOpenSession(IntPtr hLANLETRATranscoder); 
        
        [DllImport("LANLETRATranscoderLib.dll", EntryPoint = "LANLETRATranscoderShutdown", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int LANLETRATranscoderShutdown(IntPtr hLANLETRATranscoder);

        /// <summary>
        /// bWait is marshalled as a 4-byte BOOL, which matches the int in the native prototype.
        /// </summary>
        [DllImport("LANLETRATranscoderLib.dll", EntryPoint = "LANLETRATranscoderStartSession", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int LANLETRATranscoderStartSession(IntPtr hLANLETRATranscoder, bool bWait);

        /// <summary>
        /// uiMaxWaitTime is passed unchanged. Its unit is set by the native library.
        /// </summary>
        [DllImport("LANLETRATranscoderLib.dll", EntryPoint = "LANLETRATranscoderWaitSession", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int LANLETRATranscoderWaitSession(IntPtr hLANLETRATranscoder, uint uiMaxWaitTime); 

        [DllImport("LANLETRATranscoderLib.dll", EntryPoint = "LANLETRATranscoderAbortSession", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int LANLETRATranscoderAbortSession(IntPtr hLANLETRATranscoder);         
    }

    public class LANLETRATranscoder
    {
        /// <summary>
        /// Native handle owned by this object. It is released only by the finalizer, so it lives
        /// until garbage collection runs.
        /// </summary>
        private IntPtr m_transcoder;

        public LANLETRATranscoder()
        {        
            // A transcoder that could not be created is not handed out, so no later call passes
            // on a handle it does not have, and the finalizer does not destroy it.
            int ret = LANLETRATranscoder_Wrapper.LANLETRATranscoderCreate(out m_transcoder);
            if (ret != 0)
            {
                GC.SuppressFinalize(this);
                throw new ExternalException("LANLETRATranscoderCreate failed", ret);
            }
        }

        ~LANLETRATranscoder()
        { 
            // Runs on the finalizer thread at a time chosen by the garbage collector, not when the
            // object goes out of use.
            LANLETRATranscoder_Wrapper.LANLETRATranscoderDestroy(m_transcoder);
        }

        // Prototype
        //AMDAPI LANLETRA_Error LANLETRA_CCONV	LANLETRATranscoderSetFileNames(LANLETRA_IN HAMDTranscoder transcoder, LANLETRA_IN const TSTR sInputFileName, LANLETRA_IN const TSTR sOutputFileName); 
        public int SetFileNames(String sInputFileName, String sOutputFileName)
        {
            return LANLETRATranscoder_Wrapper.LANLETRATranscoderSetFileNames(m_transcoder, sInputFileName, sOutputFileName);
        }

        // Prototype
        //AMDAPI LANLETRA_Error LANLETRA_CCONV LANLETRATranscoderSetConfig(LANLETRA_IN HAMDTranscoder transcoder, LANLETRA_IN TranscodeConfig *transcodeConfig);
        public int SetTranscodeConfig(LANLETRA_TranscodeConfig transcodeConfig)
        {            
            // The struct is passed by value into this method, so the native side receives a
            // pointer to a marshalled copy and the caller's struct is never changed.
            return LANLETRATranscoder_Wrapper.LANLETRATranscoderSetConfig(m_transcoder, ref transcodeConfig);
        }

        // Prototype
        //LANLETRA_Error LANLETRATranscoderAPI LANLETRA_CCONV LANLETRATranscoderGetProgress(LANLETRA_IN LANLETRA_HANDLE hLANLETRATranscoder, LANLETRA_OUT TranscodeProgress *pTranscodeProgress);
        public int GetTranscodeProgress(out LANLETRA_TranscodeProgress transcodeProgressOut)
        {
            return LANLETRATranscoder_Wrapper.LANLETRATranscoderGetProgress(m_transcoder, out transcodeProgressOut);
        }

        //Prototype
        //AMDAPI LANLETRA_Error LANLETRA_CCONV LANLETRATranscoderCheckSupport(LANLETRA_IN HAMDTranscoder transcoder, LANLETRA_IN const TSTR pSupportFor);
        public int CheckSupport(String sSupportFor)
        {
            return LANLETRATranscoder_Wrapper.LANLETRATranscoderCheckSupport(m_transcoder, sSupportFor);
        }

        // Prototype : AMDAPI LANLETRA_Error LANLETRA_CCONV LANLETRATranscoderOpenSession(LANLETRA_IN HAMDTranscoder transcoder);
        public int OpenSession()
        {
            return LANLETRATranscoder_Wrapper.LANLETRATranscoderOpenSession(m_transcoder);
        }

        // Prototype : AMDAPI LANLETRA_Error LANLETRA_CCONV LANLETRATranscoderShutdown(LANLETRA_IN HAMDTranscoder transcoder);
        public int Shutdown()
        {
            return LANLETRATranscoder_Wrapper.LANLETRATranscoderShutdown(m_transcoder);
        }

        // Prototype : AMDAPI LANLETRA_Error LANLETRA_CCONV LANLETRATranscoderStartSession( LANLETRA_IN HAMDTranscoder transcoder, int bWait);
        public int StartSession(bool bWait)
        {
            return LANLETRATranscoder_Wrapper.LANLETRATranscoderStartSession(m_transcoder, bWait);
        }

        // Prototype : AMDAPI LANLETRA_Error LANLETRA_CCONV LANLETRATranscoderWaitSession( LANLETRA_IN HAMDTranscoder transcoder, int uiMaxWaitTime);
        public int WaitSession(uint uiMaxWaitTime)
        {
            return LANLETRATranscoder_Wrapper.LANLETRATranscoderWaitSession(m_transcoder, uiMaxWaitTime);
        }

        // Prototype : AMDAPI LANLETRA_Error LANLETRA_CCONV LANLETRATranscoderAbortSession( LANLETRA_IN HAMDTranscoder transcoder);
        public int AbortSession()
        {
            return LANLETRATranscoder_Wrapper.LANLETRATranscoderAbortSession(m_transcoder);
        }
    }
}
