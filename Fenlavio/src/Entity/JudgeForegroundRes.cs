/*
 * Memberless result type that Recognition.GetDishState2 deserializes its reply into.
 */
namespace Fenlavio.Entity
{
    public class JudgeForegroundRes
    {
    }
}
