namespace Bratetia.EcwApi
{
    /// <summary>
    /// Implementaci—n en .Net de la clase wrapper de la biblioteca NCSEcw.dll
    /// </summary>
    
	#region Espacios de nombres
	using System.Drawing;
	using System.Drawing.Imaging;
	#endregion
    
    #region Declaraciones NCSEcw
    /// <summary>
    /// Enumerado NcsErros en C#
    /// </summary>
    internal enum NcsError // Niveles de errores
    {
		/// <summary>
		/// Values are the native library's own error codes, so each number must stay as it is;
		/// renumbering or inserting a member would make a returned code map to the wrong name. Zero
		/// is the only success value.
		/// </summary>
		NcsSuccess                         = 0,
		/// <summary>
		/// The trailing comments keep the native message text, where %s takes the context string
		/// and the code decides which message applies.
		/// </summary>
		NcsQueueNodeCreateFailed           = 1,  // %s Queueing request failed
		NcsFileOpenFailed                  = 2,   // %s Failed to open file
		NcsFileLimitReached                = 3,  // %s File limit reached
		NcsFileSizeLimitReached            = 4,  // %s File size limit reached
		NcsFileNoMemory                    = 5,   // %s not enough memory to open file
		NcsClientLimitReached              = 6,  // %s Client limit reached
		NcsDuplicateOpen                   = 7,  // %s Duplicate open
		NcsPacketRequestNyi                = 8,  // %s Packet request NYI
		NcsPacketTypeIllegal               = 9,   // %s Packet type illegal
		NcsDestroyClientDanglingRequests   = 10,  // %s Destroying client with dangling requests
		NcsUnknownClientUid                = 11,  // %s Unknown client uid
		NcsCouldntCreateClient             = 12, // %s Couldn't create client
		NcsNetCouldntResolveHost           = 13, // %s Couldn't resolve host
		NcsNetCouldntConnect               = 14, // %s Couldn't connect
		NcsNetRecvTimeout                  = 15, // %s Timeout
		NcsNetHeaderSendFailure            = 16, // %s Header send failure
		NcsNetHeaderRecvFailure            = 17, // %s Header recv failure
		NcsNetPacketSendFailure            = 18, // %s Packet send failure
		NcsNetPacketRecvFailure            = 19, // %s Packet recv failure
		/// <summary>
		/// Codes 20 to 23 carry the HTTP status they stand for in their names, which makes 401,
		/// 403, 404 and 407 easy to pick out when a remote image request fails.
		/// </summary>
		NcsNet401Unauthorised              = 20,  // %s 401 - Unauthorised
		NcsNet403Forbidden                 = 21,  // %s 403 - Forbidden
		NcsNet404NotFound                  = 22,   // %s 404 - Not found
		NcsNet407Proxyauth                 = 23,  // %s 407 - Proxy authentication required
		NcsNetUnexpectedResponse           = 24,  // %s Unexpected response
		NcsNetBadResponse                  = 25,   // %s Bad response
		NcsNetAlreadyConnected             = 26,  // %s Already connected
		NcsInvalidConnection               = 27,  // %s Invalid connection
		NcsWinsockFailure                  = 28, // %s Winsock failure
		NcsSymbolError                     = 29,  // %s Symbol contained error
		NcsOpenDbError                     = 30,  // %s Error opening database
		NcsDbQueryFailed                   = 31,  // %s Database query failed
		NcsDbSqlError                      = 32,  // %s SQL Error
		NcsGetLayerFailed                  = 33,  // %s Get layer failed
		NcsDbNotOpen                       = 34,  // %s DB not open
		NcsQtTypeUnsupported               = 35,  // %s Unsupported type
		NcsPrefInvalidUserKey              = 36,  // %s Invalid user key
		NcsPrefInvalidMachineKey           = 37,  // %s Invalid machine key
		NcsRegkeyOpenexFailed              = 38,  // %s RegOpenKeyEx failed
		NcsRegqueryValueFailed             = 39,  // %s RegQueryValueEx failed
		NcsInvalidRegType                  = 40,  // %s Invalid registry type
		NcsInvalidArguments                = 41,  // %s Invalid arguments
		/// <summary>
		/// This is a general code for failures reported by the decoder itself, distinct from the
		/// more specific file, network and coordinate codes around it.
		/// </summary>
		NcsEcwError                        = 42, // %s Ecw error
		NcsServerError                     = 43, // %s Server error
		NcsUnknownError                    = 44,  // %s Unknown error
		NcsExtentError                     = 45,   // %s Improper extents
		NcsCouldntAllocMemory              = 46,  // %s Couldn't alloc memory
		/// <summary>
		/// This message has a second %s, so formatting it needs one more argument than the others
		/// do.
		/// </summary>
		NcsInvalidParameter                = 47, // %s Invalid parameter: %s
		NcsFileioError                     = 48,  // %s Error reading/writing file
		NcsCouldntOpenCompression          = 49,   // %s Couldn't open compression
		NcsCouldntPerformCompression       = 50,  // %s Couldn't perform compression
		NcsGeneratedTooManyOutputLines     = 51,  // %s Generated too many output lines
		NcsUserCancelledCompression        = 52,  // %s User cancelled compression
		NcsCouldntReadInputLine            = 53,  // %s Couldn't read input line
		NcsInputSizeExceeded               = 54,  // %s Input size exceeded
		NcsRegionOutsideFile               = 55,  // %s Region outside of file
		NcsNoSupersample                   = 56,  // %s Didn't support supersampling
		NcsZeroSize                        = 57,   // %s invalid size
		NcsTooManyBands                    = 58,  // %s invalid bands
		NcsInvalidBandNr                   = 59,  // %s invalid band number
		NcsInputSizeTooSmall               = 60,  // %s Input size too small
		NcsIncompatibleProtocolVersion     = 61,  // %s Incompatible protocol version
		NcsWininetFailure                  = 62,  // %s Wininet failure
		NcsCouldntLoadWininet              = 63,  // %s Couldn't load wininet
		NcsFileInvalidSetview              = 64,   // %s File invalid setview
		NcsFileNotOpen                     = 65,  // %s File not open
		NcsJniRefreshNotImplemented        = 66,  // %s JNI refresh not implemented
		NcsIncompatibleCoordinateSystems   = 67,  // %s Incompatible coordinate systems
		NcsIncompatibleCoordinateDatum     = 68,  // %s Incompatible coordinate datums
		NcsIncompatibleCoordinateProjection= 69,  // %s Incompatible coordinate projections
		NcsIncompatibleCoordinateUnits     = 70,  // %s Incompatible coordinate units
		NcsCoordinateCannotBeTransformed   = 71,  // %s Coordinates cannot be transformed
		NcsGdtError                        = 72,   // %s CT error
		NcsNetPacketRecvZeroLength         = 73,  // %s Read packet of zero length
		NcsUnsupportedlanguage             = 74,  // %s Attempt to use unsupported language
		NcsConnectionLost                  = 75,  // %s Lost connection to server
		NcsCoordConvertError               = 76,  // %s Error during coordinate system conversion
		/// <summary>
		/// The spelling errors in this message text are left exactly as they are written.
		/// </summary>
		NcsMetabaseOpenFailed              = 77,  // %s Fialed to open meta-dtatabase
		NcsMetabaseGetFailed               = 78,  // %s Failed to get meta data
		NcsNetHeaderSendTimeout            = 79,  // %s Timeout waiting for header send
		NcsJniError                        = 80,  // %s JNI Error
		NcsDbInvalidName                   = 81,  // %s invalid database name
		/// <summary>
		/// This shares its message with code 13 but comes from symbol lookup rather than from the
		/// network layer, so the number rather than the text tells the two apart.
		/// </summary>
		NcsSymbolCouldntResolveHost        = 82,  // %s Couldn't resolve host
		/// <summary>
		/// A code at or past the upper bound can be reported back with this value.
		/// </summary>
		NcsInvalidErrorEnum                = 83,  // %s Invalid enumeration for error
		NcsFileEof                         = 84,   // %s End of File reached
		NcsFileNotFound                    = 85,  // %s File not found
		NcsFileInvalid                     = 86,   // %s File not valid geo file
		NcsFileSeekError                   = 87,  // %s Unable to seek to specified position
		NcsFileNoPermissions               = 88,  // %s Unable to open requested file with specified mode
		NcsFileOpenError                   = 89,  // %s Unable to open requested file, reason unknown
		NcsFileCloseError                  = 90,  // %s Unable to close file
		NcsFileIoError                     = 91,   // %s Error writing to file
		NcsSetExtentsError                 = 92,  // %s Error setting view extents
		NcsGdtUnknownProjection            = 93,  // %s Unknown source projection specified
		NcsGdtUnknownDatum                 = 94,  // %s Unknown source datum specified
		NcsGdtUserServerFailed             = 95,  // %s User datum transform server failed
		NcsGdtRemotePathDisabled           = 96,  // %s Remote datum path not followed
		NcsGdtBadTransformMode             = 97,  // %s Datum transform mode not allowed
		
		/// <summary>
		/// This is one past the last real code, so it can bound a lookup table or a range check;
		/// any new code has to go below it, and it has to be raised to match.
		/// </summary>
		NcsMaxErrorNumber                  = 98
    } // enum NcsError
	#endregion
}
