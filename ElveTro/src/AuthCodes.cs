/*
 * Names the SIM card states that AuthenticationManager stores in its status field and returns from
 * its methods.
 */
using System;

namespace ElveTro
{
    /// <summary>
    /// SIM card states that AuthenticationManager reports.
    /// </summary>
    public class AuthCodes
    {
        public const String READY = "READY";
        /// <summary>
        /// Also what getPinStatus reports when its queries get no recognised reply.
        /// </summary>
        public const String CARD_NEEDED = "CARD_NEEDED";
        public const String PIN_REQUIRED = "PIN_REQUIRED";
        public const String WRONG_PIN = "WRONG_PIN";
        public const String PUK_REQUIRED = "PUK_REQUIRED";
    }
}
