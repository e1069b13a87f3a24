namespace Talberex.Int.Model.Service
{
    /// <summary>
    /// Status and message texts of OutputModel.
    /// </summary>
    public static class Message
    {
        public const string SUCCESS = "success";
        public const string FAILED = "failed";
        public const string ERROR = "error";
        public const string GENERAL_ERROR = "General error";
    }
}
