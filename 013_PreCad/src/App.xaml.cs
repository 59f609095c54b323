using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows;
using PreCad.Document;
using PreCad.Setting;
using PreCad.Utility;

namespace PreCad
{
	public partial class App : Application
	{
		public static string GetAppFolder()
		{
			return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
		}
		public static string LocalizedFolder { get; private set; }
		public App() : base()
		{
			// Settings path and provider are set before anything reads
			// Properties.Settings.Default, so saved values load from the portable file.
			PortableSettingsProvider.SettingsFileName = "settings.config";
			PortableSettingsProviderBase.SettingsDirectory = SystemUtility.GetSettingRootFolder();
			PortableSettingsProvider.ApplyProvider(PreCad.Properties.Settings.Default);

			// The lists that the window binds raise their changes on its thread, made here before the
			// document, since the file jobs change them from a worker task.
			var dispatcher = Dispatcher;
			PageManager.NewPageList = () => new DispatchObservableCollection<CadPage> { EventDispatcher = dispatcher };
			PageManager.NewSheetList = () => new DispatchObservableCollection<Sheet> { EventDispatcher = dispatcher };
			PageManager.NewLayerList = () => new DispatchObservableCollection<CadLayer> { EventDispatcher = dispatcher };

			var folder = App.GetAppFolder();
			LocalizedFolder = folder;
			var culture = Thread.CurrentThread.CurrentCulture;
			// Walks from the specific culture up its parents, for example "ja-JP" then "ja", until
			// a matching subfolder exists. If none exists, the app folder stays in use.
			while (culture != CultureInfo.InvariantCulture)
			{
				var p = Path.Combine(folder, culture.Name);
				if (Directory.Exists(p))
				{
					LocalizedFolder = p;
					break;
				}
				culture = culture.Parent;
			}
			// Switched to invariant only after the search, so number formatting no longer depends
			// on the user's locale.
			CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
		}
	} // class App
} // namespace
