/*
 * Extension helpers for form-builder data. They give a questionnaire group's title as a string and
 * a questionnaire group instance number as friendly text. They also map a field type to one of the
 * FormBuilderItemProvider field-value numbers.
 */
using Torretec.Common.FormBuilder.Controls;
using Torretec.Common.FormBuilder.Models;
using Torretec.Common.Helpers;
using Torretec.Common.Global.Helpers;
using Newtonsoft.Json;
using SQLite;
using System;
using Xamarin.Forms;
using Repository.Interfaces;
using DorveLor.Providers.Interfaces;
using Telerik.XamarinForms.Input.Calendar;


using Guid = System.Guid;
using CYVOVAN.Core.Models.Mobile;
using DorveLor.Core.Providers;
using NLog;

namespace Repository
{
    public static partial class MobileControlsModels
    {
        public static string GetQuestionnaireGroupTitle(this QuestionnaireGroups t)
        { 
            return (string)t.Title;
        }

        /// <summary>
        /// The group this method extends is not read, so only qgi shapes the result.
        /// </summary>
        public static string GetQuestionnaireGroupInstance(this QuestionnaireGroups t,double? qgi)
        {   
            // A null instance is formatted as 0.
            return DecimalHelpers.ToFriendlyString(qgi??0);
        }

        /// <summary>
        /// Bool, Byte and Int share one value. Button, Enum, text-like, Guid, ICD10Codes and
        /// Signature types share another. Float and DateTime have their own values, and any type
        /// not listed gives 0.
        /// </summary>
        public static double ToDouble(this FieldType t)
        {
            switch (t)
            {
                case FieldType.Bool:
                case FieldType.Byte:
                case FieldType.Int:
                    return (double)FormBuilderItemProvider.IntFieldValue;
                case FieldType.Button:
                case FieldType.Enum:
                case FieldType.String:
                case FieldType.Password:
                case FieldType.Text:
                case FieldType.Guid:
                case FieldType.ICD10Codes:
                case FieldType.Signature:
                    return (double)FormBuilderItemProvider.GuidFieldValue;
                case FieldType.Float:
                    return (double)FormBuilderItemProvider.DoubleFieldValue;
                case FieldType.DateTime:
                    return (double)FormBuilderItemProvider.DateTimeFieldValue;
                default:
                    return 0;
            }
        }
    }
}
