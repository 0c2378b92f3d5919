/*
 * Edits a wound care assessment. CustomInit chooses between loading an existing record by id,
 * editing a passed-in record, or starting a new one dated now. It also starts a background load of
 * three lookup lists for the form's pickers. SetupLoadCustomDataAsync fetches the record with its
 * children by Identifier, and SaveCommand writes it back with its children under the current
 * consultation's id.
 */
namespace DorveLor.Core.PageModels
{
    using CYVOVAN.Core.Models.Mobile;
    using Torretec.Common.FormBuilder.Models;
    using System;
    using System.Linq;
    using System.Threading.Tasks;

    public class WoundcareAssessmentPageModel : BasePageModel
    {
        private WoundcareAssessment  _currentItem;
        private WoundAssessmentLookups _lookups;

        public override void CustomInit(Object initData)
        {
            // A Guid only stores the id and leaves CurrentItem unset here;
            // SetupLoadCustomDataAsync loads the record for that Identifier.
            if (initData is Guid)
                this.Identifier = (Guid)initData;
            else if (initData is WoundcareAssessment)
                this.CurrentItem = initData as WoundcareAssessment;
            else
				this.CurrentItem = new WoundcareAssessment() { AssessmentDate = DateTime.Now };

            // The lookup load is started and not awaited, so CustomInit returns first and the
            // pickers fill when the Lookups setter raises its notification. Any failure is
            // swallowed and leaves Lookups as it was.
            Task.Factory.StartNew(async () =>
            {
                try
                {
                    // Each list is read for the selected project and one lookup group, ordered by
                    // Sequence, and turned into a ControlLookup with LookupId as the string key
                    // and Name as the label. The three queries run one after another.
                    Lookups = new WoundAssessmentLookups
                    {
                        SalesTerritories =
                            (await Database.Database.Table<CYVOVAN.Core.Models.Mobile.LookupValue>()
                                .Where(z =>
                                    z.ProjectId == DorveLor.App.SelectedProjectId.Value &&
                                    z.LookupValueGroupId == Repository.Constants.LookupValueGroupTypes.SALES_TERRITORIES).ToListAsync())
                            .OrderBy(o => o.Sequence).Select(o => new Torretec.Common.FormBuilder.Models.ControlLookup(o.LookupId.ToString(), o.Name, false)).ToList(),
                        MedicalAids =
                            (await Database.Database.Table<CYVOVAN.Core.Models.Mobile.LookupValue>().Where(z =>
                                z.ProjectId == DorveLor.App.SelectedProjectId.Value &&
                                z.LookupValueGroupId == Repository.Constants.LookupValueGroupTypes.PERSON_MEDIAL_AIDS).ToListAsync())
                            .OrderBy(o => o.Sequence).Select(o => new Torretec.Common.FormBuilder.Models.ControlLookup(o.LookupId.ToString(), o.Name, false)).ToList(), 
                        Hospitals =
                            (await Database.Database.Table<CYVOVAN.Core.Models.Mobile.LookupValue>()
                                .Where(z =>
                                    z.ProjectId == DorveLor.App.SelectedProjectId.Value &&
                                    z.LookupValueGroupId == Repository.Constants.LookupValueGroupTypes.HOSPITALS).ToListAsync())
                            .OrderBy(o => o.Sequence).Select(o => new Torretec.Common.FormBuilder.Models.ControlLookup(o.LookupId.ToString(), o.Name, false)).ToList()
                    };
                }
                catch (Exception)
                {

                }
            }
                );
        }

        public WoundcareAssessment CurrentItem
        {
            get => _currentItem;
            set
            {
                if (Equals(_currentItem, value))
                    return;
                _currentItem = value;
                RaisePropertyChanged("CurrentItem");
            }
        }

        public override async Task<bool> SetupLoadCustomDataAsync(object currentItem = null)
        {
            try
            {
                // Loads the children as well. If the read throws, a toast is shown and the method
                // still returns true.
                CurrentItem = (await this.Database.Database.GetWithChildrenAsync<WoundcareAssessment>(Identifier, true));
            }
            catch (Exception)
            {
                Acr.UserDialogs.UserDialogs.Instance.Toast("Could not load");
            }
            return true;
        }

        public Xamarin.Forms.Command SaveCommand => new Xamarin.Forms.Command(
            async () => {
                try
                {
                    //Saving the woundcare assessment
                    CurrentItem.Id = SelectedUser.ConsultationId.Value;
                    // Id has just been overwritten with the consultation id, so InsertOrReplace
                    // replaces any record already stored under that Id. A fresh Guid is generated
                    // only when the consultation id is empty.
                    if (CurrentItem.Id == Guid.Empty)
                        CurrentItem.Id = Guid.NewGuid();
                
                    // Children are written too, and any failure is reported only by the toast
                    // below.
                    await Database.Database.InsertOrReplaceWithChildrenAsync(CurrentItem, true);	             
				}
				catch (Exception)
				{
					Acr.UserDialogs.UserDialogs.Instance.Toast("Could not save");
				}               
            });


        public WoundAssessmentLookups Lookups
        {
            get => _lookups;
            set
            {
                if (Equals(_lookups, value))
                    return;
                _lookups = value;
                RaisePropertyChanged("Lookups");
            }
        }

        /// <summary>
        /// Holds the three picker lists and is replaced as a whole, so one Lookups notification
        /// refreshes all of them.
        /// </summary>
        public class WoundAssessmentLookups
        {
            public System.Collections.Generic.List<ControlLookup> SalesTerritories { get; set; }
            public System.Collections.Generic.List<ControlLookup> MedicalAids { get; set; }
            public System.Collections.Generic.List<ControlLookup> Hospitals { get; set; }
        }
    }
}
