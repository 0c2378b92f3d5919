/*
 * Stores one wound progress entry as a SQLite row, builds the form controls that edit it, and
 * keeps its wound photos as digital cabinet records. GetControls returns controls that bind to
 * properties under a path prefix. LoadExtraFormValues fills WoundPhotos from saved cabinet rows,
 * and SaveExtraFormValues writes that list back. Each new photo gets a document row and a chain of
 * three cabinet rows for the patient, the consultation and this entry. Photos dropped from the
 * list are deleted along with their links. Saving needs Id set, and new photos also need
 * WoundcareProgressId to point at a stored progress row.
 */
using Torretec.Common;
using Torretec.Common.FormBuilder;
using Torretec.Common.FormBuilder.Models;
using Torretec.Interfaces;
using Newtonsoft.Json;
using Plugin.Geolocator.Abstractions;
using static Repository.Constants;
using SQLite;
using SQLiteNetExtensions.Attributes;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Telerik.XamarinForms.DataControls.ListView.Commands;
using Xamarin.Essentials;
using IO = System.IO;

namespace CYVOVAN.Core.Models.Mobile
{	
	/// <summary>
	/// Properties without [Ignore] or a relationship attribute map to table columns. The
	/// relationship properties are filled only by SQLiteNetExtensions reads such as
	/// GetAllWithChildrenAsync, not by plain table queries.
	/// </summary>
	[AddInotifyPropertyChangedInterface]
    public class WoundcareWoundProgres : IGuidPrimaryKey, ISyncTable
	{
		public WoundcareWoundProgres()
		{
		}

		/// <summary>
		/// Also serves as the ReferenceId of this entry's own cabinet rows, so it must be set
		/// before SaveExtraFormValues runs.
		/// </summary>
		[PrimaryKey]
		public Guid Id { get; set; }
		public byte Status { get; set; }
		public DateTime Datestamp { get; set; }
		public string ChangedBy { get; set; }

		/// <summary>
		/// Foreign key that the WoundcareWound relation below reads.
		/// </summary>
		public Guid WoundcareWoundId { get; set; }
		/// <summary>
		/// CreateDigitalCabinet looks this up to find the assessment id for the consultation-level
		/// cabinet row.
		/// </summary>
		public Guid? WoundcareProgressId { get; set; }
		public Guid? ChronicAcuteId { get; set; }
		public bool? Inflammation { get; set; }
		public bool? Infection { get; set; }
		public string MoistureBalance { get; set; }
		/// <summary>
		/// Set from the Wound Edge dropdown, whose values are lookup ids as strings, and used as
		/// the key of the WoundcareEdge relation.
		/// </summary>
		public Guid? WoundcareEdgeId { get; set; }
		public double? WoundLength { get; set; }
		public double? WoundWidth { get; set; }
		public double? WoundDepth { get; set; }
		public bool? Tunneling { get; set; }
		public double? TunnelingSize { get; set; }
		public bool? Undermining { get; set; }
		public double? UnderminingSize { get; set; }
		public bool? Debridement { get; set; }
		public DateTime? DebridementDate { get; set; }
		public bool? Sloughy { get; set; }
		public bool? Necrotic { get; set; }
		public bool? Infected { get; set; }
		public bool? Epithelialization { get; set; }
		public bool? Granulation { get; set; }
		public Guid? BedColourId { get; set; }
		public Guid? LevelOfExudateId { get; set; }

		public bool ServerCreated { get; set; }

		/// <summary>
		/// Not stored; returns the same list object as WoundcareWoundStockOrderItems, so changes
		/// through either name are shared.
		/// </summary>
		[Ignore]
		public List<WoundcareWoundStockOrderItem> StockItems { get { return WoundcareWoundStockOrderItems; } }

		/// <summary>
		/// Read-only with no cascade, so saving with children never writes the lookup row back.
		/// </summary>
		[OneToOne(nameof(WoundcareEdgeId), CascadeOperations = CascadeOperation.None, ReadOnly = true)]
		public LookupValue WoundcareEdge { get; set; }

		[OneToMany]
		public List<WoundcareWoundStockOrderItem> WoundcareWoundStockOrderItems { get; set; }

