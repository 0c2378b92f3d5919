/*
 * Sets the app's environment flags and pushes branding colours into the static
 * ProjectSpecificSettings. Run replaces CurrentAppConfigEnvironment with a new instance and marks
 * it as a Covid, production, service-provider build. It then checks each brand flag in turn. The
 * brand checks are separate ifs, not an else chain, so if two flags were true the later block
 * overwrites any colour both set. InitialSync reads IsFord, IsServiceProvider and IsPelvalio from
 * this same object, so it sees these values only after Run has executed.
 */
using DorveLor.Bootstrap.Constants;

namespace DorveLor.Bootstrap
{
    public class SetupBuildConfig
    {
        public static void Run()
        {

            // Replacing the instance drops any flags set on a previous one.
            Constants.Constants.CurrentAppConfigEnvironment = new Constants.Constants.AppConfigEnvironment();
			Constants.Constants.CurrentAppConfigEnvironment.IsCovid = true;
			Constants.Constants.CurrentAppConfigEnvironment.BuildConfig = Constants.Constants.BuildConfig.Prod;
			Constants.Constants.CurrentAppConfigEnvironment.IsServiceProvider = true;
			Constants.Constants.CurrentAppConfigEnvironment.IsCovid = true;
			// In this method the brand flags are only read, never assigned.
			if (Constants.Constants.CurrentAppConfigEnvironment.IsFendabex)
			{
				Repository.Models.ViewModels.ProjectSpecificSettings.PrimaryBlue = "#00ADB1";
				Repository.Models.ViewModels.ProjectSpecificSettings.SecondaryBlue = "#049598";
				Repository.Models.ViewModels.ProjectSpecificSettings.TertiaryBlue = "#037b7d";
                Repository.Models.ViewModels.ProjectSpecificSettings.BackgroundColor = "#F4F6FA";
				Repository.Models.ViewModels.ProjectSpecificSettings.PrimaryColor = "#00ADB1";
				Repository.Models.ViewModels.ProjectSpecificSettings.AccentColor = "#25c2c5";
				Repository.Models.ViewModels.ProjectSpecificSettings.GroupHeaderColor = "#25c2c5";
			}
			// Buoyancy changes only the link colour, so every other setting keeps whatever value
			// it held before this block.
			if (Constants.Constants.CurrentAppConfigEnvironment.IsBuoyancy)
            {
				Repository.Models.ViewModels.ProjectSpecificSettings.LabelLinkColor = "#1b86ca";    
			}

			// Ford sets the same seven properties as Fendabex, so when both flags hold, Ford's
			// values win.
			if (Constants.Constants.CurrentAppConfigEnvironment.IsFord)
			{
				Repository.Models.ViewModels.ProjectSpecificSettings.PrimaryBlue = "#233e73";
				Repository.Models.ViewModels.ProjectSpecificSettings.SecondaryBlue = "#1f386b";
				Repository.Models.ViewModels.ProjectSpecificSettings.TertiaryBlue = "#1a3060";
				Repository.Models.ViewModels.ProjectSpecificSettings.BackgroundColor = "#F4F6FA";
				Repository.Models.ViewModels.ProjectSpecificSettings.PrimaryColor = "#233e73";
				Repository.Models.ViewModels.ProjectSpecificSettings.AccentColor = "#babb23";
				Repository.Models.ViewModels.ProjectSpecificSettings.GroupHeaderColor = "#babb23";
			}
			// Example of overlap: with both IsFord and IsPelvalio true, PrimaryBlue ends as
			// #2b2f86 and AccentColor as #4B4E98, since this block runs after Ford's.
			if (Constants.Constants.CurrentAppConfigEnvironment.IsPelvalio)
			{
				Repository.Models.ViewModels.ProjectSpecificSettings.PrimaryBlue = "#2b2f86";
				Repository.Models.ViewModels.ProjectSpecificSettings.SecondaryBlue = "#202373";
				Repository.Models.ViewModels.ProjectSpecificSettings.TertiaryBlue = "#101256";
				Repository.Models.ViewModels.ProjectSpecificSettings.BackgroundColor = "#F4F6FA";				
				Repository.Models.ViewModels.ProjectSpecificSettings.PrimaryColor = "#2b2f86";
				Repository.Models.ViewModels.ProjectSpecificSettings.AccentColor = "#4B4E98";				
                Repository.Models.ViewModels.ProjectSpecificSettings.LabelLinkColor = "#4B4E98";
				Repository.Models.ViewModels.ProjectSpecificSettings.GroupHeaderColor = "#4B4E98";
			}
			// ZENSAVIO sets one colour for primary, accent, link and group header and leaves the
			// blue shades unchanged.
			if (Constants.Constants.CurrentAppConfigEnvironment.IsZENSAVIO)
			{
				Repository.Models.ViewModels.ProjectSpecificSettings.PrimaryColor = "#152965";
				Repository.Models.ViewModels.ProjectSpecificSettings.AccentColor = "#152965";
				Repository.Models.ViewModels.ProjectSpecificSettings.LabelLinkColor = "#152965";
				Repository.Models.ViewModels.ProjectSpecificSettings.GroupHeaderColor = "#152965";
			}
			// MELVIRIO is the only branding that sets SubGroupColor.
			if (Constants.Constants.CurrentAppConfigEnvironment.IsMELVIRIO) {
				// MELVIRIO uses one value for all three blue shades and a group-header colour
				// separate from its accent.
				Repository.Models.ViewModels.ProjectSpecificSettings.PrimaryBlue="#1a1818";
				Repository.Models.ViewModels.ProjectSpecificSettings.SecondaryBlue="#1a1818";
				Repository.Models.ViewModels.ProjectSpecificSettings.TertiaryBlue="#1a1818";
				Repository.Models.ViewModels.ProjectSpecificSettings.PrimaryColor="#bc1625";
				Repository.Models.ViewModels.ProjectSpecificSettings.AccentColor="#bc1625";
				Repository.Models.ViewModels.ProjectSpecificSettings.LabelLinkColor="#bc1625";
				Repository.Models.ViewModels.ProjectSpecificSettings.GroupHeaderColor="#f33c4d";
				Repository.Models.ViewModels.ProjectSpecificSettings.SubGroupColor="#fcb7a9";
            }
        }
	}
}
