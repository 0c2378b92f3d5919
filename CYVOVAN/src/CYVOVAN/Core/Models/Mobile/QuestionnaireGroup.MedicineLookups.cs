/*
 * Supplies lookup data for the medicine and medicine category controls of a questionnaire form
 * from the local SQLite tables. The medicine search reads the category control's current value
 * from the form context and narrows its list to that category. Choosing a medicine writes that
 * medicine's category back into the category control. Category search draws on questionnaire
 * lookup values, filtered by the form's consultation type and the project.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Torretec.Interfaces;
using SQLite;
using SQLiteNetExtensions.Attributes;
using Xamarin.Forms;
using Torretec.Common.Formbuiler.Controls;
using Xamarin.Essentials;
using System.Linq.Expressions;
using static Repository.Constants;
using Torretec.Common.FormBuilder.Models;
using Torretec.Common.FormBuilder.Interfaces;
using Acr.UserDialogs;
using Newtonsoft.Json;
using Torretec.Common.FormBuilder;

namespace CYVOVAN.Core.Models.Mobile
{
	public partial class QuestionnaireGroup : IGuidPrimaryKey, ISyncTable
	{

		/// <summary>
		/// Builds the medicine search list for a popup, narrowed by the category chosen in the
		/// linked category control and by the typed text.
		/// </summary>
		private async Task<List<ControlLookup>> LoadMedicinesAsync(DynamicSearchPopup picker, string old, string newVal)
		{
			Guid parentId = Guid.Empty;

			if (picker.FromBindingContext is DynamicBindablePicker dynamicPicker)
			{
				// Swaps this control's ControlId inside its BindingControlId for
				// medicineCategoryId, giving the key under which the category control's value sits
				// in ControlValues.
				var bindingControlId = dynamicPicker.TorretecControl.BindingControlId.Replace(dynamicPicker.TorretecControl.ControlId.ToString(), medicineCategoryId?.ToString());
				var parentValue = picker.MainContext.ControlValues.ContainsKey(bindingControlId) ? picker.MainContext.ControlValues[bindingControlId] : null;
				// A missing or unparseable category leaves parentId as Guid.Empty, which turns off
				// category filtering below.
				if (parentValue != null)
					Guid.TryParse(parentValue.ToString(), out parentId);
			}

			// Medicines without a category always pass the category test. Text matching is a
			// case-insensitive substring test, and results are sorted by name and capped at 100.
			var medicines = await _repo.Database.Table<Medicine>().Where(o => (o.MedicineCategoryId == null || parentId == Guid.Empty || o.MedicineCategoryId == parentId) && (newVal == null || newVal == "" || o.Name.ToLower().Contains(newVal.ToLower()))).OrderBy(o => o.Name).Take(100).ToListAsync();

			return medicines.Select(o => new ControlLookup(o.Id.ToString(), o.Name, false)).ToList();
		}

		/// <summary>
		/// Runs when a medicine is chosen and syncs the category control to that medicine's
		/// category. It always returns null.
		/// </summary>
		private async Task<ControlLookup> LoadMedicineCategoryAsync(DynamicBindablePicker picker, string val)
		{
			if (!string.IsNullOrEmpty(val))
			{
				var context = (ITorretecFormBuilderContext)picker.BindingContext;
				var parentBindingControlId = picker.TorretecControl.BindingControlId.Replace(picker.TorretecControl.ControlId.ToString(), medicineCategoryId?.ToString());
				if (context.ControlValues.ContainsKey(parentBindingControlId))
				{
					Guid pG;
					Guid? selectedCategoryVal = null;
					// If val is not a Guid or matches no medicine, selectedCategoryVal stays null,
					// so a set category is cleared.
					if (Guid.TryParse(val, out pG))
					{
						var selectedMedicine = await _repo.Database.Table<Medicine>().Where(o => o.Id == pG).FirstOrDefaultAsync();

						selectedCategoryVal = selectedMedicine?.MedicineCategoryId;
					}
					// Writes only when the value differs, so an unchanged category is left alone.
					if ((Guid?)context.ControlValues[parentBindingControlId] != selectedCategoryVal)
						context.ControlValues[parentBindingControlId] = selectedCategoryVal;
				}
			}
			return null;
		}

		/// <summary>
		/// Builds the category search list from lookup values in the item's lookup group, scoped to
		/// the project and the form's consultation type.
		/// </summary>
		private async Task<List<ControlLookup>> LoadMedicineCategoryAsync(DynamicSearchPopup picker, string old, string newVal)
		{
			Guid? consultationTypeId = null;
			if (picker.FromBindingContext is DynamicBindablePicker dynamicPicker)
			{
				var context = dynamicPicker.BindingContext as ITorretecFormBuilderContext;
				// Without a parseable consultation type, consultationTypeId stays null and only
				// values with no consultation type match below.
				if (context != null && context.ControlValues.ContainsKey(FixedControlIds.ConsultationTypeId) && context.ControlValues[FixedControlIds.ConsultationTypeId] != null)
				{
					if (Guid.TryParse(context.ControlValues[FixedControlIds.ConsultationTypeId].ToString(), out Guid result))
						consultationTypeId = result;
				}
				// Collects the Ids of lookup groups sharing this item's group id, either global
				// (null ProjectId) or for this project.
				var lookupValueGroupIds = (await _repo.Database.Table<QuestionnaireLookupGroup>().Where(o => o.QuestionnaireLookupGroupId == questionnaireItemPropertyItem.QuestionnaireLookupGroupId && (o.ProjectId == null || o.ProjectId == projectId)).ToListAsync()).ToList().Select(o => o.Id).Distinct().ToList();
				var lookupValues = await _repo.Database.Table<QuestionnaireLookupValue>().Where(z => lookupValueGroupIds.Contains(z.QuestionnaireLookupGroupId) && (z.ConsultationTypeId == consultationTypeId || z.ConsultationTypeId == null) && (z.ProjectId == null || z.ProjectId == projectId) && (newVal == null || newVal == "" || z.Name.ToLower().Contains(newVal.ToLower()))).OrderBy(o => o.Name).ToListAsync();

				return lookupValues.Select(o => new ControlLookup(o.QuestionnaireLookupValueId.ToString(), o.Name)).Distinct().ToList();
			}
			// Popups not opened from a DynamicBindablePicker get an empty list.
			return new List<ControlLookup>();
		}
	}
}
