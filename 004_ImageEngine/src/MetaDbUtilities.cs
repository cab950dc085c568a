/*
 * Reads tags from an SDK MetaDataBase and turns MetaObject values into text. The typed getters
 * share one pattern: look the tag up through GetObject, require one exact SDK element type, read
 * it with the matching getter, and return the caller's default on any failure. The string helpers
 * format any tag by its type for display, and Zap0 strips NUL characters from SDK strings.
 */
using P1.ImageSdk;
using System;

namespace ImageEngine {
    internal static class MetaDbUtilities {
        /// <summary>
        /// Each typed getter starts with error set to true, so a missing tag or a type mismatch
        /// returns defaultValue with error still true. Only a successful SDK read can clear error,
        /// through the ref argument. This getter accepts only T_BYTE.
        /// </summary>
        public static byte GetTagBlobValueAsUByte(MetaDataBase metaDb, string tagId, out bool error, byte defaultValue) {
            error = true;
            var tag = GetObject(metaDb, tagId);
            if (tag == null) {
                error = true;
                return defaultValue;
            }

            // The type check is exact; no widening from other integer types is attempted.
            if (tag.GetType() != (uint)PhaseOne.ETYPE.T_BYTE) {
                return defaultValue;
            }

            var value = tag.GetUByte(ref error);
            if (error) return defaultValue;
            return value;
        }

        /// <summary>
        /// Accepts only T_ASCII_STRING tags.
        /// </summary>
        public static string GetTagValueAsString(MetaDataBase metaDb, string tagId, out bool error, string defaultValue) {
            error = true;
            var tag = GetObject(metaDb, tagId);
            if (tag == null) {
                error = true;
                return defaultValue;
            }

            if (tag.GetType() != (uint)PhaseOne.ETYPE.T_ASCII_STRING) {
                return defaultValue;
            }

            var value = tag.GetString(ref error);
            // NUL characters are stripped before the error check; if the read failed, the stripped
            // value is discarded and defaultValue is returned.
            value = Zap0(value);
            if (error) return defaultValue;
            return value;
        }

        /// <summary>
        /// Returns int but accepts only T_SHORT tags, reading them through GetUWord and widening
        /// the result.
        /// </summary>
        public static int GetTagBlobValueAsInt(MetaDataBase metaDb, string tagId, out bool error, int defaultValue) {
            error = true;
            var tag = GetObject(metaDb, tagId);
            if (tag == null) {
                error = true;
                return defaultValue;
            }

            if (tag.GetType() != (uint)PhaseOne.ETYPE.T_SHORT) {
                return defaultValue;
            }

            var value = tag.GetUWord(ref error);
            if (error) return defaultValue;
            return value;
        }

        /// <summary>
        /// Reads only T_LONG tags, through GetULong.
        /// </summary>
        public static uint GetTagBlobValueAsUInt(MetaDataBase metaDb, string tagId, out bool error, uint defaultValue) {
            error = true;
            var tag = GetObject(metaDb, tagId);
            if (tag == null) {
                error = true;
                return defaultValue;
            }

            if (tag.GetType() != (uint)PhaseOne.ETYPE.T_LONG) {
                return defaultValue;
            }

            var value = tag.GetULong(ref error);
            if (error) return defaultValue;
            return value;
        }

        /// <summary>
        /// Accepts only T_RATIONAL and divides numerator by denominator in double arithmetic, so
        /// 3/2 gives 1.5. A zero denominator yields infinity or NaN instead of throwing.
        /// </summary>
        public static double GetTagBlobValueAsUDouble(MetaDataBase metaDb, string tagId, out bool error, double defaultValue) {
            error = true;
            var tag = GetObject(metaDb, tagId);
            if (tag == null) {
                error = true;
                return defaultValue;
            }

            if (tag.GetType() != (uint) PhaseOne.ETYPE.T_RATIONAL) {
                return defaultValue;
            }

            var value = tag.GetURational(ref error);
            if (error) return defaultValue;
            return (value.nom * 1.0) / (value.denom * 1.0);
        }

        /// <summary>
        /// Returns the bytes of a T_UNDEF tag as given by GetUBytes.
        /// </summary>
        public static byte[] GetTagBlobValueAsUndef(MetaDataBase metaDb, string tagId, out bool error, byte[] defaultValue) {
            error = true;
            var tag = GetObject(metaDb, tagId);
            if (tag == null) {
                error = true;
                return defaultValue;
            }

            if (tag.GetType() != (uint)PhaseOne.ETYPE.T_UNDEF) {
                return defaultValue;
            }

            var value = tag.GetUBytes(ref error);
            if (error) return defaultValue;
            return value;
        }

