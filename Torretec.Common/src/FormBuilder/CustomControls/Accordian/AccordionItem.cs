/*
 * Holds a project name and an untyped content list as one accordion entry behind IAccordianItem.
 */
using Torretec.Interfaces;
using System.Collections;
using System.Collections.Generic;

namespace Torretec.Common.FormBuilder.CustomControls.Accordian
{
    public class AccordionItem<T> : IAccordianItem
    {
        public string ProjectName { get; set; }
        public IList ContentList { get; set; }
    }
}
