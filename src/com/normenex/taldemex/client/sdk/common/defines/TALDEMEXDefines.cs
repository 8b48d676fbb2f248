using System;
using System.Collections.Generic;


namespace com.normenex.taldemex.client.sdk.common.defines
{

    /// <summary>
    /// Holds string parameter keys and the Codec enum. Only the string values are data; a
    /// constant's name can differ from its value, as the endpointer key shows.
    /// </summary>
    public class TALDEMEXDefines
    {
        public const String ConnectionTimeout = "ConnectionTimeout";
        public const String IdleSessionTimeout = "IdleSessionTimeout";
        public const String ProductID = "ProductID";
        /// <summary>
        /// The value text, not the constant name, is the key, so editing this string changes the
        /// key while every caller using the constant still compiles unchanged.
        /// </summary>
        public const String TALDEMEX_DEFINES_ENDPOINTER = "ep.StopOnEndOfSpeech";
        public const String TALDEMEX_DEFINES_USE_ENERGY_LEVEL = "UseEnergyLevel";
        // Input source definitions for method VST_SetParameter 
        public const String TALDEMEX_DEFINES_AUDIO_INPUTSOURCE = "Audio_Source";

        /// <summary>
        /// List of CODEC supported audio encodings
        ///
        /// Each CODEC is listed with the supported bitrates for that CODEC.
        /// 
        /// The name of the CODEC is followed by the bit rate.  For example, 
        /// R2 would define an audio CODEC with bitrate index 2
        /// 
        /// For AMR-WB and SPEEX-WB and SPEEX VBR codecs, use SPEEX_WB_R0 and SPEEX_WB_VBR_R0
        /// </summary>
        /// <remarks>
        /// The value of the Codec is important when negotiating the audio format.
        /// For example, an OEM who wants to increase the amount of speech that an 
        /// endpointer can detect at the beginning of an utterance could change the 
        /// value of PCM16Bit8K to 2000, to allow the endpointer to &quot;see more&quot; at
        /// the beginning of the utterance.
        /// 
        /// The CODEC with the <b>higher</b> numerical value would be the one
        /// that is desired, presuming that both the client and the server
        /// are sending the CODEC's corresponding numerical value.
        /// </remarks>
        public enum Codec : short
        {
            /// <summary>
            /// Highest priority codec
            /// Default PCM, no compression
            /// 16-bit PCM Linear encoding, 8 kHz sample rate
            /// </summary>
            PCM16Bit8K = 2,

            /// <summary>
            /// 16-bit PCM Linear encoding, 11.025 kHz sample rate
            /// </summary>
            PCM16Bit11K = 4,

            /// <summary>
            /// 16-bit PCM Linear encoding, 16 kHz sample rate
            /// </summary>
            PCM16_16K = 5,

            /// <summary>
            /// 16-bit PCM Linear encoding with 32 kHz sample rate
            /// </summary>
            PCM16_32K = 6,

            /// <summary>
            /// 8-bit ulaw encoding, 8 kHz sample rate.
            /// </summary>
            ULAW = 8,

            /// <summary>
            /// Bitrate index is the value minus 80: AMR5 = 80 + 5 = 85.
            /// </summary>
            AMR0 = 80,
            AMR1 = 81,
            AMR2 = 82,
            AMR3 = 83,
            AMR4 = 84,
            AMR5 = 85,
            AMR6 = 86,
            AMR7 = 87,
            /// <summary>
            /// QCELP 13 Kbps codec
            /// </summary>
            QCELP13 = 98,

            /// <summary>
            /// QCELP Variable-Rate codec
            /// </summary>
            QCELPVar = 99,

            /// <summary>
            /// EVRC Codec
            /// </summary>
            EVRC = 112,

            // Narrow band versions of AMR
            AMR_NBO_R0 = 128,  // Bitrate index 0 for AMR_NBO vocoder
            /// <summary>
            /// Index is the value minus 128, as with AMR_NBO_R0: AMR_NBO_R4 = 128 + 4 = 132.
            /// </summary>
            AMR_NBO_R1 = 129,
            AMR_NBO_R2 = 130,
            AMR_NBO_R3 = 131,
            AMR_NBO_R4 = 132,
            AMR_NBO_R5 = 133,
            AMR_NBO_R6 = 134,
            AMR_NBO_R7 = 135,  // Bitrate index 7 for AMR_NBO vocoder

            // ILBC - Loss resistant vocoder
            ILBC_R0 = 144,  // Bitrate index 0 for ILBC vocoder
            /// <summary>
            /// Only two ILBC indices exist, and values 146 to 255 are unused before the SPEEX
            /// families.
            /// </summary>
            ILBC_R1 = 145,  // Bitrate index 1

