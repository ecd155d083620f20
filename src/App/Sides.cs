/*
 * Control sides as bit flags that can be combined; no member stands for zero.
 */
using System;

namespace PelreLia.App {
    [Flags]
    public enum Sides {
        Top = 1,
        Right = 2,
        Bottom = 4,
        Left = 8
    }
}
