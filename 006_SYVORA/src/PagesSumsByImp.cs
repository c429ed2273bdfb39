/*
 * Pairs a PriemoneID with a summed value, SumValue, which may be null.
 */
namespace SYVORA
{
    using System;
    
    public class PagesSumsByImp
    {
        public int PriemoneID { get; set; }
        public Nullable<int> SumValue { get; set; }
    }
}
