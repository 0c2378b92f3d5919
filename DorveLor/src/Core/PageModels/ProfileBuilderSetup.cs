using System;

namespace DorveLor.Core.PageModels
{
    /// <summary>
    /// What a ProfileBuilderPageModel edits: the page title and the model type the form is built for.
    /// </summary>
    public class ProfileBuilderSetup
    {
        public string PageTitle { get; set; }

        public Type Type { get; set; }
    }
}
