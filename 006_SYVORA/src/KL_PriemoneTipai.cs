/*
 * Plain data holder pairing an integer id with a Title string.
 */
namespace SYVORA
{
    public class KL_PriemoneTipai
    {
        public int id { get; set; }
        public string Title { get; set; }
    }
}
