/*
 * Loads the plugin into AutoCAD. On load it prints a greeting with the assembly version and then,
 * unless running in the console host, adds one large ribbon button that runs the DO command. The
 * DO handler opens the shared modeless window through WindowHost. Failures while greeting or
 * registering the ribbon are caught, so loading itself does not abort. The ribbon code sits in its
 * own non-inlined method so its WPF dependencies are loaded only when it is called.
 */
using System;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Runtime;
using PrilaRel.Shared.Ribbon;

namespace Pavement.Acad
{
    public sealed class PluginApp : IExtensionApplication
    {
        public void Initialize()
        {
            // The editor is null when no document is open; every message below uses ?. so nothing
            // is printed then instead of throwing.
            var ed = Autodesk.AutoCAD.ApplicationServices.Core
                .Application.DocumentManager.MdiActiveDocument?.Editor;
            try
            {
                var v = typeof(PluginApp).Assembly.GetName().Version!;
                ed?.WriteMessage($"\nНежёсткие дорожные одежды (ГОСТ Р 71404-2024) {v.ToString(3)} загружены. " +
                    "Команда: DO, вкладка PrilaRel");
            }
            catch (Exception) { }

            // Checked after the greeting, so console sessions still get the message but skip the
            // ribbon code and its WPF loading.
            if (IsConsole()) return; // accoreconsole: ленты нет

            // A ribbon failure is reported on the command line and swallowed, so the DO command
            // stays usable without the button.
            try { RegisterRibbon(); }
            catch (Exception e) { ed?.WriteMessage($"\nPrilaRel: кнопки на ленте недоступны — {e.Message}"); }
        }

        // Вынесено в отдельный метод: часть PrilaRel.Shared тянет WPF, и JIT его
        // не загружает, пока метод не вызван — иначе сборка плагина не откроется.
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static void RegisterRibbon() => PrilaRelRibbon.Register(PrilaRelRibbon.Sections.Roads,
            new[]
            {
                new PrilaRelRibbon.ButtonSpec
                {
                    // Command must match the global name given in CommandMethod below, otherwise
                    // the button would invoke nothing.
                    Id = "PRILAREL_DO", Text = "Дорожная одежда", Command = "DO",
                    ToolTipTitle = "Нежёсткая дорожная одежда",
                    ToolTip = "Расчёт нежёсткой дорожной одежды по ГОСТ Р 71404-2024: " +
                              "упругий прогиб, сдвиг, изгиб, морозоустойчивость, осушение.",
                    ToolTipExpanded = "Характеристики грунтов и материалов — по приложениям В и Г. " +
                                      "Отчёт о расчёте — в Word.",
                    Image16 = Icon(16), Image32 = Icon(32), Large = true,
                },
            });

        // Иконка — пакет слоёв в сечении, без внешнего файла.
        static System.Windows.Media.ImageSource Icon(double s)
        {
            // All coordinates are fractions of s, so the same layout serves both the 16 and 32
            // unit icons.
            var g = new System.Windows.Media.DrawingGroup();
            // Each band spans 6% to 94% of the width with corners rounded by 5% of s; for s = 32
            // and y = .14, h = .16 the rectangle starts at 4.48 with height 5.12.
            void Band(System.Windows.Media.Color c, double y, double h)
                => g.Children.Add(new System.Windows.Media.GeometryDrawing(
                    new System.Windows.Media.SolidColorBrush(c), null,
                    new System.Windows.Media.RectangleGeometry(
                        new System.Windows.Rect(s * .06, s * y, s * .88, s * h), s * .05, s * .05)));

            // фон прозрачный
            g.Children.Add(new System.Windows.Media.GeometryDrawing(
                System.Windows.Media.Brushes.Transparent, null,
                new System.Windows.Media.RectangleGeometry(new System.Windows.Rect(0, 0, s, s))));
            // The full-size transparent rectangle added above fixes the drawing bounds at s×s; the
            // bands are stacked with 0.04·s gaps and the last, thinner one ends at 0.88·s.
            Band(System.Windows.Media.Color.FromRgb(0x33, 0x37, 0x3D), .14, .16);
            Band(System.Windows.Media.Color.FromRgb(0x6B, 0x70, 0x78), .34, .16);
            Band(System.Windows.Media.Color.FromRgb(0xA8, 0x9A, 0x86), .54, .16);
            Band(System.Windows.Media.Color.FromRgb(0xE0, 0xC0, 0x7A), .74, .14);
            var img = new System.Windows.Media.DrawingImage(g);
            // Freezing makes the image immutable, so WPF can share it and skip change tracking.
            img.Freeze();
            return img;
        }

        static bool IsConsole()
        {
            // Compares the process name prefix without regard to case; if the process can't be
            // queried, the session is treated as a normal one with a ribbon.
            try { return System.Diagnostics.Process.GetCurrentProcess().ProcessName
                    .StartsWith("accoreconsole", StringComparison.OrdinalIgnoreCase); }
            catch (Exception) { return false; }
        }

        public void Terminate() { }
    }

    /// <summary>Команды AutoCAD модуля «Нежёсткие дорожные одежды».</summary>
    public sealed class Commands
    {
        /// <summary>
        /// Registered as modal under the PRILAREL_PAVEMENT group; it only shows or activates the
        /// window, which itself is modeless.
        /// </summary>
        [CommandMethod("PRILAREL_PAVEMENT", "DO", CommandFlags.Modal)]
        public void ShowWindow() => WindowHost.Show();
    }
}
