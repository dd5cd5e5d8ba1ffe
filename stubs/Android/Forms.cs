// Stand-in for Xamarin.Forms.Platform.Android: Forms.Init gives Forms its platform services on the stand-in
// device, and FormsApplicationActivity.LoadApplication does the renderer's part: it starts the app and sends
// Appearing and Disappearing as tabs and navigation change what is on screen.
using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using AndroidDevice;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static Android.Content.Context Context { get; private set; }

        public static void Init(Android.Content.Context activity, Bundle bundle)
        {
            Context = activity;
            Device.PlatformServices = new PlatformServices();
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
        }

        class SystemResources : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources()
            {
                return new ResourceDictionary();
            }
        }

        class PlatformServices : IPlatformServices
        {
            public bool IsInvokeRequired { get { return !Phone.OnMainThread; } }
            public string RuntimePlatform { get { return Device.Android; } }
            public OSAppTheme RequestedTheme { get { return OSAppTheme.Light; } }

            public void BeginInvokeOnMainThread(Action action)
            {
                Phone.Post(action);
            }

            public Assembly[] GetAssemblies()
            {
                return AppDomain.CurrentDomain.GetAssemblies();
            }

            public void OpenUriAction(Uri uri)
            {
                Console.WriteLine("[browser] open " + uri);
            }

            public string GetHash(string input)
            {
                return GetMD5Hash(input);
            }

            public string GetMD5Hash(string input)
            {
                return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input)));
            }

            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
            {
                // Always 14, whatever size is named, unlike the Android platform, which gives a
                // different size for each NamedSize.
                return 14;
            }

            public Color GetNamedColor(string name)
            {
                return Color.Default;
            }

            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
            {
                // An empty request, so every native view measures as zero, where the Android
                // renderers measure the real view.
                return new SizeRequest();
            }

            /// <summary>
            /// These throw here, so Device.StartTimer, animations and stream-loaded image URIs
            /// fail, unlike on Android, where they run.
            /// </summary>
            public Ticker CreateTicker() { throw new NotSupportedException(); }
            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) { throw new NotSupportedException(); }
            public IIsolatedStorageFile GetUserStoreForApplication() { throw new NotSupportedException(); }
            public void StartTimer(TimeSpan interval, Func<bool> callback) { throw new NotSupportedException(); }
            public void QuitApplication() { }
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsApplicationActivity : Activity
    {
        Page shown;

        protected void LoadApplication(Application application)
        {
            application.SendStart();
            if (application.MainPage is TabbedPage tabs)
            {
                tabs.CurrentPageChanged += (sender, e) => Show(tabs);
                foreach (var navigation in tabs.Children)
                    if (navigation is NavigationPage)
                    {
                        ((NavigationPage)navigation).Pushed += (sender, e) => Show(tabs);
                        ((NavigationPage)navigation).Popped += (sender, e) => Show(tabs);
                    }
            }
            Show(application.MainPage);
        }

        /// <summary>
        /// Sends Disappearing to the page that left the screen and Appearing to the one on it now.
        /// </summary>
        void Show(Page root)
        {
            Page page = Phone.OnScreen(root);
            if (page == shown)
                return;
            shown?.SendDisappearing();
            shown = page;
            page.SendAppearing();
        }
    }
}
