/*
 * Declares an internal model class that has no members.
 */
namespace Torretec.Common.FormBuilder.Models
{
    internal class TorretecSettingsConfigurationModel
    {
    }
}
