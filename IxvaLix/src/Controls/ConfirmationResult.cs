/*
 * Holds the two outcomes of a confirmation dialog; Confirmed is the default value.
 */
namespace IxvaLix.Controls;

public enum ConfirmationResult
{
    Confirmed,
    Canceled,
    OK = Confirmed,
    Cancel = Canceled,
}
