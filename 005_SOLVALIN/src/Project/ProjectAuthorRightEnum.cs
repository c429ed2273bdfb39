/*
 * Levels of an author's right over project content, each with a Description attribute for display;
 * codes step by ten, so zero names no member.
 */
using System.ComponentModel;

namespace SOLVALIN.Project
{
    public enum ProjectAuthorRightEnum
    {
        [Description("Gali valdyti visą turinį")]
        CanEditAllContent = 10,
        [Description("Gali valdyti tik savo turinį")]
        CanEditOwnContent = 20,
        [Description("Negali valdyti turinio")]
        CanNotEdit = 30,
    }
}
