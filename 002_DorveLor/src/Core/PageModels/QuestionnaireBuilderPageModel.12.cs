using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DorveLor.Providers.Interfaces;
using DorveLor.Core;
using DorveLor.Services.Interfaces;
using Newtonsoft.Json;
using Repository;
using Repository.Interfaces;
using DLToolkit.Forms.Controls;
using PCLStorage;
using Torretec.TelerikUI;
using Plugin.Media;
using FFImageLoading.Forms;
using Acr.UserDialogs;
using FreshMvvm;
using Torretec.Common;
using Torretec.CommonUI;
using Plugin.Media.Abstractions;
using Xamarin.Essentials;
using DorveLor.Core.Controls.CustomControls;
using DorveLor.Core.Models.Legacy;
using DorveLor.Core.PageModels;
using DorveLor.Data.Local;
using Telerik.XamarinForms.DataControls.DataForm;
using Torretec.Common.FormBuilder;
using Torretec.Common.FormBuilder.Extensions;
using Torretec.Common.FormBuilder.Interfaces;
using Torretec.Common.FormBuilder.Models;
using Torretec.CommonUI.Models;
using Torretec.CommonUI.Models.MediaAbstractions;
using Torretec.Interfaces;
using Torretec.Interfaces.Models;
using Torretec.Interfaces.Social;

using Telerik.XamarinForms.DataControls.DataForm.PropertyProviders;

namespace DorveLor.Core.PageModels
{
    public partial class QuestionnaireBuilderPageModel : FreshMvvm.FreshBasePageModel, ITorretecFormBuilderContext, IBuilderPageModel
    {
    }
}
