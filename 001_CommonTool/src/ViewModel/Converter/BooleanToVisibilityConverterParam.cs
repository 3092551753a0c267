/*
 * Enum with the single value Inverse, for use as a converter parameter.
 */
using System;
using System.Windows;

namespace CommonTool.ViewModel.Converter
{
    public enum BooleanToVisibilityConverterParam
    {
        Inverse
    }
}
