namespace PortSIP
{
    /// <summary>
    /// DTMF sending method
    /// </summary>
    public enum DTMF_METHOD
    {
        /// <summary>
        /// DTMF via RFC2833.
        /// </summary>
        DTMF_RFC2833 = 0,

        /// <summary>
        /// DTMF via SIP INFO.
        /// </summary>
        DTMF_INFO = 1
    }

    /// <summary>
    /// Audio direction mode
    /// </summary>
    public enum DIRECTION_MODE
    {
        /// <summary>
        /// No send&receive RTP stream, but SDP is present in SIP messages.
        /// it is used by one party call to hold on)
        /// </summary>
        DIRECTION_NONE = 0,  

        /// <summary>
        /// Send and receive RTP stream.
        /// </summary>
        DIRECTION_SEND_RECV = 1,

        /// <summary>
        /// Only send RTP stream.
        /// </summary>
        DIRECTION_SEND = 2,

        /// <summary>
        /// Only receive RTP stream.
        /// </summary>
        DIRECTION_RECV = 3,

        /// <summary>
        /// No send&receive audio RTP stream(no SDP in SIP messages).
        /// </summary>
        DIRECTION_INACTIVE = 4       
    }

    /// <summary>
    /// Audio codec types
    /// </summary>
    public enum AUDIOCODEC_TYPE
    {
        /// <summary>
        /// Values are RTP payload type numbers, not positions, so the listing order means nothing.
        /// NONE is -1 so it cannot clash with a real payload number (0 to 127).
        /// </summary>
        AUDIOCODEC_NONE = -1,   //none
        AUDIOCODEC_G729 = 18,   //ITU G.729
        AUDIOCODEC_PCMA = 8,    //ITU G.711 A-Law
        AUDIOCODEC_PCMU = 0,    //ITU G.711 U-Law
        AUDIOCODEC_GSM = 3,     //GSM
        AUDIOCODEC_G722 = 9,    //ITU G.722
        AUDIOCODEC_ILBC = 97,   //Internet Low Bitrate Codec
        AUDIOCODEC_AMR = 98,    //Adaptive Multi-Rate
        AUDIOCODEC_AMRWB = 99,  //Adaptive Multi-Rate Wideband
        AUDIOCODEC_SPEEX = 100, //Speex 8khz
        AUDIOCODEC_SPEEXWB = 102,//Speex 16khz
        AUDIOCODEC_ISACWB = 103, //iSAC 16khz
        AUDIOCODEC_ISACSWB = 104,//iSAC 32khz

        /// <summary>
        /// Numbers from 96 up are dynamic payload types. Each must stay unique within this enum,
        /// including the 101 taken by DTMF below.
        /// </summary>
        AUDIOCODEC_G7221=121, //G722.1                 
        AUDIOCODEC_OPUS = 105,  //OPUS

        /// <summary>
        /// Used with DTMF_RFC2833. DTMF_INFO carries tones in SIP messages instead, not as an RTP
        /// payload.
        /// </summary>
        AUDIOCODEC_DTMF = 101   //RFC2833 DTMF
    }

    /// <summary>
    /// Video codec types
    /// </summary>
    public enum VIDEOCODEC_TYPE
    {
        /// <summary>
        /// As with audio, values are RTP payload numbers. H263 uses the static 34, and the rest
        /// take dynamic numbers from 96 up.
        /// </summary>
        VIDEO_CODE_NONE = -1,    //none
        VIDEO_CODEC_I420 = 113,  //webrtc I420
        VIDEO_CODEC_H263 = 34,   //H263
        VIDEO_CODEC_H263_1998 = 115, //H263-1998
        VIDEO_CODEC_H264 = 125,  //H264
        VIDEO_CODEC_VP8 = 120,   //VP8
        VIDEO_CODEC_VP9 = 122,   //VP9
    }

    ///  PortSIP SDK LOG level
    public enum PORTSIP_LOG_LEVEL
    {
        ///  Disable all logs.
        PORTSIP_LOG_NONE = -1,
        ///  Only log critical errors.
        PORTSIP_LOG_ERROR = 1,
        ///  All warnings and errors.
        PORTSIP_LOG_WARNING = 2,
        ///  All informational , warnings and errors.
        PORTSIP_LOG_INFO = 3,
        ///  All debugging, informational , warnings and errors.
        PORTSIP_LOG_DEBUG = 4
    }

    /// <summary>
    ///  Recording mode
    /// </summary>
    public enum RECORD_MODE
    {
        ///  No make record.
        RECORD_NONE = 0,
        ///  Only record receiving stream.
        RECORD_RECV = 1,
        ///  Only record sending stream
        RECORD_SEND = 2,
        ///  Record both sending and receiving stream
        RECORD_BOTH = 3
    }

    /// <summary>
    /// RTP audio file format
    /// </summary>
    public enum AUDIO_RECORDING_FILEFORMAT
    {
        /// <summary>
        /// WAVE(.WAV) file
        /// </summary>
        FILEFORMAT_WAVE = 1,

        /// <summary>
        ///  AMR-NB(.AMR) file
        /// </summary>
        FILEFORMAT_AMR = 2,

    }

    /// <summary>
    /// Session refresh mode.
    /// </summary>
    public enum SESSION_REFRESH_MODE
    {
        /// <summary>
        /// No explicit values, so UAC is 0 and UAS is 1. Reordering or inserting members changes
        /// them, and UAC is what a default-initialised field holds.
        /// </summary>
        SESSION_REFERESH_UAC,
        SESSION_REFERESH_UAS
    }

    /// <summary>
    /// Transport type
    /// </summary>
    public enum TRANSPORT_TYPE
    {
        /// <summary>
        /// UDP
        /// </summary>
        TRANSPORT_UDP,
        /// <summary>
        /// TLS
        /// </summary>
        TRANSPORT_TLS,
        /// <summary>
        /// Reliable TCP
        /// </summary>
        TRANSPORT_TCP,
        /// <summary>
        /// PERS
        /// </summary>
        TRANSPORT_PERS
    }

    /// <summary>
    /// The SRTP encryption type
    /// </summary>
    public enum SRTP_POLICY
    {
        /// <summary>
        /// NONE is 0, so a default-initialised field means no SRTP.
        /// </summary>
        SRTP_POLICY_NONE=0,
        SRTP_POLICY_FORCE=1,
        SRTP_POLICY_PREFER=2
    }
}
