/*
 * Lists the on-screen keyboard layouts and the non-character keys; NONE is the first member, so it
 * is the default value.
 */
namespace IxvaLix.Controls;

public enum KeyboardType
{
    QwertyUpper,
    QwertyLower,
    QwertySympols,
    Numeric,
    Upper = QwertyUpper,
    Default = QwertyUpper,
    Normal = QwertyUpper,
    Lower = QwertyLower,
    Symbol = QwertySympols,
    Number = Numeric,
    Numbers = Numeric,
}

public enum KeyboardSpecialKeys
{
    NONE,
    ESCAPE,
    BACKSPACE,
    ENTER,
    CLEAR,
    F1,
    F2,
    F3,
    F4,
    F5,
    F6,
    F7,
    F8,
    F9,
    F10,
    F11,
    F12,
    None = NONE,
    Clear = CLEAR,
    Back = BACKSPACE,
    Enter = ENTER,
    Cancel = ESCAPE,
    Layout = F1,
    Symbol = F2
}
