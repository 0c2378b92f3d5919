/*
 * Carries an audit text together with an integer health rating and holds no logic.
 */
namespace DorveLor.Core.Controls.Models
{
    public class UpdateOverallHealthAssessment
    {
        public string Audit { get; set; }
        public int HealthRating { get; set; }
    }
}
