/*
 * Holds the stored questionnaire group record and helpers for rendering it and its rules. SQLite
 * attributes map the properties to a table, with a primary key and an indexed category id, and
 * mark in-memory lists that are not stored. A static helper sets the icons on home items, first by
 * fixed titles and then from each item's SecondaryIcon. Nested models carry required-value rules
 * and dependent-calculation settings. DependentCalcTest turns its loosely typed Items list into
 * typed objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SQLite;
using Newtonsoft.Json;
using Xamarin.Forms;
using Torretec.Common.FormBuilder.Models;
using Repository.Models.ViewModels;

namespace CYVOVAN.Core.Models.Mobile
{
    public partial class QuestionnaireGroup : Torretec.Interfaces.IGuidPrimaryKey, Torretec.Interfaces.ISyncTable
    {
        /// <summary>
        /// Changes the items in the passed list in place and returns nothing. Each title check is
        /// an exact, case-sensitive match and changes only the first item with that title. Items
        /// whose titles are not listed keep their current icons.
        /// </summary>
        public static void SetCustomIcons(List<HomeItem> consultationTypes)
        {
            // Clearing FAIcon makes sure the named image in Icon is the only icon left set on the
            // item.
            if (consultationTypes.FirstOrDefault(o => o.Title == "Depression Self Screening") != null)
            {
                var consultationType = consultationTypes.FirstOrDefault(o => o.Title == "Depression Self Screening");

                consultationType.FAIcon = null;
                consultationType.Icon = "depression";
            }
            if (consultationTypes.FirstOrDefault(o => o.Title == "COVID-19 Self Screening") != null)
            {
                var consultationType = consultationTypes.FirstOrDefault(o => o.Title == "COVID-19 Self Screening");

                consultationType.FAIcon = null;
                consultationType.Icon = "covid19selfscreening";
            }
            if (consultationTypes.FirstOrDefault(o => o.Title == "COVID-19 Screening") != null)
            {
                var consultationType = consultationTypes.FirstOrDefault(o => o.Title == "COVID-19 Screening");

                consultationType.FAIcon = null;
                consultationType.Icon = "covid19selfscreening";
            }
            if (consultationTypes.FirstOrDefault(o => o.Title == "Anxiety Self Screening") != null)
            {
                var consultationType = consultationTypes.FirstOrDefault(o => o.Title == "Anxiety Self Screening");

                consultationType.FAIcon = null;
                consultationType.Icon = "anxiety";
            }
            if (consultationTypes.FirstOrDefault(o => o.Title == "Virtual Consultation") != null)
            {
                var consultationType = consultationTypes.FirstOrDefault(o => o.Title == "Virtual Consultation");

                consultationType.FAIcon = null;
                consultationType.Icon = "virtualconsultation";
            }
            if (consultationTypes.FirstOrDefault(o => o.Title == "COVID-19 Vaccination") != null)
            {
                var consultationType = consultationTypes.FirstOrDefault(o => o.Title == "COVID-19 Vaccination");

                consultationType.FAIcon = null;
                consultationType.Icon = "vaccination";
            }

            // This loop runs after the title checks, so a non-empty SecondaryIcon wins over any
            // icon set by title. A value with any character above code 255 goes to FAIcon, and a
            // plain-Latin value goes to Icon. For example, "depression" has only codes up to 255,
            // so it becomes Icon and FAIcon is cleared.
            foreach (var type in consultationTypes.Where(o => !string.IsNullOrEmpty(o.SecondaryIcon)))
            {
                if (type.SecondaryIcon.Any(c => c > 255))
                {
                    type.Icon = null;
                    type.FAIcon = type.SecondaryIcon;
                }
                else
                {
                    type.FAIcon = null;
                    type.Icon = type.SecondaryIcon;
                }
            }
        }

        /// <summary>
        /// Ignore keeps this list out of the SQLite table. It starts as an empty list, so callers
        /// can add to it without a null check.
        /// </summary>
        [Ignore]
        public List<CustomRequiresValueModel> CustomRequiresValues { get; set; } = new List<CustomRequiresValueModel>();

        /// <summary>
        /// Also kept out of the table and created empty. A duplicate key added through Add throws,
        /// while assigning by indexer replaces the existing entry.
        /// </summary>
        [Ignore]
        public IDictionary<string, CustomCheckBoxGroupRequiresValueModel> CustomCheckBoxGroupRequiresValue { get; set; } = new Dictionary<string, CustomCheckBoxGroupRequiresValueModel>();

        public QuestionnaireGroup() { }


        [PrimaryKey]
        public Guid Id { get ; set ; }
        public byte Status { get ; set ; }
        public DateTime Datestamp { get; set ; }
        public string ChangedBy { get ; set ; }
        /// <summary>
        /// The index covers the column that links groups to their category, which speeds lookups
        /// filtered by category id.
        /// </summary>
        [Indexed]
        public Guid QuestionnaireCategoryId { get; set; }
        public string Name { get; set; }
        public double Sequence { get; set; }
        public bool? Multiple { get; set; }
        public string ClassName { get; set; }
        public string NavIcon { get; set; }
        public string MobileNavIcon { get; set; }
        public string MobileGroupHeader { get; set; }

        /// <summary>
        /// Formatted (markup) title of the group.
        /// </summary>
        public string RichText { get; set; }
        public bool ServerCreated { get; set; }


        /// <summary>
        /// Pairs a control with the value it must hold and the message for it. RequiresValue is
        /// typed object, so comparisons depend on the runtime type stored.
        /// </summary>
        public class CustomRequiresValueModel
        {
            public Guid ControlId { get; set; }
            public object RequiresValue { get; set; }
            public string RequiresValueMessage { get; set; }

            public CustomRequiresValueModel() { }
        }

        public class CustomCheckBoxGroupRequiresValueModel
        {
            public List<Guid> ControlIds { get; set; }
            public Guid? LabeControlId { get; set; }
            public string RequiresValueMessage { get; set; }

            public CustomCheckBoxGroupRequiresValueModel() { }
        }

        public class DependentCalcTest
        {
            public List<object> Items { get; set; }
            public decimal? Points { get; set; }
            public object Value { get; set; }
            public decimal? Count { get; set; }


            /// <summary>
            /// Copies Points and keeps only the string entries of Items as ids. For example, Items
            /// ["a", 3, "b"] gives Ids ["a", "b"]. When Items is null it returns null rather than
            /// an empty result, unlike the two methods below.
            /// </summary>
            public BasedOnPoints GetBasedOnPoints()
            {
                var basedOnPoints = new BasedOnPoints()
                {
                    Points = Points,
                    Ids = new List<string>(),
                };

                if (Items == null) return null;

                foreach (var item in Items)
                {
                    if (item is string str)
                        basedOnPoints.Ids.Add(str);
                }

                return basedOnPoints;
            }

            /// <summary>
            /// Each string entry is parsed as JSON into a PointCalc, and non-string entries are
            /// skipped. Malformed JSON makes JsonConvert throw. The string "null" adds a null entry
            /// to the list.
            /// </summary>
            public List<PointCalc> GetPointCalc()
            {
                var pointCalcs = new List<PointCalc>();

                if (Items == null) return pointCalcs;

                foreach (var item in Items)
                {
                    if (item is string str)
                        pointCalcs.Add(JsonConvert.DeserializeObject<PointCalc>(str));
                }

                return pointCalcs;
            }

            /// <summary>
            /// Copies Value and Count, then collects the string entries of Items as ids. When Items
            /// is null it still returns the object, with an empty Ids list.
            /// </summary>
            public CountPositives GetCountPositives()
            {
                var countPositives = new CountPositives()
                {
                    Value = Value,
                    Count = Count,
                    Ids = new List<string>(),
                };

                if (Items == null) return countPositives;

                foreach (var item in Items)
                {
                    if (item is string str)
                        countPositives.Ids.Add(str);
                }

                return countPositives;
            }
        }

        /// <summary>
        /// This and the classes below hold already-typed Items lists along with the fields the
        /// matching DependentCalcTest method would fill.
        /// </summary>
        public class DependentCalcTestBasedOnPoints
        {
            public List<string> Items { get; set; }
            public decimal? Points { get; set; }

            public string Type { get; set; }
        }

        public class DependentCalcTestPointCalc
        {
            public List<PointCalc> Items { get; set; }
        }

        public class DependentCalcCountPositives
        {
            public List<string> Items { get; set; }
            public object Value { get; set; }
            public decimal? Count { get; set; }

            public string Type { get; set; }
        }

        public class DependentCalcCountPositivesOnChange
        {
            public List<CountPositiveItem> Items { get; set; }
            public decimal? Count { get; set; }

            public string Type { get; set; }
        }
    }
}
