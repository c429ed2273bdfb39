/*
 * Subclass of SMARTLDB adding nothing, so it shares the same connection string and entity sets.
 */
namespace TELNOTIA
{
    public class SmartLdbContext : SMARTLDB
    {
        public SmartLdbContext()
        {
        }
    }
}