		/// <summary>
		/// Not stored; only in memory for the form.
		/// </summary>
		[Ignore]
		public ObservableCollection<MultiInstanceModel> WoundcareWoundStockOrderItemsInstances { get; set; }

		[OneToOne(nameof(WoundcareWoundId), CascadeOperations = CascadeOperation.None, ReadOnly = true)]
		public WoundcareWound WoundcareWound { get; set; }

		/// <summary>
		/// Item1 carries the file path and document id, and Item2 a position that Load sets to a
		/// default value. Null makes SaveExtraFormValues do nothing, while an empty list makes it
		/// remove every saved photo for this entry.
		/// </summary>
		[Ignore]
		public List<Tuple<PhotoPageModelItem, Position>> WoundPhotos { get; set; }

		public bool Selected {get;set;}
		/// <summary>
		/// Reads only cabinet rows whose ReferenceId is this entry and whose table name matches the
		/// one CreateDigitalCabinet gives the entry-level row. Children are loaded so
		/// DigitalCabinetDocument is filled.
		/// </summary>
		public async Task LoadExtraFormValues(IRepoService<SQLiteAsyncConnection> _repo)
		{
			var pictures = await _repo.Database.GetAllWithChildrenAsync<DigitalCabinet>(o => o.ReferenceId == Id && o.ReferenceTableName == "WoundcareAssessmentWoundProgress");

			// Rows whose document did not load are dropped. Loaded photos get a non-empty Id, so a
			// later save treats them as existing and does not insert them again.
			var cabinetDocs = pictures.Where(o => o.DigitalCabinetDocument != null).Select(o => new Tuple<PhotoPageModelItem, Position>(new PhotoPageModelItem() { Path = o.DigitalCabinetDocument.FilePath, Id = o.DigitalCabinetDocumentId }, new Position())).ToList();

			WoundPhotos = cabinetDocs;
		}

		/// <summary>
		/// New photos are inserted first, and the removal pass runs afterwards.
		/// </summary>
		public async Task SaveExtraFormValues(IRepoService<SQLiteAsyncConnection> _repo, Guid patientId)
		{
			if (WoundPhotos == null)
				return;
			foreach (var pic in WoundPhotos)
			{
				// Checked before Id is replaced. If it were tested after the next line, no photo
				// would ever count as new.
				var newItem = pic.Item1.Id == Guid.Empty;
				pic.Item1.Id = pic.Item1.Id == Guid.Empty ? Guid.NewGuid() : pic.Item1.Id;
				if (newItem)
					await CreateDigitalCabinet(
					   new DigitalCabinetDocument()
					   {
						   DocumentName = IO.Path.GetFileName(pic.Item1.Path),
						   DateStamp = DateTime.Now,
						   Id = pic.Item1.Id,
						   FilePath = pic.Item1.Path
					   },
					   Id,
					_repo, patientId);
			}
			// Runs after the inserts, so the ids just given to new photos are in the keep list and
			// their fresh rows survive.
			await RemoveDeletedDocs(WoundPhotos, Id, _repo);
		}

		/// <summary>
		/// Any cabinet row for this entry whose document id is not among the photos still on the
		/// form counts as removed. Its document rows are deleted first, and then every link to it.
		/// </summary>
		private async Task RemoveDeletedDocs(List<Tuple<PhotoPageModelItem, Position>> photos, Guid referenceId, IRepoService<SQLiteAsyncConnection> _repo)
		{
			// Example: a loaded photo A plus a new photo B give keep ids [A, B]. A saved cabinet
			// row for document C then counts as deleted.
			var keepPhotos = photos.Select(o => o.Item1.Id).ToList();
			// Matches on ReferenceId alone, with no table-name filter.
			var deletedDocs = await _repo.Database.Table<DigitalCabinet>().Where(o => o.ReferenceId == referenceId && !keepPhotos.Contains(o.DigitalCabinetDocumentId)).ToListAsync();
			foreach (var deletedDoc in deletedDocs)
			{
				// Every document row with the removed document's id goes, not just one.
				var otherCabinetsWithFile = await _repo.Database.Table<DigitalCabinetDocument>().Where(o => o.Id == deletedDoc.DigitalCabinetDocumentId).ToListAsync();
				foreach (var otherCabinetWithFile in otherCabinetsWithFile)
					await _repo.Delete(otherCabinetWithFile, otherCabinetWithFile.ServerCreated, otherCabinetWithFile.ServerCreated);
				// The patient and consultation links that CreateDigitalCabinet made with it go too.
				foreach (var linkToFile in await _repo.Database.Table<DigitalCabinet>().Where(o => o.DigitalCabinetDocumentId == deletedDoc.DigitalCabinetDocumentId && o.Id != deletedDoc.Id).ToListAsync())
					await _repo.Delete(linkToFile);
				// The entry's own cabinet row is deleted last, after the document and its other
				// links.
				await _repo.Delete(deletedDoc);
			}
		}

