namespace Talberex.Int.Model.Service
{
    /// <summary>
    /// Request shape for asking a forgotten-password code: the phone as entered with its calling code.
    /// </summary>
    public class ForgotPasswordModel
    {
        public string CallingCode { get; set; }
        public string Phone { get; set; }
    }
}
