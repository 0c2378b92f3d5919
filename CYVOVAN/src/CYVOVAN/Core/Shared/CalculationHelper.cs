using System;

namespace CYVOVAN.Core.Shared
{
    /// <summary>
    /// Ids the project-specific rules of the forms are keyed on.
    /// </summary>
    public static class CalculationHelper
    {
        /// <summary>
        /// The Telvatec project, whose wound and progress forms clear the fields their wound type does not use.
        /// </summary>
        public static readonly Guid TelvatecProjectId = Guid.Parse("5e0c6f0a-3d0b-4a4e-9a53-7c2f1b8d9e41");
    }
}
