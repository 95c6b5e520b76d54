/*
 * Declares the Cache class, which has no members and so holds no state.
 */
namespace GlobalBasics.Cache
{
    public class Cache
    {
       
    }
}
