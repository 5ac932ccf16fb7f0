/*
 * Maps the modem's numeric error results (300 to 332, plus 500) to readable text, both as named
 * enum members and as a code-to-text dictionary built in the constructor. The enum values and the
 * dictionary keys are the same numbers, so a value cast from the enum can be looked up directly.
 */
using System;
using System.Collections.Generic;
using Ras;
using System.Windows.Forms; 
namespace ElveTro
{
    class ErrorCodes
    {
        /// <summary>
        /// Hex and decimal values are mixed, but each member equals a dictionary key; for example
        /// 0x136 is 310, "NO SIM", and 0x14A is 330, "WRONG SMSC".
        /// </summary>
        public enum sonuclar
        {
            PHONE_FAILURE = 0x12C,
            SMS_SERVICE_IN_USE = 0X12D,
            OPERATION_NOT_ALLOWED = 0X12E,
            OPERATION_NOT_SUPPORTED = 0X12F,
            INVALID_PDU_PARAMETER = 0x130,
            INVALID_TEXT_PARAMETER = 0x131,
            NO_SIM = 0x136,
            PIN_NEEDED = 0x137,
            PH_PIN_NEEDED = 0x138,
            SIM_FAILURE = 0x139,
            SIM_BUSY = 0x13A,
            SIM_WRONG = 0x13B,
            MEM_FAILURE = 320,
            INVALID_MEMORY_INDEX = 0x141 ,
            MEMORY_FULL = 0x142,
            WRONG_SMSC= 0x14A,
            NO_NETWORK = 0x14B,
            NETWORK_TIMEOUT = 0x14C,
            UNKNOWN_ERROR = 500
        }
        public Dictionary<int, String> statu;
        /// <summary>
        /// These four constants, 0 to 3, are separate from the error codes and take no part in the
        /// dictionary.
        /// </summary>
        public const int SMS_DEF_ALPHABET = 0;
        public const int YES_NO = 1;
        public const int NUMERICAL_ONLY = 2;
        public const int UCS2_ALPHABET = 3;
        public ErrorCodes()
        {
            // Dictionary.Add throws on a repeated key, so a new entry must use a code not already
            // listed.
            statu = new Dictionary<int, String>();
            statu.Add(300, "PHONE FAILURE");
            statu.Add(301, "SMS SERVICE IN USE");
            statu.Add(302, "OPERATION NOT ALLOWED");
            statu.Add(303, "OPERATION NOT SUPPORTED");
            statu.Add(304, "INVALID PDU PARAMETER");
            statu.Add(305, "INVALID TEXT PARAMETER");
            statu.Add(310, "NO SIM");
            statu.Add(311, "PIN NEEDED");
            statu.Add(312, "PH PIN NEEDED");
            statu.Add(313, "SIM FAILURE");
            statu.Add(314, "SIM BUSY");
            statu.Add(315, "SIM WRONG");
            statu.Add(320, "MEMORY FAILURE");
            statu.Add(321, "INVALID MEMORY INDEX");
            statu.Add(322, "MEMORY FULL");
            statu.Add(330, "WRONG SMSC");
            statu.Add(331, "NO NETWORK");
            statu.Add(332, "NETWORK TIMEOUT");
            statu.Add(500, "UNKNOWN ERROR");
        }

    }
}
