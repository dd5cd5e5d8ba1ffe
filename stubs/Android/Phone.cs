// The stand-in device: the Android host that the example starts. It installs the app (package and versionName
// from its AndroidManifest.xml, a personal folder of its own), launches the activity marked MainLauncher and runs
// the main looper: one queue on the main thread, to which Device.BeginInvokeOnMainThread, awaited calls started
// there and GCM post. When the queue is empty and no call is under way, it reads the user's next step from
// standard input:
//   tab <title>             tap a tab
//   tap <text>              tap a toolbar item, button, cell or list row showing that text
//   switch <text> on|off    flip a switch cell
//   back                    the back button
//   screen                  print what the page on screen shows
//   install <package>       install another app on the device
//   gcm <key>=<value> ...   deliver a GCM message (action, uuid, ip) to the app's GCM service
// It ends when standard input ends and nothing is left to do.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Gcm.Client;
using Xamarin.Forms;

namespace AndroidDevice
{
    public static class Phone
    {
        static readonly Queue<Action> queue = new Queue<Action>();
        static int underWay;
        static Thread mainThread;

        public static bool OnMainThread { get { return Thread.CurrentThread == mainThread; } }

        class Looper : SynchronizationContext
        {
            public override void Post(SendOrPostCallback callback, object state)
            {
                Phone.Post(() => callback(state));
            }

            public override void OperationStarted()
            {
                lock (queue)
                    underWay++;
            }

            public override void OperationCompleted()
            {
                lock (queue)
                {
                    underWay--;
                    Monitor.PulseAll(queue);
                }
            }
        }

        public static void Post(Action action)
        {
            lock (queue)
            {
                queue.Enqueue(action);
                Monitor.PulseAll(queue);
            }
        }

        /// <summary>
        /// Installs and launches the app, then runs the main looper until standard input ends.
        /// </summary>
        public static void Run(Assembly app)
        {
            mainThread = Thread.CurrentThread;
            SynchronizationContext.SetSynchronizationContext(new Looper());
            var manifest = XDocument.Load(Path.Combine(Path.GetDirectoryName(app.Location), "AndroidManifest.xml")).Root;
            var package = PackageManager.Device.Package = (string)manifest.Attribute("package");
            PackageManager.Device.Installed[package] = (string)manifest.Attribute(XName.Get("versionName", "http://schemas.android.com/apk/res/android"));
            Environment.SetEnvironmentVariable("HOME", Path.Combine(Environment.GetEnvironmentVariable("DEVICE_DATA") ?? Path.Combine(Path.GetTempPath(), "standin-device"), package));
            Console.WriteLine("[device] " + package + " personal folder " + Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.Create));

            var launcher = app.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            var activity = (Activity)Activator.CreateInstance(launcher);
            Android.App.Application.Context = activity;
            Post(activity.Create);

            while (true)
            {
                Action next = null;
                lock (queue)
                {
                    while (queue.Count == 0 && underWay > 0)
                        Monitor.Wait(queue);
                    if (queue.Count > 0)
                        next = queue.Dequeue();
                }
                string line = next == null ? Console.In.ReadLine() : null;
                if (next == null && line == null)
                    return;
                try
                {
                    if (next != null)
                        next();
                    else
                        Step(line.Trim());
                }
                catch (Exception ex)
                {
                    Console.WriteLine("[crash] " + ex);
                }
            }
        }

        static void Step(string line)
        {
            Console.WriteLine("> " + line);
            string command = line.Split(' ')[0];
            string text = line.Substring(command.Length).Trim();
            var tabs = (TabbedPage)Xamarin.Forms.Application.Current.MainPage;
            Page page = OnScreen(tabs);
            switch (command)
            {
                case "tab":
                    tabs.CurrentPage = tabs.Children.First(p => p.Title == text);
                    break;
                case "tap":
                    Tap(page, text);
                    break;
                case "switch":
                    string name = text.Substring(0, text.LastIndexOf(' '));
                    Elements(page).OfType<SwitchCell>().First(c => c.Text == name).On = text.EndsWith(" on");
                    break;
                case "back":
                    ((NavigationPage)tabs.CurrentPage).PopAsync();
                    break;
                case "screen":
                    Console.WriteLine("[tabs] " + string.Join(" ", tabs.Children.Select(t => t == tabs.CurrentPage ? "[" + t.Title + "]" : t.Title)));
                    Print(page);
                    break;
                case "install":
                    PackageManager.Device.Installed[text] = "1.0";
                    break;
                case "gcm":
                    var intent = new Intent { Extras = new Bundle() };
                    foreach (var pair in text.Split(' ').Select(p => p.Split('=', 2)))
                        intent.Extras.PutString(pair[0], pair[1]);
                    GcmServiceBase.Create().Message(Android.App.Application.Context, intent);
                    break;
                default:
                    Console.WriteLine("unknown step");
                    break;
            }
        }

