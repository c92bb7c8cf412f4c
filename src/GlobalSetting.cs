namespace ralnelia
{
    /// <summary>
    /// Where the app's back end and its media storage are; the defaults name the production
    /// host, and a test set-up sets both to its own stand-ins before the app starts.
    /// </summary>
    public class GlobalSetting
    {
        public static GlobalSetting Instance { get; } = new GlobalSetting();

        /// <summary>
        /// The API base address, ending with a slash; routes are "api/{Service}/{Method}".
        /// </summary>
        public string BaseEndpoint { get; set; } = "https://appsite.example/";

        /// <summary>
        /// The Azure Blob storage connection string (the account key here is a placeholder).
        /// </summary>
        public string BlobConnectionString { get; set; } =
            "DefaultEndpointsProtocol=https;AccountName=ralnelia;AccountKey=cmFsbmVsaWEgcGxhY2Vob2xkZXIgYWNjb3VudCBrZXk7IHNldCB0aGUgcmVhbCBvbmUgZnJvbSB0aGUgaG9zdA==;BlobEndpoint=https://media.appsite.example/;";
    }
}
