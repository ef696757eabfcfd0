// STAND-IN: this is not the third-party WPF Themes library (assembly WPF.Themes), which no package
// registry serves. It holds only the two members NStorage Reader and VisualTaskRunning call; each of
// its themes is a plain ResourceDictionary of window and text colours.
using System.Windows;
using System.Windows.Media;

namespace WPF.Themes
{
    public static class ThemeManager
    {
        private static readonly string[] names = { "Light", "Dark", "Sky", "Sand", "Forest", "Rose", "Slate" };
        private static readonly Color[] backgrounds = { Colors.White, Color.FromRgb(45, 45, 48), Colors.AliceBlue, Colors.Linen, Colors.Honeydew, Colors.LavenderBlush, Colors.Gainsboro };
        private static readonly Color[] texts = { Colors.Black, Colors.WhiteSmoke, Colors.Navy, Colors.SaddleBrown, Colors.DarkGreen, Colors.Maroon, Colors.DarkSlateGray };

        private static ResourceDictionary applied;

        public static string[] GetThemes()
        {
            return (string[])names.Clone();
        }

        public static void ApplyTheme(Application app, string theme)
        {
            int i = System.Array.IndexOf(names, theme);
            ResourceDictionary dictionary = new ResourceDictionary();
            dictionary[SystemColors.WindowBrushKey] = new SolidColorBrush(backgrounds[i]);
            dictionary[SystemColors.ControlBrushKey] = new SolidColorBrush(backgrounds[i]);
            dictionary[SystemColors.WindowTextBrushKey] = new SolidColorBrush(texts[i]);
            dictionary[SystemColors.ControlTextBrushKey] = new SolidColorBrush(texts[i]);

            if (applied != null)
            {
                app.Resources.MergedDictionaries.Remove(applied);
            }
            app.Resources.MergedDictionaries.Add(dictionary);
            applied = dictionary;
        }
    }
}
