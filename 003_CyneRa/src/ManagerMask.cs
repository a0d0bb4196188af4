/*
 * Combinable bit flags for text managers; All is its own bit, 1.
 */
using System;

[Flags]
public enum ManagerMask
{
    None = 0,
    All = 1,
    BadWord = 2,
    Domain = 4,
    Capitalization = 8,
    Punctuation = 16
}
