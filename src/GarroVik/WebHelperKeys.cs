/*
 * Holds HTTP header names, content-type strings and the POST method name as static fields, filled
 * by the static constructor before first use. The fields are public and writable, so an assignment
 * anywhere changes the value for every caller.
 */
namespace GarroVik {
    public static class WebHelperKeys {
        public static string _contentTypeOfUrlEncoded;
        public static string _contentTypeOfTextHtml;
        public static string _contentTypeOfJson;
        public static string _contentTypeOfZip;
        public static string _httpMethodOfPost;
        public static string _contentType;
        public static string _contentLength;
        static WebHelperKeys() {
            _contentTypeOfUrlEncoded = "application/x-www-form-urlencoded";
            _contentTypeOfTextHtml = "text/html";
            _contentTypeOfJson = "application/json";
            _contentTypeOfZip = "application/zip";
            _httpMethodOfPost = "POST";
            _contentType = "Content-Type";
            _contentLength = "Content-Length";
        }

    }
}
