using System;

namespace Torretec.Common.FormBuilder
{
    /// <summary>
    /// What a form was opened for. Host names the record property (ContextBy, for example
    /// "PatientIsAtRisk") and the control bound to it (ContextPropertyId); both are empty when the
    /// form was not opened for such a property.
    /// </summary>
    public class FormBuilderContext
    {
        public FormBuilderContextHost Host { get; set; } = new FormBuilderContextHost();
    }

    public class FormBuilderContextHost
    {
        public string ContextBy { get; set; }

        public Guid ContextPropertyId { get; set; }
    }
}
