/*
 * Records one workflow step of a part, from TitleFrom to TitleTo, with who acted, when, comments
 * and the approval result.
 */
namespace SYVORA
{
    using System;
    
    public class ListWorkflowHistory
    {
        public int ID { get; set; }
        public int PartID { get; set; }
        public string Full_name { get; set; }
        public string TitleFrom { get; set; }
        public string TitleTo { get; set; }
        public string Comments { get; set; }
        public System.DateTime ActionDateTime { get; set; }
        public bool Approve { get; set; }
        /// <summary>
        /// ApproveString holds a text form beside the bool Approve, and nothing here keeps the two
        /// in step.
        /// </summary>
        public string ApproveString { get; set; }
    }
}
