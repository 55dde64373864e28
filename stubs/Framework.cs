/*
 * Stand-in for the host's framework libraries that the module calls: I4Framework (framework
 * messages, logging, resources, paths), TCoreAPI (logger, INI files, the dialog window),
 * TCT.PL.Api.Util (AddRange) and Predefine.Utilities (TryGetChannel).
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using I4Framework.Define;
using Puzzle.Predefine.Interfaces;

namespace I4Framework.Define
{
    public enum LogStatus
    {
        Error,
        Exception
    }

    public enum MessageType
    {
        Message
    }
}

namespace I4Framework
{
    public static class Func
    {
        private static readonly List<Tuple<IWidget, string>> listeners = new List<Tuple<IWidget, string>>();

        /// <summary>
        /// The last flag is accepted as the host has it; this stand-in always delivers on the
        /// sender's thread.
        /// </summary>
        public static void RegisterMessage(IWidget listener, string group, bool isAsync)
        {
            listeners.Add(Tuple.Create(listener, group));
        }

        public static void UnRegisterMessage(IWidget listener, string group)
        {
            listeners.RemoveAll(l => l.Item1 == listener && l.Item2 == group);
        }

        public static void UnRegisterAllMessage(IWidget listener)
        {
            listeners.RemoveAll(l => l.Item1 == listener);
        }

        /// <summary>
        /// The host's send call: every widget registered for the group gets the message.
        /// </summary>
        public static void SendMessage(object sender, MessageType messageType, object data, string group)
        {
            foreach (var listener in listeners.Where(l => l.Item2 == group).ToList())
            {
                listener.Item1.OnFrameworkMessageEx(sender, messageType, data, group);
            }
        }

        public static void SystemLogger(LogStatus status, object sender, string message)
        {
            Trace.WriteLine($"[{status}] [{sender?.GetType().Name}] {message}");
        }

        /// <summary>
        /// The host's culture string tables are not here, so the fallback text is returned.
        /// </summary>
        public static object GetResource(string key, string defaultValue)
        {
            return defaultValue;
        }
    }

    public static class Prop
    {
        public static string AppRootPath { get; set; } = AppDomain.CurrentDomain.BaseDirectory;
        public static string AppCulturePath { get; set; } =
            Path.Combine(AppDomain.CurrentDomain.BaseDirectory, CultureInfo.CurrentUICulture.Name) + Path.DirectorySeparatorChar;
    }
}

namespace TCoreAPI
{
    public static class Logger
    {
        public static void Exception(object sender, Exception ex)
        {
            Trace.WriteLine($"[Exception] [{sender?.GetType().Name}] {ex}");
        }
    }

    /// <summary>
    /// INI files: [section] lines, then key=value lines. Sections and keys are matched without
    /// regard to case.
    /// </summary>
    public static class Util
    {
        private static List<Tuple<string, List<string[]>>> Parse(string path, Encoding encoding)
        {
            var sections = new List<Tuple<string, List<string[]>>>();
            if (!File.Exists(path))
                return sections;

            foreach (var raw in File.ReadAllLines(path, encoding))
            {
                var line = raw.Trim();
                int equals = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]"))
                    sections.Add(Tuple.Create(line.Substring(1, line.Length - 2).Trim(), new List<string[]>()));
                else if (sections.Count > 0 && equals > 0 && !line.StartsWith(";"))
                    sections[sections.Count - 1].Item2.Add(new[] { line.Substring(0, equals).Trim(), line.Substring(equals + 1).Trim() });
            }
            return sections;
        }

        private static bool Same(string a, string b)
        {
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }

        private static IEnumerable<string[]> Entries(string section, string path, Encoding encoding)
        {
            return Parse(path, encoding).Where(s => Same(s.Item1, section)).SelectMany(s => s.Item2);
        }

        private static string[] FindKey(string section, string key, string path, Encoding encoding)
        {
            return Entries(section, path, encoding).FirstOrDefault(k => Same(k[0], key));
        }

        public static void WriteString(string section, string key, string value, string path, string encoding)
        {
            var textEncoding = Encoding.GetEncoding(encoding);
            var sections = Parse(path, textEncoding);
            var found = sections.FirstOrDefault(s => Same(s.Item1, section));
            if (found == null)
            {
                found = Tuple.Create(section, new List<string[]>());
                sections.Add(found);
            }
            var entry = found.Item2.FirstOrDefault(k => Same(k[0], key));
            if (entry == null)
                found.Item2.Add(new[] { key, value });
            else
                entry[1] = value;

            var lines = new List<string>();
            foreach (var s in sections)
            {
                lines.Add($"[{s.Item1}]");
                lines.AddRange(s.Item2.Select(k => $"{k[0]}={k[1]}"));
            }
            File.WriteAllLines(path, lines, textEncoding);
        }

        /// <summary>
        /// As the Windows call, the value is cut to size - 1 characters.
        /// </summary>
        public static string ReadString(string section, string key, string defaultValue, string path, string encoding, int size)
        {
            var value = FindKey(section, key, path, Encoding.GetEncoding(encoding))?[1] ?? defaultValue;
            return value.Length < size ? value : value.Substring(0, Math.Max(size - 1, 0));
        }

        public static string ReadValue(string section, string key, string path, string defaultValue)
        {
            return FindKey(section, key, path, Encoding.UTF8)?[1] ?? defaultValue;
        }

        public static string[] ReadSections(string path)
        {
            return Parse(path, Encoding.UTF8).Select(s => s.Item1).ToArray();
        }

        public static string[] ReadKeys(string section, string path)
        {
            return Entries(section, path, Encoding.UTF8).Select(k => k[0]).ToArray();
        }
    }

    /// <summary>
    /// The host's message dialog: a text and yes / no buttons; false hides no.
    /// </summary>
    public class DialogWindow : Window
    {
        public TextBlock txtBlock1 = new TextBlock { Margin = new Thickness(10) };
        public Button btn_no = new Button { Content = "No", IsCancel = true, Width = 80, Margin = new Thickness(5) };

        public DialogWindow(bool hasNo)
        {
            var btn_yes = new Button { Content = "OK", IsDefault = true, Width = 80, Margin = new Thickness(5) };
            SizeToContent = SizeToContent.WidthAndHeight;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            btn_no.Visibility = hasNo ? Visibility.Visible : Visibility.Collapsed;
            btn_yes.Click += (s, e) => DialogResult = true;
            btn_no.Click += (s, e) => DialogResult = false;
            var buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            buttons.Children.Add(btn_yes);
            buttons.Children.Add(btn_no);
            var panel = new StackPanel();
            panel.Children.Add(txtBlock1);
            panel.Children.Add(buttons);
            Content = panel;
        }
    }
}

namespace TCT.PL.Api.Util
{
    public static class CollectionExtensions
    {
        public static void AddRange<T>(this ObservableCollection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                collection.Add(item);
            }
        }
    }
}

namespace Predefine.Utilities
{
    public static class ChannelExtensions
    {
        /// <summary>
        /// The channel of the nearest enclosing IChannelObject that has one, else a new Guid.
        /// </summary>
        public static Guid TryGetChannel(this DependencyObject element)
        {
            for (var parent = GetParent(element); parent != null; parent = GetParent(parent))
            {
                if (parent is IChannelObject channelObject && channelObject.GetChannelId() != Guid.Empty)
                    return channelObject.GetChannelId();
            }
            return Guid.NewGuid();
        }

        private static DependencyObject GetParent(DependencyObject element)
        {
            return LogicalTreeHelper.GetParent(element) ?? (element is Visual ? VisualTreeHelper.GetParent(element) : null);
        }
    }
}
