/*
 * Builds five fixed on-screen keyboard layouts once, in the static constructor, as lists of
 * KeyboardKey records. Each record gives a key's grid row, column and column span, its caption,
 * and either the text it types or a special key. The three QWERTY layouts come from 4-by-10 string
 * grids filled cell by cell, and AddSpecialKeys then appends the shared keys in columns 10 and 11,
 * giving 12 columns in all. The numeric and side layouts are listed key by key. Key images come
 * from LoadImage, which returns null on failure instead of throwing.
 */
using System;
using System.Collections.Generic;
using Avalonia;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using System.Diagnostics;

namespace IxvaLix.Controls
{
    public static class KeyboardLayouts
    {
        /// <summary>
        /// Each list is get-only, so it is created once and only refilled, never replaced; a
        /// reference taken from it keeps seeing the keys set by the static constructor.
        /// </summary>
        public static IList<KeyboardKey> QwertyUpperKeys { get; } = new List<KeyboardKey>();

        public static IList<KeyboardKey> QwertyLowerKeys { get; } = new List<KeyboardKey>();

        public static IList<KeyboardKey> QwertySymbolKeys { get; } = new List<KeyboardKey>();

        public static IList<KeyboardKey> NumberKeys { get; } = new List<KeyboardKey>();

        public static IList<KeyboardKey> SideKeyboardKeys { get; } = new List<KeyboardKey>();

        /// <summary>
        /// Runs once, before the first use of any member. Each builder fills only its own list, so
        /// their order does not change the result. An exception escaping here would leave the whole
        /// type unusable, which is one reason LoadImage swallows image errors.
        /// </summary>
        static KeyboardLayouts()
        {
            BuildQwertyLower();
            BuildQwertyUpper();
            BuildQwertySymbols();
            BuildNumeric();
            BuildSideKeyboard();
        }

        /// <summary>
        /// Places A to Z, then 1 to 9 and 0, row by row with five keys per row, in rows 0 to 7 and
        /// columns 0 to 4, for 33 keys. Row 7 holds 0, then SPACE across columns 1 and 2, then
        /// backspace across columns 3 and 4, so every cell of the 8-by-5 grid is used once.
        /// </summary>
        private static void BuildSideKeyboard()
        {
            // Clearing first means a repeated call rebuilds the list instead of appending a second
            // copy of every key; the other builders do the same.
            SideKeyboardKeys.Clear();
            
            Add(SideKeyboardKeys, "A", 0, 0);
            Add(SideKeyboardKeys, "B", 0, 1);
            Add(SideKeyboardKeys, "C", 0, 2);
            Add(SideKeyboardKeys, "D", 0, 3);
            Add(SideKeyboardKeys, "E", 0, 4);
            
            Add(SideKeyboardKeys, "F", 1, 0);
            Add(SideKeyboardKeys, "G", 1, 1);
            Add(SideKeyboardKeys, "H", 1, 2);
            Add(SideKeyboardKeys, "I", 1, 3);
            Add(SideKeyboardKeys, "J", 1, 4);
            
            Add(SideKeyboardKeys, "K", 2, 0);
            Add(SideKeyboardKeys, "L", 2, 1);
            Add(SideKeyboardKeys, "M", 2, 2);
            Add(SideKeyboardKeys, "N", 2, 3);
            Add(SideKeyboardKeys, "O", 2, 4);
            
            Add(SideKeyboardKeys, "P", 3, 0);
            Add(SideKeyboardKeys, "Q", 3, 1);
            Add(SideKeyboardKeys, "R", 3, 2);
            Add(SideKeyboardKeys, "S", 3, 3);
            Add(SideKeyboardKeys, "T", 3, 4);
            
            Add(SideKeyboardKeys, "U", 4, 0);
            Add(SideKeyboardKeys, "V", 4, 1);
            Add(SideKeyboardKeys, "W", 4, 2);
            Add(SideKeyboardKeys, "X", 4, 3);
            Add(SideKeyboardKeys, "Y", 4, 4);
            
            Add(SideKeyboardKeys, "Z", 5, 0);
            Add(SideKeyboardKeys, "1", 5, 1);
            Add(SideKeyboardKeys, "2", 5, 2);
            Add(SideKeyboardKeys, "3", 5, 3);
            Add(SideKeyboardKeys, "4", 5, 4);
            
            Add(SideKeyboardKeys, "5", 6, 0);
            Add(SideKeyboardKeys, "6", 6, 1);
            Add(SideKeyboardKeys, "7", 6, 2);
            Add(SideKeyboardKeys, "8", 6, 3);
            Add(SideKeyboardKeys, "9", 6, 4);
            
            Add(SideKeyboardKeys, "0", 7, 0);
            // The caption is SPACE but the strokes are a single blank, so the key types a space
            // rather than the word.
            Add(SideKeyboardKeys, "SPACE", 7, 1, " ", 2);
            // Added directly rather than through Add because it carries an image and a special key
            // instead of keystrokes, and its caption is empty.
            SideKeyboardKeys.Add(new KeyboardKey
            {
                Caption = string.Empty,
                Row = 7,
                Column = 3,
                ColumnSpan = 2,
                Image = LoadImage("backspace.png"),
                SpecialKey = KeyboardSpecialKeys.BACKSPACE,
            });
        }

