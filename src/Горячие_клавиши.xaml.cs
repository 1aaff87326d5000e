/*
 * Lets the user edit two lists of rows in grid2, Warn and Mute, where each row pairs a reason
 * TextBox named X_TextN with a ToggleButton X_ButtonN that captures one keyboard key. On Loaded,
 * each list's file under ApplicationData\HelperTool2 is read two lines at a time, invalid or
 * duplicate pairs are dropped, the file is rewritten, rows are cloned to match the pair count and
 * values are filled in by position. Key capture runs through a window PreviewKeyDown handler
 * attached only while a toggle waits, with _currentButton naming that toggle. Saving writes the
 * rows back and calls into прога, and one isAnimating flag lets only one status message fade at a
 * time.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace HelperTool2
{
    /// <summary>
    /// Логика взаимодействия для Горячие_клавиши.xaml
    /// </summary>
    public partial class Горячие_клавиши : Window
    {
        /// <summary>
        /// Object given to the constructor; SaveSettingsWarn and SaveSettingsMute call its
        /// LoadWarnHotkey or LoadMuteHotkey after the matching file has been written and closed.
        /// </summary>
        private Программа прога;
        /// <summary>
        /// One flag shared by every fade in the window (Ошибка, Ошибка2, Ошибка3, Сохранено): while
        /// a fade-in and its delayed fade-out run, any new request to show a message returns at
        /// once, and the fade-out's Completed handler clears it again.
        /// </summary>
        private bool isAnimating = false;
        /// <summary>
        /// Full path of the Warn settings file, holding pairs of lines such as "Warn_Text1: reason"
        /// then "Warn_Button1: F5"; the loader expects the text line first in each pair.
        /// </summary>
        private string WarnFile;
        /// <summary>
        /// Same layout as WarnFile, with Mute_ names.
        /// </summary>
        private string MuteFile;

        /// <summary>
        /// Only builds the two file paths and keeps прога; nothing is read here, the files are
        /// loaded from Окно_Loaded.
        /// </summary>
        public Горячие_клавиши(Программа прога)
        {
            InitializeComponent();
            WarnFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "HelperTool2", "WarnHotKey.txt");
            MuteFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "HelperTool2", "MuteHotKey.txt");
            this.прога = прога;
        }
        /// <summary>
        /// Cleans the Mute file and then rebuilds the Mute rows from it; a missing file leaves the
        /// rows defined in XAML untouched. Validation and the rewrite come first so that the second
        /// read below sees only well-formed pairs, text lines at even indexes and button lines at
        /// odd ones.
        /// </summary>
        private void LoadMuteSettings()
        {
            if (!File.Exists(MuteFile))
                return;

            // Читаем все строки из файла
            List<string> allLines = File.ReadAllLines(MuteFile).ToList();

            // Разбиваем на блоки
            List<List<string>> blocks = SplitIntoBlocks(allLines);

            // Проверяем блоки
            List<List<string>> validBlocks = ValidateMuteBlocks(blocks, false);

            // Перезаписываем файл только валидными блоками
            WriteMuteBlocksToFile(validBlocks);


            List<string> lines = File.ReadAllLines(MuteFile).ToList();
            List<string> oddLines = lines.Where((line, index) => index % 2 != 0).ToList();
            List<string> evenLines = lines.Where((line, index) => index % 2 == 0).ToList();
            // Starts at 1 because the first Mute row already exists; three pairs call
            // AddMuteFromSett twice, giving three rows. An empty cleaned file runs neither loop
            // and leaves the row as it was.
            for (int j = 1; j < oddLines.Count; j++)
            {
                AddMuteFromSett();
            }
            // Controls come back in grid2 child order, which for added rows is creation order, so
            // the j-th TextBox and j-th ToggleButton take the j-th pair whatever numbers the file
            // used; valid blocks 1 and 3 in the file end up in the first and second rows here.
            List<ToggleButton> buttons = LogicalTreeHelper.GetChildren(grid2).OfType<ToggleButton>().Where(tb => tb.Name.StartsWith("Mute_")).ToList();
            List<TextBox> texts = LogicalTreeHelper.GetChildren(grid2).OfType<TextBox>().Where(tb => tb.Name.StartsWith("Mute_")).ToList();
            for (int j = 0; j < oddLines.Count; j++)
            {
                // Splitting with a limit of two keeps everything after the first colon, so a
                // reason that itself contains colons survives intact; key names produced by
                // Key.ToString contain no colon, so the plain split suffices for buttons.
                texts[j].Text = evenLines[j].Split(new[] { ':' }, 2)[1].Trim();
                buttons[j].Content = oddLines[j].Split(':')[1].Trim();
            }
            // Writes the rows straight back, so the file ends up numbered by the current control
            // names, and LoadMuteHotkey is then called on прога.
            SaveSettingsMute();
        }
        /// <summary>
        /// Same sequence as LoadMuteSettings, applied to WarnFile and the Warn_ rows: clean the
        /// file, add rows for the extra pairs, fill them by position, then save.
        /// </summary>
        private void LoadWarnSettings()
        {
            if (!File.Exists(WarnFile))
                return;

            // Читаем все строки из файла
            List<string> allLines = File.ReadAllLines(WarnFile).ToList();

            // Разбиваем на блоки
            List<List<string>> blocks = SplitIntoBlocks(allLines);

            // Проверяем блоки
            List<List<string>> validBlocks = ValidateWarnBlocks(blocks, true);

            // Перезаписываем файл только валидными блоками
            WriteWarnBlocksToFile(validBlocks);


            List<string> lines = File.ReadAllLines(WarnFile).ToList();
            List<string> oddLines = lines.Where((line, index) => index % 2 != 0).ToList();
            List<string> evenLines = lines.Where((line, index) => index % 2 == 0).ToList();
            // One Warn row is already present, so only pairs beyond the first need
            // AddWarnFromSett.
            for (int j = 1; j < oddLines.Count; j++)
            {
                AddWarnFromSett();
            }
            List<ToggleButton> buttons = LogicalTreeHelper.GetChildren(grid2).OfType<ToggleButton>().Where(tb => tb.Name.StartsWith("Warn_")).ToList();
            List<TextBox> texts = LogicalTreeHelper.GetChildren(grid2).OfType<TextBox>().Where(tb => tb.Name.StartsWith("Warn_")).ToList();
            for (int j = 0; j < oddLines.Count; j++)
            {
                texts[j].Text = evenLines[j].Split(new[] { ':' }, 2)[1].Trim();
                buttons[j].Content = oddLines[j].Split(':')[1].Trim();
            }
            SaveSettingsWarn();
        }

        /// <summary>
        /// Groups the lines into consecutive pairs, each holding [text line, button line] in file
        /// order, without looking at their content. A trailing line with no partner is dropped:
        /// five lines give two blocks, and the fifth line disappears once the file is rewritten
        /// from the blocks.
        /// </summary>
        private static List<List<string>> SplitIntoBlocks(List<string> lines)
        {
            List<List<string>> blocks = new List<List<string>>();

            // Разбиваем на блоки по 2 строки
            for (int i = 0; i < lines.Count; i += 2)
            {
                if (i + 1 < lines.Count)
                {
                    blocks.Add(new List<string>
        {
            lines[i],    // строка текста
            lines[i + 1] // строка кнопки
        });
                }
            }

            return blocks;
        }

        /// <summary>
        /// Keeps the Warn blocks that pass IsValidWarnBlock, in their original order. The HashSet
        /// lives across the whole loop, so the first block using a key wins and every later block
        /// with the same key is dropped.
        /// </summary>
        private static List<List<string>> ValidateWarnBlocks(List<List<string>> blocks, bool isWarn)
        {
            List<List<string>> validBlocks = new List<List<string>>();
            HashSet<string> existingButtonValues = new HashSet<string>();

            foreach (List<string> block in blocks)
            {
                if (IsValidWarnBlock(block, isWarn, existingButtonValues))
                {
                    validBlocks.Add(block);
                }
            }

            return validBlocks;
        }

        /// <summary>
        /// Mute counterpart of ValidateWarnBlocks with its own key set, so one key may appear once
        /// in the Mute file and once in the Warn file.
        /// </summary>
        private static List<List<string>> ValidateMuteBlocks(List<List<string>> blocks, bool isWarn)
        {
            List<List<string>> validBlocks = new List<List<string>>();
            HashSet<string> existingButtonValues = new HashSet<string>();

            foreach (List<string> block in blocks)
            {
                if (IsValidMuteBlock(block, isWarn, existingButtonValues))
                {
                    validBlocks.Add(block);
                }
            }

            return validBlocks;
        }

        /// <summary>
        /// Accepts a pair only when both lines are non-blank, carry the same block number, start
        /// with Warn_TextN: and Warn_ButtonN:, have non-empty values after the first colon, name a
        /// permitted key, and use a key no earlier accepted block used. Only a fully accepted block
        /// records its key, so a rejected block never causes a later one to be rejected.
        /// </summary>
        private static bool IsValidWarnBlock(List<string> block, bool isWarn, HashSet<string> existingButtonValues)
        {
            // Проверяем структуру блока
            if (block == null || block.Count != 2)
                return false;

            // Извлекаем и проверяем данные
            string textLine = block[0];
            string buttonLine = block[1];

            // Проверяем что строки не пустые
            if (string.IsNullOrEmpty(textLine.Trim()) || string.IsNullOrEmpty(buttonLine.Trim()))
                return false;

            // Проверяем номера блоков
            int textBlockNumber = ExtractBlockNumber(textLine);
            // ExtractBlockNumber gives -1 on any parse failure; the two numbers must also match,
            // so Warn_Text2 paired with Warn_Button3 is rejected even when both values are fine.
            int buttonBlockNumber = ExtractBlockNumber(buttonLine);

            if (textBlockNumber == -1 || buttonBlockNumber == -1 || textBlockNumber != buttonBlockNumber)
                return false;

            // Проверяем правильность префиксов
            if (!textLine.StartsWith($"Warn_Text{textBlockNumber}:") ||
                !buttonLine.StartsWith($"Warn_Button{buttonBlockNumber}:"))
                return false;

            // Извлекаем названия и проверяем их
            string textName = textLine.Substring(textLine.IndexOf(':') + 1).Trim();
            // Values are the rest of the line after the first colon, trimmed; the save format puts
            // a space after the colon, which Trim removes.
            string buttonValue = buttonLine.Substring(buttonLine.IndexOf(':') + 1).Trim();

            // Проверяем что названия не пустые
            if (string.IsNullOrEmpty(textName) || string.IsNullOrEmpty(buttonValue))
                return false;

            // Проверяем валидность клавиши
            if (!IsValidKey(buttonValue))
                return false;

            // Проверяем уникальность кнопки
            if (existingButtonValues.Contains(buttonValue))
                return false;

            // Recorded only after every other check passed, so the set holds just the keys of
            // accepted blocks.
            existingButtonValues.Add(buttonValue);
            return true;
        }

        /// <summary>
        /// Same checks as IsValidWarnBlock, with Mute_Text and Mute_Button prefixes.
        /// </summary>
        private static bool IsValidMuteBlock(List<string> block, bool isWarn, HashSet<string> existingButtonValues)
        {
            // Проверяем структуру блока
            if (block == null || block.Count != 2)
                return false;

            // Извлекаем и проверяем данные
            string textLine = block[0];
            string buttonLine = block[1];

            // Проверяем что строки не пустые
            if (string.IsNullOrEmpty(textLine.Trim()) || string.IsNullOrEmpty(buttonLine.Trim()))
                return false;

            // Проверяем номера блоков
            int textBlockNumber = ExtractBlockNumber(textLine);
            int buttonBlockNumber = ExtractBlockNumber(buttonLine);

            if (textBlockNumber == -1 || buttonBlockNumber == -1 || textBlockNumber != buttonBlockNumber)
                return false;

            // Проверяем правильность префиксов
            if (!textLine.StartsWith($"Mute_Text{textBlockNumber}:") ||
                !buttonLine.StartsWith($"Mute_Button{buttonBlockNumber}:"))
                return false;

            // Извлекаем названия и проверяем их
            string textName = textLine.Substring(textLine.IndexOf(':') + 1).Trim();
            string buttonValue = buttonLine.Substring(buttonLine.IndexOf(':') + 1).Trim();

            // Проверяем что названия не пустые
            if (string.IsNullOrEmpty(textName) || string.IsNullOrEmpty(buttonValue))
                return false;

            // Проверяем валидность клавиши
            if (!IsValidKey(buttonValue))
                return false;

            // Проверяем уникальность кнопки
            if (existingButtonValues.Contains(buttonValue))
                return false;

            existingButtonValues.Add(buttonValue);
            return true;
        }

        /// <summary>
        /// Takes the characters between the first underscore and the first colon, strips Text and
        /// Button, and parses what is left. Example: "Warn_Button12: F5" gives "Button12", then
        /// "12", then 12. A line with no colon makes the substring length negative, which throws,
        /// and the catch turns that and any parse failure into -1.
        /// </summary>
        private static int ExtractBlockNumber(string line)
        {
            try
            {
                string numberPart = line.Substring(line.IndexOf('_') + 1,
                    line.IndexOf(':') - line.IndexOf('_') - 1);

                // Убираем текстовые части
                numberPart = numberPart.Replace("Text", "").Replace("Button", "");

                return int.Parse(numberPart);
            }
            catch
            {
                return -1;
            }
        }

        /// <summary>
        /// Parses the name case-insensitively into a WPF Key. Enum.Parse also accepts numeric
        /// strings, so IsDefined rejects numbers that name no member. Escape, LeftCtrl and Return
        /// are excluded, matching the keys the capture handlers never store; Enter has the same
        /// value as Return and is excluded too. Text that names no key, such as the Клавиша
        /// placeholder, ends in the catch and yields false.
        /// </summary>
        private static bool IsValidKey(string key)
        {
            try
            {
                Key keyValue = (Key)Enum.Parse(typeof(Key), key, true);
                return Enum.IsDefined(typeof(Key), keyValue) &&
                       keyValue != Key.Escape &&
                       keyValue != Key.LeftCtrl &&
                       keyValue != Key.Return;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Overwrites the Warn file with the given pairs, text line then button line, so the second
        /// read in LoadWarnSettings sees exactly the accepted blocks; an empty list leaves an empty
        /// file. The path built here is the same as WarnFile.
        /// </summary>
        private static void WriteWarnBlocksToFile(List<List<string>> blocks)
        {
            using (StreamWriter writer = new StreamWriter(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "HelperTool2", "WarnHotKey.txt")))
            {
                foreach (List<string> block in blocks)
                {
                    writer.WriteLine(block[0]); // Warn_Text строка
                    writer.WriteLine(block[1]); // Warn_Button строка
                }
            }
        }

        /// <summary>
        /// Mute counterpart of WriteWarnBlocksToFile, targeting the same path as MuteFile.
        /// </summary>
        private static void WriteMuteBlocksToFile(List<List<string>> blocks)
        {
            using (StreamWriter writer = new StreamWriter(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "HelperTool2", "MuteHotKey.txt")))
            {
                foreach (List<string> block in blocks)
                {
                    writer.WriteLine(block[0]); // Mute_Text строка
                    writer.WriteLine(block[1]); // Mute_Button строка
                }
            }
        }

        /// <summary>
        /// Closes the window; this handler itself writes nothing to the settings files.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// DragMove moves the window with the mouse and must run while the left button is down,
        /// which this event provides.
        /// </summary>
        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }
        /// <summary>
        /// Attached to the window's PreviewKeyDown only while a Warn toggle waits for a key, so it
        /// sees each key before the focused control does. Escape clears the binding back to
        /// Клавиша, LeftCtrl and Return are refused with a message, a key already shown by another
        /// Warn toggle is refused, and any other key is stored as the toggle's content, ending
        /// capture.
        /// </summary>
        private void Window_PreviewKeyDownWarn(object sender, KeyEventArgs e)
        {
            if (_currentButton == null) return;

            // Escape сбрасывает назначение клавиши
            string keyName = e.Key == Key.Escape ? "Клавиша" : e.Key.ToString();
            // Computed before the forbidden-key test; for Escape the name is Клавиша, which
            // CheckKeyUsage never reports as used, so Escape always reaches the assignment at the
            // end.
            bool isKeyUsed = CheckKeyUsage(keyName, _currentButton, "Warn");

            // Refused keys leave capture running: the toggle keeps showing "..." and the handler
            // stays attached, so the user can simply press another key.
            if (e.Key == Key.LeftCtrl || e.Key == Key.Return)
            {
                // While any message is fading, the key press is ignored entirely rather than
                // queued.
                if (isAnimating) return;
                isAnimating = true;

                DoubleAnimation fadeIn = new DoubleAnimation
                {
                    To = 1,
                    From = 0,
                    Duration = TimeSpan.FromSeconds(0.3)
                };

                // Started only from fadeIn's Completed handler, so the one-second BeginTime holds
                // the message fully visible before it fades; the whole show-hold-hide sequence
                // lasts about 1.6 seconds.
                DoubleAnimation fadeOut = new DoubleAnimation
                {
                    To = 0,
                    From = 1,
                    Duration = TimeSpan.FromSeconds(0.3),
                    BeginTime = TimeSpan.FromSeconds(1)
                };

                fadeIn.Completed += (s, a) =>
                {
                    Ошибка3.BeginAnimation(OpacityProperty, fadeOut);
                };

                fadeOut.Completed += (s, a) =>
                {
                    // Puts this text back after the fade, because the used-key branch below shows
                    // Ошибка3 without setting its text and so displays whatever is left here.
                    Ошибка3.Content = "Клавиша уже была назначена!";
                    isAnimating = false;
                };

                Ошибка3.Content = "Нельзя использовать эту клавишу!";
                Ошибка3.BeginAnimation(OpacityProperty, fadeIn);
                return;
            }

            // Another Warn toggle already shows this key: capture stays active and only the
            // Ошибка3 message flashes.
            if (isKeyUsed)
            {
                if (isAnimating) return;
                isAnimating = true;

                DoubleAnimation fadeIn = new DoubleAnimation
                {
                    To = 1,
                    From = 0,
                    Duration = TimeSpan.FromSeconds(0.3)
                };

                DoubleAnimation fadeOut = new DoubleAnimation
                {
                    To = 0,
                    From = 1,
                    Duration = TimeSpan.FromSeconds(0.3),
                    BeginTime = TimeSpan.FromSeconds(1)
                };

                fadeIn.Completed += (s, a) =>
                {
                    Ошибка3.BeginAnimation(OpacityProperty, fadeOut);
                };

                fadeOut.Completed += (s, a) =>
                {
                    isAnimating = false;
                };

                Ошибка3.BeginAnimation(OpacityProperty, fadeIn);
                return;
            }

            // Successful capture: the key name becomes the content, focus and the checked state
            // are dropped, the handler is detached so later key presses are not captured, and
            // _currentButton is cleared so any stray call returns at the top.
            _currentButton.Content = keyName;
            Keyboard.ClearFocus();
            _currentButton.IsChecked = false;
            PreviewKeyDown -= Window_PreviewKeyDownWarn;
            _currentButton = null;
        }

        /// <summary>
        /// Same flow as Window_PreviewKeyDownWarn, but duplicates are looked for among Mute toggles
        /// only.
        /// </summary>
        private void Window_PreviewKeyDownMute(object sender, KeyEventArgs e)
        {
            if (_currentButton == null) return;

            // Escape сбрасывает назначение клавиши
            string keyName = e.Key == Key.Escape ? "Клавиша" : e.Key.ToString();
            bool isKeyUsed = CheckKeyUsage(keyName, _currentButton, "Mute");

            if (e.Key == Key.LeftCtrl || e.Key == Key.Return)
            {
                if (isAnimating) return;
                isAnimating = true;

                DoubleAnimation fadeIn = new DoubleAnimation
                {
                    To = 1,
                    From = 0,
                    Duration = TimeSpan.FromSeconds(0.3)
                };

                DoubleAnimation fadeOut = new DoubleAnimation
                {
                    To = 0,
                    From = 1,
                    Duration = TimeSpan.FromSeconds(0.3),
                    BeginTime = TimeSpan.FromSeconds(1)
                };

                fadeIn.Completed += (s, a) =>
                {
                    Ошибка3.BeginAnimation(OpacityProperty, fadeOut);
                };

                fadeOut.Completed += (s, a) =>
                {
                    Ошибка3.Content = "Клавиша уже была назначена!";
                    isAnimating = false;
                };

                Ошибка3.Content = "Нельзя использовать эту клавишу!";
                Ошибка3.BeginAnimation(OpacityProperty, fadeIn);
                return;
            }

            if (isKeyUsed)
            {
                if (isAnimating) return;
                isAnimating = true;

                DoubleAnimation fadeIn = new DoubleAnimation
                {
                    To = 1,
                    From = 0,
                    Duration = TimeSpan.FromSeconds(0.3)
                };

                DoubleAnimation fadeOut = new DoubleAnimation
                {
                    To = 0,
                    From = 1,
                    Duration = TimeSpan.FromSeconds(0.3),
                    BeginTime = TimeSpan.FromSeconds(1)
                };

                fadeIn.Completed += (s, a) =>
                {
                    Ошибка3.BeginAnimation(OpacityProperty, fadeOut);
                };

                fadeOut.Completed += (s, a) =>
                {
                    isAnimating = false;
                };

                Ошибка3.BeginAnimation(OpacityProperty, fadeIn);
                return;
            }

            _currentButton.Content = keyName;
            Keyboard.ClearFocus();
            _currentButton.IsChecked = false;
            PreviewKeyDown -= Window_PreviewKeyDownMute;
            _currentButton = null;
        }

        /// <summary>
        /// Scans the direct children of grid2 for another toggle of the same kind whose content
        /// equals keyName; kind comes from the name containing Warn or Mute. Example: Warn_Button1
        /// shows F5 and F5 is pressed for Warn_Button2, giving true, while F5 pressed for
        /// Mute_Button1 gives false. Content Клавиша is never counted as a use, so any number of
        /// rows may be unassigned.
        /// </summary>
        private bool CheckKeyUsage(string keyName, ToggleButton currentButton, string buttonType)
        {
            // Проверяем все кнопки, кроме текущей
            foreach (var child in grid2.Children)
            {
                if (child is ToggleButton btn && btn != currentButton)
                {
                    // Проверяем только в соответствующем типе кнопок
                    if (IsWarnButton(btn) && buttonType == "Warn")
                    {
                        if (btn.Content?.ToString() == keyName && btn.Content.ToString() != "Клавиша")
                        {
                            return true; // Клавиша уже используется в Warn
                        }
                    }
                    else if (IsMuteButton(btn) && buttonType == "Mute")
                    {
                        if (btn.Content?.ToString() == keyName && btn.Content.ToString() != "Клавиша")
                        {
                            return true; // Клавиша уже используется в Mute
                        }
                    }
                }
            }
            return false;
        }

        // Вспомогательные методы для определения типа кнопки по имени
        private bool IsWarnButton(ToggleButton button)
        {
            return button.Name.Contains("Warn");
        }

        private bool IsMuteButton(ToggleButton button)
        {
            return button.Name.Contains("Mute");
        }

        /// <summary>
        /// The toggle currently waiting for a key, or null when no capture runs; set by
        /// Button_Click_1 or Button_Click_2 and cleared once a key is stored.
        /// </summary>
        private ToggleButton _currentButton;

        /// <summary>
        /// Starts key capture for a Warn toggle: shows "...", keeps it checked and attaches the
        /// Warn key handler. Removing before adding leaves exactly one subscription, since removing
        /// a handler that is not attached does nothing; clicking another toggle just retargets
        /// _currentButton.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            if (sender is ToggleButton button && button.Name.StartsWith("Warn_"))
            {
                button.Content = "...";
                button.IsChecked = true;
                PreviewKeyDown -= Window_PreviewKeyDownWarn; // Не подписываемся дважды при повторном нажатии
                PreviewKeyDown += Window_PreviewKeyDownWarn;
                _currentButton = button; // Сохраняем ссылку на кнопку
            }
        }

        /// <summary>
        /// Mute counterpart of Button_Click_1, attaching Window_PreviewKeyDownMute instead.
        /// </summary>
        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            if (sender is ToggleButton button && button.Name.StartsWith("Mute_"))
            {
                button.Content = "...";
                button.IsChecked = true;
                PreviewKeyDown -= Window_PreviewKeyDownMute; // Не подписываемся дважды при повторном нажатии
                PreviewKeyDown += Window_PreviewKeyDownMute;
                _currentButton = button; // Сохраняем ссылку на кнопку
            }
        }

        /// <summary>
        /// Clears the placeholder when the box gains focus, so typing starts from empty; text the
        /// user already entered is kept.
        /// </summary>
        private void WarnText_GotFocus(object sender, RoutedEventArgs e)
        {
            if (sender is TextBox textBox && textBox.Name.StartsWith("Warn_"))
            {
                textBox.KeyDown += WarnText_KeyDown;

                if (textBox.Text == "Введите причину сюда")
                {
                    textBox.Text = "";
                }
            }
        }

        /// <summary>
        /// Clears the Mute placeholder, Введите причину(ы), on focus; any other text is left alone.
        /// </summary>
        private void MuteText_GotFocus(object sender, RoutedEventArgs e)
        {
            if (sender is TextBox textBox && textBox.Name.StartsWith("Mute_"))
            {
                textBox.KeyDown += WarnText_KeyDown;

                if (textBox.Text == "Введите причину(ы)")
                {
                    textBox.Text = "";
                }
            }
        }

        /// <summary>
        /// Puts the placeholder back when the box is left empty; that placeholder is what
        /// Button_Click_3 and SaveSettingsWarn treat as an unfilled reason.
        /// </summary>
        private void WarnText_LostFocus(object sender, RoutedEventArgs e)
        {
            if (sender is TextBox textBox && textBox.Name.StartsWith("Warn_"))
            {
                textBox.KeyDown -= WarnText_KeyDown;

                if (string.IsNullOrEmpty(textBox.Text))
                {
                    textBox.Text = "Введите причину сюда";
                }
            }
        }

        /// <summary>
        /// Restores the Mute placeholder, which differs from the Warn one; each save and check
        /// compares against its own placeholder.
        /// </summary>
        private void MuteText_LostFocus(object sender, RoutedEventArgs e)
        {
            if (sender is TextBox textBox && textBox.Name.StartsWith("Mute_"))
            {
                textBox.KeyDown -= WarnText_KeyDown;

                if (string.IsNullOrEmpty(textBox.Text))
                {
                    textBox.Text = "Введите причину(ы)";
                }
            }
        }

        /// <summary>
        /// Escape or Return leaves the box: logical focus in its focus scope moves to Goryach and
        /// keyboard focus is cleared, which raises LostFocus and so may restore the placeholder.
        /// Escape also discards the typed text by writing the placeholder back.
        /// </summary>
        private void WarnText_KeyDown(object sender, KeyEventArgs e)
        {
            if (sender is TextBox textBox && textBox.Name.StartsWith("Warn_"))
            {
                // Проверяем Escape или Enter для отключения фокуса
                if (e.Key == Key.Escape || e.Key == Key.Return)
                {
                    // Убираем фокус с TextBox
                    FocusManager.SetFocusedElement(FocusManager.GetFocusScope(textBox), Goryach);
                    Keyboard.ClearFocus();

                    // Если это Escape, возвращаем стандартный текст
                    if (e.Key == Key.Escape)
                    {
                        textBox.Text = "Введите причину сюда";
                    }
                }
            }
        }

        /// <summary>
        /// Mute counterpart of WarnText_KeyDown, restoring the Mute placeholder on Escape.
        /// </summary>
        private void MuteText_KeyDown(object sender, KeyEventArgs e)
        {
            if (sender is TextBox textBox && textBox.Name.StartsWith("Mute_"))
            {
                // Проверяем Escape или Enter для отключения фокуса
                if (e.Key == Key.Escape || e.Key == Key.Return)
                {
                    // Убираем фокус с TextBox
                    FocusManager.SetFocusedElement(FocusManager.GetFocusScope(textBox), Goryach);
                    Keyboard.ClearFocus();

                    // Если это Escape, возвращаем стандартный текст
                    if (e.Key == Key.Escape)
                    {
                        textBox.Text = "Введите причину(ы)";
                    }
                }
            }
        }

        /// <summary>
        /// Save action. Walks the direct children of grid2 and stops at the first toggle still
        /// showing Клавиша or "...", or the first text box that is blank or holds either
        /// placeholder, then shows the Ошибка message. Only when every row is filled are both files
        /// written, Warn first, followed by the Сохранено message.
        /// </summary>
        private void Button_Click_3(object sender, RoutedEventArgs e)
        {
            bool hasEmptyFields = false;

            // Проверяем все ToggleButton (HotKey кнопки)
            foreach (var child in grid2.Children)
            {
                if (child is ToggleButton toggleButton)
                {
                    if (toggleButton.Content.ToString() == "Клавиша" ||
                        toggleButton.Content.ToString() == "...")
                    {
                        hasEmptyFields = true;
                        break;
                    }
                }
                else if (child is TextBox textBox)
                {
                    // Проверяем все TextBox (текстовые поля)
                    if (string.IsNullOrWhiteSpace(textBox.Text) ||
                        textBox.Text == "Введите причину сюда" ||
                        textBox.Text == "Введите причину(ы)")
                    {
                        hasEmptyFields = true;
                        break;
                    }
                }
            }

            if (hasEmptyFields)
            {
                // Если есть пустые поля - показываем ошибку
                PlayErrorAnimation();
            }
            else
            {
                // Все поля заполнены - сохраняем и показываем успех
                SaveSettingsWarn();
                SaveSettingsMute();
                PlaySaveAnimation();
            }
        }

        /// <summary>
        /// Fades Ошибка in over 0.3 s, holds it for one second, fades it out over 0.3 s and then
        /// releases isAnimating; does nothing if another message is already animating.
        /// </summary>
        private void PlayErrorAnimation()
        {
            if (isAnimating) return;
            isAnimating = true;

            DoubleAnimation fadeIn = new DoubleAnimation
            {
                To = 1,
                From = 0,
                Duration = TimeSpan.FromSeconds(0.3)
            };

            DoubleAnimation fadeOut = new DoubleAnimation
            {
                To = 0,
                From = 1,
                Duration = TimeSpan.FromSeconds(0.3),
                BeginTime = TimeSpan.FromSeconds(1)
            };

            fadeIn.Completed += (s, a) =>
            {
                Ошибка.BeginAnimation(OpacityProperty, fadeOut);
            };

            fadeOut.Completed += (s, a) =>
            {
                isAnimating = false;
            };

            Ошибка.BeginAnimation(OpacityProperty, fadeIn);
        }

        /// <summary>
        /// Same timing as PlayErrorAnimation, applied to the Сохранено label.
        /// </summary>
        private void PlaySaveAnimation()
        {
            if (isAnimating) return;
            isAnimating = true;

            DoubleAnimation fadeIn = new DoubleAnimation
            {
                To = 1,
                From = 0,
                Duration = TimeSpan.FromSeconds(0.3)
            };

            DoubleAnimation fadeOut = new DoubleAnimation
            {
                To = 0,
                From = 1,
                Duration = TimeSpan.FromSeconds(0.3),
                BeginTime = TimeSpan.FromSeconds(1)
            };

            fadeIn.Completed += (s, a) =>
            {
                Сохранено.BeginAnimation(OpacityProperty, fadeOut);
            };

            fadeOut.Completed += (s, a) =>
            {
                isAnimating = false;
            };

            Сохранено.BeginAnimation(OpacityProperty, fadeIn);
        }

        /// <summary>
        /// Ends a capture abandoned by moving focus away: unchecks the toggle and, if it still
        /// shows "...", detaches the key handler and resets the content to Клавиша. A toggle that
        /// already received a key keeps it.
        /// </summary>
        private void WarnButton_LostFocus(object sender, RoutedEventArgs e)
        {
            if (sender is ToggleButton button && button.Name.StartsWith("Warn_"))
            {
                button.IsChecked = false;

                // Если клавиша осталась в состоянии "ожидания" - сбрасываем
                if (button.Content.ToString() == "...")
                {
                    PreviewKeyDown -= Window_PreviewKeyDownWarn;
                    button.Content = "Клавиша";
                }
            }
        }

        /// <summary>
        /// Mute counterpart of WarnButton_LostFocus, detaching Window_PreviewKeyDownMute.
        /// </summary>
        private void MuteButton_LostFocus(object sender, RoutedEventArgs e)
        {
            if (sender is ToggleButton button && button.Name.StartsWith("Mute_"))
            {
                button.IsChecked = false;

                // Если клавиша осталась в состоянии "ожидания" - сбрасываем
                if (button.Content.ToString() == "...")
                {
                    PreviewKeyDown -= Window_PreviewKeyDownMute;
                    button.Content = "Клавиша";
                }
            }
        }

        /// <summary>
        /// Clicking the window ends any editing in progress. First a synthetic KeyDown with Return
        /// is raised on every TextBox in grid2's visual tree, the key the text handlers treat as
        /// leaving the box. Then a synthetic PreviewKeyDown with Escape is raised on every toggle;
        /// as a tunneling event it passes through the window, so an attached capture handler
        /// receives Escape and resets its toggle to Клавиша, and later raises find _currentButton
        /// null.
        /// </summary>
        private void Окно_MouseButtonDown(object sender, MouseButtonEventArgs e)
        {
            foreach (TextBox textBox in FindVisualChildren<TextBox>(grid2))
            {
                // A timestamp of 0 is enough, as the handlers shown here read only the Key.
                KeyEventArgs fakeEvent = new KeyEventArgs(Keyboard.PrimaryDevice, PresentationSource.FromVisual(textBox), 0, Key.Return)
                {
                    RoutedEvent = UIElement.KeyDownEvent
                };
                textBox.RaiseEvent(fakeEvent);
            }

            foreach (ToggleButton button in FindVisualChildren<ToggleButton>(grid2))
            {
                KeyEventArgs fakeEvent = new KeyEventArgs(Keyboard.PrimaryDevice, PresentationSource.FromVisual(button), 0, Key.Escape)
                {
                    RoutedEvent = UIElement.PreviewKeyDownEvent
                };
                button.RaiseEvent(fakeEvent);
            }
        }

        /// <summary>
        /// Depth-first walk of the visual tree below depObj, yielding each match before its own
        /// descendants; a match's children are still searched, so nested matches are found too. A
        /// null root yields nothing.
        /// </summary>
        private static IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj) where T : DependencyObject
        {
            if (depObj != null)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
                    if (child != null && child is T)
                    {
                        yield return (T)child;
                    }

                    foreach (T childOfChild in FindVisualChildren<T>(child))
                    {
                        yield return childOfChild;
                    }
                }
            }
        }

        /// <summary>
        /// Writes the Warn rows to WarnFile in grid2's logical child order, one "Name: value" line
        /// per filled control, replacing the previous file. A toggle still showing Клавиша and a
        /// text box that is blank or holds the placeholder write nothing, so only rows with both
        /// parts filled give a complete pair. The directory is created first because StreamWriter
        /// does not create folders.
        /// </summary>
        private void SaveSettingsWarn()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(WarnFile));

            using (StreamWriter writer = new StreamWriter(WarnFile))
            {
                // Получаем все элементы из Grid
                System.Collections.IEnumerable children = LogicalTreeHelper.GetChildren(grid2);

                // Сохраняем только активные элементы
                foreach (var child in children)
                {
                    if (child is ToggleButton button && button.Name.StartsWith("Warn_"))
                    {
                        if (button.Content.ToString() != "Клавиша")
                        {
                            // Example line: "Warn_Button2: F5"; the space after the colon is
                            // trimmed away again when the file is loaded.
                            writer.WriteLine($"{button.Name}: {button.Content}");
                        }
                    }
                    else if (child is TextBox textBox && textBox.Name.StartsWith("Warn_"))
                    {
                        // Сохраняем если это не placeholder текст
                        if (textBox.Text != "Введите причину сюда" && !string.IsNullOrWhiteSpace(textBox.Text))
                        {
                            writer.WriteLine(textBox.Name + ": " + textBox.Text);
                        }
                    }
                }
            }

            // Called after the using block has disposed the writer, so the file is complete and
            // closed by the time прога reads from this method.
            прога.LoadWarnHotkey();
        }

        /// <summary>
        /// Mute counterpart of SaveSettingsWarn, writing MuteFile and then calling LoadMuteHotkey
        /// on прога.
        /// </summary>
        private void SaveSettingsMute()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(MuteFile));

            using (StreamWriter writer = new StreamWriter(MuteFile))
            {
                // Получаем все элементы из Grid
                System.Collections.IEnumerable children = LogicalTreeHelper.GetChildren(grid2);

                // Сохраняем только активные элементы
                foreach (var child in children)
                {
                    if (child is ToggleButton button && button.Name.StartsWith("Mute_"))
                    {
                        if (button.Content.ToString() != "Клавиша")
                        {
                            writer.WriteLine($"{button.Name}: {button.Content}");
                        }
                    }
                    else if (child is TextBox textBox && textBox.Name.StartsWith("Mute_"))
                    {
                        // Сохраняем если это не placeholder текст
                        if (textBox.Text != "Введите причину(ы)" && !string.IsNullOrWhiteSpace(textBox.Text))
                        {
                            writer.WriteLine(textBox.Name + ": " + textBox.Text);
                        }
                    }
                }
            }

            прога.LoadMuteHotkey();
        }

        
        /// <summary>
        /// Adds one Mute row during loading, without the fill check AddMute_Click performs, since
        /// LoadMuteSettings fills rows by position right afterwards. It clones the highest-numbered
        /// row, names the copy with the next number, places it 50 units lower, reattaches handlers
        /// and grows the layout.
        /// </summary>
        private void AddMuteFromSett()
        {
            List<FrameworkElement> items = grid2.Children.OfType<FrameworkElement>().ToList();
            List<TextBox> textBoxes = items.OfType<TextBox>().ToList();
            List<ToggleButton> buttons = items.OfType<ToggleButton>().ToList();

            // Находим максимальный номер блока
            int maxNumber = 0;
            foreach (FrameworkElement item in items)
            {
                if (item.Name != null)
                {
                    // Ищем максимальный номер в именах (Mute_Text, Mute_Button)
                    if (item.Name.StartsWith("Mute_Text") || item.Name.StartsWith("Mute_Button"))
                    {
                        // The block number is every digit in the name joined together:
                        // Mute_Button12 gives 12. maxNumber stays 0 when no Mute row exists.
                        string numberStr = new string(item.Name.Where(char.IsDigit).ToArray());
                        if (int.TryParse(numberStr, out int num) && num > maxNumber)
                        {
                            maxNumber = num;
                        }
                    }
                }
            }

            // Находим элементы для максимального номера
            TextBox lastText = textBoxes.FirstOrDefault(tb => tb.Name == $"Mute_Text{maxNumber}");
            ToggleButton lastButton = buttons.FirstOrDefault(tb => tb.Name == $"Mute_Button{maxNumber}");

            // Создаем новые элементы
            TextBox newText = CloneElement(lastText) as TextBox;
            // CloneElement returns null for a missing source, so when no row was found neither
            // element is added.
            if (newText != null)
            {
                newText.Name = $"Mute_Text{maxNumber + 1}";
                newText.Text = "Введите причину(ы) сюда";
                // Each new row sits 50 units below the one it was copied from; UpdateMuteLayout
                // grows grid2 by the same 50.
                newText.Margin = new Thickness(lastText.Margin.Left, lastText.Margin.Top + 50, lastText.Margin.Right, lastText.Margin.Bottom);
                // Event handlers are not part of what XamlWriter saves, so every clone needs its
                // handlers attached again.
                newText.GotFocus += MuteText_GotFocus;
                newText.LostFocus += MuteText_LostFocus;
                newText.KeyDown += MuteText_KeyDown;
                grid2.Children.Add(newText);
            }

            ToggleButton newButton = CloneElement(lastButton) as ToggleButton;
            if (newButton != null)
            {
                newButton.Name = $"Mute_Button{maxNumber + 1}";
                newButton.Content = "Клавиша";
                newButton.Margin = new Thickness(lastButton.Margin.Left, lastButton.Margin.Top + 50, lastButton.Margin.Right, lastButton.Margin.Bottom);
                newButton.Click += Button_Click_2;
                newButton.LostFocus += MuteButton_LostFocus;
                grid2.Children.Add(newButton);
            }
            UpdateMuteLayout();
            CheckDelButtonsAvailability();
        }

        /// <summary>
        /// Warn counterpart of AddMuteFromSett, cloning the highest Warn row during loading.
        /// </summary>
        private void AddWarnFromSett()
        {
            List<FrameworkElement> items = grid2.Children.OfType<FrameworkElement>().ToList();
            List<TextBox> textBoxes = items.OfType<TextBox>().ToList();
            List<ToggleButton> buttons = items.OfType<ToggleButton>().ToList();

            // Находим максимальный номер блока
            int maxNumber = 0;
            foreach (FrameworkElement item in items)
            {
                if (item.Name != null)
                {
                    // Ищем максимальный номер в именах (Warn_Text, Warn_Button)
                    if (item.Name.StartsWith("Warn_Text") || item.Name.StartsWith("Warn_Button"))
                    {
                        string numberStr = new string(item.Name.Where(char.IsDigit).ToArray());
                        if (int.TryParse(numberStr, out int num) && num > maxNumber)
                        {
                            maxNumber = num;
                        }
                    }
                }
            }

            // Находим элементы для максимального номера
            TextBox lastText = textBoxes.FirstOrDefault(tb => tb.Name == $"Warn_Text{maxNumber}");
            ToggleButton lastButton = buttons.FirstOrDefault(tb => tb.Name == $"Warn_Button{maxNumber}");

            // Создаем новые элементы
            TextBox newText = CloneElement(lastText) as TextBox;
            if (newText != null)
            {
                newText.Name = $"Warn_Text{maxNumber + 1}";
                newText.Text = "Введите причину сюда";
                newText.Margin = new Thickness(lastText.Margin.Left, lastText.Margin.Top + 50, lastText.Margin.Right, lastText.Margin.Bottom);
                newText.GotFocus += WarnText_GotFocus;
                newText.LostFocus += WarnText_LostFocus;
                newText.KeyDown += WarnText_KeyDown;
                grid2.Children.Add(newText);
            }

            ToggleButton newButton = CloneElement(lastButton) as ToggleButton;
            if (newButton != null)
            {
                newButton.Name = $"Warn_Button{maxNumber + 1}";
                newButton.Content = "Клавиша";
                newButton.Margin = new Thickness(lastButton.Margin.Left, lastButton.Margin.Top + 50, lastButton.Margin.Right, lastButton.Margin.Bottom);
                newButton.Click += Button_Click_1;
                newButton.LostFocus += WarnButton_LostFocus;
                grid2.Children.Add(newButton);
            }
            UpdateWarnLayout();
            CheckDelButtonsAvailability();
        }

        /// <summary>
        /// User action that appends a Warn row. It finds the highest Warn row number, refuses with
        /// the Ошибка2 message if that row's text is still the placeholder or its key is still
        /// Клавиша, and otherwise clones that row as number maxNumber + 1, fifty units lower.
        /// Example: with rows 1 and 2 filled, a click creates Warn_Text3 and Warn_Button3.
        /// </summary>
        private void AddWarn_Click(object sender, RoutedEventArgs e)
        {
            // Находим последние элементы
            List<FrameworkElement> items = grid2.Children.OfType<FrameworkElement>().ToList();
            List<TextBox> textBoxes = items.OfType<TextBox>().ToList();
            List<ToggleButton> buttons = items.OfType<ToggleButton>().ToList();

            // Находим максимальный номер блока
            int maxNumber = 0;
            foreach (FrameworkElement item in items)
            {
                if (item.Name != null)
                {
                    // Ищем максимальный номер в именах (Warn_Text, Warn_Button)
                    if (item.Name.StartsWith("Warn_Text") || item.Name.StartsWith("Warn_Button"))
                    {
                        string numberStr = new string(item.Name.Where(char.IsDigit).ToArray());
                        if (int.TryParse(numberStr, out int num) && num > maxNumber)
                        {
                            maxNumber = num;
                        }
                    }
                }
            }

            // Находим элементы для максимального номера
            TextBox lastText = textBoxes.FirstOrDefault(tb => tb.Name == $"Warn_Text{maxNumber}");
            ToggleButton lastButton = buttons.FirstOrDefault(tb => tb.Name == $"Warn_Button{maxNumber}");

            // Проверяем последние добавленные элементы
            if ((lastText != null && lastText.Text == "Введите причину сюда") ||
                (lastButton != null && lastButton.Content.ToString() == "Клавиша"))
            {
                // While another message is fading, the refused click does nothing at all, not even
                // the message.
                if (isAnimating) return;
                isAnimating = true;

                DoubleAnimation fadeIn = new DoubleAnimation
                {
                    To = 1,
                    From = 0,
                    Duration = TimeSpan.FromSeconds(0.3)
                };

                DoubleAnimation fadeOut = new DoubleAnimation
                {
                    To = 0,
                    From = 1,
                    Duration = TimeSpan.FromSeconds(0.3),
                    BeginTime = TimeSpan.FromSeconds(1)
                };

                fadeIn.Completed += (s, a) =>
                {
                    Ошибка2.BeginAnimation(OpacityProperty, fadeOut);
                };

                fadeOut.Completed += (s, a) =>
                {
                    isAnimating = false;
                };

                Ошибка2.BeginAnimation(OpacityProperty, fadeIn);
                return;
            }

            // The clone keeps the source's size and style but gets a new name, the placeholder
            // text and fresh handlers.
            TextBox newText = CloneElement(lastText) as TextBox;
            if (newText != null)
            {
                newText.Name = $"Warn_Text{maxNumber + 1}";
                newText.Text = "Введите причину сюда";
                newText.Margin = new Thickness(lastText.Margin.Left, lastText.Margin.Top + 50, lastText.Margin.Right, lastText.Margin.Bottom);
                newText.GotFocus += WarnText_GotFocus;
                newText.LostFocus += WarnText_LostFocus;
                newText.KeyDown += WarnText_KeyDown;
                grid2.Children.Add(newText);
            }

            // The button clone is guarded against a null source explicitly; CloneElement also
            // returns null then, so the outcome matches the text clone.
            ToggleButton newButton = lastButton != null ? CloneElement(lastButton) as ToggleButton : null;
            if (newButton != null)
            {
                newButton.Name = $"Warn_Button{maxNumber + 1}";
                newButton.Content = "Клавиша";
                newButton.Margin = new Thickness(lastButton.Margin.Left, lastButton.Margin.Top + 50, lastButton.Margin.Right, lastButton.Margin.Bottom);
                newButton.Click += Button_Click_1;
                newButton.LostFocus += WarnButton_LostFocus;
                grid2.Children.Add(newButton);
            }
            UpdateWarnLayout();
            CheckDelButtonsAvailability();
        }

        /// <summary>
        /// Copies an element by serializing it to XAML with XamlWriter and parsing it back with
        /// XamlReader, giving a separate element with the same property values. The copy keeps the
        /// source's Name until the caller renames it, and event handlers are not carried over.
        /// </summary>
        private UIElement CloneElement(UIElement original)
        {
            if (original == null) return null;

            string xaml = XamlWriter.Save(original);
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(xaml)))
            {
                using (var reader = new System.Xml.XmlTextReader(stream))
                {
                    return XamlReader.Load(reader) as UIElement;
                }
            }
        }

        /// <summary>
        /// Makes room for one more row: grid2 grows by 50 and the AddWarn and DelWarn buttons move
        /// down 50, the same offset given to the new row; DelWarn_Click undoes exactly this shift.
        /// </summary>
        public void UpdateWarnLayout()
        {
            grid2.Height += 50;
            AddWarn.Margin = new Thickness(AddWarn.Margin.Left, AddWarn.Margin.Top + 50, AddWarn.Margin.Right, AddWarn.Margin.Bottom);
            DelWarn.Margin = new Thickness(DelWarn.Margin.Left, DelWarn.Margin.Top + 50, DelWarn.Margin.Right, DelWarn.Margin.Bottom);
        }

        /// <summary>
        /// Mute counterpart of AddWarn_Click; the fill check compares against the Mute placeholder.
        /// </summary>
        private void AddMute_Click(object sender, RoutedEventArgs e)
        {
            // Находим последние элементы
            List<FrameworkElement> items = grid2.Children.OfType<FrameworkElement>().ToList();
            List<TextBox> textBoxes = items.OfType<TextBox>().ToList();
            List<ToggleButton> buttons = items.OfType<ToggleButton>().ToList();

            // Находим максимальный номер блока
            int maxNumber = 0;
            foreach (FrameworkElement item in items)
            {
                if (item.Name != null)
                {
                    // Ищем максимальный номер в именах (Mute_Text, Mute_Button)
                    if (item.Name.StartsWith("Mute_Text") || item.Name.StartsWith("Mute_Button"))
                    {
                        string numberStr = new string(item.Name.Where(char.IsDigit).ToArray());
                        if (int.TryParse(numberStr, out int num) && num > maxNumber)
                        {
                            maxNumber = num;
                        }
                    }
                }
            }

            // Находим элементы для максимального номера
            TextBox lastText = textBoxes.FirstOrDefault(tb => tb.Name == $"Mute_Text{maxNumber}");
            ToggleButton lastButton = buttons.FirstOrDefault(tb => tb.Name == $"Mute_Button{maxNumber}");

            // Проверяем последние добавленные элементы
            if ((lastText != null && lastText.Text == "Введите причину(ы)") ||
                (lastButton != null && lastButton.Content.ToString() == "Клавиша"))
            {
                if (isAnimating) return;
                isAnimating = true;

                DoubleAnimation fadeIn = new DoubleAnimation
                {
                    To = 1,
                    From = 0,
                    Duration = TimeSpan.FromSeconds(0.3)
                };

                DoubleAnimation fadeOut = new DoubleAnimation
                {
                    To = 0,
                    From = 1,
                    Duration = TimeSpan.FromSeconds(0.3),
                    BeginTime = TimeSpan.FromSeconds(1)
                };

                fadeIn.Completed += (s, a) =>
                {
                    Ошибка2.BeginAnimation(OpacityProperty, fadeOut);
                };

                fadeOut.Completed += (s, a) =>
                {
                    isAnimating = false;
                };

                Ошибка2.BeginAnimation(OpacityProperty, fadeIn);
                return;
            }

            TextBox newText = CloneElement(lastText) as TextBox;
            if (newText != null)
            {
                newText.Name = $"Mute_Text{maxNumber + 1}";
                newText.Text = "Введите причину(ы)";
                newText.Margin = new Thickness(lastText.Margin.Left, lastText.Margin.Top + 50, lastText.Margin.Right, lastText.Margin.Bottom);
                newText.GotFocus += MuteText_GotFocus;
                newText.LostFocus += MuteText_LostFocus;
                newText.KeyDown += MuteText_KeyDown;
                grid2.Children.Add(newText);
            }

            ToggleButton newButton = lastButton != null ? CloneElement(lastButton) as ToggleButton : null;
            if (newButton != null)
            {
                newButton.Name = $"Mute_Button{maxNumber + 1}";
                newButton.Content = "Клавиша";
                newButton.Margin = new Thickness(lastButton.Margin.Left, lastButton.Margin.Top + 50, lastButton.Margin.Right, lastButton.Margin.Bottom);
                newButton.Click += Button_Click_2;
                newButton.LostFocus += MuteButton_LostFocus;
                grid2.Children.Add(newButton);
            }
            UpdateMuteLayout();
            CheckDelButtonsAvailability();
        }

        /// <summary>
        /// Mute counterpart of UpdateWarnLayout, moving AddMute and DelMute.
        /// </summary>
        public void UpdateMuteLayout()
        {
            grid2.Height += 50;
            AddMute.Margin = new Thickness(AddMute.Margin.Left, AddMute.Margin.Top + 50, AddMute.Margin.Right, AddMute.Margin.Bottom);
            DelMute.Margin = new Thickness(DelMute.Margin.Left, DelMute.Margin.Top + 50, DelMute.Margin.Right, DelMute.Margin.Bottom);
        }

        /// <summary>
        /// Removes the highest-numbered Warn row and undoes one UpdateWarnLayout shift. Row 1 is
        /// never removed: when the highest number is 1 or no Warn row exists, DelWarn is disabled
        /// instead. Example: rows 1 to 3 exist, one click removes Warn_Text3 and Warn_Button3,
        /// grid2 shrinks by 50 and both buttons move up 50.
        /// </summary>
        private void DelWarn_Click(object sender, RoutedEventArgs e)
        {
            List<FrameworkElement> items = grid2.Children.OfType<FrameworkElement>()
                .Where(el => el.Name.StartsWith("Warn_Text") || el.Name.StartsWith("Warn_Button"))
                .ToList();

            // Находим существующие номера блоков
            List<int> existingNumbers = new List<int>();
            // Numbers are read as every digit in the name, as in the add methods.
            foreach (FrameworkElement item in items)
            {
                string numberStr = new string(item.Name.Where(char.IsDigit).ToArray());
                if (int.TryParse(numberStr, out int num))
                {
                    existingNumbers.Add(num);
                }
            }

            if (existingNumbers.Count == 0)
            {
                DelWarn.IsEnabled = false;
                return;
            }

            // Находим максимальный существующий номер
            int maxNumber = existingNumbers.Max();

            if (maxNumber > 1)
            {
                // Ищем элементы только существующего номера
                List<FrameworkElement> lastItems = grid2.Children.OfType<FrameworkElement>()
                    .Where(el => el.Name == $"Warn_Text{maxNumber}" || el.Name == $"Warn_Button{maxNumber}")
                    .ToList();

                // lastItems is a separate list, so removing from grid2.Children here does not
                // disturb the enumeration.
                foreach (FrameworkElement item in lastItems)
                {
                    grid2.Children.Remove(item);
                }

                grid2.Height -= 50;
                AddWarn.Margin = new Thickness(AddWarn.Margin.Left, AddWarn.Margin.Top - 50, AddWarn.Margin.Right, AddWarn.Margin.Bottom);
                DelWarn.Margin = new Thickness(DelWarn.Margin.Left, DelWarn.Margin.Top - 50, DelWarn.Margin.Right, DelWarn.Margin.Bottom);
                // Rechecks both delete buttons, so DelWarn turns off once only row 1 remains.
                CheckDelButtonsAvailability();
                CheckGridEmpty();
            }
            else
            {
                DelWarn.IsEnabled = false;
            }
        }

        /// <summary>
        /// Mute counterpart of DelWarn_Click, keeping Mute row 1 and moving AddMute and DelMute.
        /// </summary>
        private void DelMute_Click(object sender, RoutedEventArgs e)
        {
            List<FrameworkElement> items = grid2.Children.OfType<FrameworkElement>()
                .Where(el => el.Name.StartsWith("Mute_Text") || el.Name.StartsWith("Mute_Button"))
                .ToList();

            // Находим существующие номера блоков
            List<int> existingNumbers = new List<int>();
            foreach (FrameworkElement item in items)
            {
                string numberStr = new string(item.Name.Where(char.IsDigit).ToArray());
                if (int.TryParse(numberStr, out int num))
                {
                    existingNumbers.Add(num);
                }
            }

            if (existingNumbers.Count == 0)
            {
                DelMute.IsEnabled = false;
                return;
            }

            // Находим максимальный существующий номер
            int maxNumber = existingNumbers.Max();

            if (maxNumber > 1)
            {
                // Ищем элементы только существующего номера
                List<FrameworkElement> lastItems = grid2.Children.OfType<FrameworkElement>()
                    .Where(el => el.Name == $"Mute_Text{maxNumber}" || el.Name == $"Mute_Button{maxNumber}")
                    .ToList();

                foreach (FrameworkElement item in lastItems)
                {
                    grid2.Children.Remove(item);
                }

                grid2.Height -= 50;
                AddMute.Margin = new Thickness(AddMute.Margin.Left, AddMute.Margin.Top - 50, AddMute.Margin.Right, AddMute.Margin.Bottom);
                DelMute.Margin = new Thickness(DelMute.Margin.Left, DelMute.Margin.Top - 50, DelMute.Margin.Right, DelMute.Margin.Bottom);
                CheckDelButtonsAvailability();
                CheckGridEmpty();
            }
            else
            {
                DelMute.IsEnabled = false;
            }
        }

        /// <summary>
        /// Enables each delete button only when its list has a row numbered above 1, that is, a row
        /// DelWarn_Click or DelMute_Click would actually remove. Numbers are read as all digits in
        /// the name, as elsewhere.
        /// </summary>
        private void CheckDelButtonsAvailability()
        {
            // Проверяем есть ли вообще блоки которые можно удалять (номер > 1)
            bool hasDeletableWarnBlocks = grid2.Children.OfType<FrameworkElement>()
                .Any(el => (el.Name.StartsWith("Warn_Text") || el.Name.StartsWith("Warn_Button")) &&
                          int.Parse(new string(el.Name.Where(char.IsDigit).ToArray())) > 1);

            DelWarn.IsEnabled = hasDeletableWarnBlocks;

            bool hasDeletableMuteBlocks = grid2.Children.OfType<FrameworkElement>()
                .Any(el => (el.Name.StartsWith("Mute_Text") || el.Name.StartsWith("Mute_Button")) &&
                          int.Parse(new string(el.Name.Where(char.IsDigit).ToArray())) > 1);

            DelMute.IsEnabled = hasDeletableMuteBlocks;
        }

        /// <summary>
        /// Counts the direct children of grid2 other than the four row-1 controls; only when there
        /// are none and grid2 is taller than 50 is its height set back to 50.
        /// </summary>
        private void CheckGridEmpty()
        {
            List<FrameworkElement> existingElements = grid2.Children.OfType<FrameworkElement>()
                .Where(el => el.Name != "Warn_Text1" && el.Name != "Warn_Button1" &&
                           el.Name != "Mute_Text1" && el.Name != "Mute_Button1")
                .ToList();

            if (existingElements.Count == 0 && grid2.Height > 50)
            {
                grid2.Height = 50;
            }
        }
        /// <summary>
        /// Runs the load sequence once the window is loaded: each list's file is cleaned and its
        /// rows rebuilt, Warn before Mute, then the delete buttons and grid height are brought in
        /// line with the rows that now exist. Each Load method also saves, so both files are
        /// rewritten and the matching call on прога is made before the user edits anything.
        /// </summary>
        private void Окно_Loaded(object sender, RoutedEventArgs e)
        {
            LoadWarnSettings();
            LoadMuteSettings();
            CheckDelButtonsAvailability();
            CheckGridEmpty();
        }
    }
}
