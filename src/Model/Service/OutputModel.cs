/*
 * Generic service result: a status string, untyped data, and a message.
 */
namespace Talberex.Int.Model.Service
{
    public class OutputModel
    {
        public string Status { get; set; }
        public object Data { get; set; }
        public string Message { get; set; }
    }
}
