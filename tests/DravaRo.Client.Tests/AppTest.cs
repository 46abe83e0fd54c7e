using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using DravaRo.Client.UI.Localization;
using DravaRo.Host;
using Microsoft.AspNetCore.Builder;
using Plugin.Connectivity;
using Xunit;

namespace DravaRo.Client.Tests
{
	/// <summary>
	/// Each test: the server stand-in in-process on a free loopback port with its own fresh data, a fresh data
	/// folder (settings, database) on the host stand-in, the device online, and the app started as a phone starts it.
	/// </summary>
	public abstract class AppTest : IAsyncLifetime
	{
		protected WebApplication Server { get; private set; }

		public async Task InitializeAsync()
		{
			Server = await Backend.StartAsync(0);
			CrossConnectivity.Current.SetConnected(true);
			HostPlatform.GpsEnabled = true;
			HostPlatform.AppVersion = null;
			LocalResourcesManager.Instance.ClearResourcesFromMemory();
			HostPlatform.Init(Path.Combine(Path.GetTempPath(), "dravaro-tests", Guid.NewGuid().ToString("N")), Server.Urls.First());
			HostPlatform.StartApp();
			// Pages and view models of earlier tests' apps answer messages (such as a sync trigger) until collected.
			GC.Collect();
			GC.WaitForPendingFinalizers();
		}

		public async Task DisposeAsync() => await Server.DisposeAsync();

		/// <summary>A user's command on the screen (tap, type, pick, ...); returns the screen once the app is idle.</summary>
		protected static string Do(string command) => Screen.Command(command);

		/// <summary>Logs in through the login page as the server's first user (or the given one).</summary>
		protected static string LogIn(string id = "10001", string pin = "1234")
		{
			Do("type 2 " + id);
			Do("type 4 " + pin);
			return Do("tap Log in");
		}

		/// <summary>Turns offline support on in the side menu (the first sync fills the local tables), then the device goes offline.</summary>
		protected static void GoOffline()
		{
			var menu = Do("menu");
			Do("toggle " + Regex.Match(menu, @"(\d+)\. switch").Groups[1].Value);
			Do("back");
			Do("offline");
		}
	}
}
