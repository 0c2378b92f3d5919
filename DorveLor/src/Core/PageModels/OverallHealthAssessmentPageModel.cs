/*
 * Displays the signed-in user's most recent consultation as an overall health assessment: its
 * notes, a numeric health rating, and a status word and color derived from that rating. Each time
 * the view appears, it reloads the user and reads the latest consultation for the credential's
 * user id from the local SQLite table. It also subscribes to UpdateOverallHealthAssessment
 * messages, which replace the notes and rating while the page is live. Setting HealthRating calls
 * SetValues, which maps the rating into bands and updates AssessmentStatus and StartColor, so the
 * rating is the only input to the status display.
 */
using System;
using Xamarin.Forms;
using System.Linq;
using FreshMvvm;
using Torretec.Interfaces;
using DorveLor.Providers.Interfaces;
using Repository.Models;
using DorveLor.Core.Controls.Models;
using SQLite;
using DorveLor.Core.Navigation.CustomPages;

namespace DorveLor.Core.PageModels
{
    public partial class OverallHealthAssessmentPageModel : FreshBasePageModel
    {
        private IShellMasterDetailContainer _shell;
        private ICyvovanRepo _repoService;
        private IRepoService<SQLiteAsyncConnection> _repo;
        private ICredentialService _cred;

        #region Public Properties

        /// <summary>
        /// True when no consultation exists for the user, so the view can show an empty state
        /// instead of the assessment.
        /// </summary>
        bool _noData;
        public bool NoData
        {
            get => _noData;
            set
            {
                if (_noData == value)
                    return;

                _noData = value;
                RaisePropertyChanged(nameof(NoData));
            }
        }

        private string _assessmentStatus;

        public string AssessmentStatus
        {
            get { return _assessmentStatus; }
            set
            {
                if (String.Equals(_assessmentStatus, value, StringComparison.Ordinal))
                    return;

                _assessmentStatus = value;
                RaisePropertyChanged(nameof(AssessmentStatus));
            }
        }

        private string _audit;
        private Color _startColor;


        public Color StartColor
        {
            get { return _startColor; }
            set
            {
                if (_startColor == value)
                    return;

                _startColor = value;
                RaisePropertyChanged(nameof(StartColor));
            }
        }

        public string Audit
        {
            get { return _audit; }
            set
            {
                if (String.Equals(_audit, value, StringComparison.Ordinal))
                    return;

                _audit = value;
                RaisePropertyChanged(nameof(Audit));
            }
        }

        private int _healthRating;

        /// <summary>
        /// Changing the rating recalculates the status and color through SetValues. Because an
        /// equal value returns early, SetValues runs only on an actual change; until then,
        /// AssessmentStatus keeps its previous value and StartColor keeps the color set in the
        /// constructor.
        /// </summary>
        public int HealthRating
        {
            get { return _healthRating; }
            set
            {
                if (_healthRating == value)
                    return;

                _healthRating = value;
                RaisePropertyChanged(nameof(HealthRating));
                SetValues();
            }


        }

        /// <summary>
        /// Recomputed on every read from the device's current local date, not from the consultation
        /// date.
        /// </summary>
        public string Date
        {
            get => DateTime.Now.ToLongDateString();
        }

        private string _userName;

        public string UserName
        {
            get { return _userName; }
            set
            {
                if (String.Equals(_userName, value, StringComparison.Ordinal))
                    return;

                _userName = value;
                RaisePropertyChanged(nameof(UserName));
            }
        }

        private DBUser _currentUser;

        public DBUser CurrentUser
        {
            get => _currentUser;
            private set
            {
                if (object.Equals(_currentUser, value))
                    return;
                _currentUser = value;
                RaisePropertyChanged(nameof(CurrentUser));
            }
        }

        #endregion

