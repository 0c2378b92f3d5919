using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DorveLor.Providers.Interfaces;
using DorveLor.Core;
using Newtonsoft.Json;
using Repository;
using Repository.Interfaces;
using DLToolkit.Forms.Controls;
using PCLStorage;
using Plugin.Media;
using FFImageLoading.Forms;
using Acr.UserDialogs;
using FreshMvvm;
using Torretec.Common;
using Plugin.Media.Abstractions;
using Xamarin.Essentials;
using DorveLor.Core.PageModels;
using Telerik.XamarinForms.DataControls.DataForm;
using Torretec.Common.FormBuilder;
using Torretec.Common.FormBuilder.Interfaces;
using Torretec.Common.FormBuilder.Models;

using Telerik.XamarinForms.DataControls.DataForm.PropertyProviders;

namespace DorveLor.Core.PageModels
{
    public partial class QuestionnaireBuilderPageModel : FreshMvvm.FreshBasePageModel, ITorretecFormBuilderContext, IBuilderPageModel
    {
    }
}
