// Stand-in for AutoCAD's managed API (a plain replacement, not AutoCAD): the application, its
// documents, the command line and system variables, as far as the plug-in calls them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.ApplicationServices
{
    public delegate void SystemVariableChangedEventHandler(object? sender, SystemVariableChangedEventArgs e);

    public sealed class SystemVariableChangedEventArgs : EventArgs
    {
        public SystemVariableChangedEventArgs(string name) { Name = name; }
        public string Name { get; }
    }

    public sealed class DocumentCollection
    {
        public Document? MdiActiveDocument { get; } = new Document();
    }

    public sealed class Document
    {
        public Editor Editor { get; } = new Editor();

        /// <summary>Runs the command named by the text (up to the first space or line end): the
        /// [CommandMethod] with that global name in the loaded assemblies.</summary>
        public void SendStringToExecute(string command, bool activate, bool wrapUpInactiveDoc, bool echoCommand)
        {
            var name = command.Trim().Split(' ', '\n')[0].TrimStart('_', '.');
            var method = AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.OfType<Type>(); } })
                .SelectMany(t => t.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static))
                .FirstOrDefault(m => m.GetCustomAttribute<CommandMethodAttribute>() is { } c
                    && string.Equals(c.GlobalName, name, StringComparison.OrdinalIgnoreCase));
            if (method == null) { Editor.WriteMessage($"\nНеизвестная команда \"{name}\"."); return; }
            // Runs the command at once and synchronously, unlike AutoCAD, which queues the string
            // and runs it once the command line is idle.
            method.Invoke(method.IsStatic ? null : Activator.CreateInstance(method.DeclaringType!), null);
        }
    }
}

namespace Autodesk.AutoCAD.ApplicationServices.Core
{
    public static class Application
    {
        static readonly Dictionary<string, object> Variables = new(StringComparer.OrdinalIgnoreCase) { ["COLORTHEME"] = 1 };

        public static DocumentCollection DocumentManager { get; } = new DocumentCollection();

        public static event SystemVariableChangedEventHandler? SystemVariableChanged;

        public static object GetSystemVariable(string name) =>
            Variables.TryGetValue(name, out var v) ? v : throw new ArgumentException("Нет системной переменной " + name);

        public static void SetSystemVariable(string name, object value)
        {
            Variables[name] = value;
            SystemVariableChanged?.Invoke(null, new SystemVariableChangedEventArgs(name));
        }

        public static void ShowModelessWindow(System.Windows.Window window) => window.Show();
    }
}

namespace Autodesk.AutoCAD.EditorInput
{
    public sealed class Editor
    {
        public void WriteMessage(string message) => Console.Write(message);
    }
}

namespace Autodesk.AutoCAD.Runtime
{
    public interface IExtensionApplication
    {
        void Initialize();
        void Terminate();
    }

    public enum CommandFlags { Modal }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class CommandMethodAttribute : Attribute
    {
        /// <summary>
        /// The group name and flags are dropped here, whereas AutoCAD's attribute keeps both.
        /// </summary>
        public CommandMethodAttribute(string groupName, string globalName, CommandFlags flags) { GlobalName = globalName; }
        public string GlobalName { get; }
    }
}
