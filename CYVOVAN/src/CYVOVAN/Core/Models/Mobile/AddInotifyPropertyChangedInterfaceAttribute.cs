/*
 * Defines an attribute with no members or data, so it only marks what it decorates.
 */
using System;

namespace CYVOVAN.Core.Models.Mobile
{
    internal class AddInotifyPropertyChangedInterfaceAttribute : Attribute
    {
        public AddInotifyPropertyChangedInterfaceAttribute()
        {
        }
    }
}
