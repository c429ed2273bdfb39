/*
 * Mutable data holder with no validation: each property reads and writes its backing field
 * directly, so unset values stay at 0, null or false.
 */
namespace BrireVia.ViewControls {
  public class TreeMapItem {
    private int id;
    private string name;
    private string guidId;
    private bool isAuthorTopic;
    private bool isPmTopic;

    public int Id {
      get => id;
      set => id = value;
    }

    public string Name {
      get => name;
      set => name = value;
    }

    public string GuidId {
      get => guidId;
      set => guidId = value;
    }

    /// <summary>
    /// This flag and IsPmTopic are independent, and nothing stops both being true at once.
    /// </summary>
    public bool IsAuthorTopic {
      get => isAuthorTopic;
      set => isAuthorTopic = value;
    }

    public bool IsPmTopic {
      get => isPmTopic;
      set => isPmTopic = value;
    }
  }
}