		/// <summary>
		/// Builds a parent chain: a Patient row with no parent, then a Consultation row whose
		/// parent is the Patient row, then the entry row whose parent is the Consultation row. All
		/// three point at the same document.
		/// </summary>
		private async Task<DigitalCabinet> CreateDigitalCabinet(DigitalCabinetDocument document, Guid referenceId, IRepoService<SQLiteAsyncConnection> _repo, Guid patientId)
		{
			// The document row is written before any cabinet row that refers to it.
			await _repo.InsertOrUpdate(document);
			var newDigitalCabinetId = Guid.NewGuid();
			var newDigitalCabinet = new DigitalCabinet()
			{
				Id = newDigitalCabinetId,
				ReferenceId = patientId,
				ReferenceTableName = "Patient",
				DigitalCabinetDocumentId = document.Id,
				ParentDigitalCabinetId = null,
				Status = 1,
				DateStamp = DateTime.Now,
				DigitalCabinetDocument = document
			};
			await _repo.InsertOrUpdate(newDigitalCabinet);

			var newDigitalCabinetConsultationId = Guid.NewGuid();
			// Found by primary key. Its WoundcareAssessmentId becomes the consultation row's
			// ReferenceId.
			var progress = await _repo.Database.FindAsync<WoundcareProgres>(WoundcareProgressId);
			var newDigitalCabinet_Consultation = new DigitalCabinet()
			{
				Id = newDigitalCabinetConsultationId,
				ReferenceId = progress.WoundcareAssessmentId,
				ReferenceTableName = "Consultation",
				DigitalCabinetDocumentId = document.Id,
				ParentDigitalCabinetId = newDigitalCabinetId,
				Status = 1,
				DateStamp = DateTime.Now,
				DigitalCabinetDocument = document
			};
			await _repo.InsertOrUpdate(newDigitalCabinet_Consultation);

			// This table name is the one LoadExtraFormValues queries, so this is the row that
			// brings the photo back when the entry is loaded.
			var newDigitalCabinetExamItem = new DigitalCabinet()
			{
				Id = Guid.NewGuid(),
				ReferenceId = referenceId,
				ReferenceTableName = "WoundcareAssessmentWoundProgress",
				DigitalCabinetDocumentId = document.Id,
				ParentDigitalCabinetId = newDigitalCabinetConsultationId,
				Status = 1,
				DateStamp = DateTime.Now,
				DigitalCabinetDocument = document
			};
			await _repo.InsertOrUpdate(newDigitalCabinetExamItem);

			// Returns the top Patient-level row. SaveExtraFormValues does not use the result.
			return newDigitalCabinet;
		}

