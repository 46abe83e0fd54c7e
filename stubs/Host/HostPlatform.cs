// Stand-in for the phone's platform part of Xamarin.Forms (what an Android head and its renderers give the
// shared code): platform services, one main-thread loop, the application's modal stack, page lifecycle
// (IsPlatformEnabled, Appearing/Disappearing), the alerts and action sheets pages raise, and a wait until
// the app is idle. The tests start Xamarin.Forms through it as well.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.Tracing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace DravaRo.Host
{
	/// <summary>An open alert or action sheet, answered with one of its buttons.</summary>
	public sealed class Dialog
	{
		public string Title, Message;
		public List<string> Buttons = new List<string>();
		internal Action<string> Answer;
		internal string CancelButton;
	}

	public static partial class HostPlatform
	{
		static MainLoop loop;
		static Modals modals;
		static List<Page> shown = new List<Page>();
		static readonly List<DateTime> timers = new List<DateTime>();
		static readonly object subscriber = new object();
		static readonly ConditionalWeakTable<ScrollView, object> scrolls = new ConditionalWeakTable<ScrollView, object>();

		/// <summary>Open alerts and action sheets, the last one on top.</summary>
		public static readonly List<Dialog> Dialogs = new List<Dialog>();

		/// <summary>The last address given to Device.OpenUri.</summary>
		public static Uri OpenedUri { get; private set; }

		/// <summary>Starts Xamarin.Forms on this platform: services, main loop, alerts. Runs once.</summary>
		public static void StartForms()
		{
			if (loop != null)
				return;
			loop = new MainLoop();
			HttpWatch.Start();
			Device.PlatformServices = new PlatformServices();
			Device.Info = new ScreenInfo();
			Device.SetIdiom(TargetIdiom.Phone);
			DependencyService.Register<ISystemResourcesProvider, SystemResources>();
			MessagingCenter.Subscribe<Page, AlertArguments>(subscriber, Page.AlertSignalName, (page, a) =>
			{
				var d = new Dialog { Title = a.Title, Message = a.Message, CancelButton = a.Cancel };
				d.Buttons.AddRange(new[] { a.Accept, a.Cancel }.Where(b => b != null));
				d.Answer = b => a.SetResult(b != null && b == a.Accept);
				Dialogs.Add(d);
			});
			MessagingCenter.Subscribe<Page, ActionSheetArguments>(subscriber, Page.ActionSheetSignalName, (page, a) =>
			{
				var d = new Dialog { Title = a.Title, CancelButton = a.Cancel };
				d.Buttons.AddRange(new[] { a.Destruction }.Concat(a.Buttons ?? Enumerable.Empty<string>()).Concat(new[] { a.Cancel }).Where(b => b != null));
				d.Answer = a.SetResult;
				Dialogs.Add(d);
			});
		}

		/// <summary>
		/// Makes the application current as a phone head does: its modal stack on this platform, then start. An
		/// application already running ends first, as when its process is closed: its pages leave the screen and
		/// it goes to sleep, its dialogs dismissed.
		/// </summary>
		public static void StartApplication(Func<Application> create)
		{
			Run(() =>
			{
				foreach (var page in Enumerable.Reverse(shown))
					page.SendDisappearing();
				Application.Current?.SendSleep();
				while (Dialogs.Count > 0)
					Answer(null);
				var app = create();
				Application.Current = app;
				app.NavigationProxy.Inner = modals = new Modals();
				shown = new List<Page>();
				app.SendStart();
			});
		}

		/// <summary>Answers the top dialog with one of its buttons (null: dismissed, as the back key does).</summary>
		public static void Answer(string button) => Run(() =>
		{
			var d = Dialogs[Dialogs.Count - 1];
			Dialogs.RemoveAt(Dialogs.Count - 1);
			d.Answer(button ?? d.CancelButton);
		});

		/// <summary>The page the user sees: top modal, else the main page; in it the detail (or the side menu when
		/// shown) and the navigation top.</summary>
		public static Page TopPage
		{
			get
			{
				var page = modals?.Pages.LastOrDefault() ?? Application.Current?.MainPage;
				while (true)
				{
					if (page is FlyoutPage f)
						page = f.IsPresented ? f.Flyout : f.Detail;
					else if (page is IPageContainer<Page> c && c.CurrentPage != null)
						page = c.CurrentPage;
					else
						return page;
				}
			}
		}

		/// <summary>Runs the action on the main loop, waits until the app is idle, and rethrows what it threw.
		/// (On the main loop itself it just runs.)</summary>
		public static void Run(Action action)
		{
			if (loop.IsCurrent)
			{
				action();
				return;
			}
			ExceptionDispatchInfo error = null;
			int poolBaseline = PoolBusy();
			loop.Post(_ =>
			{
				try { action(); }
				catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); }
			}, null);
			WaitIdle(poolBaseline);
			error?.Throw();
		}

		public static T Run<T>(Func<T> func)
		{
			T result = default;
			Run(() => { result = func(); });
			return result;
		}

		/// <summary>
		/// Waits until the app is idle: the main loop empty, no timer due within half a second and no HTTP request in
		/// flight, and also no more thread-pool work than when the wait began (database calls) and no async void
		/// method of the app still running (unless it waits on an open dialog) - all of it for 100 ms in a row.
		/// Work of the second kind that goes on for 10 s with the first kind quiet counts as waiting, not working
		/// (a loaded machine's database calls can take seconds).
		/// </summary>
		public static void WaitIdle() => WaitIdle(PoolBusy());

		static void WaitIdle(int poolBaseline)
		{
			DateTime quietSince = DateTime.UtcNow, idleSince = quietSince;
			while (true)
			{
				Thread.Sleep(10);
				var now = DateTime.UtcNow;
				bool timerDue;
				lock (timers)
					timerDue = timers.Any(t => t < now.AddMilliseconds(500));
				bool working = PoolBusy() > poolBaseline || ThreadPool.PendingWorkItemCount > 0 || (loop.Operations > 0 && Dialogs.Count == 0);
				if (loop.Pending > 0 || timerDue || HttpWatch.Active > 0)
					quietSince = idleSince = now;
				else if (working && now - quietSince < TimeSpan.FromSeconds(10))
					idleSince = now;
				if (now - idleSince >= TimeSpan.FromMilliseconds(100))
					return;
			}
		}

		static int PoolBusy()
		{
			ThreadPool.GetAvailableThreads(out int free, out _);
			ThreadPool.GetMaxThreads(out int max, out _);
			return max - free;
		}

		/// <summary>
		/// What the renderers do after each step of the main loop: every page of the main page and of the modals
		/// is platform-enabled (it has a renderer), and the pages of the top layer are shown: Appearing for those
		/// that came on screen, Disappearing for those that left it.
		/// </summary>
		static void SyncPages()
		{
			var app = Application.Current;
			if (app?.MainPage == null || modals == null)
				return;
			var all = new List<Page>();
			foreach (var root in new[] { app.MainPage }.Concat(modals.Pages))
				Collect(root, all, true);
			foreach (var page in all.Where(p => !p.IsPlatformEnabled))
			{
				page.IsPlatformEnabled = true;
				Attach(page);
				page.DescendantAdded += (s, e) => Attach(e.Element);
			}
			var now = new List<Page>();
			Collect(modals.Pages.LastOrDefault() ?? app.MainPage, now, false);
			foreach (var page in shown.Where(p => !now.Contains(p)).Reverse().ToList())
				page.SendDisappearing();
			var before = shown;
			shown = now;
			foreach (var page in now.Where(p => !before.Contains(p)))
				page.SendAppearing();
		}

		static void Collect(Page page, List<Page> into, bool wholeStacks)
		{
			if (page == null)
				return;
			into.Add(page);
			if (page is FlyoutPage f)
			{
				Collect(f.Flyout, into, wholeStacks);
				Collect(f.Detail, into, wholeStacks);
			}
			else if (wholeStacks && page is NavigationPage n)
				foreach (var p in n.Pages)
					Collect(p, into, wholeStacks);
			else if (page is IPageContainer<Page> c)
				Collect(c.CurrentPage, into, wholeStacks);
		}

		/// <summary>A scroll view's renderer scrolls when asked and reports it done.</summary>
		static void Attach(Element element)
		{
			if (element is ScrollView scroll && scrolls.TryAdd(scroll, null))
				scroll.ScrollToRequested += (s, e) => ((IScrollViewController)scroll).SendScrollFinished();
			foreach (var child in ((IElementController)element).LogicalChildren)
				Attach(child);
		}

		/// <summary>The main thread: one queue of work, run in order on one thread.</summary>
		sealed class MainLoop : SynchronizationContext
		{
			readonly BlockingCollection<(SendOrPostCallback, object)> queue = new BlockingCollection<(SendOrPostCallback, object)>();
			readonly Thread thread;
			int pending, operations;

			public int Pending => Volatile.Read(ref pending);
			public int Operations => Volatile.Read(ref operations);
			public bool IsCurrent => Thread.CurrentThread == thread;

			public MainLoop()
			{
				thread = new Thread(() =>
				{
					SetSynchronizationContext(this);
					foreach (var (callback, state) in queue.GetConsumingEnumerable())
					{
						try
						{
							callback(state);
							SyncPages();
						}
						catch (Exception e)
						{
							Console.Error.WriteLine("Unhandled on the main thread: " + e);
						}
						Interlocked.Decrement(ref pending);
					}
				}) { IsBackground = true, Name = "main" };
				thread.Start();
			}

			public override void Post(SendOrPostCallback d, object state)
			{
				Interlocked.Increment(ref pending);
				queue.Add((d, state));
			}

			public override void Send(SendOrPostCallback d, object state)
			{
				if (IsCurrent)
				{
					d(state);
					return;
				}
				using (var done = new ManualResetEventSlim())
				{
					ExceptionDispatchInfo error = null;
					Post(_ =>
					{
						try { d(state); }
						catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); }
						finally { done.Set(); }
					}, null);
					done.Wait();
					error?.Throw();
				}
			}

			// Called by async void methods (event handlers, commands, OnAppearing) when they start and end.
			public override void OperationStarted() => Interlocked.Increment(ref operations);
			public override void OperationCompleted() => Interlocked.Decrement(ref operations);
			public override SynchronizationContext CreateCopy() => this;
		}

		/// <summary>The modal stack a phone's platform keeps for the application.</summary>
		sealed class Modals : INavigation
		{
			public readonly List<Page> Pages = new List<Page>();

			public IReadOnlyList<Page> ModalStack => Pages.ToList();
			public IReadOnlyList<Page> NavigationStack => new List<Page>();

			public Task PushModalAsync(Page page) => PushModalAsync(page, true);
			public Task PushModalAsync(Page page, bool animated)
			{
				Pages.Add(page);
				return Task.CompletedTask;
			}

			public Task<Page> PopModalAsync() => PopModalAsync(true);
			public Task<Page> PopModalAsync(bool animated)
			{
				var page = Pages[Pages.Count - 1];
				Pages.RemoveAt(Pages.Count - 1);
				return Task.FromResult(page);
			}

			static Exception NoNavigationPage() => new InvalidOperationException("PushAsync is not supported globally on Android, please use a NavigationPage.");
			public void InsertPageBefore(Page page, Page before) => throw NoNavigationPage();
			public Task<Page> PopAsync() => throw NoNavigationPage();
			public Task<Page> PopAsync(bool animated) => throw NoNavigationPage();
			public Task PopToRootAsync() => throw NoNavigationPage();
			public Task PopToRootAsync(bool animated) => throw NoNavigationPage();
			public Task PushAsync(Page page) => throw NoNavigationPage();
			public Task PushAsync(Page page, bool animated) => throw NoNavigationPage();
			public void RemovePage(Page page) => throw NoNavigationPage();
		}

		sealed class PlatformServices : IPlatformServices
		{
			public bool IsInvokeRequired => !loop.IsCurrent;
			public OSAppTheme RequestedTheme => OSAppTheme.Light;
			public string RuntimePlatform => Device.Android;

			public void BeginInvokeOnMainThread(Action action) => loop.Post(_ => action(), null);
			public Ticker CreateTicker() => new AnimationTicker();
			public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
			public string GetHash(string input) => GetMD5Hash(input);
			public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();
			public Color GetNamedColor(string name) => Color.Default;

			public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
			{
				switch (size)
				{
					case NamedSize.Micro: return 10;
					case NamedSize.Small: case NamedSize.Caption: return 12;
					case NamedSize.Medium: return 16;
					case NamedSize.Large: return 20;
					case NamedSize.Title: case NamedSize.Header: return 24;
					default: return 14;
				}
			}

			public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(100, 20));
			public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException("No images are loaded by the text screen.");
			public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException("No images are cached by the text screen.");

			public void OpenUriAction(Uri uri)
			{
				OpenedUri = uri;
				Console.WriteLine("(opens " + uri + ")");
			}

			public void QuitApplication() => Environment.Exit(0);

			public void StartTimer(TimeSpan interval, Func<bool> callback)
			{
				var due = DateTime.UtcNow + interval;
				lock (timers)
					timers.Add(due);
				Task.Delay(interval).ContinueWith(_ => loop.Post(__ =>
				{
					lock (timers)
						timers.Remove(due);
					if (callback())
						StartTimer(interval, callback);
				}, null));
			}
		}

		/// <summary>Drives animations at 60 frames a second on the main loop while any runs.</summary>
		sealed class AnimationTicker : Ticker
		{
			bool on;

			protected override void EnableTimer()
			{
				on = true;
				Device.StartTimer(TimeSpan.FromMilliseconds(16), () =>
				{
					if (on)
						SendSignals(16);
					return on;
				});
			}

			protected override void DisableTimer() => on = false;
		}

		sealed class ScreenInfo : DeviceInfo
		{
			public override Size PixelScreenSize => new Size(720, 1280);
			public override Size ScaledScreenSize => new Size(360, 640);
			public override double ScalingFactor => 2;
		}

		sealed class SystemResources : ISystemResourcesProvider
		{
			public IResourceDictionary GetSystemResources() => new ResourceDictionary();
		}

		/// <summary>Counts the HTTP requests in flight, from the start of a send until its response is read.</summary>
		sealed class HttpWatch : EventListener
		{
			static int active;
			static HttpWatch instance;

			public static int Active => Volatile.Read(ref active);
			public static void Start() => instance = new HttpWatch();

			protected override void OnEventSourceCreated(EventSource source)
			{
				if (source.Name == "System.Net.Http")
					EnableEvents(source, EventLevel.Informational);
			}

			protected override void OnEventWritten(EventWrittenEventArgs e)
			{
				if (e.EventName == "RequestStart")
					Interlocked.Increment(ref active);
				else if (e.EventName == "RequestStop")
					Interlocked.Decrement(ref active);
			}
		}
	}
}
