/*
 * Holds one comment's data as plain read-write properties over private fields: its numeric
 * identifiers, its text and author, and the titles of the project, group, Imp and part it belongs
 * to. No setter checks or changes its value, so nulls and empty strings are stored as given.
 */
namespace BrireVia.MainViewControls
{
  public class CommentItem
  {
    public long CommentId
    {
      get
      {
        return _commentId;
      }

      set
      {
        _commentId = value;
      }
    }
    /// <summary>
    /// Unlike PartId, the project id is nullable, so a comment can exist with no project while
    /// still carrying a part id.
    /// </summary>
    public int? ProjectId
    {
      get
      {
        return _projectId;
      }

      set
      {
        _projectId = value;
      }
    }

    public int PartId
    {
      get
      {
        return _partId;
      }

      set
      {
        _partId = value;
      }
    }

    public string CommentText
    {
      get
      {
        return _commentText;
      }

      set
      {
        _commentText = value;
      }
    }

    public string ProjectTitle
    {
      get
      {
        return _projectTitle;
      }

      set
      {
        _projectTitle = value;
      }
    }
    public string GroupTitle
    {
      get
      {
        return _groupTitle;
      }

      set
      {
        _groupTitle = value;
      }
    }
    public string ImpTitle
    {
      get
      {
        return _impTitle;
      }

      set
      {
        _impTitle = value;
      }
    }
    public string PartTitle
    {
      get
      {
        return _partTitle;
      }

      set
      {
        _partTitle = value;
      }
    }
    public string CommentAuthor
    {
      get
      {
        return _commentAuthor;
      }

      set
      {
        _commentAuthor = value;
      }
    }

    #region Properties
    /// <summary>
    /// Backing fields keep their defaults (0, null) until set: CommentId 0, ProjectId null, every
    /// string null.
    /// </summary>
    private long _commentId;
    private int? _projectId;
    private int _partId;
    private string _commentText;
    private string _projectTitle;
    private string _groupTitle;
    private string _impTitle;
    private string _partTitle;
    private string _commentAuthor;
    #endregion Properties
  }
}
