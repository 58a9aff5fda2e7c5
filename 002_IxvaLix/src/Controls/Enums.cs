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
    F12
}
