/*
 * Enumerations with explicit numeric codes for real-time audio settings: service regions, latency
 * levels, noise suppression modes, codecs and profiles, dual-mono output, effect presets,
 * encoded-frame positions, encoding presets, equalizer bands and recording sources. Several enums
 * skip numbers or pack fields into bytes, so members must keep their exact values.
 */
using System;

namespace Agora.Rtc
{
    /// <summary>
    /// The uint base type lets AREA_CODE_GLOB be 4294967295 (0xFFFFFFFF, every bit set). Each
    /// region is a single bit from 1 to 32, so a set of regions is their bitwise OR, e.g. CN | EU =
    /// 5.
    /// </summary>
    public enum AREA_CODE : uint
    {
        AREA_CODE_CN = 1,
        AREA_CODE_NA = 2,
        AREA_CODE_EU = 4,
        AREA_CODE_AS = 8,
        AREA_CODE_JP = 16,
        AREA_CODE_IN = 32,
        AREA_CODE_GLOB = 4294967295
    }

    /// <summary>
    /// Continues the single bits from 64 to 2048. AREA_CODE_OVS is 0xFFFFFFFE, every bit except bit
    /// 0, which is the value of AREA_CODE_CN.
    /// </summary>
    public enum AREA_CODE_EX : uint
    {
        AREA_CODE_OC = 64,
        AREA_CODE_SA = 128,
        AREA_CODE_AF = 256,
        AREA_CODE_KR = 512,
        AREA_CODE_HKMC = 1024,
        AREA_CODE_US = 2048,
        AREA_CODE_OVS = 4294967294
    }

    /// <summary>
    /// Starts at 1, so the default value 0 is not a member.
    /// </summary>
    public enum AUDIENCE_LATENCY_LEVEL_TYPE
    {
        AUDIENCE_LATENCY_LEVEL_LOW_LATENCY = 1,
        AUDIENCE_LATENCY_LEVEL_ULTRA_LOW_LATENCY = 2
    }

    public enum AUDIO_AINS_MODE
    {
        AINS_MODE_BALANCED = 0,
        AINS_MODE_AGGRESSIVE = 1,
        AINS_MODE_ULTRALOWLATENCY = 2
    }

    public enum AUDIO_CODEC_PROFILE_TYPE
    {
        AUDIO_CODEC_PROFILE_LC_AAC = 0,
        AUDIO_CODEC_PROFILE_HE_AAC = 1,
        AUDIO_CODEC_PROFILE_HE_AAC_V2 = 2
    }

    public enum AUDIO_CODEC_TYPE
    {
        AUDIO_CODEC_OPUS = 1,
        AUDIO_CODEC_PCMA = 3,
        AUDIO_CODEC_PCMU = 4,
        AUDIO_CODEC_G722 = 5,
        AUDIO_CODEC_AACLC = 8,
        AUDIO_CODEC_HEAAC = 9,
        AUDIO_CODEC_JC1 = 10,
        AUDIO_CODEC_HEAAC2 = 11,
        AUDIO_CODEC_LPCNET = 12
    }

    public enum AUDIO_DUAL_MONO_MODE
    {
        AUDIO_DUAL_MONO_STEREO = 0,
        AUDIO_DUAL_MONO_L = 1,
        AUDIO_DUAL_MONO_R = 2,
        AUDIO_DUAL_MONO_MIX = 3
    }

