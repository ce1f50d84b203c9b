/*
 * Mirrors the Foundation NSURLError codes, so a numeric error from a URL request can be cast to a
 * named member. Every value is negative and grouped by hundreds: the -1000s for requests and the
 * network, the -1100s for files, the -1200s for secure connections, and -2000 and the -3000s for
 * loading and for writing download files.
 */
namespace GarroVik
{
    public enum NetworkErrorEnum
    {
        NSURLErrorUnknown = -1, //-1
        NSURLErrorCancelled = -999, //-999
        NSURLErrorBadURL = -1000, //-1000
        NSURLErrorTimedOut = -1001, //-1001
        NSURLErrorUnsupportedURL = -1002, //-1002 
        NSURLErrorCannotFindHost = -1003, //-1003
        NSURLErrorCannotConnectToHost = -1004, //-1004
        /// <summary>
        /// Listed here out of numeric order; -1103 belongs with the -1100 file group.
        /// </summary>
        NSURLErrorDataLengthExceedsMaximum = -1103,

        //netowrk
        NSURLErrorNetworkConnectionLost = -1005, // 参考值：full post data
        NSURLErrorDNSLookupFailed = -1006, //解析DNS出问题
        NSURLErrorHTTPTooManyRedirects = -1007,
        NSURLErrorResourceUnavailable = -1008, //资源不能被访问

        /// <summary>
        /// -1009 means the device has no Internet connection at all, unlike -1004, where a host was
        /// found but could not be reached.
        /// </summary>
        NSURLErrorNotConnectedToInternet = -1009, //网络没连接

        //status
        NSURLErrorRedirectToNonExistentLocation = -1010,
        NSURLErrorBadServerResponse = -1011,
        NSURLErrorUserCancelledAuthentication = -1012,
        NSURLErrorUserAuthenticationRequired = -1013,
        // content data
        NSURLErrorZeroByteResource = -1014, // 空文件
        NSURLErrorCannotDecodeRawData = -1015,
        NSURLErrorCannotDecodeContentData = -1016,
        NSURLErrorCannotParseResponse = -1017,
        //resource
        NSURLErrorInternationalRoamingOff = -1018,
        NSURLErrorCallIsActive = -1019,
        NSURLErrorDataNotAllowed = -1020,
        NSURLErrorRequestBodyStreamExhausted = -1021,

        //files
        NSURLErrorFileDoesNotExist = -1100,
        NSURLErrorFileIsDirectory = -1101,
        NSURLErrorNoPermissionsToReadFile = -1102,

        /// <summary>
        /// The -1200 block covers TLS: -1201 to -1204 are faults in the server certificate, and
        /// -1205 and -1206 concern the client certificate.
        /// </summary>
        NSURLErrorSecureConnectionFailed = -1200,
        NSURLErrorServerCertificateHasBadDate = -1201,
        NSURLErrorServerCertificateUntrusted = -1202,
        NSURLErrorServerCertificateHasUnknownRoot = -1203,
        NSURLErrorServerCertificateNotYetValid = -1204,
        NSURLErrorClientCertificateRejected = -1205,
        NSURLErrorClientCertificateRequired = -1206,
        NSURLErrorCannotLoadFromNetwork = -2000,

        //download and write file
        NSURLErrorCannotCreateFile = -3000,
        NSURLErrorCannotOpenFile = -3001,
        NSURLErrorCannotCloseFile = -3002,
        NSURLErrorCannotWriteToFile = -3003,
        NSURLErrorCannotRemoveFile = -3004,
        NSURLErrorCannotMoveFile = -3005,
        NSURLErrorDownloadDecodingFailedMidStream = -3006,
        NSURLErrorDownloadDecodingFailedToComplete = -3007,
    }
    
}
