/*
 * Main window of a borderless WPF app, with its own title-bar buttons and a tray icon. At
 * construction it clears the found-machine settings and stores the machine's IPv4-looking gateway
 * and unicast addresses in settings. It also creates a tray icon whose double-click restores the
 * window. ConfigClass holds the app-wide BackgroundWorker slots and the tray icon; this file only
 * reads the workers. On closing, each busy worker is asked to cancel, the tray icon is removed,
 * and the Finished setting is cleared and saved.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace PelneNo
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window
	{
		/// <summary>
		/// Static holder so the workers and tray icon can be reached from anywhere without a window
		/// instance; nothing here assigns the worker properties, so they may be null when read.
		/// </summary>
		public static class ConfigClass
		{
			public static BackgroundWorker getSettings { get; set; }
			public static BackgroundWorker silentLogin { get; set; }
			public static BackgroundWorker AddMachine { get; set; }
			public static BackgroundWorker RemoveMachine { get; set; }
			public static BackgroundWorker ManualScan { get; set; }
			public static BackgroundWorker FinishManualScan { get; set; }
			public static BackgroundWorker ValidateMachines { get; set; }
			public static BackgroundWorker AutomaticScan { get; set; }
			public static BackgroundWorker ManipulateMachines { get; set; }
			public static BackgroundWorker Finish { get; set; }
			/// <summary>
			/// Created in the constructor and disposed in Window_Closing.
			/// </summary>
			public static System.Windows.Forms.NotifyIcon nIcon;
		}
		public MainWindow()
		{
			InitializeComponent();
			// Resets the found-machine results so each run starts with an empty list and a zero
			// count.
			PelneNo.Properties.Settings.Default.FoundMachines = "";
			PelneNo.Properties.Settings.Default.FoundMachinesCount = 0;
			PelneNo.Properties.Settings.Default.DefaultGateway = GetDefaultGateway();
			ConfigClass.nIcon = new System.Windows.Forms.NotifyIcon();
			ConfigClass.nIcon.Icon = System.Drawing.SystemIcons.Application;
			ConfigClass.nIcon.Visible = true;
			ConfigClass.nIcon.DoubleClick += nIcon_DoubleClick;
		}
		public static System.Collections.Specialized.StringCollection GetDefaultGateway()
		{
			var ips = new System.Collections.Specialized.StringCollection();
			try
			{
				foreach (var n in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
				{
					if (n.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Up)
					{
						foreach (var g in n.GetIPProperties().GatewayAddresses)
						{
							var r = new System.Text.RegularExpressions.Regex(@"\d{1,3}\.\d{1,3}\.\d{1,3}\.\d{1,3}");
							if (r.Match(g.Address.ToString()).Success)
							{
								ips.Add(g.Address.ToString());
							}
						}
						foreach (var ip in n.GetIPProperties().UnicastAddresses)
						{
							var r = new System.Text.RegularExpressions.Regex(@"\d{1,3}\.\d{1,3}\.\d{1,3}\.\d{1,3}");
							if (r.Match(ip.Address.ToString()).Success)
							{
								ips.Add(ip.Address.ToString());
							}
						}
					}
				}
			}
			catch { }
			return ips;
		}

		/// <summary>
		/// Restores the window if it is minimized, then brings it to the front.
		/// </summary>
		private void nIcon_DoubleClick(object sender, EventArgs e)
		{
			if (this.WindowState == WindowState.Minimized)
			{
				this.WindowState = WindowState.Normal;
			}
			this.Activate();
		}

		/// <summary>
		/// Only the left button starts DragMove, which lets the borderless window be moved by its
		/// canvas; DragMove needs the left button held down.
		/// </summary>
		private void Canvas_MouseDown(object sender, MouseButtonEventArgs e)
		{
			if (e.ChangedButton == MouseButton.Left)
			{
				DragMove();
			}
		}

		/// <summary>
		/// Close and minimize commands are always enabled.
		/// </summary>
		private void CommandBinding_CanExecute_bool(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}

		private void CommandBinding_Executed_Close(object sender, ExecutedRoutedEventArgs e)
		{
			SystemCommands.CloseWindow(this);
		}

		private void CommandBinding_Executed_Minimize(object sender, ExecutedRoutedEventArgs e)
		{
			SystemCommands.MinimizeWindow(this);
		}

		/// <summary>
		/// Hover swaps the button background to the active image; MouseLeave and Click set it back
		/// to the normal image.
		/// </summary>
		private void closeBtn_MouseEnter(object sender, MouseEventArgs e)
		{
			BitmapFrame bitmap = BitmapFrame.Create(Application.GetResourceStream(new Uri("Resources/CloseActive.png", UriKind.Relative)).Stream);
			ImageBrush brush = new ImageBrush();
			brush.ImageSource = bitmap;
			closeBtn.Background = brush;
		}

		private void closeBtn_MouseLeave(object sender, MouseEventArgs e)
		{
			BitmapFrame bitmap = BitmapFrame.Create(Application.GetResourceStream(new Uri("Resources/Close.png", UriKind.Relative)).Stream);
			ImageBrush brush = new ImageBrush();
			brush.ImageSource = bitmap;
			closeBtn.Background = brush;
		}

		private void closeBtn_Click(object sender, RoutedEventArgs e)
		{
			BitmapFrame bitmap = BitmapFrame.Create(Application.GetResourceStream(new Uri("Resources/Close.png", UriKind.Relative)).Stream);
			ImageBrush brush = new ImageBrush();
			brush.ImageSource = bitmap;
			closeBtn.Background = brush;
		}

		private void minimizeBtn_MouseEnter(object sender, MouseEventArgs e)
		{
			BitmapFrame bitmap = BitmapFrame.Create(Application.GetResourceStream(new Uri("Resources/MinimizeActive.png", UriKind.Relative)).Stream);
			ImageBrush brush = new ImageBrush();
			brush.ImageSource = bitmap;
			minimizeBtn.Background = brush;
		}

		private void minimizeBtn_MouseLeave(object sender, MouseEventArgs e)
		{
			BitmapFrame bitmap = BitmapFrame.Create(Application.GetResourceStream(new Uri("Resources/Minimize.png", UriKind.Relative)).Stream);
			ImageBrush brush = new ImageBrush();
			brush.ImageSource = bitmap;
			minimizeBtn.Background = brush;
		}

		private void minimizeBtn_Click(object sender, RoutedEventArgs e)
		{
			BitmapFrame bitmap = BitmapFrame.Create(Application.GetResourceStream(new Uri("Resources/Minimize.png", UriKind.Relative)).Stream);
			ImageBrush brush = new ImageBrush();
			brush.ImageSource = bitmap;
			minimizeBtn.Background = brush;
		}

		/// <summary>
		/// Stop all background workers prior to closing app
		/// </summary>
		/// <param name="sender">Provides a reference to the window</param>
		/// <param name="e">Event that has been raised by window</param>
		private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Each worker is checked in its own try so that an unassigned worker, or one that
			// rejects CancelAsync, does not stop the rest. BackgroundWorker throws when
			// cancellation is not supported. CancelAsync only sets a request flag, so work may
			// still be running as the window closes.
			try
			{
				if (ConfigClass.AutomaticScan.IsBusy)
				{
					ConfigClass.AutomaticScan.CancelAsync();
				}
			}
			catch { }
			try
			{
				if (ConfigClass.Finish.IsBusy)
				{
					ConfigClass.Finish.CancelAsync();
				}
			}
			catch { }
			try
			{
				if (ConfigClass.getSettings.IsBusy)
				{
					ConfigClass.getSettings.CancelAsync();
				}
			}
			catch { }
			try
			{
				if (ConfigClass.silentLogin.IsBusy)
				{
					ConfigClass.silentLogin.CancelAsync();
				}
			}
			catch { }
			try
			{
				if (ConfigClass.ManualScan.IsBusy)
				{
					ConfigClass.ManualScan.CancelAsync();
				}
			}
			catch { }
			try
			{
				if (ConfigClass.FinishManualScan.IsBusy)
				{
					ConfigClass.FinishManualScan.CancelAsync();
				}
			}
			catch { }
			try
			{
				if (ConfigClass.ValidateMachines.IsBusy)
				{
					ConfigClass.ValidateMachines.CancelAsync();
				}
			}
			catch { }
			try
			{
				if (ConfigClass.RemoveMachine.IsBusy)
				{
					ConfigClass.RemoveMachine.CancelAsync();
				}
			}
			catch { }
			try
			{
				if (ConfigClass.AddMachine.IsBusy)
				{
					ConfigClass.AddMachine.CancelAsync();
				}
			}
			catch { }
			try
			{
				if (ConfigClass.ManipulateMachines.IsBusy)
				{
					ConfigClass.ManipulateMachines.CancelAsync();
				}
			}
			catch { }
			try
			{
				// Hiding the icon before disposing it removes it from the notification area
				// instead of leaving a stale icon behind.
				ConfigClass.nIcon.Visible = false;
				ConfigClass.nIcon.Icon = null;
				ConfigClass.nIcon.Dispose();
			}
			catch { }
			// Clears the Finished flag and persists it, so the next launch starts with it false.
			PelneNo.Properties.Settings.Default.Finished = false;
			PelneNo.Properties.Settings.Default.Save();
		}
	}
}
