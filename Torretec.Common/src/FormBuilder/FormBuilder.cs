/*
 * Builds a data-driven form from TorretecControl definitions and then keeps it live. BuildForm
 * first seeds MainContext's value and visibility dictionaries for every control. ProcessControl
 * then renders views into MainStack, puts controls that share a GroupName inside a framed group,
 * and indexes visibility and formula rules under the id of the control they watch. After an
 * initial visibility pass, BuildForm subscribes to ControlValues. From then on each value change
 * marks the form dirty, reruns the affected visibility and set-value rules through
 * CalcVisibilityForGroups, and evaluates NCalc formulas whose inputs are all filled. Values move
 * between the dictionary and a bound object by reflection (GetProperty/SetProperty) and to and
 * from metadata item rows (GetValue/SetValue), while the static KeysCurrentlyOnStack, shared by
 * every instance, counts how deeply each key's recalculation is nested.
 */
using DLToolkit.Forms.Controls;
using FFImageLoading.Cache;
using FFImageLoading.Forms;
using FreshMvvm;
using Torretec.Common.FormBuilder.Interfaces;
using Torretec.Common.FormBuilder.Models;
using Torretec.Common.Models;
using Torretec.Interfaces;
using NCalc;
using Newtonsoft.Json;
using Plugin.Geolocator.Abstractions;
using Plugin.Media;
using Plugin.Media.Abstractions;
using SignaturePad.Forms;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Torretec.Common.FormBuilder
{
	/// <summary>
	/// Builds a form into MainStack from TorretecControl definitions and keeps MainContext's value,
	/// visibility and validation dictionaries in step with it. Visibility, set-value and formula
	/// rules rerun on each value change through ControlValues_PropertyChanged.
	/// </summary>
	public class FormBuilder
	{
		/// <summary>
		/// GetMissingRequiredFields writes this text and GetValidationErrorFields filters it out,
		/// so a required-field message is told apart from other validation errors by exact string
		/// match.
		/// </summary>
		public const string requiredMessage = "* Field is required";

		public ScrollView MainScroll;
		public ContentPage MainPage;
		public StackLayout MainStack;
		public ITorretecFormBuilderContext MainContext;

		/// <summary>
		/// Keyed by the binding id of the watched control; each entry is a copy of a rule whose
		/// ControlId is the control that declared it. ControlValues_PropertyChanged only tests
		/// whether a changed key is present here and reads the rules themselves from Controls.
		/// </summary>
		public Dictionary<string, List<ControlVisibilityDependent>> ControlVisibilityDependents;

		/// <summary>
		/// Keyed by the text of an input control's id; each list holds the formulas to rerun when
		/// that input changes, with ControlIdToSetResult naming where the result goes.
		/// </summary>
		public Dictionary<string, List<FormulaSetup>> ControlFormulaDependents;

		/// <summary>
		/// Top-level definitions only; inner controls are reached through InnerControls, which is
		/// why many queries below union the two levels.
		/// </summary>
		public List<TorretecControl> Controls;

		/// <summary>
		/// Filled with Dictionary.Add in ProcessControl, so a binding id can be rendered only once
		/// per instance; a second Add with the same id throws ArgumentException.
		/// </summary>
		public Dictionary<string, View> ViewControls;

		/// <summary>
		/// Cleared at the start of BuildForm and set on every value change event, including writes
		/// made by the form's own rules and formulas.
		/// </summary>
		public bool IsDirty;

		/// <summary>
		/// Lookup lists keyed by lookup group, used instead of the stored lookups when present.
		/// </summary>
		public Dictionary<Guid, List<ControlLookup>> CustomLookups;

		/// <summary>
		/// The busy indicator of the page's save button, when the page has one.
		/// </summary>
		public View SaveButtonLoader;

		/// <summary>
		/// What the form was opened for; Host names the record property the form is bound to.
		/// </summary>
		public FormBuilderContext Context = new FormBuilderContext();

		/// <summary>
		/// Stops reacting to value changes, so values can be written without running the form's
		/// rules (used around navigation on Android).
		/// </summary>
		public void DetachEventsForAndroid()
		{
			MainContext.ControlValues.PropertyChanged -= ControlValues_PropertyChanged;
		}

		/// <summary>
		/// Removing before adding keeps exactly one subscription, however many times this is
		/// called.
		/// </summary>
		public void AttachEventsForAndroid()
		{
			MainContext.ControlValues.PropertyChanged -= ControlValues_PropertyChanged;
			MainContext.ControlValues.PropertyChanged += ControlValues_PropertyChanged;
		}

		/// <summary>
		/// Leaves MainContext and the dependents dictionaries unassigned, so BuildForm and
		/// ProcessControl can only be used after they are set by other means.
		/// </summary>
		public FormBuilder()
		{
		}

		/// <summary>
		/// Registers this builder on the context so it can be reached from there; the scroll view
		/// is optional and is used only by ResetForm to bring the first control into view.
		/// </summary>
		public FormBuilder(StackLayout mainStack, ITorretecFormBuilderContext context, ScrollView scrollView = null)
		{
			MainScroll = scrollView;
			MainStack = mainStack;
			MainContext = context;
			ControlVisibilityDependents = new Dictionary<string, List<ControlVisibilityDependent>>();
			ControlFormulaDependents = new Dictionary<string, List<FormulaSetup>>();
			ViewControls = new Dictionary<string, View>();
			MainContext.FormBuilder = this;
		}

		/// <summary>
		/// Seeds one control's entries: popups start hidden and all other controls start visible. A
		/// value read from the bound object takes precedence over DefaultValue, which takes
		/// precedence over the type default; for example, a null property with DefaultValue 5 gives
		/// 5.
		/// </summary>
		public void AddControlToContext(TorretecControl control)
		{
			if (!MainContext.ControlVisibility.ContainsKey(control.BindingControlId))
			{
				MainContext.ControlVisibility.Add(control.BindingControlId,
					control.ControlType == TorretecControlType.Popup ? false : true);
			}

			if (!string.IsNullOrEmpty(control.PropertyName))
			{
				MainContext.ControlValues.Add(control.BindingControlId,
					this.GetProperty(control, MainContext) ?? control.DefaultValue ??
					ControlFactory.GetFormControlTypeDefault(control.ControlType));
			}
			else
			{
				// Controls without a property keep a value that is already in the dictionary, such
				// as one set before the form was built.
				if (!MainContext.ControlValues.ContainsKey(control.BindingControlId))
				{
					MainContext.ControlValues.Add(control.BindingControlId,
						control.DefaultValue ?? ControlFactory.GetFormControlTypeDefault(control.ControlType));
				}
			}

			if (!string.IsNullOrEmpty(control.PropertyName))
			{
				// Marks controls whose value mirrors a property of the context object, the set
				// SetPropertyValues writes back.
				control.IsViewModelProperty = true;
			}
		}

		/// <summary>
		/// Used for pooling / Rate limiting task. Useful when sending lots of requests that should be limited to a max number executing at the same time.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="maxDegreeOfConcurrency"></param>
		/// <param name="collection"></param>
		/// <param name="taskFactory"></param>
		/// <returns></returns>
		private static async Task RunWithMaxDegreeOfConcurrency<T>(int maxDegreeOfConcurrency, IEnumerable<T> collection, Func<T, Task> taskFactory)
		{
			// Select is lazy, so each task starts only when the loop reaches it. When the list
			// holds maxDegreeOfConcurrency tasks, the loop waits for any one to finish and drops
			// the completed ones. With a limit of 3 and 5 items, three start, at least one
			// finishes, and then the rest start.
			var activeTasks = new List<Task>(maxDegreeOfConcurrency);
			foreach (var task in collection.Select(taskFactory))
			{
				activeTasks.Add(task);
				if (activeTasks.Count == maxDegreeOfConcurrency)
				{
					await Task.WhenAny(activeTasks.ToArray());
					activeTasks.RemoveAll(t => t.IsCompleted);
				}
			}
			// The continuation runs whether or not the remaining tasks faulted, so the awaited
			// task completes without rethrowing their exceptions.
			await Task.WhenAll(activeTasks.ToArray()).ContinueWith(t =>
			{
				//observe exceptions
			});
		}

		/// <summary>
		/// Looks up the watched control's value as lower-case text among the PointCalcs ids,
		/// compared case-insensitively. The last matching entry wins and null means no match; for
		/// example, the value "Yes" with PointCalcs {yes: 2} gives 2.
		/// </summary>
		public decimal? CalculatePointsForDependent(ControlVisibilityDependent pointCalc)
		{
			decimal? points = null;
			var controlValue = MainContext.ControlValues[pointCalc.BindingControlId]?.ToString().ToLower();
			if (pointCalc.PointCalcs != null)
			{
				foreach (var item in pointCalc.PointCalcs)
				{
					if (item.Id.ToLower() == controlValue)
					{
						points = item.Point;
					}
				}
			}

			return points;
		}

		/// <summary>
		/// Clears the targets of AfterSave rules first, so those rules start from null, then reruns
		/// only AfterSave rules over top-level and inner controls.
		/// </summary>
		public void CalcVisibilityOnSave()
		{
			if (Controls != null)
			{
				ResetCalcedValues(Controls.Union(Controls.Where(o => o.InnerControls != null).SelectMany(o => o.InnerControls)).ToList());

				CalcVisibilityForGroups(Controls.Union(Controls.Where(o => o.InnerControls != null).SelectMany(o => o.InnerControls)).ToList(), afterSave: true);
			}
		}

		/// <summary>
		/// AfterSave Data is calculated on Save - Should Reset the Values needed after save is calculated. Safer not to do it on run.
		/// </summary>
		/// <param name="controls"></param>
		private void ResetCalcedValues(List<TorretecControl> controls)
		{
			// Picks each control that declares at least one AfterSave rule other than PointsCalc;
			// Distinct makes sure each id is cleared once.
			foreach (var controlToSet in (
				from cont in controls
					where cont.ControlVisibilityDependents != null
				from dep in cont.ControlVisibilityDependents
					where dep.DependantType == DependantType.AfterSave && dep.Type != VisibilityDependentType.PointsCalc
				select cont.BindingControlId).ToList().Distinct().ToList())
			{
				if (MainContext.ControlValues.ContainsKey(controlToSet))
				{
					// Writes only when something is set, so values that are already null raise no
					// change event.
					if (MainContext.ControlValues[controlToSet] != null)
					{
						MainContext.ControlValues[controlToSet] = null;
					}
				}
			}
		}

		/// <summary>
		/// Used when populating values from a restore or when navigating through a form, updates the control Values based on the data objects properties
		/// </summary>
		/// <param name="controls"></param>
		public void RefreshPropertyValues(List<TorretecControl> controls)
		{
			// While unsubscribed, each write below updates the dictionary without rerunning
			// visibility or formula rules; the subscription is restored after the loop, even when
			// an exception was caught.
			MainContext.ControlValues.PropertyChanged -= ControlValues_PropertyChanged;

			try
			{
				foreach (var control in controls)
				{
					if (!string.IsNullOrEmpty(control.PropertyName))
					{
						var newValue = this.GetProperty(control, MainContext) ?? control.DefaultValue ??
											ControlFactory.GetFormControlTypeDefault(control.ControlType);
						if (!MainContext.ControlValues.ContainsKey(control.BindingControlId))
						{
							MainContext.ControlValues.Add(control.BindingControlId, newValue);
						}
						else
						{
							MainContext.ControlValues[control.BindingControlId] = newValue;
						}
					}
				}
			}
			catch (Exception ex)
			{
			}

			MainContext.ControlValues.PropertyChanged += ControlValues_PropertyChanged;
		}

		/// <summary>
		/// Copies dictionary values back onto the bound object for top-level controls that have a
		/// PropertyName; inner controls are not included. Each value is converted to the property's
		/// type in SetProperty.
		/// </summary>
		public void SetPropertyValues()
		{
			foreach (var control in Controls.Where(o => !string.IsNullOrEmpty(o.PropertyName)))
			{
				SetProperty(control, MainContext, MainContext.ControlValues[control.BindingControlId]);
			}
		}

		/// <summary>
		/// Clears validation messages, puts every control's value back to its default, drops values
		/// that belong to no control, focuses the first view and recomputes group frame visibility,
		/// in that order.
		/// </summary>
		public void ResetForm()
		{
			// Keys are ControlId strings of top-level and inner controls. Any value whose key is
			// not one of them is removed below.
			var controlsById = this.Controls?.Union(this.Controls.Where(o => o.InnerControls != null).SelectMany(o => o.InnerControls)).ToDictionary(o => o.ControlId.ToString(), i => i);
			if (MainContext.ControlValidationMessages != null)
			{
				// Keys are copied to a list before writing, so the dictionary is not changed while
				// it is being enumerated.
				foreach (var validationKey in MainContext.ControlValidationMessages.Where(o => o.Value != null).Select(o => o.Key).ToList())
				{
					MainContext.ControlValidationMessages[validationKey] = null;
				}
			}

			if (controlsById == null)
			{
				controlsById = new Dictionary<string, TorretecControl>();
			}

			// Iterates over a snapshot because entries may be removed inside the loop.
			foreach (var item in MainContext.ControlValues.ToList())
			{
				if (controlsById.ContainsKey(item.Key))
				{
					var defaultValue = controlsById[item.Key].DefaultValue ??
									   ControlFactory.GetFormControlTypeDefault(controlsById[item.Key].ControlType);
					// != here compares object references, so the write is skipped only when both
					// are null or are the same instance; equal boxed values are still rewritten.
					if (MainContext.ControlValues[item.Key] != defaultValue)
					{
						MainContext.ControlValues[item.Key] = defaultValue;
					}
				}
				else
				{
					MainContext.ControlValues.Remove(item.Key);
				}
			}

			if (MainStack.Children?.Count > 0)
			{
				// Focus and scrolling are UI calls, so they are queued on the main thread, and any
				// failure there is swallowed.
				Device.BeginInvokeOnMainThread(() =>
				{
					try
					{
						var firstControl = MainStack.Children?.FirstOrDefault();
						if (firstControl != null)
						{
							if (!firstControl.IsFocused)
							{
								firstControl.Focus();
								MainScroll?.ScrollToAsync(firstControl, ScrollToPosition.Start, false);
							}
						}
					}
					catch (Exception ex)
					{
					}
				});
			}

			if (Controls != null)
			{
				// A group frame stays visible when at least one member is visible; the frame's key
				// is the GroupId's text, the same key ProcessControl registered and bound to the
				// frame.
				foreach (var group in Controls.Where(o => o.GroupId.HasValue).GroupBy(o => o.GroupId).Select(o => new { Key = o.Key, Controls = o.ToList() }))
				{
					bool someAreVisible = false;
					foreach (var control in group.Controls)
					{
						if (MainContext.ControlVisibility[control.BindingControlId] == true)
						{
							someAreVisible = true;
						}
					}

					if (MainContext.ControlVisibility[group.Key.ToString()] != someAreVisible)
					{
						MainContext.ControlVisibility[group.Key.ToString()] = someAreVisible;
					}
				}
			}
		}

		/// <summary>
		/// Works in two passes. The first pass seeds values and visibility for every control and
		/// inner control, so the views created in the second pass bind to entries that already
		/// exist. Top-level views are created with ControlFactory.GetFormControl before
		/// ProcessControl receives them.
		/// </summary>
		public void BuildForm(List<TorretecControl> controls)
		{
			var previousControls = this.Controls;
			try
			{
				this.IsDirty = false;
				if (MainContext.ControlValues == null)
				{
					MainContext.ControlValues = new ObservableDictionary<string, object>();
				}

				if (MainContext.ControlVisibility == null)
				{
					MainContext.ControlVisibility = new ObservableDictionary<string, bool>();
				}

				if (MainContext.ControlValidationMessages == null)
				{
					MainContext.ControlValidationMessages = new ObservableDictionary<string, string>();
				}

				StackLayout currentGroupFrameStack = null;
				// Records the group state returned after each top-level control so that a later
				// control can rejoin an earlier group. For example, with A (group "X"), B (group
				// "Y") and C (group "X"), C picks up the tuple recorded after A and is added to
				// A's frame instead of a new one.
				List<Tuple<string, StackLayout, Guid?>> groups = new List<Tuple<string, StackLayout, Guid?>>();

				// Starts with no open group: no name, no frame stack and no group id.
				Tuple<string, StackLayout, Guid?> controlGroup = new Tuple<string, StackLayout, Guid?>(null, currentGroupFrameStack, null);

				foreach (var control in controls)
				{
					if (control.InnerControls != null)
					{
						foreach (var innerControl in control.InnerControls)
						{
							this.AddControlToContext(innerControl);
						}
					}

					this.AddControlToContext(control);
				}

				foreach (var control in controls)
				{
					if (control.InnerControls != null)
					{
						foreach (var innerControl in control.InnerControls)
						{
							// Inner controls are passed with no view and addControlToView false,
							// so they only register their rules and formulas; the group state
							// passes through them unchanged.
							controlGroup = ProcessControl(innerControl, controlGroup.Item1, controlGroup.Item2, false, null, controlGroup.Item3);
						}
					}

					if (control.GroupName != null)
					{
						if (groups.FirstOrDefault(o => o.Item1 == control.GroupName) != null)
						{
							controlGroup = groups.FirstOrDefault(o => o.Item1 == control.GroupName);
						}
					}

					// Top-level controls always get a view from the factory here, so
					// ProcessControl's own seeding branch never runs from BuildForm.
					controlGroup = this.ProcessControl(control, controlGroup.Item1, controlGroup.Item2, true, ControlFactory.GetFormControl(control, MainContext), controlGroup.Item3);
					groups.Add(controlGroup);
				}

				// Assigned before the visibility pass because CalcVisibilityForGroups,
				// CalcSetValue and HideGroupsIfAllControlsHidden read this.Controls.
				this.Controls = controls;
				this.SetupFormulas(controls);

				if (controls != null)
				{
					this.ResetVisDependents(controls.Union(controls.Where(o => o.InnerControls != null).SelectMany(o => o.InnerControls)).ToList());
				}

				// Subscribing only at the end means that values written while seeding and during
				// the first visibility pass trigger no rules or formulas.
				MainContext.ControlValues.PropertyChanged += this.ControlValues_PropertyChanged;
			}
			catch (Exception ex)
			{
				Console.WriteLine($"{ex.Message + " - " + ex.InnerException?.Message + " : " + ex.StackTrace}", "Error building form");
				// Only the Controls list is restored; views, dictionary entries and registered
				// rules added before the failure remain.
				this.Controls = previousControls;
				throw ex;
			}

			// Also assigned before the initial visibility pass; a failure rethrows and restores the
			// previous list.
			this.Controls = controls;
		}

		public void SetupFormulas(List<TorretecControl> controls)
		{
		}

		/// <summary>
		/// Hides every popup first, so a popup becomes visible only if its own rules make it so;
		/// popups without visibility rules stay hidden.
		/// </summary>
		public void ResetVisDependents(List<TorretecControl> controls)
		{
			if (controls == null)
			{
				return;
			}

			foreach (var popup in controls.Where(o => o.ControlType == TorretecControlType.Popup).ToList())
			{
				if (MainContext.ControlVisibility.ContainsKey(popup.BindingControlId))
				{
					MainContext.ControlVisibility[popup.BindingControlId] = false;
				}
			}

			this.CalcVisibilityForGroups(controls);
		}

		public void AllControlsWhichDependOnValue(List<TorretecControl> controls, bool afterSave)
		{
			var sourceControls = controls.Where(o => o.ControlVisibilityDependents != null).Select(q => new
			{
				BindingControlId = q.BindingControlId,
				Text = q.Text,
				Dependents = q.ControlVisibilityDependents.Where(o => o.DependantType == DependantType.AfterSave && afterSave || (!afterSave && o.DependantType != DependantType.AfterSave)).ToList()
			}).ToList();
		}

		/// <summary>
		/// Gathers the rules of the given controls for one phase: AfterSave rules when afterSave is
		/// true, all others otherwise. It groups them by the control they affect and, per control,
		/// ORs together the visibility results of each DependentGroup and applies set-value
		/// results. The optional key counts this call in KeysCurrentlyOnStack for as long as it
		/// runs.
		/// </summary>
		public void CalcVisibilityForGroups(List<TorretecControl> controls, bool afterSave = false, List<TorretecControl> torretecControls = null, string key = null)
		{
			if (controls == null)
			{
				return;
			}

			if (torretecControls == null)
			{
				// Falls back to the given list when the form has no Controls yet, as happens
				// before BuildForm assigns them.
				torretecControls = Controls ?? controls;
			}

			// A control whose own change is still being processed higher up the call stack gets no
			// rules here, which stops chains such as A sets B, B sets A from recursing without
			// end.
			var sourceControls = controls.Where(o => o.ControlVisibilityDependents != null).Select(q => new
			{
				BindingControlId = q.BindingControlId,
				Text = q.Text,
				Dependents = q.ControlVisibilityDependents.Where(o => !KeysCurrentlyOnStack.ContainsKey(q.BindingControlId) && ((o.DependantType == DependantType.AfterSave && afterSave) || ((!afterSave) && o.DependantType != DependantType.AfterSave))).ToList()
			}).ToList();

			if (torretecControls != null)
			{
				// Inner controls of the form are always added with only the phase filter,
				// whichever controls were passed in.
				sourceControls.AddRange(torretecControls.Where(o => o.InnerControls != null && o.InnerControls.Any(i => i.ControlVisibilityDependents != null)).SelectMany(o => o.InnerControls).Where(z => z.ControlVisibilityDependents != null).Select(q => new
				{
					BindingControlId = q.BindingControlId,
					Text = q.Text,
					Dependents = q.ControlVisibilityDependents.Where(o => (o.DependantType == DependantType.AfterSave && afterSave) || (!afterSave && o.DependantType != DependantType.AfterSave)).ToList()
				}).ToList());
			}

			// This is a counter rather than a flag, so nested calls for the same key unwind
			// correctly at the end of the method.
			if (!string.IsNullOrEmpty(key))
			{
				if (KeysCurrentlyOnStack.ContainsKey(key))
				{
					KeysCurrentlyOnStack[key]++;
				}
				else
				{
					KeysCurrentlyOnStack[key] = 1;
				}
			}

			// Merges the entries collected for the same target id, so a target listed both by
			// itself and among inner controls is evaluated once.
			foreach (var dependentControl in (from dependents in
												  (from source in sourceControls.Distinct().ToList()
												   group source by source.BindingControlId)
											  select new
											  {
												  Key = dependents.Key,
												  Items = dependents.ToList()
											  }).ToList())
			{
				try
				{
					var calcRes = (from dependent in dependentControl.Items.SelectMany(q => q.Dependents)
								   group dependent by new { dependent.DependentGroup } into z
								   select new
								   {
									   Key = dependentControl.Key,
									   DependantGroup = z.Key.DependentGroup,
									   Requirements = z.ToList()
								   }).ToList();
					bool currentVisibiltyState = false;
					List<bool> visibilityResults = new List<bool>();
					List<Tuple<string, int, string, bool>> setValueResults = new List<Tuple<string, int, string, bool>>();
					foreach (var res in calcRes.Where(o => o.Requirements.Count > 0))
					{
						foreach (var group in res.Requirements.GroupBy(o => o.DependentGroup).Select(o => new { Group = o.Key, DGroup = o }).ToList())
						{
							// Each DependentGroup is an AND of its visibility rules, and the
							// groups are ORed below. For example, group 1 (a and b) false with
							// group 2 (c) true makes the control visible.
							var controlDependents = group.DGroup.Where(o => !o.SetValue && o.IsVisibilityCheck).ToList();
							if (controlDependents.Count > 0)
							{
								visibilityResults.Add(CalcVisibility(controlDependents));
							}

							// Any AfterSave rule is treated as a set-value rule, whether or not
							// SetValue is set.
							var setValueControls = group.DGroup.Where(o => o.SetValue || (o.DependantType == DependantType.AfterSave)).ToList();
							if (setValueControls.Count > 0)
							{
								setValueResults.AddRange(CalcSetValue(setValueControls, dependentControl.Key, afterSave, controls));
							}
						}
					}

					if (visibilityResults.Any(o => o == true))
					{
						currentVisibiltyState = true;
					}

					// Targets with no visibility rules keep their current visibility; the write
					// happens only when the state actually changes, to avoid extra change events.
					if (visibilityResults.Count > 0)
					{
						if (MainContext.ControlVisibility.ContainsKey(dependentControl.Key) && MainContext.ControlVisibility[dependentControl.Key] != currentVisibiltyState)
						{
							MainContext.ControlVisibility[dependentControl.Key] = currentVisibiltyState;
						}

						// Group frames are recomputed after each target, so a frame hides as soon
						// as its last visible member is hidden.
						this.HideGroupsIfAllControlsHidden();
					}

					if (setValueResults.Count > 0)
					{
						// Keeps a (target, DependentGroup) pair only when every rule in it was
						// satisfied, taking its first non-null value. Then, per target, it takes
						// the first non-null value across the kept groups. For example, T with
						// group 1 results ("A", true) and (null, true) and group 2 result ("B",
						// false) drops group 2 and sets T to "A"; if every kept group has a null
						// value, T is set to null.
						var forUpdating = setValueResults.GroupBy(o => new { ControlId = o.Item1, DependentGroup = o.Item2 }).Select(o => new { ItemToSet = o.Key.ControlId, Dependent = o.Key.DependentGroup, Val = o.FirstOrDefault(q => q.Item3 != null)?.Item3, AllSame = o.All(q => q.Item4) }).Where(o => o.AllSame).GroupBy(o => o.ItemToSet).Select(o => new { Key = o.Key, Val = o.FirstOrDefault(q => q.Val != null)?.Val }).ToList();
						Console.Write(JsonConvert.SerializeObject(forUpdating));
						foreach (var res in forUpdating)
						{
							bool specialSet = false;
							// The "{CurrentDate}" token writes the current local time instead of
							// the text.
							if (res.Val != null && res.Val.Contains("{") && res.Val == "{CurrentDate}")
							{
								specialSet = true;
								MainContext.ControlValues[res.Key] = DateTime.Now;
							}

							if (!specialSet)
							{
								try
								{
									Guid controlId = Guid.Empty;
									if (res != null)
									{
										Guid.TryParse(res.Key, out controlId);
									}

									// The key is parsed as a Guid and looked up among
									// torretecControls. A key that is not a Guid leaves
									// Guid.Empty, no control is found, and the value is written as
									// text.
									TorretecControl control = torretecControls.FirstOrDefault(o => o.ControlId == controlId);
									object v = res.Val;

									if (control != null)
									{
										if (control.ValueType == TorretecValueType.Bool)
										{
											if (v != null)
											{
												// For bool targets, "1" gives true and any other
												// non-null text gives false; null stays null.
												v = res.Val == "1" ? true : false;
											}
										}
										else if (control.ValueType == TorretecValueType.Guid && Guid.TryParse(res.Val, out Guid guid))
										{
											v = guid;
										}
									}

									// When the current value is null, any non-null value counts as
									// a change; otherwise Equals decides. For example, an int 3
									// against the text "3" counts as changed and is overwritten
									// with the text.
									var valueHasChanged = false;
									if (MainContext.ControlValues[res.Key] == null)
									{
										valueHasChanged = MainContext.ControlValues[res.Key] != v;
									}
									else
									{
										valueHasChanged = !MainContext.ControlValues[res.Key].Equals(v);
									}

									if (!MainContext.ControlValues.ContainsKey(res.Key) || valueHasChanged)
									{
										Console.WriteLine($"SET VALUE - VALUE TO SET : {res.Key} | VALUE _{v}_ | CurrentValue = _{ MainContext.ControlValues[res.Key]}_ | EXISTS: _{MainContext.ControlValues.ContainsKey(res.Key).ToString()}_");
										// This write raises PropertyChanged, which reenters
										// ControlValues_PropertyChanged for the target key;
										// KeysCurrentlyOnStack is what keeps that chain from
										// looping back.
										MainContext.ControlValues[res.Key] = v;
									}
								}
								catch (Exception ex)
								{
									Console.WriteLine("CalcVisibilityForGroups foreach Error - " + ex.Message + " " + ex.InnerException?.Message + "  : " + ex.StackTrace);
									// The rethrow is caught by the per-target handler below, which
									// logs it and carries on with the next target.
									throw ex;
								}
							}
						}
					}
				}
				catch (Exception ex)
				{
					Console.WriteLine(Newtonsoft.Json.JsonConvert.SerializeObject(dependentControl));
					Console.WriteLine("CalcVisibilityForGroups foreach Error - " + ex.Message + " " + ex.InnerException?.Message + "  : " + ex.StackTrace);
				}
			}

			// Undoes the increment made on entry, removing the key when this was the outermost
			// call for it.
			if (!string.IsNullOrEmpty(key) && KeysCurrentlyOnStack.ContainsKey(key))
			{
				if (KeysCurrentlyOnStack[key] == 1)
				{
					KeysCurrentlyOnStack.TryRemove(key, out int c);
				}
				else
				{
					KeysCurrentlyOnStack[key]--;
				}
			}
		}

		/// <summary>
		/// Renders one control into MainStack or its group frame, registers its visibility and
		/// formula rules, and returns the group state (name, frame stack, id) that the next control
		/// continues from.
		/// </summary>
		public Tuple<string, StackLayout, Guid?> ProcessControl(TorretecControl control, string currentGroupName, StackLayout currentGroupFrameStack, bool addControlToView = true, View rendered = null, Guid? groupId = null)
		{
			try
			{
				// Seeds the context itself only when asked to add a view without one being
				// supplied; BuildForm never calls it that way because it seeds through
				// AddControlToContext first.
				if (rendered == null && addControlToView)
				{
					if (!MainContext.ControlVisibility.ContainsKey(control.BindingControlId))
					{
						MainContext.ControlVisibility.Add(control.BindingControlId,
							control.ControlType == TorretecControlType.Popup ? false : true);
					}

					if (!string.IsNullOrEmpty(control.PropertyName))
					{
						MainContext.ControlValues.Add(control.BindingControlId,
							this.GetProperty(control, MainContext) ?? control.DefaultValue ??
							ControlFactory.GetFormControlTypeDefault(control.ControlType));
					}
					else
					{
						MainContext.ControlValues.Add(control.BindingControlId,
							control.DefaultValue ?? ControlFactory.GetFormControlTypeDefault(control.ControlType));
					}

					if (!string.IsNullOrEmpty(control.PropertyName))
					{
						control.IsViewModelProperty = true;
					}
				}

				if (addControlToView)
				{
					// With DoNotAddView the control gets no view, but its rules are still
					// registered below.
					if (control.DoNotAddView != true)
					{
						View uiControl = null;
						if (rendered == null)
						{
							uiControl = ControlFactory.GetFormControl(control, MainContext);
						}
						else
						{
							uiControl = rendered;
						}

						this.ViewControls.Add(control.BindingControlId, uiControl);

						if (!string.IsNullOrEmpty(control.GroupName))
						{
							// A new frame is opened when no group is open or the name changes. Its
							// fresh Guid is registered as visible in ControlVisibility and bound
							// to the frame's IsVisible, which is the entry that ResetForm and
							// HideGroupsIfAllControlsHidden update.
							if (currentGroupFrameStack == null || currentGroupName != control.GroupName)
							{
								groupId = Guid.NewGuid();

								MainContext.ControlVisibility.Add(groupId.ToString(), true);

								// Both colours are read from the application's resources by key,
								// so "GroupFrameStackBackgroundColor" and "GroupHeaderColor" must
								// be defined there.
								var groupFrame = new Frame()
								{
									BackgroundColor = (Color)Application.Current.Resources["GroupFrameStackBackgroundColor"],
									HasShadow = true,
									Padding = 5,
									Margin = new Thickness(0d),
								};

								groupFrame.SetBinding(Frame.IsVisibleProperty, $"ControlVisibility[{groupId}]");
								groupFrame.BindingContext = MainContext;

								groupFrame.Visual = VisualMarker.Material;

								currentGroupFrameStack = new StackLayout();

								var groupFrameHeaderParentFrame = new Frame()
								{
									HorizontalOptions = LayoutOptions.FillAndExpand,
									Padding = 5,
									Margin = new Thickness(-2d, 0, -2d, 0),
									BackgroundColor = (Color)Application.Current.Resources["GroupHeaderColor"]
								};

								var groupFrameHeaderFrame = groupFrameHeaderParentFrame;

								groupFrameHeaderFrame.Content = new Label()
								{
									Text = control.GroupName,
									FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
									HorizontalOptions = LayoutOptions.Center,
									HorizontalTextAlignment = TextAlignment.Center,
									TextColor = Color.White,
									FontAttributes = FontAttributes.Bold,
								};

								currentGroupFrameStack.Children.Add(groupFrameHeaderParentFrame);

								groupFrame.Content = currentGroupFrameStack;

								currentGroupName = control.GroupName;

								MainStack.Children.Add(groupFrame);
							}

							currentGroupFrameStack.Children.Add(uiControl);
							// Only grouped controls get a GroupId, and the group visibility passes
							// consider only those controls.
							control.GroupId = groupId;
						}
						else
						{
							MainStack.Children.Add(uiControl);
						}
					}
				}

				// Each rule is copied under the id of the control it watches, with ControlId set
				// to the control that declared it, building the index that
				// ControlValues_PropertyChanged checks.
				if (control.ControlVisibilityDependents != null && control.ControlVisibilityDependents.Count > 0)
				{
					foreach (var dep in control.ControlVisibilityDependents)
					{
						if (!this.ControlVisibilityDependents.ContainsKey(dep.BindingControlId))
						{
							this.ControlVisibilityDependents.Add(dep.BindingControlId, new List<ControlVisibilityDependent>());
						}

						this.ControlVisibilityDependents[dep.BindingControlId].Add(new ControlVisibilityDependent()
						{
							ControlId = control.ControlId,
							Type = dep.Type,
							Value = dep.Value,
							BasedOnPoints = dep.BasedOnPoints,
							CountPositive = dep.CountPositive,
							DependentGroup = dep.DependentGroup,
							PointCalcs = dep.PointCalcs,
							QuestionValue = dep.QuestionValue,
							DependentGroupData = dep.DependentGroupData,
							FormId = dep.FormId,
							InstanceNum = dep.InstanceNum,
							DependantType = dep.DependantType
						});
					}
				}

				if (control.FormulaSetup != null)
				{
					// The formula is registered under each of its inputs, so a change to any one
					// of them reruns it.
					foreach (var controlId in control.FormulaSetup.FormulControlIds)
					{
						if (!this.ControlFormulaDependents.ContainsKey(controlId.ToString()))
						{
							this.ControlFormulaDependents.Add(controlId.ToString(), new List<FormulaSetup>());
						}

						this.ControlFormulaDependents[controlId.ToString()].Add(new FormulaSetup()
						{
							Formula = control.FormulaSetup.Formula,
							ControlIdToSetResult = control.ControlId,
							FormulControlIds = control.FormulaSetup.FormulControlIds
						});
					}
				}

				return new Tuple<string, StackLayout, Guid?>(currentGroupName, currentGroupFrameStack, groupId);
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Handles every change to ControlValues: it marks the form dirty, reruns the visibility
		/// and set-value rules of the controls that watch the changed key, and then recomputes the
		/// formulas that use it; any exception is logged and swallowed.
		/// </summary>
		public void ControlValues_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			try
			{
				this.IsDirty = true;

				// Indexer notifications are named "Item[key]": dropping the last character gives
				// "Item[key", and removing "Item[" leaves "key". Other names, such as "Count",
				// become "Coun".
				var key = e.PropertyName.Substring(0, e.PropertyName.Length - 1).Replace("Item[", "");
				Console.WriteLine("$Values Changed" + e.PropertyName);
				if (this.ControlVisibilityDependents.ContainsKey(key))
				{
					// Top-level controls with a rule that watches the key; GetAffectedControls
					// then adds the controls whose NestedVisibility rules depend on those,
					// transitively.
					var controlsAffected = this.Controls.Where(o => o.ControlVisibilityDependents != null && o.ControlVisibilityDependents.Any(q => q.BindingControlId == key)).ToList();

					List<TorretecControl> dependantControls = new List<TorretecControl>();

					GetAffectedControls(dependantControls, controlsAffected);

					CalcVisibilityForGroups(dependantControls, key: key);
				}

				if (ControlFormulaDependents.Count > 0)
				{
					if (ControlFormulaDependents.ContainsKey(key))
					{
						foreach (var formulaSetup in ControlFormulaDependents[key])
						{
							List<string> valuesToUse = new List<string>();
							bool lackSomeValues = false;
							// Inputs are collected in FormulControlIds order, and every input must
							// be present and non-empty before the formula is evaluated.
							foreach (Guid controlId in formulaSetup.FormulControlIds)
							{
								if (MainContext.ControlValues.ContainsKey(controlId.ToString()))
								{
									var val = MainContext.ControlValues[controlId.ToString()];
									if (val == null || val.ToString() == "")
									{
										lackSomeValues = true;
									}
									else
									{
										valuesToUse.Add(val.ToString());
									}
								}
								else
								{
									lackSomeValues = true;
								}
							}

							if (!lackSomeValues)
							{
								var expression = formulaSetup.Formula;

								// Inputs fill the placeholders by position and NCalc evaluates the
								// result. For example, "{0} * {1}" with "2" and "3.5" becomes "2 *
								// 3.5", which gives 7.
								var evaluate = string.Format(expression, valuesToUse.ToArray());

								try
								{
									MainContext.ControlValues[formulaSetup.ControlIdToSetResult.ToString()] = (new Expression(
																												   evaluate, EvaluateOptions.None)).Evaluate();
								}
								catch (Exception ex)
								{
									// On an evaluation error the result is cleared to an empty
									// string, and only when it is not already empty, to avoid
									// extra change events.
									if (MainContext.ControlValues[formulaSetup.ControlIdToSetResult.ToString()] != null)
									{
										if (MainContext.ControlValues[formulaSetup.ControlIdToSetResult.ToString()].ToString() != "")
										{
											MainContext.ControlValues[formulaSetup.ControlIdToSetResult.ToString()] = "";
										}
									}
								}

								// Skips the clearing below, which is only for formulas with a
								// missing input.
								continue;
							}

							// A missing or empty input clears any previous result.
							if (MainContext.ControlValues[formulaSetup.ControlIdToSetResult.ToString()] != null)
							{
								if (MainContext.ControlValues[formulaSetup.ControlIdToSetResult.ToString()].ToString() != "")
								{
									MainContext.ControlValues[formulaSetup.ControlIdToSetResult.ToString()] = "";
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine("ControlValues_PropertyChanged Error - " + ex.Message + " " + ex.InnerException?.Message + "  : " + ex.StackTrace);
			}
		}

		/// <summary>
		/// Recursively collects the controls whose NestedVisibility rules watch a collected
		/// control, searching both top-level and inner controls. Controls already in the list are
		/// skipped, so cycles end; key is only logged.
		/// </summary>
		public void GetAffectedControls(List<TorretecControl> controls, List<TorretecControl> controlsAffected, Guid? key = null)
		{
			controls.AddRange(controlsAffected);
			foreach (var cont in controlsAffected)
			{
				Console.WriteLine($"GET AFFECTED CONTROLS RECURSIVE - Key : {key}, Control Id {cont.ControlId}");
				var inner =
					Controls.Union(Controls.Where(o => o.InnerControls != null).SelectMany(o => o.InnerControls))
						.Where(
							o =>
								o.ControlVisibilityDependents != null && o.ControlVisibilityDependents.Any(
									q =>
										q.BindingControlId == cont.BindingControlId &&
										q.DependantType == DependantType.NestedVisibility && !controls.Any(c =>
											c.BindingControlId == o.BindingControlId)))
						.ToList();

				this.GetAffectedControls(controls, inner, key);
			}
		}

		/// <summary>
		/// With the flag set, validation is run again for each visible control that has any message
		/// other than the required one. The method returns top-level controls whose message is
		/// non-empty and not the required-field text.
		/// </summary>
		public List<TorretecControl> GetValidationErrorFields(bool addValidationErrorMessages = false)
		{
			List<TorretecControl> ret = new List<TorretecControl>();

			if (addValidationErrorMessages)
			{
				foreach (var validation in MainContext.ControlValidationMessages.Where(o => o.Value != requiredMessage).ToList())
				{
					// The ControlVisibility indexer is read with the message key, so every message
					// key is expected to have a visibility entry.
					if (MainContext.ControlVisibility[validation.Key])
					{
						var control = Controls.FirstOrDefault(o => o.BindingControlId == validation.Key);
						if (control != null)
						{
							control.TriggerValidation();
						}
					}
				}
			}

			if (MainContext.ControlValidationMessages.Any(o => !string.IsNullOrEmpty(o.Value)))
			{
				var validationErrors = MainContext.ControlValidationMessages.Where(o => !string.IsNullOrEmpty(o.Value) && o.Value != requiredMessage).Select(o => o.Key).ToList();

				ret.AddRange(Controls.Where(o => validationErrors.Contains(o.BindingControlId)));
			}

			return ret;
		}

		/// <summary>
		/// Hidden required controls have their message cleared and are never reported. A visible
		/// one is missing when its value is null, empty text, the empty Guid's text, or an empty
		/// photo list; with the flag set, each missing one gets requiredMessage.
		/// </summary>
		public List<TorretecControl> GetMissingRequiredFields(bool addValidationErrorMessages = false)
		{
			List<TorretecControl> ret = new List<TorretecControl>();

			var requiredFields = Controls.Union(Controls.Where(o => o.InnerControls != null).SelectMany(o => o.InnerControls)).ToList().Where(o => o.IsRequired == true);
			foreach (var control in requiredFields)
			{
				if (MainContext.ControlVisibility[control.BindingControlId] == false)
				{
					MainContext.ControlValidationMessages[control.BindingControlId] = null;
				}
				else if (MainContext.ControlValues[control.BindingControlId] == null || MainContext.ControlValues[control.BindingControlId].ToString() == "" || MainContext.ControlValues[control.BindingControlId].ToString() == Guid.Empty.ToString())
				{
					ret.Add(control);
				}
				else
				{
					if (MainContext.ControlValues[control.BindingControlId] is
							   List<Tuple<PhotoPageModelItem, Position>> photos)
					{
						if (photos.Count == 0)
						{
							ret.Add(control);
						}
					}
				}
			}

			if (addValidationErrorMessages)
			{
				foreach (var control in ret)
				{
					MainContext.ControlValidationMessages[control.BindingControlId] = requiredMessage;
				}
			}

			return ret;
		}

		/// <summary>
		/// An image control holding a FileImageSource is stored as its file path; every other value
		/// goes through TryConvertToDefaultTypes for the property's type.
		/// </summary>
		private object ConvertToCorrectType(TorretecControl control, object value, PropertyInfo propertyToSet)
		{
			object val = value;
			if (control.ControlType == TorretecControlType.Image)
			{
				if (val != null)
				{
					switch (val)
					{
						case FileImageSource image:
							val = image.File;
							break;

						default:
							val = TryConvertToDefaultTypes(val, propertyToSet.PropertyType);
							break;
					}
				}
				else
				{
					val = TryConvertToDefaultTypes(val, propertyToSet.PropertyType);
				}
			}
			else
			{
				val = TryConvertToDefaultTypes(val, propertyToSet.PropertyType);
			}

			return val;
		}

		private object TryConvertToDefaultTypes(object value, Type t)
		{
			// For a Nullable target, null stays null and anything else converts to the underlying
			// type: "12" to int? gives 12, and a lookup's id text to Guid? gives that Guid.
			Type u = Nullable.GetUnderlyingType(t);
			if (u != null)
			{
				return value == null ? null : TryConvertToDefaultTypes(value, u);
			}
			else
			{
				// Convert.ChangeType throws when the value cannot become the target type.
				// SetProperty catches this and then writes null, which reflection turns into the
				// type's default for value types.
				return t == typeof(Guid) && value is string id ? Guid.Parse(id) : Convert.ChangeType(value, t);
			}
		}

		/// <summary>
		/// Values read from the bound object are returned exactly as the property holds them.
		/// </summary>
		private object ConvertToCorrectTypeInverse(TorretecControl control, object value, PropertyInfo propertyToSet)
		{
			return value;
		}

		/**
		   * This will calc the final value for visiblity
		   * False means if it fails on some line on OR and it fails all ANDS.
		   */
		public bool CalcVisibility(List<ControlVisibilityDependent> dependents)
		{
			// An AND over the rules: once one fails, the rest are not evaluated, and an empty list
			// gives true.
			bool isVisible = true;
			foreach (var dependent in dependents.Where(o => o.IsVisibilityCheck))
			{
				if (isVisible)
				{
					isVisible = this.IsDependentSatisfied(dependent, dependent.BindingControlId);
				}
			}

			return isVisible;
		}

		/// <summary>
		/// Returns one tuple per applicable rule: (key to set, DependentGroup, value as text,
		/// whether the rule holds). CalcVisibilityForGroups keeps a value only when every rule of
		/// its group holds. AfterSave rules apply on save, and rules with SetValue apply otherwise.
		/// </summary>
		public List<Tuple<string, int, string, bool>> CalcSetValue(List<ControlVisibilityDependent> dependents, string controlIdOfValToSet, bool afterSave = false, List<TorretecControl> controls = null)
		{
			int initialCount = 1;
			try
			{
				if (controls == null)
				{
					controls = new List<TorretecControl>();
				}

				var ret = new List<Tuple<string, int, string, bool>>();
				foreach (var dependent in dependents.Where(o => (o.DependantType == DependantType.AfterSave && afterSave) || (!afterSave && o.SetValue)))
				{
					if (dependent.Type == VisibilityDependentType.BasedOnPoints)
					{
						decimal? points = 0;

						// Sums the point scores of the listed top-level controls. A control whose
						// answer matches no PointCalc adds null, which makes the whole sum null,
						// so the threshold test below is false, or true for "LessThan".
						foreach (var depBasedOnPoint in dependent.BasedOnPoints.Ids)
						{
							var usedBy = Controls.FirstOrDefault(o => o.ControlId.ToString().ToLower() == depBasedOnPoint.ToLower());
							if (usedBy != null)
							{
								foreach (var pointCalc in usedBy.ControlVisibilityDependents.Where(q =>
									q.Type == VisibilityDependentType.PointsCalc))
								{

									points = points + CalculatePointsForDependent(pointCalc);

								}
							}
						}

						bool visible;
						// "LessThan" means below the threshold and any other type means at least
						// the threshold. For example, scores 2 and 3 against Points 4 give 5 >= 4,
						// which is true.
						if (dependent.BasedOnPoints.Type == "LessThan")
						{
							visible = !(points >= dependent.BasedOnPoints.Points);
						}
						else
						{
							visible = points >= dependent.BasedOnPoints.Points;
						}

						ret.Add(new Tuple<string, int, string, bool>(controlIdOfValToSet, dependent.DependentGroup, dependent.QuestionValue, visible));
					}
					else if (dependent.Type == VisibilityDependentType.CountPositive)
					{
						decimal? points = 0;
						// Counts the listed controls whose bool value matches Value, given as 1/0
						// or "true"/"false". For example, true, true and false with Value 1 and
						// Count 2 give 2 >= 2, which is true.
						foreach (var depBasedOnPoint in dependent.CountPositive.Ids)
						{
							var usedBy = Controls.FirstOrDefault(o => o.ControlId.ToString().ToLower() == depBasedOnPoint.ToLower());
							if (usedBy != null)
							{
								try
								{
									var onVal = MainContext.ControlValues[usedBy.BindingControlId];
									if (onVal is bool val)
									{
										switch (dependent.CountPositive.Value)
										{
											case int res:
												points = points + ((res == 1 && val == true) || (res == 0 && val == false) ? 1 : 0);
												break;

											case long l:
												points = points + ((l == 1 && val == true) || (l == 0 && val == false) ? 1 : 0);
												break;

											case string s:
												points = points + ((s.ToLower() == "true" && val == true) || (s.ToLower() == "false" && val == false) ? 1 : 0);
												break;
										}
									}
								}
								catch (Exception ex)
								{
								}
							}
						}

						bool visible;
						if (dependent.CountPositive.Type == "LessThan")
						{
							visible = !(points >= dependent.CountPositive.Count);
						}
						else
						{
							visible = points >= dependent.CountPositive.Count;
						}

						ret.Add(new Tuple<string, int, string, bool>(controlIdOfValToSet, dependent.DependentGroup, dependent.QuestionValue, visible));
					}
					else if (dependent.Type == VisibilityDependentType.PointsCalc)
					{
						//Do nothing
					}
					else if (dependent.Type == VisibilityDependentType.Sum)
					{
						// QuestionValue lists control ids separated by "|". Their values are
						// summed when they are double, int or numeric text, and anything else
						// counts as 0. The rule always holds, so "2" and 3.5 give the text "5.5".
						var values = dependent.QuestionValue.Split("|").Select(o => new Guid(o)).ToList();
						double points = 0;

						foreach (var control in values)
						{
							var usedBy = Controls.FirstOrDefault(o => o.ControlId == control);

							if (MainContext.ControlValues.ContainsKey(control.ToString().ToLower()))
							{
								switch (MainContext.ControlValues[control.ToString().ToLower()])
								{
									case double d:
										points += d;
										break;

									case int i:
										points += i;
										break;

									default:
										if (MainContext.ControlValues[control.ToString().ToLower()] is string c && double.TryParse(c, out double parsed))
										{
											points += parsed;
										}
										break;
								}
							}
						}

						ret.Add(new Tuple<string, int, string, bool>(controlIdOfValToSet, dependent.DependentGroup, points.ToString(), true));
					}
					else if (dependent.Type == VisibilityDependentType.IncrementFieldChange)
					{
						// Runs only once the context reports its controls as loaded. When the
						// declaring control has a value and is among the controls being
						// recalculated, it sets the field named by QuestionValue to that field's
						// integer plus one. For example, 4 gives "5", while a null, missing or
						// non-integer value gives "1".
						if (MainContext.IsControlsLoaded)
						{
							int setValOfCount = 1;
							string val = dependent.QuestionValue;

							if (MainContext.ControlValues.ContainsKey(dependent.ControlId.ToString()))
							{
								if (MainContext.ControlValues[dependent.ControlId.ToString()] != null &&
									controls.Any(cmx => cmx.ControlId == dependent.ControlId))
								{
									if (MainContext.ControlValues.ContainsKey(val))
									{
										var fieldSetOfval = MainContext.ControlValues[val];
										if (fieldSetOfval == null)
										{
											setValOfCount = 1;
										}
										else if (int.TryParse(fieldSetOfval.ToString(), out int f))
										{
											setValOfCount = f + 1;
										}
									}

									ret.Add(new Tuple<string, int, string, bool>(val, dependent.DependentGroup, setValOfCount.ToString(), true));
								}
							}

							Console.WriteLine($"Leaving IncrementFieldChange: SetValue = {setValOfCount}");
						}
					}
					else if (dependent.Type == VisibilityDependentType.CountPositiveOnChange)
					{
						Console.WriteLine("Entering Count Positive On Change");

						try
						{
							// Counts the listed items whose id has a value and whose control's
							// bool value matches the item's Value. Text matches either "1"/"0" or
							// "true"/"false", case-insensitively.
							decimal? number = 0;
							foreach (var depBasedOnPoint in dependent.CountPositivesOnChange?.Items)
							{
								var usedBy = this.Controls?.FirstOrDefault(o => o.ControlId.ToString().ToLower() == depBasedOnPoint.Id.ToLower());
								if (usedBy != null)
								{
									try
									{
										if (MainContext.ControlValues.ContainsKey(depBasedOnPoint.Id))
										{
											var dependentValue = MainContext.ControlValues[depBasedOnPoint.Id];
											if (MainContext.ControlValues.ContainsKey(usedBy.BindingControlId))
											{
												var onVal = MainContext.ControlValues[usedBy.BindingControlId];
												if (onVal is bool val)
												{
													switch (depBasedOnPoint.Value)
													{
														case int res:
															number = number + ((res == 1 && val == true) || (res == 0 && val == false) ? 1 : 0);
															break;
														case long l:
															number = number + ((l == 1 && val == true) || (l == 0 && val == false) ? 1 : 0);
															break;
														case string s:
															if (s == Convert.ToInt32(val).ToString() || s?.ToLower() == val.ToString().ToLower())
															{
																number = number + initialCount;
															}

															break;
													}
												}
											}
										}
									}
									catch (Exception e)
									{
										Console.WriteLine(e.Message + " - " + e.InnerException?.Message + " : " + e.StackTrace,
											"CountPositiveOnChange");
									}
								}
							}

							bool visible;
							if (dependent.CountPositivesOnChange.Type == "LessThan")
							{
								visible = !(number >= dependent.CountPositivesOnChange.Count);
							}
							else
							{
								visible = number >= dependent.CountPositivesOnChange.Count;
							}

							// The rule is always reported as holding, so when the threshold is not
							// met the empty string clears the target instead of leaving it
							// unchanged.
							var setVal = visible == true ? dependent.QuestionValue : "";
							ret.Add(new Tuple<string, int, string, bool>(controlIdOfValToSet, dependent.DependentGroup, setVal, true));
						}
						catch (Exception ex)
						{
							Console.WriteLine("ERROR Count Positive On Change");
							Console.WriteLine(JsonConvert.SerializeObject(dependent));
							throw ex;
						}
					}
					else
					{
						var questionValue = dependent.QuestionValue;
						// "CopyValue" copies the watched control's current value, as text, into
						// the target.
						if (questionValue == "CopyValue")
						{
							questionValue = this.GetDependantValue(dependent, dependent.BindingControlId)?.ToString();
						}

						ret.Add(new Tuple<string, int, string, bool>(controlIdOfValToSet, dependent.DependentGroup, questionValue, this.IsDependentSatisfied(dependent, dependent.BindingControlId)));
					}
				}

				return ret;
			}
			catch (Exception e)
			{
				throw e;
			}
		}

		/// <summary>
		/// Same rule as the end of ResetForm, but every group entry is written even when unchanged,
		/// and any exception, such as a missing visibility key, is swallowed.
		/// </summary>
		public void HideGroupsIfAllControlsHidden()
		{
			try
			{
				if (this.Controls != null)
				{
					foreach (var group in this.Controls.Where(o => o.GroupId.HasValue).GroupBy(o => o.GroupId).Select(o => new { Key = o.Key, Controls = o.ToList() }))
					{
						bool someAreVisible = false;
						foreach (var control in group.Controls)
						{
							if (this.MainContext.ControlVisibility[control.BindingControlId] == true)
							{
								someAreVisible = true;
							}
						}

						this.MainContext.ControlVisibility[group.Key.ToString()] = someAreVisible;
					}
				}
			}
			catch (Exception e)
			{
			}
		}

		private object GetDependantValue(ControlVisibilityDependent dependent, string controlValId)
		{
			// For the property-item types, the rule's Value names the dictionary key to read
			// instead of the watched control.
			if (dependent.Type == VisibilityDependentType.EqualsPropertyItem || dependent.Type == VisibilityDependentType.NotEqualsPropertyItem)
			{
				if (dependent.Value is string strVal)
				{
					controlValId = strVal;
				}
			}

			// A key with no value falls back to DependentGroupData, looked up by lower-case key,
			// and otherwise gives null.
			if (!this.MainContext.ControlValues.ContainsKey(controlValId))
			{
				if (dependent.DependentGroupData != null && dependent.DependentGroupData.ContainsKey(controlValId.ToLower()))
				{
					Console.WriteLine($"DependentGroupData {dependent.ControlId} found. controlValId: {controlValId} dep: {JsonConvert.SerializeObject(dependent)}");
					return dependent.DependentGroupData[controlValId.ToLower()];
				}
				else
				{
					Console.WriteLine($"Could not calculate visibility of {dependent.ControlId} as the value could not be found. controlValId: {controlValId} dep: {JsonConvert.SerializeObject(dependent)}");
					return null;
				}
			}
			else
			{
				// A NestedVisibility rule treats a hidden watched control as having no value, so
				// answers in hidden parts of the form do not count.
				if (dependent.DependantType == DependantType.NestedVisibility &&
					!MainContext.ControlVisibility[controlValId])
				{
					return null;
				}
			}

			return this.MainContext.ControlValues[controlValId];
		}

		/// <summary>
		/// Checks whether my dependent causes me to be visible / whether my dependent should set a value
		/// </summary>
		private bool IsDependentSatisfied(ControlVisibilityDependent dependent, string controlValId)
		{
			var controlValue = this.GetDependantValue(dependent, controlValId);
			try
			{
				Console.WriteLine("IsDependentSatisfied");
				Console.WriteLine(JsonConvert.SerializeObject(dependent));
				Console.WriteLine(controlValue);

				// Strings and Guids are compared as lower-case text, so matching ignores case.
				if (controlValue != null)
				{
					if (controlValue is string)
					{
						controlValue = (controlValue as string)?.ToLower();
					}

					if (controlValue is Guid guid)
					{
						controlValue = guid.ToString().ToLower();
					}
				}

				if (dependent.Value != null)
				{
					if (dependent.Value is string)
					{
						// Lowercases the rule object's own Value, so later reads of this rule also
						// see the lower-case text.
						dependent.Value = (dependent.Value as string)?.ToLower();
					}
				}

				switch (dependent.Type)
				{
					case VisibilityDependentType.Equals:
						return this.EqualsValue(dependent, controlValue);

					case VisibilityDependentType.EqualsPropertyItem:
					case VisibilityDependentType.CountPositiveOnChange:
						return this.EqualsValue(dependent, controlValue);

					case VisibilityDependentType.GreaterThan:
						if (controlValue == null)
						{
							return false;
						}

						// The control's value must parse as a number or the result is false. The
						// rule's Value is parsed with double.Parse, so non-numeric rule text
						// throws and is wrapped below. For example, "12" against "10" gives true.
						if (double.TryParse(controlValue.ToString(), out double result))
						{
							return result > double.Parse(dependent.Value.ToString());
						}
						else
						{
							return false;
						}

					case VisibilityDependentType.LessThan:
						if (controlValue == null)
						{
							return false;
						}

						if (double.TryParse(controlValue.ToString(), out double result2))
						{
							return result2 < double.Parse(dependent.Value.ToString());
						}
						else
						{
							return false;
						}

					case VisibilityDependentType.GreaterThanOrEquals:
						if (controlValue == null)
						{
							return false;
						}

						if (double.TryParse(controlValue.ToString(), out double result3))
						{
							return result3 >= double.Parse(dependent.Value.ToString());
						}
						else
						{
							return false;
						}

					case VisibilityDependentType.LessThanOrEquals:
						if (controlValue == null)
						{
							return false;
						}

						if (double.TryParse(controlValue.ToString(), out double result4))
						{
							return result4 <= double.Parse(dependent.Value.ToString());
						}
						else
						{
							return false;
						}

					case VisibilityDependentType.NotEquals:
						return !this.EqualsValue(dependent, controlValue);

					case VisibilityDependentType.NotEqualsPropertyItem:
						return !this.EqualsValue(dependent, controlValue);

					// Tests whether the rule's Value contains the control's value, not the other
					// way round. For example, a Value of "red,green" with the value "green" gives
					// true.
					case VisibilityDependentType.Contains:
						return controlValue != null && (dependent.Value?.ToString().ToLower().Contains(controlValue.ToString().ToLower()) ?? false);

					case VisibilityDependentType.NotContains:
						return !(controlValue != null && (dependent.Value?.ToString().ToLower().Contains(controlValue.ToString().ToLower()) ??
								 false));

					case VisibilityDependentType.IncrementFieldChange:
						return true;

					case VisibilityDependentType.HasAnyPermissions:
						return this.HasAnyPermission(dependent.QuestionValue, dependent.Value);

					// Rule types not handled here never hide a control.
					default:
						return true;
				}
			}
			catch (Exception e)
			{
				Console.WriteLine(string.Format(
					"Could not calculate visibility of {0} controlval: {1} dep: {2}",
					dependent.ControlId, controlValue, JsonConvert.SerializeObject(dependent)));
				// Rethrown with the control, value and rule attached; CalcVisibilityForGroups logs
				// it at the per-target level and continues.
				throw new Exception(string.Format(
					"Could not calculate visibility of {0} controlval: {1} dep: {2} ", dependent.ControlId,
					controlValue, JsonConvert.SerializeObject(dependent)), e);
			}
		}

		/// <summary>
		/// Null and empty text count as equal to each other. Otherwise object.Equals decides, so
		/// the types must match: lower-cased "yes" matches "Yes", but an int 1 does not match a
		/// long 1, and true does not match "true".
		/// </summary>
		private bool EqualsValue(ControlVisibilityDependent dependent, object controlValue)
		{
			if (dependent.Value == null || dependent.Value.ToString() == "")
			{
				if (controlValue == null || controlValue.ToString() == "")
				{
					return true;
				}
				else
				{
					return false;
				}
			}

			if (controlValue == null || controlValue.ToString() == "")
			{
				if (dependent.Value == null || dependent.Value.ToString() == "")
				{
					return true;
				}
				else
				{
					return false;
				}
			}

			return dependent.Value.Equals(controlValue);
		}

		/// <summary>
		/// Follows a dotted path such as "Host.Address.City" over public properties, returning null
		/// when any step on the way is null. A name that is not found is logged and then used,
		/// which ends in a NullReferenceException.
		/// </summary>
		public object GetProperty(TorretecControl control, object target)
		{
			string[] bits = control.PropertyName.Split('.');
			for (int i = 0; i < bits.Length - 1; i++)
			{
				PropertyInfo propertyToGet = target.GetType().GetProperty(bits[i]);
				if (propertyToGet == null)
				{
					Console.WriteLine("Could not find bindable property: " + control.PropertyName);
				}

				target = propertyToGet.GetValue(target, null);

				if (target == null)
				{
					Console.WriteLine("Target property is null:" + propertyToGet.Name + " " + control.PropertyName);
					return null;
				}
			}

			if (target == null)
			{
				Console.WriteLine("Target property is null: " + control.PropertyName);
				return null;
			}

			PropertyInfo property = target.GetType().GetProperty(bits.Last());
			if (property == null)
			{
				Console.WriteLine("Could not find bindable property: " + control.PropertyName);
			}

			return ConvertToCorrectTypeInverse(control, property.GetValue(target), property);
		}

		/// <summary>
		/// Follows the same path as GetProperty, but does not stop at a null step, so a null step
		/// ends in an exception. A value that cannot be converted is logged, and null is written in
		/// its place.
		/// </summary>
		public void SetProperty(TorretecControl control, object target, object value)
		{
			string[] bits = control.PropertyName.Split('.');
			for (int i = 0; i < bits.Length - 1; i++)
			{
				PropertyInfo propertyToGet = target.GetType().GetProperty(bits[i]);
				if (propertyToGet == null)
				{
					Console.WriteLine("Could not find bindable property: " + control.PropertyName);
				}

				target = propertyToGet.GetValue(target, null);
			}

			PropertyInfo property = target.GetType().GetProperty(bits.Last());
			if (property == null)
			{
				Console.WriteLine("Could not find bindable property: " + control.PropertyName);
			}

			object val = null;

			try
			{
				val = ConvertToCorrectType(control, value, property);
			}
			catch (Exception ex)
			{
				Console.WriteLine($"Could not convert {value} to {target} on {control.PropertyName}");
			}

			property.SetValue(target, val, null);
		}

		/// <summary>
		/// Optional method to populate a form, built with controls from a metadatasetup, with values from an observable collection of metadataitemvalues.
		/// </summary>
		/// <param name="metadataItemValues"></param>
		/// <param name="control"></param>
		/// <param name="controlValues"></param>
		public void GetValue(List<ITorretecMetadataItemValue> metadataItemValues, TorretecControl control,
			ObservableDictionary<string, object> controlValues)
		{
			// Uses the first row for single-valued types, so those types need at least one row. A
			// null result leaves the existing dictionary value untouched.
			var metadataItemValue = metadataItemValues.FirstOrDefault();
			object val = null;
			if (control.ControlType == TorretecControlType.MultipleInstance)
			{
				// One empty instance model per row, numbered by its Instance, or 0 when that is
				// missing.
				val = new ObservableCollection<MultiInstanceModel>(
						metadataItemValues.Select(o => new MultiInstanceModel()
						{
							InstanceNum = o.Instance.GetValueOrDefault(),
							Data = new Dictionary<string, object>()
						}).ToList());
				controlValues[control.BindingControlId] = val;
				return;
			}
			else
			{
				switch (control.ValueType)
				{
					case TorretecValueType.Int:
						val = metadataItemValue.IntegerValue;
						break;

					case TorretecValueType.Decimal:
						val = metadataItemValue.FloatValue;
						break;

					case TorretecValueType.Bool:
						val = metadataItemValue.BitValue;
						break;

					case TorretecValueType.DateTime:
						val = metadataItemValue.DateValue;
						break;

					case TorretecValueType.Guid:
						if (control.ControlType == TorretecControlType.AutoComplete)
						{
							// Autocomplete controls get a lookup built from the stored id and
							// text; other Guid controls hold the id as text, not as a Guid.
							val = new ControlLookup(metadataItemValue.GuidValue.ToString(), metadataItemValue.StringValue,
								false);
						}
						else if (metadataItemValue.GuidValue.HasValue)
						{
							val = metadataItemValue.GuidValue.ToString();
						}

						break;

					case TorretecValueType.FileCabinet:
						if (control.ControlType == TorretecControlType.ImageGallery)
						{
							// One photo per row, using the stored document data as the path and a
							// new id when the row has no file cabinet id.
							val = metadataItemValues.Select(o => new Tuple<PhotoPageModelItem, Position>(new PhotoPageModelItem
							{
								Path = o.FileCabinet?.FileCabinetDocument?.Data,
								Id = o.FileCabinetId ?? Guid.NewGuid(),
							}, null)).ToList();
						}
						else if (control.ControlType == TorretecControlType.Signature)
						{
						}

						break;

					default:
						val = metadataItemValue.StringValue;
						break;
				}
			}

			if (val != null)
			{
				controlValues[control.BindingControlId] = val;
			}
		}

		/// <summary>
		/// Optional method to convert the value type of the control into the correct type to go into the metadataitemvalue.
		/// </summary>
		/// <param name="metadataItemValues"></param>
		/// <param name="control"></param>
		/// <param name="value"></param>
		/// <param name="metadataItemValueGroupId"></param>
		public List<ITorretecFileCabinet> SetValue(List<ITorretecMetadataItemValue> metadataItemValues,
			TorretecControl control, object value, Guid? metadataItemValueGroupId)
		{
			// Writes the control's value into the first row, and text that does not parse stores
			// null. Bool accepts only "true" or "false", in any case, so "1" stores null.
			var metadataItemValue = metadataItemValues.FirstOrDefault();
			var filesToUpload = new List<ITorretecFileCabinet>();
			switch (control.ValueType)
			{
				case TorretecValueType.Int:
					if (value != null && int.TryParse(value.ToString(), out int num))
					{
						metadataItemValue.IntegerValue = num;
					}
					else
					{
						metadataItemValue.IntegerValue = null;
					}

					break;

				case TorretecValueType.Decimal:
					if (value != null && double.TryParse(value.ToString(), out double dec))
					{
						metadataItemValue.FloatValue = dec;
					}
					else
					{
						metadataItemValue.FloatValue = null;
					}

					break;

				case TorretecValueType.Bool:
					if (value != null && bool.TryParse(value.ToString(), out bool bo))
					{
						metadataItemValue.BitValue = bo;
					}
					else
					{
						metadataItemValue.BitValue = null;
					}

					break;

				case TorretecValueType.DateTime:
					if (value != null && DateTime.TryParse(value.ToString(), out DateTime dat))
					{
						metadataItemValue.DateValue = dat;
					}
					else
					{
						metadataItemValue.DateValue = null;
					}

					break;

				case TorretecValueType.Guid:
					if (control.ControlType == TorretecControlType.AutoComplete)
					{
						// The stored text is the lookup's ToString result, and the id must parse
						// as a Guid or both fields are cleared.
						if (value != null && value is ControlLookup && Guid.TryParse(((ControlLookup)value).Id, out Guid guidAuto))
						{
							metadataItemValue.GuidValue = guidAuto;
							metadataItemValue.StringValue = ((ControlLookup)value).ToString();
						}
						else
						{
							metadataItemValue.GuidValue = null;
							metadataItemValue.StringValue = null;
						}
					}
					else
					{
						if (value != null && Guid.TryParse(value.ToString(), out Guid guid))
						{
							metadataItemValue.GuidValue = guid;
						}
						else
						{
							metadataItemValue.GuidValue = null;
						}
					}

					break;

				case TorretecValueType.FileCabinet:
					if (control.ControlType == TorretecControlType.ImageGallery)
					{
						if (value != null)
						{
							if (value is List<Tuple<PhotoPageModelItem, Position>> photos)
							{
								// The first row is removed when it has no file cabinet id. Each
								// photo not yet linked to a row becomes a new file to upload and a
								// new row. For example, a placeholder row with photos p1 and p2
								// leaves two new rows and returns two uploads; with no photos the
								// placeholder stays.
								foreach (var photo in photos)
								{
									if (metadataItemValue.FileCabinetId == null)
									{
										metadataItemValues.Remove(metadataItemValue);
									}

									if (metadataItemValues.FirstOrDefault(o => o.FileCabinetId == null ? false : o.FileCabinetId == photo.Item1.Id) == null)
									{
										filesToUpload.Add(new TorretecFileCabinet()
										{
											Id = photo.Item1.Id,
											FileName = System.IO.Path.GetFileName(photo.Item1.Path),
											FileCabinetDocument = new TorretecFileCabinetDocument()
											{
												FilePath = photo.Item1.Path,
												Id = photo.Item1.Id
											}
										});

										metadataItemValues.Add(new TorretecMetadataItemValue()
										{
											Id = Guid.NewGuid(),
											MetadataTemplateItemId = control.ControlId,
											MetadataItemValueGroupId = metadataItemValueGroupId,
											FileCabinetId = photo.Item1.Id,
										});
									}
								}
							}
						}
					}
					else if (control.ControlType == TorretecControlType.Signature)
					{
					}
					break;

				default:
					metadataItemValue.StringValue = value != null ? value.ToString() : null;
					break;
			}

			return filesToUpload;
		}

		/// <summary>
		/// Static, so it is shared by every FormBuilder instance. Each entry counts how many
		/// CalcVisibilityForGroups calls for that changed key are currently running.
		/// </summary>
		public static ConcurrentDictionary<string, int> KeysCurrentlyOnStack = new ConcurrentDictionary<string, int>();

		/// <summary>
		/// questionValue is a JSON list of the required permissions and value is JSON of the user's
		/// permissions grouped by rights. The method is true when they share any permission: for
		/// example, required A and B with a user holding B gives true, while a null value or empty
		/// questionValue gives false.
		/// </summary>
		public bool HasAnyPermission(string questionValue, object value)
		{
			if (value == null)
			{
				return false;
			}

			if (string.IsNullOrEmpty(questionValue))
			{
				return false;
			}

			var permissionToCheck = JsonConvert.DeserializeObject<List<PermissionSerialized>>(questionValue);
			var allPermissionsOfUser = JsonConvert.DeserializeObject<List<PermissionsWithRights>>(value?.ToString());
			var allUserPermissions = allPermissionsOfUser.SelectMany(o => o.Permissions).Select(a => a.Permission).Distinct().ToList();
			{
				return permissionToCheck.Select(a => a.Permission).Distinct().ToList().Any(d => allUserPermissions.Any(k => k == d));
			}
		}
	}
}
