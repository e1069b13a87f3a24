/*
 * Response envelope holding a numeric code, a message, and data typed as object, so the shape of
 * data depends on whatever fills it.
 */
namespace Talberex.Int.Model.PPOB.Kudo
{
    public class KudoResponseModel
    {
        public int code { get; set; }
        public string message { get; set; }
        public object data { get; set; }
    }
}
