/*
 * Serializable enum listing six style names, from Default to Warning.
 */
using System;

[Serializable]
public enum Style
{
    Default,
    Primary,
    Success,
    Danger,
    Info,
    Warning,
}
