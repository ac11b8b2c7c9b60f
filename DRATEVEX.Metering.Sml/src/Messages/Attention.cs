/*
 * Defines the known SML attention numbers as ObisId constants built from 64-bit literals, and maps
 * an attention number back to a readable name. ToText converts the id back to UInt64 and matches
 * it against the same literals. The constants and the switch cases repeat each value, so adding or
 * changing a code means editing both places. Otherwise lookups silently fall back to hex text.
 */
using System;

using DRATEVEX.Metering.Obis;

namespace DRATEVEX.Metering.Sml.Messages
{
    /// <summary>
    /// Attention number definitions 
    /// </summary>
    public static class Attention
    {
        public static readonly ObisId Ok = 0x8181C7C7FD00;
        public static readonly ObisId ProcessedLater = 0x8181C7C7FD01;

        public static readonly ObisId Error = 0x8181C7C7FE00;
        public static readonly ObisId UnknownSmlIdentifier = 0x8181C7C7FE01;
        public static readonly ObisId AuthError = 0x8181C7C7FE02;
        public static readonly ObisId ServerIdNotReachable = 0x8181C7C7FE03;
        public static readonly ObisId SetParamError = 0x8181C7C7FE05;
        public static readonly ObisId GetParamError = 0x8181C7C7FE06;
        public static readonly ObisId UnexpectedMessage = 0x8181C7C7FE0D;
        public static readonly ObisId SetParamDatatypeError = 0x8181C7C7FE0F;
        public static readonly ObisId EmptyProfile = 0x8181C7C7FE11;
        public static readonly ObisId ProfileEndBeforeBegin = 0x8181C7C7FE12;
        public static readonly ObisId NoDataInTimeRange = 0x8181C7C7FE13;
        public static readonly ObisId BreadcastNotSupported = 0x8181C7C7FE0C;
        public static readonly ObisId ChecksumError = 0x8181C7C7FE0B;
        public static readonly ObisId OptionalElementNotSupported = 0x8181C7C7FE10;

        /// <summary>
        /// Switches on the raw 64-bit value because case labels must be constants and ObisId
        /// instances cannot be used there. For example, Attention.AuthError comes back as
        /// "AuthError".
        /// </summary>
        public static string ToText(ObisId attentionNo)
        {
            // The cast must reproduce the packing used when the constants were built from their
            // literals, or every known code lands in the default branch.
            switch ((UInt64)attentionNo)
            {
                case 0x8181C7C7FD00: return "OK";
                case 0x8181C7C7FD01: return "ProcessedLater";
                case 0x8181C7C7FE00: return "Error";
                case 0x8181C7C7FE01: return "UnknownSmlIdentifier";
                case 0x8181C7C7FE02: return "AuthError";
                case 0x8181C7C7FE03: return "ServerIdNotReachable";
                case 0x8181C7C7FE05: return "SetParamError";
                case 0x8181C7C7FE06: return "GetParamError";
                case 0x8181C7C7FE0D: return "UnexpectedMessage";
                case 0x8181C7C7FE0F: return "SetParamDatatypeError";
                case 0x8181C7C7FE11: return "EmptyProfile";
                case 0x8181C7C7FE12: return "ProfileEndBeforeBegin";
                case 0x8181C7C7FE13: return "NoDataInTimeRange";
                case 0x8181C7C7FE0C: return "BreadcastNotSupported";
                case 0x8181C7C7FE0B: return "ChecksumError";
                case 0x8181C7C7FE10: return "OptionalElementNotSupported";
                
                // Unlisted numbers are returned in hex form instead of throwing, so callers such
                // as AttentionResponse.ToString can pass any id.
                default: return attentionNo.ToHexString();
            }
        }
    }
}
