// Does AutoCAD's part and no more, with the AutoCAD stand-in: loads the plug-in (Initialize of its
// IExtensionApplication), creates the ribbon, shows the ribbon's PrilaRel buttons in a small host
// window and runs the command DO. Windows only: WPF does not run on Linux.
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Windows;
using Acad = Autodesk.AutoCAD.ApplicationServices.Core.Application;

static class Program
{
    [STAThread]
    static void Main()
    {
        var app = new Application { ShutdownMode = ShutdownMode.OnMainWindowClose };
        app.Startup += (_, _) =>
        {
            // NETLOAD: every IExtensionApplication of the plug-in's assembly is initialised.
            foreach (var t in typeof(Pavement.Acad.PluginApp).Assembly.GetTypes()
                         .Where(t => typeof(IExtensionApplication).IsAssignableFrom(t) && !t.IsAbstract))
                ((IExtensionApplication)Activator.CreateInstance(t)!).Initialize();
            // AutoCAD creates its ribbon after the plug-ins have loaded.
            ComponentManager.CreateRibbon();

            var ribbon = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(8) };
            foreach (var tab in ComponentManager.Ribbon!.Tabs)
                foreach (var panel in tab.Panels)
                    foreach (var b in panel.Source!.Items.OfType<RibbonButton>())
                        ribbon.Children.Add(new Button
                        {
                            Content = new StackPanel { Children = { new Image { Source = b.LargeImage, Width = 32, Height = 32 }, new TextBlock { Text = b.Text } } },
                            ToolTip = (b.ToolTip as RibbonToolTip)?.Content, Command = b.CommandHandler, Padding = new Thickness(6),
                        });
            app.MainWindow = new Window { Title = "AcadHost — " + string.Join(", ", ComponentManager.Ribbon.Tabs.Select(t => t.Title)), Content = ribbon, SizeToContent = SizeToContent.WidthAndHeight };
            app.MainWindow.Show();

            // The command line: DO.
            Acad.DocumentManager.MdiActiveDocument!.SendStringToExecute("DO ", true, false, true);
        };
        app.Run();
    }
}
