/*
 * Selects how the gallery is used; Gallery, the first member, is the default value.
 */
namespace IxvaLix.Controls;

public enum DynamicGalleryMode
{
    Gallery,
    PickList,
    Auto
}
