/*
 * Plain data holder pairing an integer id with a title string.
 */
namespace SYVORA
{
    public class kl_eiga
    {
        public int id { get; set; }
        public string title { get; set; }
    }
}
