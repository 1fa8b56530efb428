// Stand-in for Xamarin.Forms' Android platform services (Xamarin.Forms.Platform.Android is not served
// here): the main-thread queue, timers, named font sizes, measuring of native views, opening URIs and
// the app's store, for a phone that has no screen.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Stubs.Phone
{
    /// <summary>
    /// Sends main-thread work and timers to PhoneMainThread, measuring to PhoneNativeSizes and the
    /// store to PhoneIsolatedStorage, and downloads through one shared HttpClient. Opened URIs and
    /// quit requests are recorded, not acted on.
    /// </summary>
    public sealed class PhonePlatformServices : IPlatformServices
    {
        private static readonly HttpClient Http = new HttpClient();
        private static readonly object AssembliesSync = new object();
        private static bool referencesLoaded;

        /// <summary>Set once the app asked to quit (Application.Quit / QuitApplication).</summary>
        public static bool QuitRequested { get; private set; }

        public bool IsInvokeRequired => !PhoneMainThread.IsMainThread;

        public string RuntimePlatform => Device.Android;

        /// <summary>
        /// Always Light here, whereas Android reports Dark when the device is in night mode.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => PhoneMainThread.Post(action);

        public Ticker CreateTicker() => new PhoneTicker();

        /// <summary>
        /// The app's assemblies: those loaded, after loading what the entry assembly references, so
        /// XAML and DependencyService find the app's types as on a phone, where all ship together.
        /// </summary>
        public Assembly[] GetAssemblies()
        {
            lock (AssembliesSync)
            {
                if (!referencesLoaded)
                {
                    referencesLoaded = true;
                    LoadReferences(Assembly.GetEntryAssembly());
                }
            }

            return AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).ToArray();
        }

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            var hash = MD5.HashData(Encoding.UTF8.GetBytes(input ?? string.Empty));
            return Convert.ToHexString(hash).ToLowerInvariant();
        }

        /// <summary>Font sizes in device-independent units, as Android gives them.</summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Default:
                    return typeof(Entry).IsAssignableFrom(targetElementType)
                        || typeof(Editor).IsAssignableFrom(targetElementType)
                        || typeof(SearchBar).IsAssignableFrom(targetElementType)
                        || typeof(Picker).IsAssignableFrom(targetElementType)
                        ? 18 : 14;
                case NamedSize.Micro:
                    return 10;
                case NamedSize.Small:
                    return 14;
                case NamedSize.Medium:
                    return 17;
                case NamedSize.Large:
                    return 22;
                case NamedSize.Body:
                    return 16;
                case NamedSize.Caption:
                    return 12;
                case NamedSize.Header:
                    return 96;
                case NamedSize.Title:
                    return 24;
                case NamedSize.Subtitle:
                    return 16;
                default:
                    throw new ArgumentOutOfRangeException(nameof(size));
            }
        }

        /// <summary>No platform colours are named here; callers get Color.Default.</summary>
        public Color GetNamedColor(string name) => Color.Default;

        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) =>
            PhoneNativeSizes.Measure(view, widthConstraint, heightConstraint);

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            using (var response = await Http.GetAsync(uri, cancellationToken).ConfigureAwait(false))
            {
                if (!response.IsSuccessStatusCode)
                {
                    return null;
                }

                var copy = new MemoryStream();
                await response.Content.CopyToAsync(copy, cancellationToken).ConfigureAwait(false);
                copy.Position = 0;
                return copy;
            }
        }

        public IIsolatedStorageFile GetUserStoreForApplication() => new PhoneIsolatedStorage();

        /// <summary>
        /// Only recorded here; on Android the URI is opened by starting an activity with a view
        /// intent.
        /// </summary>
        public void OpenUriAction(Uri uri) => PhoneOpenedUris.Record(uri);

        public void QuitApplication() => QuitRequested = true;

        public void StartTimer(TimeSpan interval, Func<bool> callback) => PhoneMainThread.StartTimer(interval, callback);

        private static void LoadReferences(Assembly root)
        {
            if (root == null)
            {
                return;
            }

            var seen = new HashSet<string>();
            var pending = new Stack<Assembly>();
            pending.Push(root);
            while (pending.Count > 0)
            {
                foreach (var name in pending.Pop().GetReferencedAssemblies())
                {
                    if (IsFramework(name.Name) || !seen.Add(name.Name))
                    {
                        continue;
                    }

                    try
                    {
                        pending.Push(Assembly.Load(name));
                    }
                    catch (Exception e) when (e is FileNotFoundException || e is FileLoadException || e is BadImageFormatException)
                    {
                        // Not shipped with the app (e.g. an optional dependency): nothing to scan.
                    }
                }
            }
        }

        private static bool IsFramework(string name) =>
            name == "netstandard" || name == "mscorlib"
            || name.StartsWith("System", StringComparison.Ordinal)
            || name.StartsWith("Microsoft.", StringComparison.Ordinal);
    }
}