        #region Constructors
        public OverallHealthAssessmentPageModel(IShellMasterDetailContainer shell, ICyvovanRepo repoService, IRepoService<SQLiteAsyncConnection> repo, ICredentialService cred)
        {
            // Starts StartColor at the color SetValues uses for the 0 and Poor bands. It is
            // assigned to the field directly, so no change notification is raised.
            _startColor = Color.FromHex("#b71c1c");
            _shell = shell;
            _repoService = repoService;
            _repo = repo;
            _cred = cred;
        }
        #endregion


        #region Base Method Overrides

        public override async void Init(object initData)
        {
            base.Init(initData);


        }

        protected override async void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);
            bool userLoaded = await _repoService.LoadUser();
            ((CustomWrappingPage)(CurrentPage)).BottomBarNav = _shell.GetPageMetaData();

            // If the repo has no current user, concatenating the null names yields a single space
            // rather than null.
            UserName = _repoService?.CurrentUser?.FirstName + " " + _repoService?.CurrentUser?.LastName;
            CurrentUser = _repoService?.CurrentUser;

            // Takes this patient's newest consultation by ConsultationDate. FirstOrDefaultAsync
            // returns null when there are none, which selects the NoData branch.
            var consultation = await _repo.Database.Table<CYVOVAN.Core.Models.Mobile.Consultation>().Where(c => c.PatientId == _cred.UserId).OrderByDescending(c => c.ConsultationDate).FirstOrDefaultAsync();

            if (consultation != null)
            {
                NoData = false;
                // Null or empty notes are replaced by a fixed placeholder; the message handler
                // below applies the same rule.
                Audit = !string.IsNullOrEmpty(consultation.Audit) ? consultation.Audit : "No notes provided";
                HealthRating = consultation.HealthRating;
            }
            else
                NoData = true;

            // Unsubscribing first keeps a single handler even though this runs on every
            // appearance. Without it, each return to the page would add another subscription, and
            // every message would be applied repeatedly.
            MessagingCenter.Unsubscribe<UpdateOverallHealthAssessment>(this, "UpdateOverallHealthAssessment");
            MessagingCenter.Subscribe<UpdateOverallHealthAssessment>(this, "UpdateOverallHealthAssessment", d =>
            {
                // A null message is ignored, leaving the current notes and rating in place.
                if (d != null)
                {
                    // The update is marshalled onto the main thread because it changes bound
                    // properties and, through HealthRating, the derived status and color.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Audit = !string.IsNullOrEmpty(d.Audit) ? d.Audit : "No notes provided";
                        HealthRating = d.HealthRating;
                    });
                }
            });
        }

        #endregion
        /// <summary>
        /// Bands: 0 is N/A, 1–25 Poor, 26–50 Average, 51–75 Good, and above 75 Excellent; negative
        /// ratings fall to the default N/A. For example, 25 gives Poor, 50 gives Average and 51
        /// gives Good. The 0 and default cases share the Poor color.
        /// </summary>
        private void SetValues()
        {
            switch (HealthRating)
            {
                case 0:
                    AssessmentStatus = "N/A";
                    StartColor = Color.FromHex("#b71c1c");
                    break;
                case var _ when HealthRating > 0 && HealthRating < 26:
                    AssessmentStatus = "Poor";
                    StartColor = Color.FromHex("#b71c1c");
                    break;
                case var _ when HealthRating > 25 && HealthRating < 51:
                    AssessmentStatus = "Average";
                    StartColor = Color.FromHex("#f47600");
                    break;
                case var _ when HealthRating > 50 && HealthRating < 76:
                    AssessmentStatus = "Good";
                    StartColor = Color.FromHex("#f7d202");
                    break;
                case var _ when HealthRating > 75:
                    AssessmentStatus = "Excellent";
                    StartColor = Color.FromHex("#10c100");
                    break;
                default:
                    AssessmentStatus = "N/A";
                    StartColor = Color.FromHex("#b71c1c");
                    break;
            }
        }
    }
}