		/// <summary>
		/// Builds the wound form in display order, in the groups "Wound Assessment" and "Wound
		/// Appearance". Each PropertyName is propertyName plus "." plus a property of this class,
		/// so with the default prefix the form binds to CurrentItem.ChronicAcuteId and so on.
		/// </summary>
		public static async Task<List<TorretecControl>> GetControls(IRepoService<SQLiteAsyncConnection> _repo, List<ExcludedObjectModel> excludedObjects, Guid projectId, string propertyName = "CurrentItem")
		{
			// New ids on each call. Each toggle's id is given to its dependent control below so
			// that control is shown only while the toggle is on.
			var tunnelingControlId = Guid.NewGuid();
			var undermingControlId = Guid.NewGuid();
			var debridementControlId = Guid.NewGuid();

			var controls = new List<TorretecControl>();

			// Lookups are filtered by project and lookup group, then sorted by Sequence in memory
			// after loading. Each option's value is the LookupId as a string.
			controls.Add(new TorretecControl()
			{
				ControlType = TorretecControlType.Dropdown,
				ValueType = TorretecValueType.GuidType,
				Text = "Chronic / Acute",
				PropertyName = $"{propertyName}.ChronicAcuteId",
				IsRequired = true,
				GroupName = "Wound Assessment",
				ControlLookups = (await _repo.Database.Table<LookupValue>().Where(z => z.ProjectId == projectId && z.LookupValueGroupId == Repository.Constants.LookupValueGroupTypes.CHRONIC_ACUTE).ToListAsync()).OrderBy(o => o.Sequence).Select(o => new ControlLookup(o.LookupId.ToString(), o.Name)).ToList()
			});
			// Each Yes/No toggle lists the options "No" then "Yes", each using the same string as
			// value and text.
			controls.Add(new TorretecControl()
			{
				ControlType = TorretecControlType.ToggleSwitch,
				ControlLookups = new List<ControlLookup>()
				{
					new ControlLookup("No", "No"),
					new ControlLookup("Yes", "Yes")
				},
				Text = "Inflammation",
				PropertyName = $"{propertyName}.Inflammation",
				IsRequired = true,
				GroupName = "Wound Assessment"
			});
			controls.Add(new TorretecControl()
			{
				ControlType = TorretecControlType.ToggleSwitch,
				ControlLookups = new List<ControlLookup>()
				{
					new ControlLookup("No", "No"),
					new ControlLookup("Yes", "Yes")
				},
				Text = "Infection",
				PropertyName = $"{propertyName}.Infection",
				IsRequired = true,
				GroupName = "Wound Assessment"
			});
			controls.Add(new TorretecControl()
			{
				ControlType = TorretecControlType.Textbox,
				Text = "Moisture Balance",
				PropertyName = $"{propertyName}.MoistureBalance",
				IsRequired = true,
				GroupName = "Wound Assessment"
			});
			// Filtered by lookup group only, and sorted by Sequence inside the query before
			// loading.
			controls.Add(new TorretecControl()
			{
				ControlType = TorretecControlType.Dropdown,
				ValueType = TorretecValueType.GuidType,
				Text = "Wound Edge",
				PropertyName = $"{propertyName}.WoundcareEdgeId",
				ControlLookups = (await _repo.Database.Table<LookupValue>().Where(o => o.LookupValueGroupId == Repository.Constants.LookupValueGroupTypes.WOUND_EDGE).OrderBy(c => c.Sequence).ToListAsync()).Select(c => new ControlLookup(c.LookupId.ToString(), c.Name)).ToList(),
				IsRequired = true,
				GroupName = "Wound Assessment"
			});
			// The length, width and depth textboxes use DoubleType, matching the double?
			// properties they bind to.
			controls.Add(new TorretecControl()
			{
				ControlType = TorretecControlType.Textbox,
				ValueType = TorretecValueType.DoubleType,
				Text = "Length (cm)",
				PropertyName = $"{propertyName}.WoundLength",
				IsRequired = true,
				GroupName = "Wound Assessment"
			});
			controls.Add(new TorretecControl()
			{
				ControlType = TorretecControlType.Textbox,
				ValueType = TorretecValueType.DoubleType,
				Text = "Width (cm)",
				PropertyName = $"{propertyName}.WoundWidth",
				IsRequired = true,
				GroupName = "Wound Assessment"
			});
			controls.Add(new TorretecControl()
			{
				ControlType = TorretecControlType.Textbox,
				ValueType = TorretecValueType.DoubleType,
				Text = "Depth (cm)",
				PropertyName = $"{propertyName}.WoundDepth",
				IsRequired = true,
				GroupName = "Wound Assessment"
			});
			controls.Add(new TorretecControl()
			{
				ControlId = tunnelingControlId,
				ControlType = TorretecControlType.ToggleSwitch,
				Text = "Tunneling",
				PropertyName = $"{propertyName}.Tunneling",
				ControlLookups = new List<ControlLookup>()
				{
					new ControlLookup("No", "No"),
					new ControlLookup("Yes", "Yes")
				},
				IsRequired = true,
				GroupName = "Wound Assessment"
			});
			// Shown when the Tunneling toggle, linked by tunnelingControlId, equals true.
			controls.Add(new TorretecControl()
			{
				ControlType = TorretecControlType.Textbox,
				ValueType = TorretecValueType.DoubleType,
				Text = "Tunneling (cm)",
				PropertyName = $"{propertyName}.TunnelingSize",
				IsRequired = true,
				ControlVisibilityDependents = new List<ControlVisibilityDependent>()
				{
					new ControlVisibilityDependent(){ ControlId = tunnelingControlId, Type = VisibilityDependentType.EqualTo, Value = true }
				},
				GroupName = "Wound Assessment"
			});
			controls.Add(new TorretecControl()
			{
				ControlId = undermingControlId,
				ControlType = TorretecControlType.ToggleSwitch,
				ControlLookups = new List<ControlLookup>()
				{
					new ControlLookup("No", "No"),
					new ControlLookup("Yes", "Yes")
				},
				Text = "Undermining",
				PropertyName = $"{propertyName}.Undermining",
				IsRequired = true,
				GroupName = "Wound Assessment"
			});
			// Depends on the Undermining toggle through undermingControlId, in the same way as the
			// tunneling size.
			controls.Add(new TorretecControl()
			{
				ControlType = TorretecControlType.Textbox,
				ValueType = TorretecValueType.DoubleType,
				Text = "Undermining (cm)",
				PropertyName = $"{propertyName}.UnderminingSize",
				IsRequired = true,
				ControlVisibilityDependents = new List<ControlVisibilityDependent>()
				{
					new ControlVisibilityDependent(){ ControlId = undermingControlId, Type = VisibilityDependentType.EqualTo, Value = true }
				},
				GroupName = "Wound Assessment"
			});

			controls.Add(new TorretecControl()
			{
				ControlId = debridementControlId,
				ControlType = TorretecControlType.ToggleSwitch,
				ControlLookups = new List<ControlLookup>()
				{
					new ControlLookup("No", "No"),
					new ControlLookup("Yes", "Yes")
				},
				Text = "Debridement",
				PropertyName = $"{propertyName}.Debridement",
				IsRequired = true,
				GroupName = "Wound Assessment"
			});

			// Date picker shown only while the Debridement toggle is on.
			controls.Add(new TorretecControl()
			{
				ControlType = TorretecControlType.Date,
				Text = "Debridement Date",
				PropertyName = $"{propertyName}.DebridementDate",
				IsRequired = true,
				ControlVisibilityDependents = new List<ControlVisibilityDependent>()
				{
					new ControlVisibilityDependent(){ ControlId = debridementControlId, Type = VisibilityDependentType.EqualTo, Value = true }
				},
				GroupName = "Wound Assessment"
			});

			controls.Add(new TorretecControl()
			{
				ControlType = TorretecControlType.Dropdown,
				ValueType = TorretecValueType.GuidType,
				Text = "Wound Bed Color",
				PropertyName = $"{propertyName}.BedColourId",
				IsRequired = true,
				ControlLookups = (await _repo.Database.Table<LookupValue>().Where(z => z.ProjectId == projectId && z.LookupValueGroupId == Repository.Constants.LookupValueGroupTypes.WOUND_BED_COLOUR).ToListAsync()).OrderBy(o => o.Sequence).Select(o => new ControlLookup(o.LookupId.ToString(), o.Name)).ToList(),
				GroupName = "Wound Assessment"
			});
			controls.Add(new TorretecControl()
			{
				ControlType = TorretecControlType.Dropdown,
				ValueType = TorretecValueType.GuidType,
				Text = "Level of Exudate",
				PropertyName = $"{propertyName}.LevelOfExudateId",
				IsRequired = true,
				ControlLookups = (await _repo.Database.Table<LookupValue>().Where(z => z.ProjectId == projectId && z.LookupValueGroupId == Repository.Constants.LookupValueGroupTypes.EXUDATE_LEVEL).ToListAsync()).OrderBy(o => o.Sequence).Select(o => new ControlLookup(o.LookupId.ToString(), o.Name)).ToList(),
				GroupName = "Wound Assessment"
			});
			// Binds to WoundPhotos, the list that Load and Save work with. This is the only
			// control here without IsRequired set.
			controls.Add(new TorretecControl()
			{
				ControlType = TorretecControlType.PhotoPage,
				Text = "Images of wound",
				PropertyName = $"{propertyName}.WoundPhotos",
				GroupName = "Wound Appearance",
				ValueType = TorretecValueType.PhotoChooser,
			});
			controls.Add(new TorretecControl()
			{
				ControlType = TorretecControlType.ToggleSwitch,
				ControlLookups = new List<ControlLookup>()
				{
					new ControlLookup("No", "No"),
					new ControlLookup("Yes", "Yes")
				},
				Text = "Sloughy",
				GroupName = "Wound Appearance",
				PropertyName = $"{propertyName}.Sloughy",
				IsRequired = true
			});

			controls.Add(new TorretecControl()
			{
				ControlType = TorretecControlType.ToggleSwitch,
				ControlLookups = new List<ControlLookup>()
				{
					new ControlLookup("No", "No"),
					new ControlLookup("Yes", "Yes")
				},
				Text = "Infected",
				GroupName = "Wound Appearance",
				PropertyName = $"{propertyName}.Infected",
				IsRequired = true
			});

			controls.Add(new TorretecControl()
			{
				ControlType = TorretecControlType.ToggleSwitch,
				ControlLookups = new List<ControlLookup>()
				{
					new ControlLookup("No", "No"),
					new ControlLookup("Yes", "Yes")
				},
				Text = "Necrotic",
				GroupName = "Wound Appearance",
				PropertyName = $"{propertyName}.Necrotic",
				IsRequired = true
			});

			controls.Add(new TorretecControl()
			{
				ControlType = TorretecControlType.ToggleSwitch,
				ControlLookups = new List<ControlLookup>()
				{
					new ControlLookup("No", "No"),
					new ControlLookup("Yes", "Yes")
				},
				Text = "Epithelialization",
				GroupName = "Wound Appearance",
				PropertyName = $"{propertyName}.Epithelialization",
				IsRequired = true
			});

			controls.Add(new TorretecControl()
			{
				ControlType = TorretecControlType.ToggleSwitch,
				ControlLookups = new List<ControlLookup>()
				{
					new ControlLookup("No", "No"),
					new ControlLookup("Yes", "Yes")
				},
				Text = "Granulation",
				GroupName = "Wound Appearance",
				PropertyName = $"{propertyName}.Granulation",
				IsRequired = true
			});

			return controls;
		}