        /// <summary>
        /// Reads only T_SLONG tags.
        /// </summary>
        public static long GetTagBlobValueAsLong(MetaDataBase metaDb, string tagId, out bool error, long defaultValue) {
            error = true;
            var tag = GetObject(metaDb, tagId);
            if (tag == null) {
                error = true;
                return defaultValue;
            }

            if (tag.GetType() != (uint)PhaseOne.ETYPE.T_SLONG) {
                return defaultValue;
            }

            var value = tag.GetSLong(ref error);
            if (error) return defaultValue;
            return value;
        }

        /// <summary>
        /// Signed counterpart of the rational getter, for T_SRATIONAL, with the same double
        /// division and zero-denominator behavior.
        /// </summary>
        public static double GetTagBlobValueAsSDouble(MetaDataBase metaDb, string tagId, out bool error, double defaultValue) {
            error = true;
            var tag = GetObject(metaDb, tagId);
            if (tag == null) {
                error = true;
                return defaultValue;
            }

            if (tag.GetType() != (uint)PhaseOne.ETYPE.T_SRATIONAL) {
                return defaultValue;
            }

            var value = tag.GetSRational(ref error);
            if (error) return defaultValue;
            return (value.nom * 1.0) / (value.denom * 1.0);
        }

        /// <summary>
        /// Reads only T_FLOAT; a T_DOUBLE tag is refused and gives defaultValue.
        /// </summary>
        public static float GetTagBlobValueAsFloat(MetaDataBase metaDb, string tagId, out bool error, float defaultValue) {
            error = true;
            var tag = GetObject(metaDb, tagId);
            if (tag == null) {
                error = true;
                return defaultValue;
            }

            if (tag.GetType() != (uint)PhaseOne.ETYPE.T_FLOAT) {
                return defaultValue;
            }

            var value = tag.GetFloat(ref error);
            if (error) return defaultValue;
            return value;
        }

