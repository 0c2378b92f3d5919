/*
 * Lists the consultation batches of the selected user's batch type that are not at the
 * CompleteSession workflow step. Each batch gets a header and labelled answer rows built from
 * locally stored questionnaire answers. InitLoad does the loading and runs when the view appears,
 * when a GetConsultationBatch sync succeeds, and after RefreshCommand queues and runs a batch
 * sync. Tapping a row or adding a new batch does not navigate here; it sends a
 * "ConsultationBatchSelected" message carrying the batch id, or Guid.Empty for a new one.
 */
using FreshMvvm;
using DorveLor.Bootstrap.Constants;
using Constants = DorveLor.Bootstrap.Constants.Constants;
using DorveLor.Core.Controls.Models;
using DorveLor.Core.Navigation.Containers;
using DorveLor.Providers.Interfaces;
using CYVOVAN.Core.Models;
using CYVOVAN.Core.Models.Mobile;
using Torretec.Common.FormBuilder.Models;
using Torretec.Common.Sync;
using Torretec.Interfaces;
using Repository;
using static Repository.Constants;
using Repository.Models;
using SQLite;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace DorveLor.Core.PageModels
{
	public class ConsultationBatchTypeListPageModel : FreshBasePageModel
	{
		private IShellMasterDetailContainer _shell;
		private IRepoService<SQLiteAsyncConnection> _repo;
		private IWebApiComms _webApi;
		private ICredentialService _cred;
		private ISelectedUser _selectedUser;
		private ISyncDataProvider<SyncAction> _sync;
		private bool _isLoading;

		private ConsultationBatchType _consultationBatchType;
		/// <summary>
		/// Static, so every instance shares it; InitLoad holds it for a whole load, so overlapping
		/// triggers run one after another instead of interleaving their Batches assignments.
		/// </summary>
		private static SemaphoreSlim loadBatchesSemaphore = new SemaphoreSlim(1);
		private ObservableCollection<DynamicListItem> _batches;
		private DynamicListItem _selectedItem;

		public ConsultationBatchTypeListPageModel(IShellMasterDetailContainer shell, IRepoService<SQLiteAsyncConnection> repo, IWebApiComms webApi, ICredentialService cred,
			ISelectedUser selectedUser, ISyncDataProvider<SyncAction> sync)
		{
			_shell = shell;
			_repo = repo;
			_webApi = webApi;
			_cred = cred;
			_selectedUser = selectedUser;
			_sync = sync;
		}

		public override void Init(object initData)
		{
			base.Init(initData);
			// Removing before adding keeps the handler attached once if Init runs again on the
			// same instance; otherwise each sync would start duplicate loads.
			_sync.OnSuccessProcess -= _sync_OnSuccessProcess;
			_sync.OnSuccessProcess += _sync_OnSuccessProcess;
		}

		private void _sync_OnSuccessProcess(object sender, ISuccessProcessParams e)
		{
			// Only this sync action triggers a reload; success events of other types are ignored.
			if (e.Type == Constants.CustomSyncActions.GetConsultationBatch)
			{
				Task.Factory.StartNew(async () =>
				{
					await InitLoad();
				});
			}

		}

		protected override void ViewIsAppearing(object sender, EventArgs e)
		{
			base.ViewIsAppearing(sender, e);
			// The load runs on a background task so the page can appear without waiting for the
			// database queries.
			Task.Factory.StartNew(async () =>
			{
				await InitLoad();
			});
		}

		private async Task InitLoad()
		{
			try
			{
				await loadBatchesSemaphore.WaitAsync();
				IsLoadingData = true;
				// With no batch type selected, nothing is queried and Batches keeps whatever it
				// held before.
				if (_selectedUser.ConsultationBatchTypeId != null && _selectedUser.ConsultationBatchTypeId != Guid.Empty)
				{
					ConsultationBatchType = await _repo.Database.Table<ConsultationBatchType>()
						.Where(s => s.Id == _selectedUser.ConsultationBatchTypeId)
						.FirstOrDefaultAsync();
					var batches = await _repo.Database.Table<ConsultationBatch>().ToListAsync();
					var consultationBatchIds = await _repo.Database.Table<ConsultationBatch>().Where(k => k.ConsultationBatchTypeId == _selectedUser.ConsultationBatchTypeId).ToListAsync();
					// Each remaining batch becomes an item with an empty answer list, which
					// GetBatchDetails fills in below.
					var items = (await _repo.Database.Table<ConsultationBatch>().Where(k => k.ConsultationBatchTypeId == _selectedUser.ConsultationBatchTypeId && k.BatchWorkflowId != Repository.Constants.BatchWorkflows.CompleteSession).ToListAsync()).Select(k => new DynamicListItem()
					{
						BatchId = k.Id,
						ItemAnswers = new List<Tuple<string, string, int>>()
					});
					var listitems = new List<DynamicListItem>();
					// Details are fetched one batch at a time, and the list keeps the order the
					// query returned.
					foreach (var x in items)
					{
						var pp = await GetBatchDetails(x);
						listitems.Add(pp);
					}
					Batches = new ObservableCollection<DynamicListItem>(listitems);
				}
				IsLoadingData = false;
			}
			catch (Exception)
			{
				//do nothing
			}
			finally
			{
				// Released in finally so a failed load, whose exception is swallowed above, does
				// not block later loads.
				loadBatchesSemaphore.Release();
			}
		}

		public bool IsLoadingData
		{
			get => _isLoading;
			set
			{
				if (_isLoading == value)
					return;

				_isLoading = value;
				RaisePropertyChanged(nameof(IsLoadingData));
			}
		}

		public ConsultationBatchType ConsultationBatchType
		{
			get => _consultationBatchType;
			set
			{
				if (Equals(_consultationBatchType, value))
					return;

				_consultationBatchType = value;
				// PageTitle is derived from ConsultationBatchType, so bound titles need their own
				// notification.
				RaisePropertyChanged(nameof(PageTitle));
				RaisePropertyChanged(nameof(ConsultationBatchType));
			}
		}

		public ObservableCollection<DynamicListItem> Batches
		{
			get => _batches;
			set
			{
				if (Equals(Batches, value))
					return;

				_batches = value;
				RaisePropertyChanged(nameof(Batches));
			}
		}

		public string PageTitle => ConsultationBatchType?.Name;

		public DynamicListItem SelectedItem
		{
			get => _selectedItem;
			set
			{
				if (Equals(_selectedItem, value))
					return;

				// Selection works as a one-shot trigger: after the message is sent, the field is
				// reset to null and the change is raised, so the list shows no selection and the
				// same row can be tapped again.
				if (value != null)
				{
					Task.Factory.StartNew(async () =>
					{
						//fix from the list delay on ipad
						if (Device.Idiom == TargetIdiom.Tablet) await Task.Delay(300);
						// The sender is the string "ConsultationBatchSelected", the message name
						// is "SelectedBatch" and the argument is the batch Guid.
						MessagingCenter.Instance.Send("ConsultationBatchSelected", "SelectedBatch", value.BatchId);
					});

					_selectedItem = null;
					RaisePropertyChanged(nameof(SelectedItem));
				}
			}
		}

		/// <summary>
		/// Casts the shell to the concrete container and reuses the main menu's HomeCommand; any
		/// other IShellMasterDetailContainer implementation would throw an InvalidCastException
		/// here.
		/// </summary>
		public ICommand HomeCommand => new Command(() =>
		{
			((MainMasterPageModel)((ShellMasterDetailContainer)_shell)._menuPage.BindingContext).HomeCommand.Execute(null);
		});
		/// <summary>
		/// The sync action is stored before it is run. The success handler only reacts to
		/// GetConsultationBatch, so the reload is called here directly.
		/// </summary>
		public ICommand RefreshCommand => new Command(async () =>
		{
			IsLoadingData = true;
			var syncBatches = new SyncAction()
			{
				FromBroker = true,
				CustomSyncType = Constants.CustomSyncActions.GetConsultationBatches,
				Priority = 12,
				FriendlyName = "Grouped Screenings",
				GroupingId = Constants.CustomSyncActions.InitialSync
			};
			await _repo.Insert(syncBatches);
			await _sync.SyncData(new List<SyncAction>() { syncBatches });
			await InitLoad();
			IsLoadingData = false;
		});

		public ICommand AddNewCommand => new Command(() =>
		{
			Task.Factory.StartNew(async () =>
			{
				//fix from the list delay on ipad
				if (Device.Idiom == TargetIdiom.Tablet) await Task.Delay(300);
				// Guid.Empty is sent in place of a batch id to request a new batch.
				MessagingCenter.Instance.Send("ConsultationBatchSelected", "SelectedBatch", Guid.Empty);
			});
			_selectedItem = null;
		});

		#region Private Methods
		/// <summary>
		/// Walks the chain from group answers for the batch, to property-item answers, to property
		/// items, to questionnaire items. Settings named "menuDescriptionItem" with an integer
		/// Value then choose which fields show and in what order. For example, values "2", "1" and
		/// "x" drop "x", make the "1" field the header and add the "2" field at position 1.
		/// </summary>
		async Task<DynamicListItem> GetBatchDetails(DynamicListItem listItem)
		{
			var answers = await _repo.Database.Table<QuestionnaireGroupAnswer>().Where(s => s.ConsultationBatchId == listItem.BatchId).ToListAsync();
			var qgaAnswers = answers.Select(s => s.Id).ToList();
			var propertyItemAnswers = await _repo.Database.Table<QuestionnaireItemPropertyItemAnswer>().Where(qg => qgaAnswers.Contains(qg.QuestionnaireGroupAnswerId)).ToListAsync();
			var propertyItemIds = propertyItemAnswers.Select(s => s.QuestionnaireItemPropertyItemId).ToList();
			var items = await _repo.Database.Table<QuestionnaireItemPropertyItem>().Where(d => propertyItemIds.Contains(d.Id)).ToListAsync();
			var items2 = await _repo.Database.Table<QuestionnaireItemPropertyItem>().Where(d => propertyItemIds.Contains(d.Id)).ToListAsync();
			var qiIds = items2.Select(d => d.QuestionnaireItemId).ToList();
			var questionnaireItems = await _repo.Database.Table<QuestionnaireItem>().Where(s => qiIds.Contains(s.Id)).ToListAsync();
			var menuDescriptionSettings = await _repo.Database.Table<QuestionnaireItemPropertyItemSetting>().Where(s => propertyItemIds.Contains(s.QuestionnaireItemPropertyItemId) && s.Name == "menuDescriptionItem").ToListAsync();
			// Non-numeric values are dropped, and OrderBy is stable, so equal numbers keep their
			// query order.
			var orderedSettings = menuDescriptionSettings.Where(sp => int.TryParse(sp.Value, out int res)).OrderBy(kl => int.Parse(kl.Value));
			var position = 0;
			foreach (var setting in orderedSettings)
			{
				try
				{

					// A missing answer or property item causes a NullReferenceException that the
					// catch below absorbs. That setting is skipped without advancing position, so
					// the next setting takes its place.
					var answer = propertyItemAnswers.Where(j => j.QuestionnaireItemPropertyItemId == setting.QuestionnaireItemPropertyItemId).FirstOrDefault();
					var qipi = items.Where(j => j.Id == setting.QuestionnaireItemPropertyItemId).FirstOrDefault();
					var questionnaireItem = questionnaireItems.Where(s => s.Id == qipi.QuestionnaireItemId).FirstOrDefault();
					var value = "";
					// The answer text is parsed as a lookup-value id; unparsable text leaves the
					// value empty.
					if (qipi.TypeId == (int)FieldType.DropdownButtonValueService)
					{
						Guid btnVal;
						if (Guid.TryParse(answer.StringValue, out btnVal))
						{
							var lookupValue = await _repo.Database.Table<QuestionnaireLookupValue>().Where(s => s.QuestionnaireLookupValueId == btnVal).FirstOrDefaultAsync();
							value = lookupValue?.Name;
						}

					}

					else
					{
						var type = QuestionnaireGroup.GetValueType(qipi.TypeId);
						var val = QuestionnaireGroupAnswer.GetValue(answer, type);
						// Types not listed here leave the value as an empty string.
						switch ((FieldType)qipi.TypeId)
						{
							case FieldType.Textbox:
							case FieldType.MultilineTextbox:
								value = answer.StringValue;
								break;

							case FieldType.DropdownButtonValueService:
								var item = await _repo.Database.Table<QuestionnaireLookupValue>().Where(s => s.Id == Guid.Parse(answer.StringValue)).FirstOrDefaultAsync();
								value = item?.Name;
								break;
							case FieldType.Time:
								// For example, 14:05 becomes "14 : 05", and the Date case below
								// gives "05 Mar 2021".
								value = answer.DateValue?.ToString("HH : mm");
								break;
							case FieldType.Date:
								value = answer.DateValue?.ToString("dd MMM yyyy");
								break;
						}

					}
					// The first field that resolves becomes the header; later ones are numbered
					// from 1 upward.
					if (position == 0)
					{
						listItem.Header = value;
					}
					else
						listItem.ItemAnswers.Add(new Tuple<string, string, int>(questionnaireItem.Name, value, position));
					position++;
				}
				catch (Exception onug)
				{

				}

			}
			return listItem;

		}
		#endregion
	}
}
