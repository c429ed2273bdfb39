/*
 * Plain data holder with two ids, two role strings and two flags, all settable and unvalidated.
 */
namespace SOLVALIN.Workflow
{
    public class WorkFlowChangeState
    {
        public int PartId { get; set; }
        public int UserId { get; set; }
        public string InRole { get; set; }
        public string ToRole { get; set; }
        public bool Approve { get; set; }
        public bool SetToPublish { get; set; }
    }
}