        /// <summary>
        /// Returns the tag only when it exists and reports IsValid; otherwise it returns null.
        /// Exceptions from the database are logged as errors and also become null, so callers treat
        /// an SDK failure like a missing tag.
        /// </summary>
        private static MetaObject GetObject(MetaDataBase metaDb, string tagId)
        {
            try
            {
                if (metaDb.Exist(tagId))
                {
                    var tagInternal = metaDb.GetObject(tagId);
                    if (tagInternal.IsValid())
                    {
                        return tagInternal;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogError("Unable to access metadataDB. Exception: " + e.Message);
                return null;
            }
            return null;
        }

        /// <summary>
        /// Formats any tag as display text according to its SDK type. Unlike the typed getters,
        /// error starts false here. A failed read returns errorString, which is first suffixed with
        /// the numeric type, as in "error (Type=N)".
        /// </summary>
        public static string GetTagValueAsString(MetaObject tag, string errorString = "error", uint maxBytesInBlob = 0) {
            var error = false;
            errorString = $"{errorString} (Type={tag.GetType()})";
            switch (tag.GetType())
            {
                case (uint)PhaseOne.ETYPE.T_BYTE:
                    {
                        var value = tag.GetUByte(ref error);
                        if (!error) return $"{value}";
                        return errorString;
                    }

                case (uint)PhaseOne.ETYPE.T_ASCII_STRING:
                    {
                        var value = tag.GetString(ref error);
                        value = Zap0(value);
                        if (!error) return value;
                        return errorString;
                    }

                case (uint)PhaseOne.ETYPE.T_SHORT:
                    {
                        var value = tag.GetUWord(ref error);
                        if (!error) return $"{value}";
                        return errorString;
                    }

                case (uint)PhaseOne.ETYPE.T_LONG:
                    {
                        var value = tag.GetULong(ref error);
                        if (!error) return $"{value}";
                        return errorString;
                    }

                case (uint)PhaseOne.ETYPE.T_RATIONAL:
                    {
                        var value = tag.GetURational(ref error);
                        // The ratio is computed before the error check and shown to three
                        // decimals, so nom 1 and denom 3 give "1/3 (0.333)". On error the text is
                        // replaced by errorString.
                        var valueNum = value.nom * 1.0 / value.denom;
                        var valueString = $"{value.nom}/{value.denom} ({valueNum:F3})";
                        return error ? errorString : valueString ?? "";
                    }

                case (uint)PhaseOne.ETYPE.T_SBYTE:
                    {
                        var value = tag.GetSByte(ref error);
                        if (!error) return $"{value}";
                        return errorString;
                    }

                case (uint)PhaseOne.ETYPE.T_UNDEF:
                    {
                        // Blobs longer than maxBytesInBlob are summarized by size only. With the
                        // default of 0 this applies to every non-empty blob, while an empty blob
                        // gives "0:".
                        var byteLength = tag.GetCount();
                        if (byteLength > maxBytesInBlob) return $"Blob ({byteLength} bytes)";
                        var numBytesToRead = Math.Min(maxBytesInBlob, byteLength);
                        var value = tag.GetUBytes(ref error);
                        if (error) return errorString;
                        var strValue = $"{byteLength}:";
                        // Each byte is appended as two-digit hex, so a 3-byte blob with a maximum
                        // of 8 gives "3: 0x01 0x02 0x03".
                        for (var i = 0; i < numBytesToRead; i++)
                        {
                            strValue = $"{strValue} 0x{value[i]:X2}";
                        }
                        if (byteLength > numBytesToRead) strValue = $"{strValue}..";
                        return strValue;
                    }

                case (uint)PhaseOne.ETYPE.T_SSHORT:
                    {
                        var value = tag.GetSWord(ref error);
                        if (!error) return $"{value}";
                        return errorString;
                    }

                case (uint)PhaseOne.ETYPE.T_SLONG:
                    {
                        var value = tag.GetSLong(ref error);
                        if (!error) return $"{value}";
                        return errorString;
                    }

                case (uint)PhaseOne.ETYPE.T_SRATIONAL:
                    {
                        var value = tag.GetSRational(ref error);
                        var valueNum = value.nom*1.0/value.denom;
                        var valueString = $"{value.nom}/{value.denom} ({valueNum:F3})";
                        return error ? errorString : valueString ?? "";
                    }
                case (uint)PhaseOne.ETYPE.T_FLOAT:
                    {
                        var value = tag.GetFloat(ref error);
                        if (!error) return $"{value}";
                        return errorString;
                    }

                case (uint)PhaseOne.ETYPE.T_DOUBLE:
                    {
                        var value = tag.GetDouble(ref error);
                        if (!error) return $"{value}";
                        return errorString;
                    }

                // IFD tags are not read; a fixed label is returned.
                case (uint)PhaseOne.ETYPE.T_IFD:
                    return "IFD - Image File Directory";

                // Any other type number is reported rather than read.
                default:
                    return $"Unknown type: {tag.GetType()}";
            }
        }
        /// <summary>
        /// Pads the type number to at least two digits with D2 and adds a name, so type number 7
        /// renders as "(07) ..."; unlisted numbers get "Unknown".
        /// </summary>
        public static string GetTagTypeAsString(MetaObject tag) {
            switch (tag.GetType())
            {
                case (uint)PhaseOne.ETYPE.T_BYTE:
                    return $"({tag.GetType():D2}) Byte";
                case (uint)PhaseOne.ETYPE.T_ASCII_STRING:
                    return $"({tag.GetType():D2}) ASCII";
                case (uint)PhaseOne.ETYPE.T_SHORT:
                    return $"({tag.GetType():D2}) Short";
                case (uint)PhaseOne.ETYPE.T_LONG:
                    return $"({tag.GetType():D2}) Long";
                case (uint)PhaseOne.ETYPE.T_RATIONAL:
                    return $"({tag.GetType():D2}) Rational";
                case (uint)PhaseOne.ETYPE.T_SBYTE:
                    return $"({tag.GetType():D2}) SByte";
                case (uint)PhaseOne.ETYPE.T_UNDEF:
                    return $"({tag.GetType():D2}) BLOB";
                case (uint)PhaseOne.ETYPE.T_SSHORT:
                    return $"({tag.GetType():D2}) SShort";
                case (uint)PhaseOne.ETYPE.T_SLONG:
                    return $"({tag.GetType():D2}) SLong";
                case (uint)PhaseOne.ETYPE.T_SRATIONAL:
                    return $"({tag.GetType():D2}) SRational";
                case (uint)PhaseOne.ETYPE.T_FLOAT:
                    return $"({tag.GetType():D2}) Float";
                case (uint)PhaseOne.ETYPE.T_DOUBLE:
                    return $"({tag.GetType():D2}) Double";
                case (uint)PhaseOne.ETYPE.T_IFD:
                    return $"({tag.GetType():D2}) IFD";

                default:
                    return $"({tag.GetType():D2}) Unknown";
            }
        }
        /// <summary>
        /// Removes every NUL character anywhere in the string, not only a trailing terminator; null
        /// input returns null.
        /// </summary>
        public static string Zap0(string str) { return str?.Replace("\0", ""); }
    }
}
