/*
 * Turns Agora result codes into readable messages through GetInfo extension methods, one overload
 * per enum, each indexing its own private static dictionary. The tables are readonly fields filled
 * by their initializers and shared by all callers. Lookups use the dictionary indexer, so a code
 * that is not a key in its table throws KeyNotFoundException rather than returning a fallback
 * text.
 */
using System.Collections.Generic;

namespace Zenroro.Streaming.Runtime.Utility
{
    // This class is used to lookup Codes from Agora into translated strings.
    public static class CodeToString
    {
        /// <summary>
        /// Six init codes. Example: AGORA_INIT_ERROR.INVALID_APPID.GetInfo() returns "App ID was
        /// invalid".
        /// </summary>
        private static readonly Dictionary<AGORA_INIT_ERROR, string> k_initError = new Dictionary<AGORA_INIT_ERROR, string>() {
            { AGORA_INIT_ERROR.OK,                  "Ok"  },
            { AGORA_INIT_ERROR.UNKNOWN,             "Unknown"},
            { AGORA_INIT_ERROR.SDK_NOT_INIT,        "SDK was not initialized"},
            { AGORA_INIT_ERROR.INVALID_APPID,       "App ID was invalid"},
            { AGORA_INIT_ERROR.INVALID_PARAM,       "Parameter was invalid"},
            { AGORA_INIT_ERROR.TOO_MANY_RESOURCES,  "The application was using too many resources"}
        };
        /// <summary>
        /// Eight join codes. Their texts describe an engine that is uninitialized, failed or in an
        /// invalid state, a rejected join, or a bad channel or user id.
        /// </summary>
        private static readonly Dictionary<AGORA_JOIN_ERROR, string> k_joinError = new Dictionary<AGORA_JOIN_ERROR, string>() {
            { AGORA_JOIN_ERROR.OK,                  "Ok"},
            { AGORA_JOIN_ERROR.INVALID_PARAM,       "Parameter was invalid"},
            { AGORA_JOIN_ERROR.ENGINE_INIT_FAILED,  "Engine failed to initialize"},
            { AGORA_JOIN_ERROR.ENGINE_NOT_INIT,     "Engine was not initialized"},
            { AGORA_JOIN_ERROR.ENGINE_INVALID_STATE,"Engine has an invalid state"},
            { AGORA_JOIN_ERROR.REJECTED,            "Agora rejected the join request, probably already connected"},
            { AGORA_JOIN_ERROR.CHANNEL_INVALID,     "The channel id provided was not found"},
            { AGORA_JOIN_ERROR.USER_ID_INVALID,     "The user id provided was not valid"}
        };
        /// <summary>
        /// The leave table covers four codes, so only those four values of AGORA_LEAVE_ERROR
        /// resolve.
        /// </summary>
        private static readonly Dictionary<AGORA_LEAVE_ERROR, string> k_leaveError = new Dictionary<AGORA_LEAVE_ERROR, string>() {
            { AGORA_LEAVE_ERROR.OK,                 "Ok"},
            { AGORA_LEAVE_ERROR.UNKNOWN,            "Unknown"},
            { AGORA_LEAVE_ERROR.INVALID_PARAM,      "Parameter was invalid"},
            { AGORA_LEAVE_ERROR.ENGINE_NOT_INIT,    "Engine was not initialized"}
        };
        /// <summary>
        /// Same four-entry shape as the leave table, keyed on role-change results.
        /// </summary>
        private static readonly Dictionary<AGORA_ROLE_CHANGE_ERROR, string> k_roleChangeError = new Dictionary<AGORA_ROLE_CHANGE_ERROR, string> {
            { AGORA_ROLE_CHANGE_ERROR.OK,           "Ok"},
            { AGORA_ROLE_CHANGE_ERROR.UNKNOWN,      "Unknown"},
            { AGORA_ROLE_CHANGE_ERROR.INVALID_PARAM,"Parameter was invalid"},
            {AGORA_ROLE_CHANGE_ERROR.SDK_NOT_INIT,  "SDK was not initialized"}
        };
        /// <summary>
        /// OTHER maps to a generic message with no detail, and INVALID_STATE maps to its own text.
        /// </summary>
        private static readonly Dictionary<SCREEN_SHARE_ERROR, string> k_screenShareError = new Dictionary<SCREEN_SHARE_ERROR, string> {
            { SCREEN_SHARE_ERROR.OK,                "Ok"},
            { SCREEN_SHARE_ERROR.UNKNOWN,           "Unknown"},
            { SCREEN_SHARE_ERROR.INVALID_PARAM,     "Parameter was invalid"},
            { SCREEN_SHARE_ERROR.OTHER,             "No details available"},
            { SCREEN_SHARE_ERROR.INVALID_STATE,     "Invalid screen sharing state"}
        };

        /// <summary>
        /// Each overload is an expression-bodied indexer call, so a lookup costs one dictionary
        /// read and an unknown key fails right here.
        /// </summary>
        public static string GetInfo(this AGORA_INIT_ERROR value) => k_initError[value];
        public static string GetInfo(this AGORA_JOIN_ERROR value) => k_joinError[value];
        public static string GetInfo(this AGORA_LEAVE_ERROR value) => k_leaveError[value];
        public static string GetInfo(this AGORA_ROLE_CHANGE_ERROR value) => k_roleChangeError[value];
        public static string GetInfo(this SCREEN_SHARE_ERROR value) => k_screenShareError[value];
    }
}
