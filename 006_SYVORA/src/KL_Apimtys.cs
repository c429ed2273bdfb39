/*
 * Plain data holder with an integer id and two string properties.
 */
namespace SYVORA
{
    public class KL_Apimtys
    {
        public int id { get; set; }
        public string pavadinimas { get; set; }
        public string trumpinys { get; set; }
    }
}
