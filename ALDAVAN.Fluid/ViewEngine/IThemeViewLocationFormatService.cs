/*
 * Contract for the current theme's name and the view location formats for a file extension.
 */
using System.Collections.Generic;

namespace ALDAVAN.Fluid.ViewEngine
{
    public interface IThemeViewLocationFormatService
    {
        string GetCurrentTheme();
        IEnumerable<string> GetViewLocationFormats(string extension);
    }
}
