/*
 * Declares an entity type with no members; its constructor does nothing.
 */
namespace POS.Data.Entity
{
    public class AppRun
    {
        public AppRun()
        {

        }
    }
}
