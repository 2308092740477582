/*
 * Declares the display modes; Normal is the only one defined.
 */
namespace BackEnd;

public enum DisplayMode
{
    Normal
}
