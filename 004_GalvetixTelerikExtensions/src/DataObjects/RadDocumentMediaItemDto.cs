/*
 * Carries one media item's data as plain settable properties, with no validation or behavior;
 * values stay exactly as the caller assigns them.
 */
using System;

namespace Galvetix.Telerik.Extensions.DataObjects
{
    public class RadDocumentMediaItemDto
    {
        public int Index { get; set; }

        public int Id { get; set; }

        public Guid Guid { get; set; }

        /// <summary>
        /// String properties stay null until assigned, and nothing here checks their content.
        /// </summary>
        public string MediaType { get; set; }

        public string FileName { get; set; }

        public string MediaName { get; set; }

        public string MediaDocText { get; set; }

        public string MediaDescription { get; set; }

        public bool ShowInWebText { get; set; }
    }
}