            // Narrow band SPEEEX wocoder, CBR Modes
            SPEEX_NB_R0 = 256,  // Bit rate index 0 for SPEEX_NB vocoder
            /// <summary>
            /// Each SPEEX family starts right after the previous one ends, so a family cannot gain
            /// a bitrate without colliding with the next family's R0.
            /// </summary>
            SPEEX_NB_R1 = 257,
            SPEEX_NB_R2 = 258,
            SPEEX_NB_R3 = 259,
            SPEEX_NB_R4 = 260,
            SPEEX_NB_R5 = 261,
            SPEEX_NB_R6 = 262,
            SPEEX_NB_R7 = 263,

            // Wide band SPEEEX wocoder, CBR Modes
            SPEEX_WB_R0 = 264,  // Bit rate index 0 for SPEEX_WB vocoder
            /// <summary>
            /// Wide band has eleven indices, 0 to 10: SPEEX_WB_R10 = 264 + 10 = 274, and 275
            /// already belongs to SPEEX_UWB_R0.
            /// </summary>
            SPEEX_WB_R1 = 265,
            SPEEX_WB_R2 = 266,
            SPEEX_WB_R3 = 267,
            SPEEX_WB_R4 = 268,
            SPEEX_WB_R5 = 269,
            SPEEX_WB_R6 = 270,
            SPEEX_WB_R7 = 271,
            SPEEX_WB_R8 = 272,
            SPEEX_WB_R9 = 273,
            SPEEX_WB_R10 = 274,

            // Ultra-wide band SPEEEX vocoder, CBR Modes
            SPEEX_UWB_R0 = 275, // Bit rate index 0 for SPEEX_UWB vocoder
            SPEEX_UWB_R1 = 276,
            SPEEX_UWB_R2 = 277,
            SPEEX_UWB_R3 = 278,
            SPEEX_UWB_R4 = 279,
            SPEEX_UWB_R5 = 280,
            SPEEX_UWB_R6 = 281,
            SPEEX_UWB_R7 = 282,
            SPEEX_UWB_R8 = 283,
            SPEEX_UWB_R9 = 284,
            SPEEX_UWB_R10 = 285,

            // Narrow band SPEEEX concatenated with LBR vocoder, VBR Modes
            SPEEX_NB_VBR_R0 = 286, // Bit rate index 0 for SPEEX_NB with VBR vocoder
            /// <summary>
            /// The VBR families restart the index at R0: SPEEX_NB_VBR_R3 = 286 + 3 = 289.
            /// </summary>
            SPEEX_NB_VBR_R1 = 287,
            SPEEX_NB_VBR_R2 = 288,
            SPEEX_NB_VBR_R3 = 289,
            SPEEX_NB_VBR_R4 = 290,
            SPEEX_NB_VBR_R5 = 291,
            SPEEX_NB_VBR_R6 = 292,
            SPEEX_NB_VBR_R7 = 293,

            // Wide band SPEEEX concatenated with LBR vocoder, VBR Modes
            SPEEX_WB_VBR_R0 = 294, // Bit rate index 0 for SPEEX_WB with VBR vocoder
            SPEEX_WB_VBR_R1 = 295,
            SPEEX_WB_VBR_R2 = 296,
            SPEEX_WB_VBR_R3 = 297,
            SPEEX_WB_VBR_R4 = 298,
            SPEEX_WB_VBR_R5 = 299,
            SPEEX_WB_VBR_R6 = 300,
            SPEEX_WB_VBR_R7 = 301,
            SPEEX_WB_VBR_R8 = 302,
            SPEEX_WB_VBR_R9 = 303,
            SPEEX_WB_VBR_R10 = 304,

            // Ultra-wide band SPEEEX concatenated with LBR vocoder, VBR Modes
            SPEEX_UWB_VBR_R0 = 305, // Bit rate index 0 for SPEEX_UWB with VBR vocoder
            SPEEX_UWB_VBR_R1 = 306,
            SPEEX_UWB_VBR_R2 = 307,
            SPEEX_UWB_VBR_R3 = 308,
            SPEEX_UWB_VBR_R4 = 309,
            SPEEX_UWB_VBR_R5 = 310,
            SPEEX_UWB_VBR_R6 = 311,
            SPEEX_UWB_VBR_R7 = 312,
            SPEEX_UWB_VBR_R8 = 313,
            SPEEX_UWB_VBR_R9 = 314,
            /// <summary>
            /// The underlying type is short, so any new value must stay at or below 32767.
            /// </summary>
            SPEEX_UWB_VBR_R10 = 315

        };  // End of enum Codec

    }
}