        /// <summary>
        /// Fills the capital-letter grid the same way as BuildQwertyLower. The loop skips the two
        /// empty cells at row 3, columns 8 and 9, which the ?!@ key (F2) and the Aa key (F1) then
        /// take. Keys added by hand must stay in cells the grid leaves empty, or two keys would
        /// occupy the same cell.
        /// </summary>
        private static void BuildQwertyUpper()
        {
            QwertyUpperKeys.Clear();

            string[,] grid = 
            {
                { "1", "2", "3", "4", "5", "6", "7", "8", "9", "0" },
                { "Q", "W", "E", "R", "T", "Y", "U", "I", "O", "P" },
                { "A", "S", "D", "F", "G", "H", "J", "K", "L", "," },
                { "Z", "X", "C", "V", "B", "N", "M", ".", "", "" }
            };

            // GetLength(0) gives the 4 rows and GetLength(1) the 10 columns, so a string at [r, c]
            // becomes a key at row r, column c. Its place in the array is its grid position.
            int rows = grid.GetLength(0);
            int cols = grid.GetLength(1);

            for (int r = 0; r < rows; r++)
            {
                for (int c = 0; c < cols; c++)
                {
                    string text = grid[r, c];
                    // Empty strings mark holes; skipping them leaves that cell free for a key
                    // added later.
                    if (string.IsNullOrEmpty(text)) continue;

                    QwertyUpperKeys.Add(new KeyboardKey
                    {
                        Row = r,
                        Column = c,
                        ColumnSpan = 1,
                        Caption = text,
                        KeyStrokes = text
                    });
                }
            }

            AddSpecialKeys(QwertyUpperKeys);
            
            QwertyUpperKeys.Add(new KeyboardKey
            {
                Caption = "Aa",
                Row = 3,
                Column = 9,
                ColumnSpan = 1,
                SpecialKey = KeyboardSpecialKeys.F1,
            });
            
            QwertyUpperKeys.Add(new KeyboardKey
            {
                Caption = "?!@",
                Row = 3,
                Column = 8,
                ColumnSpan = 1,
                SpecialKey = KeyboardSpecialKeys.F2,
            });
        }

        /// <summary>
        /// Uses the same 4-by-10 frame with punctuation. Row 3 fills only columns 0 to 5, and only
        /// the Aa key (F1) is added at column 9, so columns 6 to 8 of that row stay empty and there
        /// is no ?!@ key. The result is 36 grid keys, 5 shared keys and 1 more, 42 in total.
        /// </summary>
        private static void BuildQwertySymbols()
        {
            QwertySymbolKeys.Clear();

            string[,] grid =
            {
                { "1", "2", "3", "4", "5", "6", "7", "8", "9", "0" },
                { "!", "@", "#", "$", "%", "^", "&", "*", "(", ")" },
                { "~", ".", "-", "_", "+", "=", "<", ">", ":", ";" },
                { "|", "\\", "/", "?", "\"", "'", "", "", "", "" }
            };

            int rows = grid.GetLength(0);
            int cols = grid.GetLength(1);

            for (int r = 0; r < rows; r++)
            {
                for (int c = 0; c < cols; c++)
                {
                    string text = grid[r, c];
                    if (string.IsNullOrEmpty(text)) continue;

                    QwertySymbolKeys.Add(new KeyboardKey
                    {
                        Row = r,
                        Column = c,
                        ColumnSpan = 1,
                        Caption = text,
                        KeyStrokes = text
                    });
                }
            }

            AddSpecialKeys(QwertySymbolKeys);
            
            QwertySymbolKeys.Add(new KeyboardKey
            {
                Caption = "Aa",
                Row = 3,
                Column = 9,
                ColumnSpan = 1,
                SpecialKey = KeyboardSpecialKeys.F1,
            });
        }