		/// <summary>
		/// Throws InvalidCastException if sender is not an ObservableDictionary&lt;string,
		/// object&gt;.
		/// </summary>
		public async Task PropertyChanged(string key, FormBuilder formBuilder, IRepoService<SQLiteAsyncConnection> _repo, object sender)
		{
			var controlValues = (ObservableDictionary<string, object>)sender;
			// Visibility keys are the container control id and a child control id joined by three
			// underscores. One key is for the quantity control and one for the stock item control.
			var identifier = $"{WoundcareWoundStockOrderItem.WoundcareWoundStockOrderItemContainerControlId}___{WoundcareWoundStockOrderItem.QuantityControlId}";
			var identifier2 = $"{WoundcareWoundStockOrderItem.WoundcareWoundStockOrderItemContainerControlId}___{WoundcareWoundStockOrderItem.StockItemControlId}";
			// Sets false only when the key is missing, so a visibility already recorded for these
			// controls is left as it is.
			if (!formBuilder.MainContext.ControlVisibility.ContainsKey(identifier))
			{
				formBuilder.MainContext.ControlVisibility[identifier] = false;
			}
			if (!formBuilder.MainContext.ControlVisibility.ContainsKey(identifier2))
			{
				formBuilder.MainContext.ControlVisibility[identifier2] = false;
			}
		}
	}
}
