/*
 * Loads two maps from key to reason out of text files under the user's roaming application data
 * folder when the window is built. Pressing a mapped key writes the prefixed reason into Причина.
 * The warn map is checked first, so a key in both maps shows only its warn reason. The hotkey
 * button opens Горячие_клавиши as a modal dialog and passes this window to it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Input;

namespace HelperTool2
{
    /// <summary>
    /// Логика взаимодействия для Программа.xaml
    /// </summary>
    public partial class Программа : Window
    {
        private Dictionary<Key, string> WarnHotkeys;
        private Dictionary<Key, string> MuteHotkeys;

        public Программа()
        {
            InitializeComponent();
            LoadWarnHotkey();
            LoadMuteHotkey();
        }

        public void LoadWarnHotkey()
        {
            WarnHotkeys = LoadHotkeys("WarnHotKey.txt");
        }

        public void LoadMuteHotkey()
        {
            MuteHotkeys = LoadHotkeys("MuteHotKey.txt");
        }

        // Читаем пары строк "..._TextN: причина" и "..._ButtonN: клавиша"
        private static Dictionary<Key, string> LoadHotkeys(string fileName)
        {
            Dictionary<Key, string> hotkeys = new Dictionary<Key, string>();
            string file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "HelperTool2", fileName);
            if (!File.Exists(file))
                return hotkeys;

            string[] lines = File.ReadAllLines(file);
            // Lines are taken two at a time, so with an odd count the last line is dropped; 5
            // lines give pairs 0-1 and 2-3.
            for (int i = 0; i + 1 < lines.Length; i += 2)
            {
                // A line without a colon gives IndexOf -1, so the whole trimmed line is used.
                string reason = lines[i].Substring(lines[i].IndexOf(':') + 1).Trim();
                string keyName = lines[i + 1].Substring(lines[i + 1].IndexOf(':') + 1).Trim();

                // Пару с нераспознанной клавишей пропускаем
                if (Enum.TryParse(keyName, true, out Key key))
                {
                    // A key that appears again later in the file replaces the earlier reason.
                    hotkeys[key] = reason;
                }
            }
            return hotkeys;
        }

        private void Окно_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // A missing file gives an empty map rather than null, so these lookups still work.
            if (WarnHotkeys.TryGetValue(e.Key, out string reason))
            {
                Причина.Text = "Warn: " + reason;
            }
            else if (MuteHotkeys.TryGetValue(e.Key, out reason))
            {
                Причина.Text = "Mute: " + reason;
            }
        }

        private void Горячие_клавиши_Click(object sender, RoutedEventArgs e)
        {
            new Горячие_клавиши(this).ShowDialog();
        }
    }
}
