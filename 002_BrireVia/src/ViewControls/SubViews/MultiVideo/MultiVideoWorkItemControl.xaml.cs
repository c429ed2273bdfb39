/*
 * Edits one multi-video work item, which has a start image, an end image and a video. Each can be
 * picked from disk or cleared, and the video has play, pause and stop buttons. A picked file is
 * first copied into the data folder given to the constructor, and the control then shows the copy
 * instead of the original.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Microsoft.Win32;
using SOLVALIN.MultiVideo;
using TelvoNex;
using TelvoNex.Helpers.Base;
namespace BrireVia.ViewControls.SubViews.MultiVideo
{
	public partial class MultiVideoWorkItemControl
	{
		/// <summary>
		/// Folder that receives a copy of every picture and video the user picks; both dialog
		/// methods build their target paths from it.
		/// </summary>
		private readonly string _dataPath; 
		private MultiVideoWorkItemListDto _data;
		
		#region Konstruktorius
		public MultiVideoWorkItemControl(string dataPath, MultiVideoWorkItemListDto data)
		{
			InitializeComponent();

			_dataPath = dataPath;
			_data = data;
			DataContext = _data;
		}
		#endregion Konstruktorius

		#region Buttonai
		private void RemoveStartBtn_Click(object sender, RoutedEventArgs e)
		{
			StartImage.Source = null;
		}

		private void SelectStartBtn_Click(object sender, RoutedEventArgs e)
		{
			PictureSelectDialog(StartImage);
		}

		private void RemoveEndBtn_Click(object sender, RoutedEventArgs e)
		{
			EndImage.Source = null;
		}

		private void SelectEndBtn_Click(object sender, RoutedEventArgs e)
		{
			PictureSelectDialog(EndImage);
		}

		private void Video_OnLoaded(object sender, RoutedEventArgs e)
		{
			// Play followed at once by Pause opens the media without leaving it running.
			Video.Play();
			Video.Pause();
		}

		private void RemoveVideoBtn_Click(object sender, RoutedEventArgs e)
		{
			Video.Source = null;
		}

		private void SelectVideoBtn_Click(object sender, RoutedEventArgs e)
		{
			VideoSelectDialog(Video);
		}

		private void StartVideoBtn_Click(object sender, RoutedEventArgs e)
		{
			Video.Play();
		}

		private void PauseVideoBtn_Click(object sender, RoutedEventArgs e)
		{
			Video.Pause();
		}

		private void StopVideoBtn_Click(object sender, RoutedEventArgs e)
		{
			Video.Stop();
			Video.Play();
		}

		#endregion
		#region Methods
		/// <summary>
		/// Lets the user pick a picture and shows a copy of it in the given Image; cancelling the
		/// dialog changes nothing.
		/// </summary>
		private void PictureSelectDialog(Image image)
		{
			var openFileDialog = new OpenFileDialog
				{
					Filter = "Paveikslėliai (*.bmp, *.jpg, *.jpeg, *.png)|*.bmp;*.jpg;*.jpeg;*.png"
				};
			var res = openFileDialog.ShowDialog();
			if (res == true)
			{
				try
				{
					var fi = openFileDialog.SafeFileName;
					var ext = Path.GetExtension(fi);
					// The copy gets a new GUID name that keeps only the extension, so picking
					// photo.png twice gives two different files under _dataPath.
					var file = _dataPath + "//" + Guid.NewGuid() + ext;
					File.Copy(openFileDialog.FileName, file);
		
					image.Source = new BitmapImage(new Uri(file));
				}
				catch (Exception e)
				{
					// A failed copy or load leaves the image as it was; the user sees a message
					// and the exception is logged.
					MessageBox.Show("Klaida paruošiant paveikslėlį.", "Klaida", MessageBoxButton.OK, MessageBoxImage.Hand);
					Log.WriteLog(LogLevel.Error, "MultiVideoWorkItemControl.PictureSelectDialog()", "Klaida kopijuojant paveiksleli.", e);
				}
			}
		}

		private void VideoSelectDialog(MediaElement media)
		{
			var openFileDialog = new OpenFileDialog
				{
					Filter = "Video failai (*.mp4, *.avi, *.wmv, *.mov)|*.mp4;*.avi;*.wmv;*.mov"
				};
			var res = openFileDialog.ShowDialog();
			if (res == true)
			{
				try
				{
					var fi = openFileDialog.SafeFileName;
					var ext = Path.GetExtension(fi);
					var file = _dataPath + "//" + Guid.NewGuid() + ext;
					File.Copy(openFileDialog.FileName, file);

					media.Source = new Uri(file);
					// Play then Pause, as on load, opens the new file without starting playback.
					media.Play();
					media.Pause();
				}
				catch (Exception e)
				{
					MessageBox.Show("Klaida paruošiant video.", "Klaida", MessageBoxButton.OK, MessageBoxImage.Hand);
					Log.WriteLog(LogLevel.Error, "MultiVideoWorkItemControl.VideoSelectDialog()", "Klaida kopijuojant video.", e);
				}
			}
		}
		#endregion
	}
}
