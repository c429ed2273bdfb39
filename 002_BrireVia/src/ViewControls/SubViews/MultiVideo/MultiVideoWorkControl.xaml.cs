/*
 * Shows one multi-video work record: the constructor stores the given DTO and sets it as
 * DataContext for the view's bindings.
 */
using System.Windows.Controls;
using SOLVALIN.MultiVideo;
using TelvoNex;

namespace BrireVia.ViewControls.SubViews.MultiVideo
{
	public partial class MultiVideoWorkControl
	{
		private MultiVideoWorkListDto _data;
		
		#region Konstruktor5ius
		public MultiVideoWorkControl(MultiVideoWorkListDto data)
		{
			InitializeComponent();

			_data = data;
			DataContext = _data;
		}
		#endregion Konstruktorius
    }
}
