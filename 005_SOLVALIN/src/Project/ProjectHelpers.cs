/*
 * Builds the list of project author-right choices, pairing fixed codes 10, 20 and 30 with the
 * localized text of the matching ProjectAuthorRightEnum values. It returns a new list on each
 * call.
 */
using System.Collections.Generic;
using Galvetix.Base.Utils;

namespace SOLVALIN.Project
{
    public static class ProjectHelpers
    {
        public static List<ProjectAuthorRightDto> GetAuthorRightsDataSource()
        {
            var localizedAsList = new List<ProjectAuthorRightDto>()
            {
                new ProjectAuthorRightDto(10, ProjectAuthorRightEnum.CanEditAllContent.ToLocalizedString()),
                new ProjectAuthorRightDto(20, ProjectAuthorRightEnum.CanEditOwnContent.ToLocalizedString()),
                new ProjectAuthorRightDto(30, ProjectAuthorRightEnum.CanNotEdit.ToLocalizedString()),
            };
            return localizedAsList;
        }


    }
}
