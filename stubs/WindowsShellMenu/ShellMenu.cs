// Stand-in for the commercial WindowsShellMenu component and for the file manager (Windows
// Explorer) that shows its menu; neither can be had here. It holds only the members that
// Program.cs calls. Each application's menu is saved as plain text, one entry a line, under the
// user's application-data folder. Run as shellmenu.exe, it prints the saved menus, or, given
// FILE TEXT, starts the command of the entry labelled TEXT for FILE, as a click would.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;

namespace WindowsShellMenu
{
    public static class ShellMenu
    {
        // Kept as given: the stand-in makes no key and checks none.
        public static string LicenseOwner { get; set; }
        public static string LicenseKey { get; set; }
        public static string ApplicationName { get; set; }

        public static ShellMenuStartupCommand StartupCommand { get; } = new ShellMenuStartupCommand(Environment.GetCommandLineArgs().Skip(1));

        /// <summary>
        /// A fresh set on each read, loaded from the saved menu of ApplicationName.
        /// </summary>
        public static ShellMenuItems AllMenuItems => ShellMenuItems.Load(ApplicationName);

        internal static string Folder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "WindowsShellMenu");
    }

    public class ShellMenuStartupCommand
    {
        public List<string> Arguments { get; } = new List<string>();
        public List<string> FilesAddresses { get; } = new List<string>();

        internal ShellMenuStartupCommand(IEnumerable<string> words)
        {
            foreach (var word in words)
            {
                if (File.Exists(word))
                    FilesAddresses.Add(word);
                else if (!Directory.Exists(word))
                    Arguments.Add(word);
            }
        }

        public bool IsIncludingArgument(string argument)
        {
            return Arguments.Contains(argument);
        }
    }

    public class ShellMenuItem
    {
        internal ShellMenuItem Parent;
        internal string Text, Icon, Extensions;
        internal string[] Command;
    }

    public class ShellMenuItems
    {
        internal readonly List<ShellMenuItem> Items = new List<ShellMenuItem>();
        readonly string path;

        ShellMenuItems(string applicationName)
        {
            if (applicationName != null)
                path = Path.Combine(ShellMenu.Folder, applicationName + ".txt");
        }

        internal static ShellMenuItems Load(string applicationName)
        {
            var set = new ShellMenuItems(applicationName);
            if (set.path == null || !File.Exists(set.path))
                return set;
            foreach (var line in File.ReadAllLines(set.path))
            {
                var fields = line.Split('\t');
                set.Items.Add(new ShellMenuItem
                {
                    Parent = fields[0] == "" ? null : set.Items[int.Parse(fields[0])],
                    Text = fields[1],
                    Icon = fields[2],
                    Extensions = fields[3],
                    Command = fields.Skip(4).ToArray()
                });
            }
            return set;
        }

        public void Clear()
        {
            Items.Clear();
        }

        public void AddSeparator()
        {
            Add("", null, null, null);
        }

        public ShellMenuItem Add(string text, ShellMenuItemCommand command, ShellMenuItemIcon icon, string extensions)
        {
            return Add(text, command, icon, extensions, null);
        }

        public ShellMenuItem Add(string text, ShellMenuItemCommand command, ShellMenuItemIcon icon, string extensions, ShellMenuItem parent)
        {
            var item = new ShellMenuItem
            {
                Parent = parent,
                Text = text,
                Icon = icon?.Name ?? "",
                Extensions = extensions ?? "",
                Command = command?.Words ?? new string[0]
            };
            Items.Add(item);
            return item;
        }

        public void SaveChanges()
        {
            Directory.CreateDirectory(ShellMenu.Folder);
            File.WriteAllLines(path, Items.Select(item => string.Join("\t",
                new[] { item.Parent == null ? "" : Items.IndexOf(item.Parent).ToString(), item.Text, item.Icon, item.Extensions }.Concat(item.Command))));
        }
    }

    public class ShellMenuItemCommand
    {
        internal readonly string[] Words;

        ShellMenuItemCommand(string[] words)
        {
            Words = words;
        }

        /// <summary>
        /// Runs the entry assembly with a copy of the arguments, then the clicked file's path.
        /// </summary>
        public static ShellMenuItemCommand ToRunThisProgram(IEnumerable<string> arguments)
        {
            return new ShellMenuItemCommand(new[] { Assembly.GetEntryAssembly().Location }.Concat(arguments).ToArray());
        }
    }

    public class ShellMenuItemIcon
    {
        internal readonly string Name;

        ShellMenuItemIcon(string name)
        {
            Name = name;
        }

        public static ShellMenuItemIcon CubeRainbow => new ShellMenuItemIcon("CubeRainbow");
        public static ShellMenuItemIcon MarkQuestionGray => new ShellMenuItemIcon("MarkQuestionGray");

        public static ShellMenuItemIcon FromImage(Image image)
        {
            return new ShellMenuItemIcon("image " + image.Width + "x" + image.Height);
        }
    }

    /// <summary>
    /// shellmenu.exe: stands in for the file manager that shows the saved menus.
    /// </summary>
    static class FileManager
    {
        static int Main(string[] args)
        {
            var names = Directory.Exists(ShellMenu.Folder) ? Directory.GetFiles(ShellMenu.Folder, "*.txt").Select(Path.GetFileNameWithoutExtension) : new string[0];
            if (args.Length == 0)
            {
                foreach (var name in names)
                {
                    Console.WriteLine(name);
                    Print(ShellMenuItems.Load(name).Items, null, "  ");
                }
                return 0;
            }
            var extension = Path.GetExtension(args[0]).TrimStart('.').ToLowerInvariant();
            foreach (var name in names)
            {
                var clicked = ShellMenuItems.Load(name).Items.FirstOrDefault(item => item.Text == args[1] && IsShownFor(item, extension));
                if (clicked != null && clicked.Command.Length > 0)
                {
                    var words = clicked.Command.Skip(1).Concat(new[] { Path.GetFullPath(args[0]) });
                    Process.Start(new ProcessStartInfo(clicked.Command[0], string.Join(" ", words.Select(word => "\"" + word + "\""))) { UseShellExecute = false }).WaitForExit();
                    return 0;
                }
            }
            Console.Error.WriteLine("No entry \"" + args[1] + "\" is shown for " + args[0]);
            return 1;
        }

        static bool IsShownFor(ShellMenuItem item, string extension)
        {
            while (item.Parent != null)
                item = item.Parent;
            return item.Extensions.Split(',').Contains(extension);
        }

        static void Print(List<ShellMenuItem> items, ShellMenuItem parent, string indent)
        {
            foreach (var item in items.Where(item => item.Parent == parent))
            {
                Console.WriteLine(indent + (item.Text == "" ? "----" : item.Text) + " | " + item.Icon + " | " + item.Extensions + " | " + string.Join(" ", item.Command));
                Print(items, item, indent + "  ");
            }
        }
    }
}
