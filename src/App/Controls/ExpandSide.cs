/*
 * The side, left or right, toward which a control expands.
 */
namespace PelreLia.App.Controls {
    public enum ExpandSide {
        Left,
        Right
    }
}
