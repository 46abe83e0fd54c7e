// Stand-in for the phone itself: the platform classes the shared code fetches with DependencyService
// (database file, app version, GPS switch, culture), the device's data folder and position for the package
// stand-ins, the app's start, and the console start with its options.
using System;
using System.Globalization;
using System.IO;
using DravaRo.Client;
using DravaRo.Client.Geolocation;
using DravaRo.Client.Helpers;
using DravaRo.Client.Persistance;
using DravaRo.Client.UI.Localization;
using DravaRo.Client.Versioning;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Plugin.Settings;
using Xamarin.Forms;

namespace DravaRo.Host
{
	public static partial class HostPlatform
	{
		static string dataFolder;

		/// <summary>The device's GPS switch (on unless a test turns it off).</summary>
		public static bool GpsEnabled { get; set; } = true;

		/// <summary>The installed app's version: the app assembly's, unless the start option or a test gives another.</summary>
		public static string AppVersion { get; set; }

		/// <summary>
		/// Readies the phone: Xamarin.Forms on this platform, the app's data folder (settings, secure storage,
		/// database), the device position, the platform classes, and the server the app talks to (when given).
		/// </summary>
		public static void Init(string folder, string apiUrl, double latitude = 41.8781, double longitude = -87.6298)
		{
			StartForms();
			Directory.CreateDirectory(folder);
			dataFolder = folder;
			CrossSettings.DataFolder = folder;
			CrossGeolocator.Current.Position = new Position { Latitude = latitude, Longitude = longitude };
			DependencyService.Register<ISQLiteDb, Database>();
			DependencyService.Register<IAppVersionProvider, VersionProvider>();
			DependencyService.Register<IGps, Gps>();
			DependencyService.Register<ILocalize, Localize>();
			if (apiUrl != null)
				Settings.Current.ApiEndpoint = Settings.Current.ProdApiEndpoint = Settings.Current.TestApiEndpoint = apiUrl;
		}

		/// <summary>Starts the app as a phone head does: new App(), then start.</summary>
		public static void StartApp() => StartApplication(() => new App());

		sealed class Database : ISQLiteDb
		{
			public string GetDbPath() => Path.Combine(dataFolder, "DravaRo.db3");
		}

		sealed class VersionProvider : IAppVersionProvider
		{
			public string AppVersion => HostPlatform.AppVersion ?? typeof(Settings).Assembly.GetName().Version.ToString(3);
		}

		sealed class Gps : IGps
		{
			public bool IsGpsEnabled => GpsEnabled;
		}

		/// <summary>The machine's language, as a phone gives its own; English where the machine has none.</summary>
		sealed class Localize : ILocalize
		{
			public CultureInfo GetCurrentCultureInfo() =>
				CultureInfo.CurrentUICulture.Name == "" ? new CultureInfo("en") : CultureInfo.CurrentUICulture;
		}
	}

	static class Program
	{
		const string Usage = "usage: Host [--data FOLDER] [--api URL] [--location LAT,LNG] [--app-version VERSION]";

		static int Main(string[] args)
		{
			var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DravaRo.Client");
			string api = null;
			double[] location = null;
			for (int i = 0; i < args.Length; i += 2)
			{
				var value = i + 1 < args.Length ? args[i + 1] : null;
				if (args[i] == "--data" && value != null)
					folder = value;
				else if (args[i] == "--api" && value != null)
					api = value;
				else if (args[i] == "--location" && value != null)
					location = Array.ConvertAll(value.Split(','), s => double.Parse(s, CultureInfo.InvariantCulture));
				else if (args[i] == "--app-version" && value != null)
					HostPlatform.AppVersion = value;
				else
				{
					Console.Error.WriteLine(Usage);
					return 2;
				}
			}
			if (location == null)
				HostPlatform.Init(folder, api);
			else
				HostPlatform.Init(folder, api, location[0], location[1]);
			HostPlatform.StartApp();
			Screen.RunConsole();
			return 0;
		}
	}
}
