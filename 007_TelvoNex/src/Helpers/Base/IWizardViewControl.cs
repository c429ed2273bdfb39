/*
 * Contract for one wizard step: title and description, navigation and position flags, change and
 * save flags, a string-keyed CascadeData dictionary, and an UpdateData method.
 */
using System.Collections.Generic;

namespace TelvoNex.Helpers.Base
{
    public interface IWizardViewControl
    {
        string Title { get; }
        string Description { get; }
        bool AllowNext { get; set; }
        bool AllowBack { get; set; }
        bool IsFirst { get; set; }
        bool IsLast { get; set; }
        bool IsContentChanged { get; set; }
        bool IsSaveEnabled { get; set; }
        Dictionary<string, object> CascadeData { get; set; }
        void UpdateData();
    }
}
