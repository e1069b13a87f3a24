/*
 * Wraps any object under a single payload property, with no type constraint.
 */
namespace Talberex.Int.Model.PPOB.Kudo
{
    public class PayloadModel
    {
        public object payload { get; set; }
    }
}
