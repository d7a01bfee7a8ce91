namespace ZenvoVo.Core
{
    /// <summary>
    /// Result of a printer operation. Several names of the same result stand as aliases of one
    /// value, so that each caller's spelling compares equal.
    /// </summary>
    public enum ReturnCode
    {
        SUCCESS = 0,
        Success = SUCCESS,
        OK = SUCCESS,
        OKAY = SUCCESS,

        FAILURE = 1,
        Fail = FAILURE,
        Unsuccessful = FAILURE,

        FILE_NOT_FOUND = 2,
        NoSuchFile = FILE_NOT_FOUND,
        MissingFileArgument = 3,

        INVALID_VALUE = 4,
        InvalidParameter = INVALID_VALUE,
        INPUT_ERROR = 5,
        PARSE_ERROR = 6,
        BAD_URL = 7,

        COMMAND_ERROR = 8,
        COMMAND_SECURITY_ERROR = 9,
        INTERNAL_ERROR = 10,
        BUFFER_TOO_SMALL = 11,
        AbortedCommand = 12,
        NOT_READY = 13,

        DEVICE_TIMEOUT = 14,
        APPLICATION_RESPONSE_TIMEOUT = 15,
        DEVICE_NOT_FOUND = 16,
        NotConnected = DEVICE_NOT_FOUND,
        PRINTER_UNREACHABLE = DEVICE_NOT_FOUND,
        PRINTER_NOT_SUPPORTED = 17,

        ZENVOVO_FONT_CRC_ERROR = 18,
    }
}
