/*
 * Holds a language row with its code and the set of Priemone objects linked to it.
 */
namespace SYVORA
{
    using System.Collections.Generic;
    
    public class KL_Languages
    {
        public KL_Languages()
        {
            // Starts as an empty set, so callers can add items without a null check.
            this.Priemones = new HashSet<Priemone>();
        }
    
        public int ID { get; set; }
        public string Language { get; set; }
        public string Lang_Code { get; set; }
    
        public virtual ICollection<Priemone> Priemones { get; set; }
    }
}