    /// <summary>
    /// Non-zero values have the form 0x02GGII00, where GG is the family (01 room acoustics, 02
    /// voice changer, 03 style, 04 pitch correction) and II is the preset within it. Because values
    /// share bits, KTV | VOCAL_CONCERT equals ROOM_ACOUSTICS_STUDIO.
    /// </summary>
    [Flags]
    public enum AUDIO_EFFECT_PRESET
    {
        AUDIO_EFFECT_OFF = 0,
        ROOM_ACOUSTICS_KTV = 33620224,
        ROOM_ACOUSTICS_VOCAL_CONCERT = 33620480,
        ROOM_ACOUSTICS_STUDIO = 33620736,
        ROOM_ACOUSTICS_PHONOGRAPH = 33620992,
        ROOM_ACOUSTICS_VIRTUAL_STEREO = 33621248,
        ROOM_ACOUSTICS_SPACIAL = 33621504,
        ROOM_ACOUSTICS_ETHEREAL = 33621760,
        ROOM_ACOUSTICS_3D_VOICE = 33622016,
        ROOM_ACOUSTICS_VIRTUAL_SURROUND_SOUND = 33622272,
        VOICE_CHANGER_EFFECT_UNCLE = 33685760,
        VOICE_CHANGER_EFFECT_OLDMAN = 33686016,
        VOICE_CHANGER_EFFECT_BOY = 33686272,
        VOICE_CHANGER_EFFECT_SISTER = 33686528,
        VOICE_CHANGER_EFFECT_GIRL = 33686784,
        VOICE_CHANGER_EFFECT_PIGKING = 33687040,
        VOICE_CHANGER_EFFECT_HULK = 33687296,
        STYLE_TRANSFORMATION_RNB = 33751296,
        STYLE_TRANSFORMATION_POPULAR = 33751552,
        PITCH_CORRECTION = 33816832
    }

    public enum AUDIO_ENCODED_FRAME_OBSERVER_POSITION
    {
        AUDIO_ENCODED_FRAME_OBSERVER_POSITION_RECORD = 1,
        AUDIO_ENCODED_FRAME_OBSERVER_POSITION_PLAYBACK = 2,
        AUDIO_ENCODED_FRAME_OBSERVER_POSITION_MIXED = 3
    }

    /// <summary>
    /// Values have the form 0xCCRRLL: CC is 01 for AAC or 02 for OPUS, RR is 01/02/03 for
    /// 16000/32000/48000, and LL is 01/02/03 for LOW/MEDIUM/HIGH, e.g. OPUS_48000_HIGH = 131843 =
    /// 0x020303.
    /// </summary>
    [Flags]
    public enum AUDIO_ENCODING_TYPE
    {
        AUDIO_ENCODING_TYPE_AAC_16000_LOW = 65793,
        AUDIO_ENCODING_TYPE_AAC_16000_MEDIUM = 65794,
        AUDIO_ENCODING_TYPE_AAC_32000_LOW = 66049,
        AUDIO_ENCODING_TYPE_AAC_32000_MEDIUM = 66050,
        AUDIO_ENCODING_TYPE_AAC_32000_HIGH = 66051,
        AUDIO_ENCODING_TYPE_AAC_48000_MEDIUM = 66306,
        AUDIO_ENCODING_TYPE_AAC_48000_HIGH = 66307,
        AUDIO_ENCODING_TYPE_OPUS_16000_LOW = 131329,
        AUDIO_ENCODING_TYPE_OPUS_16000_MEDIUM = 131330,
        AUDIO_ENCODING_TYPE_OPUS_48000_MEDIUM = 131842,
        AUDIO_ENCODING_TYPE_OPUS_48000_HIGH = 131843
    }

    /// <summary>
    /// Values are band indexes 0 to 9; the frequency appears only in the name.
    /// </summary>
    public enum AUDIO_EQUALIZATION_BAND_FREQUENCY
    {
        AUDIO_EQUALIZATION_BAND_31 = 0,
        AUDIO_EQUALIZATION_BAND_62 = 1,
        AUDIO_EQUALIZATION_BAND_125 = 2,
        AUDIO_EQUALIZATION_BAND_250 = 3,
        AUDIO_EQUALIZATION_BAND_500 = 4,
        AUDIO_EQUALIZATION_BAND_1K = 5,
        AUDIO_EQUALIZATION_BAND_2K = 6,
        AUDIO_EQUALIZATION_BAND_4K = 7,
        AUDIO_EQUALIZATION_BAND_8K = 8,
        AUDIO_EQUALIZATION_BAND_16K = 9
    }

    public enum AUDIO_FILE_RECORDING_TYPE
    {
        AUDIO_FILE_RECORDING_MIC = 1,
        AUDIO_FILE_RECORDING_PLAYBACK = 2,
        AUDIO_FILE_RECORDING_MIXED = 3
    }
}