        /// <summary>
        /// The page on screen: the current page of each tab or navigation page, down to the last.
        /// </summary>
        public static Page OnScreen(Page page)
        {
            while (page is IPageContainer<Page> container)
                page = container.CurrentPage;
            return page;
        }

        static IEnumerable<Element> Elements(Element element)
        {
            yield return element;
            IEnumerable<Element> children = element.LogicalChildren;
            if (element is TableView table)
            {
                var model = ((ITableViewController)table).Model;
                children = Enumerable.Range(0, model.GetSectionCount()).SelectMany(s => Enumerable.Range(0, model.GetRowCount(s)).Select(r => model.GetCell(s, r)));
            }
            else if (element is ViewCell cell)
                children = new[] { cell.View };
            foreach (var child in children)
                foreach (var descendant in Elements(child))
                    yield return descendant;
        }

        static IEnumerable<(ListView, int, TextCell)> Rows(Page page)
        {
            foreach (var list in Elements(page).OfType<ListView>())
                for (int i = 0; i < list.TemplatedItems.Count; i++)
                    yield return (list, i, (TextCell)list.TemplatedItems[i]);
        }

        /// <summary>
        /// What the renderer does on a tap of what shows this text.
        /// </summary>
        static void Tap(Page page, string text)
        {
            var item = page.ToolbarItems.FirstOrDefault(t => t.Text == text);
            if (item != null)
            {
                ((IMenuItemController)item).Activate();
                return;
            }
            foreach (var element in Elements(page))
            {
                if (element is Button button && button.Text == text)
                {
                    button.SendClicked();
                    return;
                }
                if (element is TableView table)
                {
                    var model = ((ITableViewController)table).Model;
                    for (int s = 0; s < model.GetSectionCount(); s++)
                        for (int r = 0; r < model.GetRowCount(s); r++)
                            if (model.GetCell(s, r) is TextCell cell && cell.Text == text)
                            {
                                model.RowSelected(s, r);
                                return;
                            }
                }
            }
            foreach (var (list, index, cell) in Rows(page))
                if (cell.Text == text)
                {
                    list.NotifyRowTapped(index, cell);
                    return;
                }
            Console.WriteLine("nothing to tap shows " + text);
        }

        static void Print(Page page)
        {
            Console.WriteLine("[screen] " + page.Title + " | toolbar: " + string.Join(", ", page.ToolbarItems.Select(t => t.Text)));
            foreach (var element in Elements(page))
            {
                if (element is Label label)
                    Console.WriteLine("  label " + label.Text);
                else if (element is SwitchCell toggle)
                    Console.WriteLine("  switch " + toggle.Text + ": " + (toggle.On ? "on" : "off"));
                else if (element is TextCell cell)
                    Console.WriteLine("  cell " + cell.Text + (element is ImageCell image ? " " + Size(image.ImageSource) : ""));
                else if (element is Image picture && picture.IsVisible)
                    Console.WriteLine("  " + Size(picture.Source));
                else if (element is Button button)
                    Console.WriteLine("  button " + button.Text);
            }
            foreach (var (list, index, cell) in Rows(page))
                Console.WriteLine("  row " + cell.Text + (string.IsNullOrEmpty(cell.Detail) ? "" : " | " + cell.Detail));
        }

        /// <summary>
        /// The width and height that a PNG image source holds in its header.
        /// </summary>
        static string Size(ImageSource source)
        {
            if (!(source is StreamImageSource stream))
                return "(no image)";
            var png = new BinaryReader(stream.Stream(CancellationToken.None).Result);
            png.ReadBytes(16);
            byte[] size = png.ReadBytes(8);
            return "image " + (size[0] << 24 | size[1] << 16 | size[2] << 8 | size[3]) + "x" + (size[4] << 24 | size[5] << 16 | size[6] << 8 | size[7]);
        }
    }
}
