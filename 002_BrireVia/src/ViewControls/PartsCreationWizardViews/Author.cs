namespace BrireVia.ViewControls.PartsCreationWizardViews
{
    /// <summary>
    /// A project author that a wizard topic can be given to.
    /// </summary>
    public class Author
    {
        public int Id { get; set; }

        public string Name { get; set; }
    }
}
