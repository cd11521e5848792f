/*
 * Keeps a single plugin window for the session. The first Show creates it with a new view model,
 * applies the theme and subscribes to COLORTHEME changes. Later calls only activate or reshow that
 * same window.
 */
using Pavement.Acad.UI;

namespace Pavement.Acad
{
    internal static class WindowHost
    {
        static UI.PavementWindow? _window;

        public static void Show()
        {
            if (_window == null)
            {
                _window = new PavementWindow(new PavementViewModel());
                ApplyTheme();
                // Subscribed only when the window is created, so repeated Show calls add no
                // further handlers.
                Autodesk.AutoCAD.ApplicationServices.Core.Application.SystemVariableChanged += (_, e) =>
                { if (string.Equals(e.Name, "COLORTHEME", System.StringComparison.OrdinalIgnoreCase)) ApplyTheme(); };
            }
            if (_window.IsVisible) _window.Activate();
            else Autodesk.AutoCAD.ApplicationServices.Core.Application.ShowModelessWindow(_window);
        }

        /// <summary>Тема окна — по тёмной/светлой теме AutoCAD (COLORTHEME).</summary>
        static void ApplyTheme()
        {
            bool dark;
            // COLORTHEME 0 means the dark theme; if the variable can't be read or converted, dark
            // is assumed.
            try { dark = System.Convert.ToInt32(
                Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("COLORTHEME")) == 0; }
            catch (System.Exception) { dark = true; }
            _window!.ApplyTheme(dark);
        }
    }
}
