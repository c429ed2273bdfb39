using DlhSoft.ProjectData.GanttChart.LightWPF.Controls;
using BrireVia.Dialog;
using BrireVia.NSController.Compose;
using BrireVia.NSApiHelpers.Api.Compose;
using BrireVia.NSController.Enums;
using BrireVia.NSController.Helper;
using BrireVia.NSController.Mssql.Enums;
using BrireVia.NSController.Publisher.Events;
using BrireVia.UserControls;
using BrireVia.UserControls.Compose.Desgin;
using BrireVia.UserControls.Menu;
using BrireVia.UserControls.Menu.Menus;
using BrireVia.UserControls.Sidebar.Menus;
using BrireVia.UserControls.Tab;
using BrireVia.UserControls.Top.Menus;
using NSDCommonUI.ProgressOverlayWindow;
using NsUserControls.Info;
using NSDBind.Enums.TypeEnums;
using NSDBind.NSGraph.Interfaces;
using NSDBind.NSGraph.ObjectModel.Model.PropertyNS;
using SOLVALIN.Common.Vector;
using SOLVALIN.Enums;
using SOLVALIN.Vector.DataClass;
using TelvoNex;
using TelvoNex.Animation.Progressbar;
using TelvoNex.Entities.DataProvider;
using TelvoNex.Entities.Providers;
using TelvoNex.Enums;
using TelvoNex.Helpers;
using TelvoNex.Helpers.Api.Pull;
using TelvoNex.Helpers.Database.Reader;
using TelvoNex.Helpers.Extensions;
using TelvoNex.Helpers.Listerners;
using TelvoNex.Helpers.Picker;
using TelvoNex.MessageBoxs;
using TelvoNex.ProviderHelpers;
using TelvoNex.ViewModels;
using RenraRo;
using NSVCBind.Binding.VectorData;
using NSVCBind.Binding.VectorStyle;
using NSVCBind.DAL.HelperClasses;
using NSVCBind.Enums;
using NSVCBind.NSGraph.ObjectModel.Model;
using NSVCDAL.VectorData.Context;
using NSVCDAL.VectorData.Methods;
using NsVectorBlockView;
using syncfusion_project.ApiHelpers;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using TelvoNex.PreviewGenerator;
using NSLNews.BaseEntity.Providers;
using NSVCDAL.VectorData.Events.QueryMenus;
using NSLNews.UserControls;
using TelvoNex.Helpers.Api.EasySync;
using NsCalendar.Helpers;

namespace BrireVia.ViewControls {
	/// <summary>
    /// WorkViewControl.xaml etkileşim mantığı
	/// </summary>
	public partial class WorkViewControl : TelvoNex.Helpers.Base.NsUserControlBase, TelvoNex.Helpers.Base.IViewControl {

	}
}