        /// <summary>
        /// Opens the named file from the IxvaLix assembly's Assets folder through Avalonia's avares
        /// resource scheme and decodes it into a Bitmap. Any exception, such as a missing or
        /// undecodable asset, is written to Trace and turned into a null return, so every caller
        /// must accept a null Image. Each call builds a new Bitmap, so backspace.png is loaded five
        /// times and delete-circle.png four times, once per key.
        /// </summary>
        private static IImage LoadImage(string name)
        {
            try
            {
                var assetUri = new Uri("avares://IxvaLix/Assets/" + name);
                // The using declaration disposes the asset stream when the method leaves, whether
                // it returns or throws.
                using var stream = AssetLoader.Open(assetUri);
                return new Bitmap(stream);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
            }

            return null;
        }

        /// <summary>
        /// Adds the five keys that all QWERTY layouts share, all in columns 10 and 11. Backspace
        /// (row 0, column 10) and clear (row 0, column 11) are single cells, while CANCEL, ENTER
        /// and SPACE each span both columns in rows 1, 2 and 3. Only SPACE has keystrokes; the
        /// others carry a special key. Callers must keep their own keys out of columns 10 and 11.
        /// </summary>
        private static void AddSpecialKeys(IList<KeyboardKey> keys)
        {
            keys.Add(new KeyboardKey
            {
                Caption = "CANCEL",
                Row = 1,
                Column = 10,
                ColumnSpan = 2,
                Background = new SolidColorBrush(Color.Parse("#800000")),
                Foreground = new SolidColorBrush(Colors.White),
                SpecialKey = KeyboardSpecialKeys.ESCAPE
            });

            keys.Add(new KeyboardKey
            {
                Caption = "SPACE",
                Row = 3,
                Column = 10,
                ColumnSpan = 2,
                KeyStrokes = " "
            });

            keys.Add(new KeyboardKey
            {
                Caption = "ENTER",
                Row = 2,
                Column = 10,
                ColumnSpan = 2,
                Background = new SolidColorBrush(Color.Parse("#006400")),
                Foreground = new SolidColorBrush(Colors.White),
                SpecialKey = KeyboardSpecialKeys.ENTER
            });
            
            keys.Add(new KeyboardKey
            {
                Caption = string.Empty,
                Row = 0,
                Column = 10,
                ColumnSpan = 1,
                Image = LoadImage("backspace.png"),
                SpecialKey = KeyboardSpecialKeys.BACKSPACE
            });
            
            keys.Add(new KeyboardKey
            {
                Caption = string.Empty,
                Row = 0,
                Column = 11,
                ColumnSpan = 1,
                Image = LoadImage("delete-circle.png"),
                SpecialKey = KeyboardSpecialKeys.CLEAR
            });
        }

        /// <summary>
        /// Builds the lowercase layout: the digit row, q to p, a to l plus a comma, and z to m plus
        /// a period. It then adds the shared keys, and finally Aa (F1) and ?!@ (F2) in the two
        /// cells row 3 leaves empty, for 38 + 5 + 2 = 45 keys.
        /// </summary>
        private static void BuildQwertyLower()
        {
            QwertyLowerKeys.Clear();

            string[,] grid = 
            {
                { "1", "2", "3", "4", "5", "6", "7", "8", "9", "0" },
                { "q", "w", "e", "r", "t", "y", "u", "i", "o", "p" },
                { "a", "s", "d", "f", "g", "h", "j", "k", "l", "," },
                { "z", "x", "c", "v", "b", "n", "m", ".", "", "" }
            };

            int rows = grid.GetLength(0);
            int cols = grid.GetLength(1);

            for (int r = 0; r < rows; r++)
            {
                for (int c = 0; c < cols; c++)
                {
                    string text = grid[r, c];
                    if (string.IsNullOrEmpty(text)) continue;

                    QwertyLowerKeys.Add(new KeyboardKey
                    {
                        Row = r,
                        Column = c,
                        ColumnSpan = 1,
                        Caption = text,
                        KeyStrokes = text
                    });
                }
            }

            AddSpecialKeys(QwertyLowerKeys);
            
            QwertyLowerKeys.Add(new KeyboardKey
            {
                Caption = "Aa",
                Row = 3,
                Column = 9,
                ColumnSpan = 1,
                SpecialKey = KeyboardSpecialKeys.F1,
            });
            
            QwertyLowerKeys.Add(new KeyboardKey
            {
                Caption = "?!@",
                Row = 3,
                Column = 8,
                ColumnSpan = 1,
                SpecialKey = KeyboardSpecialKeys.F2,
            });
        }

