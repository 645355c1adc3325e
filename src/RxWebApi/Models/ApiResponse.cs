namespace TorvaNia.RxWebApi
{
    /// <summary>
    /// The envelope of every API reply; the payload is in data. The server writes success as the
    /// first JSON property, which the GET download's error check relies on.
    /// error is kept apart from success: callers test one or the other.
    /// </summary>
    public class ApiResponse<T>
    {
        public bool success { get; set; }
        public bool error { get; set; }
        public int errorCode { get; set; }
        public string errorMessage { get; set; }
        public string message { get; set; }
        public T data { get; set; }

        public static ApiResponse<T> ErrorResponse(int code, string message)
        {
            return new ApiResponse<T>
            {
                success = false,
                error = true,
                errorCode = code,
                errorMessage = message
            };
        }
    }

    /// <summary>
    /// The outcome of a file download: on success the full path of the saved file, otherwise the
    /// reason in Message.
    /// </summary>
    public class DownloadResult
    {
        public bool Success { get; set; }
        public string FilePath { get; set; }
        public string Message { get; set; }

        public DownloadResult(bool success, string filePath, string message)
        {
            Success = success;
            FilePath = filePath;
            Message = message;
        }
    }
}
