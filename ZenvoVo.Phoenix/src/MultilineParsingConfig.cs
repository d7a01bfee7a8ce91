namespace ZenvoVo.Phoenix
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Core;
    using Core.Logging;
    using Newtonsoft.Json;

    /// <summary>
    ///     Defines the structure for the Phoenix multiline extended parsing model. The keyword strings inside this
    ///     structure need to be ASCII. During serialization a non-ASCII string will result in a coersion of the object
    ///     passed in.
    /// </summary>
    public class MultilineParsingConfig : IParseable
    {
        /// <summary>
        ///     Defines the logging instance for the MultilineParsingConfig class.
        /// </summary>
        private static readonly ILog Log = LogProvider.For<MultilineParsingConfig>();

        /// <summary>
        ///     Creates an instance of the MultilineParsingConfig classes.
        /// </summary>
        /// <param name="preParsingEnabled">Flag to determine whether the pre-parsing feature is enabled or disabled.</param>
        /// <param name="preParsingKey">The pre-parsing keyword used to detect the beginning of a label.</param>
        /// <param name="duplicateKey1">The duplicate keyword, defaults to "{{FF}}".</param>
        /// <param name="duplicateKey2">The duplicate keyword used for operators 2-4, optional.</param>
        /// <param name="duplicateKey3">The duplicate keyword used for operators 2-4, optional.</param>
        /// <param name="duplicateKey4">The duplicate keyword used for operators 2-4, optional.</param>
        [JsonConstructor]
        public MultilineParsingConfig(bool preParsingEnabled = false, string preParsingKey = null, string duplicateKey1 = null, string duplicateKey2 = null, string duplicateKey3 = null, string duplicateKey4 = null)
        {
            // Construction always ends in Validate, so a bad keyword throws here, both from JSON
            // and from the byte parser below.
            this.PreParsingEnabled = preParsingEnabled;
            this.PreParsingKey = preParsingKey;
            this.DuplicateKey1 = duplicateKey1;
            this.DuplicateKey2 = duplicateKey2;
            this.DuplicateKey3 = duplicateKey3;
            this.DuplicateKey4 = duplicateKey4;
            this.Validate();
        }

        /// <summary>
        ///     Gets the flag to determine whether the pre-parsing feature is enabled or disabled.
        /// </summary>
        public bool PreParsingEnabled { get; }

        /// <summary>
        ///     Gets the pre-parsing keyword used to detect the beginning of a label.
        /// </summary>
        public string PreParsingKey { get; }

        /// <summary>
        ///     Gets the duplicate keyword, defaults to "{{FF}}".
        /// </summary>
        [JsonProperty("DuplicateKey")]
        public string DuplicateKey1 { get; }

        /// <summary>
        ///     Gets the duplicate keyword used for operators 2-4, optional.
        /// </summary>
        [JsonProperty("DuplicateKey2")]
        public string DuplicateKey2 { get; private set; }

        /// <summary>
        ///     Gets the duplicate keyword used for operators 2-4, optional.
        /// </summary>
        [JsonProperty("DuplicateKey3")]
        public string DuplicateKey3 { get; private set; }

        /// <summary>
        ///     Gets the duplicate keyword used for operators 2-4, optional.
        /// </summary>
        [JsonProperty("DuplicateKey4")]
        public string DuplicateKey4 { get; private set; }

        /// <summary>
        ///     Used to project values from another instance of the MultilineParsingConfig into this one.
        /// </summary>
        /// <param name="config">The config whos values to project into this one.</param>
        public void CombineExtendedConfig(MultilineParsingConfig config)
        {
            // Only keys 2-4 are taken; PreParsingEnabled, PreParsingKey and DuplicateKey1 keep
            // this instance's values.
            this.DuplicateKey2 = config.DuplicateKey2;
            this.DuplicateKey3 = config.DuplicateKey3;
            this.DuplicateKey4 = config.DuplicateKey4;
        }

        /// <summary>
        ///     Used to serialize the object for consumption by the printer.
        /// </summary>
        /// <returns>Serialized byte array.</returns>
        public byte[] Serialize()
        {
            // Parse the values into bytes
            var preParse = new byte[16];

            // A null key leaves its 16-byte field all zero, which the parser trims back to an
            // empty string.
            if (this.PreParsingKey != null)
            {
                for (var i = 0; i < this.PreParsingKey.Length && i < preParse.Length; i++)
                {
                    // Each char is cut to its low byte; Validate skips the key when pre-parsing
                    // is off, so the loop itself keeps the index inside the buffer.
                    preParse[i] = (byte)this.PreParsingKey[i];
                }
            }

            var duplicateKey = new byte[16];

            if (this.DuplicateKey1 != null)
            {
                for (var i = 0; i < this.DuplicateKey1.Length; i++)
                {
                    duplicateKey[i] = (byte)this.DuplicateKey1[i];
                }
            }

            // Layout is 1 flag byte, 16 pre-parse bytes, 16 duplicate bytes: 33 bytes, which
            // matches the minimum length the parser accepts.
            return new byte[] { (byte)(this.PreParsingEnabled ? 0x01 : 0x00) }.Concat(preParse).Concat(duplicateKey);
        }

        /// <summary>
        ///     Used to serialize the extended operator keywords.
        /// </summary>
        /// <returns>Serialized array.</returns>
        public byte[] SerializeExtendedConfig()
        {
            // Three 16-byte slots for keys 2, 3 and 4 at offsets 0, 16 and 32; a null key leaves
            // its slot zeroed.
            var buffer = new byte[48];

            if (this.DuplicateKey2 != null)
            {
                var duplicateKeyBytes = this.DuplicateKey2.ToByteArray(Format.ByteConversionTypes.CType);
                // The length check is on the converted bytes, not the string, so it can still fail
                // after Validate passed on character count.
                if (duplicateKeyBytes.Length > 16)
                {
                    Log.Error($"{nameof(this.DuplicateKey2)} must be 16 characters or less.");
                    throw new ArgumentException($"{nameof(this.DuplicateKey2)} must be 16 characters or less.");
                }

                duplicateKeyBytes.CopyTo(buffer, 0);
            }

            if (this.DuplicateKey3 != null)
            {
                var duplicateKeyBytes = this.DuplicateKey3.ToByteArray(Format.ByteConversionTypes.CType);
                if (duplicateKeyBytes.Length > 16)
                {
                    Log.Error($"{nameof(this.DuplicateKey3)} must be 16 characters or less.");
                    throw new ArgumentException($"{nameof(this.DuplicateKey3)} must be 16 characters or less.");
                }

                duplicateKeyBytes.CopyTo(buffer, 16);
            }

            if (this.DuplicateKey4 != null)
            {
                var duplicateKeyBytes = this.DuplicateKey4.ToByteArray(Format.ByteConversionTypes.CType);
                if (duplicateKeyBytes.Length > 16)
                {
                    Log.Error($"{nameof(this.DuplicateKey4)} must be 16 characters or less.");
                    throw new ArgumentException($"{nameof(this.DuplicateKey4)} must be 16 characters or less.");
                }

                duplicateKeyBytes.CopyTo(buffer, 32);
            }

            return buffer;
        }

        /// <summary>
        ///     Used to validate the contents of the configuration.
        /// </summary>
        private void Validate()
        {
            // Assert the duplicate key
            if (!string.IsNullOrEmpty(this.DuplicateKey1))
            {
                // Enforce 16 byte key length.
                if (this.DuplicateKey1.Length > 16 || !this.DuplicateKey1.All(c => c < 128))
                {
                    Log.Error("Duplicate keyword must be ASCII characters only and have length between 1 and 16 inclusive.");
                    throw new ArgumentException("Duplicate keyword must be ASCII characters only and have length between 1 and 16 inclusive.");
                }
            }

            if (!string.IsNullOrEmpty(this.DuplicateKey2))
            {
                // Enforce 16 byte key length.
                if (this.DuplicateKey2.Length > 16 || !this.DuplicateKey2.All(c => c < 128))
                {
                    Log.Error("Duplicate keyword must be ASCII characters only and have length between 1 and 16 inclusive.");
                    throw new ArgumentException("Duplicate keyword must be ASCII characters only and have length between 1 and 16 inclusive.");
                }
            }

            if (!string.IsNullOrEmpty(this.DuplicateKey3))
            {
                // Enforce 16 byte key length.
                if (this.DuplicateKey3.Length > 16 || !this.DuplicateKey3.All(c => c < 128))
                {
                    Log.Error("Duplicate keyword must be ASCII characters only and have length between 1 and 16 inclusive.");
                    throw new ArgumentException("Duplicate keyword must be ASCII characters only and have length between 1 and 16 inclusive.");
                }
            }

            if (!string.IsNullOrEmpty(this.DuplicateKey4))
            {
                // Enforce 16 byte key length.
                if (this.DuplicateKey4.Length > 16 || !this.DuplicateKey4.All(c => c < 128))
                {
                    Log.Error("Duplicate keyword must be ASCII characters only and have length between 1 and 16 inclusive.");
                    throw new ArgumentException("Duplicate keyword must be ASCII characters only and have length between 1 and 16 inclusive.");
                }
            }

            // If not parsing, don't check for a non-null preparse key, otherwise, check it.
            if (!this.PreParsingEnabled)
            {
                // With pre-parsing off, the pre-parse key is not checked at all and may be null,
                // long or non-ASCII.
                return;
            }

            // Check pre-parsing key.
            if (!string.IsNullOrEmpty(this.PreParsingKey) && this.PreParsingKey.Length <= 16)
            {
                // Reaching here needs a non-empty key of 1 to 16 chars, all below 128; anything
                // else falls through to the throw.
                if (this.PreParsingKey.All(c => c < 128))
                {
                    return;
                }
            }

            Log.Error("Pre-parsing Keywords must be non-null, ASCII characters only, and have length between 1 and 16 inclusive.");
            throw new ArgumentException("Pre-parsing Keywords must be non-null, ASCII characters only, and have length between 1 and 16 inclusive.");
        }
    }

    internal class MultilineParsingConfigParser : BaseModelParser<MultilineParsingConfig>
    {
        public override MultilineParsingConfig Parse(byte[] data)
        {
            // Below 33 bytes the base structure is incomplete, so null is returned instead of a
            // partial config.
            if (data == null || data.Length < 33)
            {
                return null;
            }

            // Only a flag byte of exactly 1 counts as enabled; any other value reads as disabled.
            var preparse = data.Slice(0, 1).First() == 1;
            var preparseKeyBytes = data.Slice(1, 16);
            // Trailing zero padding from the fixed 16-byte field is removed, so an all-zero field
            // becomes an empty string.
            var preParsingKey = preparseKeyBytes.ByteArrayToASCIIString().Trim('\0');

            // Decode the duplicate keyword string
            var duplicateKeyBytes = data.Slice(17, 16);
            var duplicateKey1 = duplicateKeyBytes.ByteArrayToASCIIString().Trim('\0');

            // Check if there is extended data. If not, just return the structure.
            if (data.Length < 81)
            {
                // A 33 to 80 byte response carries no extended slots; keys 2-4 stay null.
                return new MultilineParsingConfig(preparse, preParsingKey, duplicateKey1);
            }

            // Slice and parse the extended data from the returned response.
            var extendedData = data.Slice(33, 48);
            // With 81 or more bytes, 33 + 48 holds the three extended slots; bytes past 81 are
            // ignored.
            return ParseDupes(preparse, preParsingKey, duplicateKey1, extendedData);
        }

        /// <summary>
        /// Used to parse the duplicate keyword extended strings.
        /// </summary>
        /// <param name="preparse">Preparse enabled flag.</param>
        /// <param name="parseKey">The label parsing keyword.</param>
        /// <param name="duplicateKey">The duplicate character string.</param>
        /// <param name="data">The raw data to parse into duplicate keywords.</param>
        /// <returns>The MultilineParsingConfig parsed from raw.</returns>
        private static MultilineParsingConfig ParseDupes(bool preparse, string parseKey, string duplicateKey, byte[] data)
        {
            if (data == null || data.Length != 48)
            {
                return null;
            }

            var duplicateKey2 = data.Slice(0, 16).ByteArrayToASCIIString().Trim('\0');
            var duplicateKey3 = data.Slice(16, 16).ByteArrayToASCIIString().Trim('\0');
            var duplicateKey4 = data.Slice(32, 16).ByteArrayToASCIIString().Trim('\0');

            // The constructor revalidates, so a printer response with an invalid keyword throws
            // rather than returning null.
            return new MultilineParsingConfig(preparse, parseKey, duplicateKey, duplicateKey2, duplicateKey3, duplicateKey4);
        }
    }
}
