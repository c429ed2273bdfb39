/*
 * Plain data holder with an integer id and two strings, title and field.
 */
namespace SYVORA
{
    public class KL_NumeravimoTipai
    {
        public int id { get; set; }
        public string title { get; set; }
        public string field { get; set; }
    }
}