        /// <summary>
        /// Builds a 4-row, 5-column keypad. Digits 1 to 9 form a 3-by-3 block with 1 at the top
        /// left, and row 3 holds -, 0 and ., each typing its own caption. Columns 3 and 4 repeat
        /// the QWERTY side keys in small form: backspace and clear as single cells in row 0, and
        /// CANCEL and ENTER across both columns in rows 1 and 2. Row 3, columns 3 and 4 stay empty,
        /// and there is no space key, for 16 keys.
        /// </summary>
        private static void BuildNumeric()
        {
            NumberKeys.Clear();

            NumberKeys.Add(new KeyboardKey
            {
                Caption = "1",
                Row = 0,
                Column = 0,
                ColumnSpan = 1,
                KeyStrokes = "1"
            });

            NumberKeys.Add(new KeyboardKey
            {
                Caption = "2",
                Row = 0,
                Column = 1,
                ColumnSpan = 1,
                KeyStrokes = "2"
            });

            NumberKeys.Add(new KeyboardKey
            {
                Caption = "3",
                Row = 0,
                Column = 2,
                ColumnSpan = 1,
                KeyStrokes = "3"
            });

            NumberKeys.Add(new KeyboardKey
            {
                Caption = "4",
                Row = 1,
                Column = 0,
                ColumnSpan = 1,
                KeyStrokes = "4"
            });

            NumberKeys.Add(new KeyboardKey
            {
                Caption = "5",
                Row = 1,
                Column = 1,
                ColumnSpan = 1,
                KeyStrokes = "5"
            });

            NumberKeys.Add(new KeyboardKey
            {
                Caption = "6",
                Row = 1,
                Column = 2,
                ColumnSpan = 1,
                KeyStrokes = "6"
            });

            NumberKeys.Add(new KeyboardKey
            {
                Caption = "7",
                Row = 2,
                Column = 0,
                ColumnSpan = 1,
                KeyStrokes = "7"
            });

            NumberKeys.Add(new KeyboardKey
            {
                Caption = "8",
                Row = 2,
                Column = 1,
                ColumnSpan = 1,
                KeyStrokes = "8"
            });

            NumberKeys.Add(new KeyboardKey
            {
                Caption = "9",
                Row = 2,
                Column = 2,
                ColumnSpan = 1,
                KeyStrokes = "9"
            });
            
            NumberKeys.Add(new KeyboardKey
            {
                Caption = "-",
                Row = 3,
                Column = 0,
                ColumnSpan = 1,
                KeyStrokes = "-"
            });

            NumberKeys.Add(new KeyboardKey
            {
                Caption = "0",
                Row = 3,
                Column = 1,
                ColumnSpan = 1,
                KeyStrokes = "0"
            });

            NumberKeys.Add(new KeyboardKey
            {
                Caption = ".",
                Row = 3,
                Column = 2,
                ColumnSpan = 1,
                KeyStrokes = "."
            });

            NumberKeys.Add(new KeyboardKey
            {
                Caption = "CANCEL",
                Row = 1,
                Column = 3,
                ColumnSpan = 2,
                Background = new SolidColorBrush(Color.Parse("#800000")),
                Foreground = new SolidColorBrush(Colors.White),
                SpecialKey = KeyboardSpecialKeys.ESCAPE
            });

            NumberKeys.Add(new KeyboardKey
            {
                Caption = "ENTER",
                Row = 2,
                Column = 3,
                ColumnSpan = 2,
                Background = new SolidColorBrush(Color.Parse("#006400")),
                Foreground = new SolidColorBrush(Colors.White),
                SpecialKey = KeyboardSpecialKeys.ENTER
            });
            
            NumberKeys.Add(new KeyboardKey
            {
                Caption = string.Empty,
                Row = 0,
                Column = 3,
                ColumnSpan = 1,
                Image = LoadImage("backspace.png"),
                SpecialKey = KeyboardSpecialKeys.BACKSPACE
            });
            
            NumberKeys.Add(new KeyboardKey
            {
                Caption = string.Empty,
                Row = 0,
                Column = 4,
                ColumnSpan = 1,
                Image = LoadImage("delete-circle.png"),
                SpecialKey = KeyboardSpecialKeys.CLEAR
            });
        }
        
        /// <summary>
        /// Shorthand for a plain text key. When strokes is null the key types its own caption, so
        /// Add(list, "A", 0, 0) types A, while the SPACE call passes a blank. Taking ICollection
        /// lets it fill any of the lists. It sets no image, colours or special key.
        /// </summary>
        internal static void Add(ICollection<KeyboardKey> list, string caption, int row, int column, string? strokes = null, int columnSpan = 1)
        {
            list.Add(new KeyboardKey
            {
                Caption = caption,
                KeyStrokes = strokes ?? caption,
                Row = row,
                Column = column,
                ColumnSpan = columnSpan,
            });
        }
    }
}
