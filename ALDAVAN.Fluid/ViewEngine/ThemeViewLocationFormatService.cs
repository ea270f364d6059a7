/*
 * Builds and caches, per file extension, the path patterns used to search for views under the
 * current theme's folder in wwwroot/themes. The patterns use {0} for the view name, {1} for the
 * controller and {2} for the area, matching the arguments FluidViewEngine passes to string.Format.
 * The first call for an extension reads the current theme and stores the list in a dictionary, and
 * later calls reuse it without asking the theme service again.
 */
using System.Collections.Generic;
using ALDAVAN.Theme;

namespace ALDAVAN.Fluid.ViewEngine
{
    public class ThemeViewLocationFormatService : IThemeViewLocationFormatService
    {
        private readonly IThemeService _themeService;
        Dictionary<string, string[]> locations;
        string currentTheme;
        public ThemeViewLocationFormatService(IThemeService themeService)
        {
            locations = new Dictionary<string, string[]>();
            _themeService = themeService;
        }

        /// <summary>
        /// The theme ID is looked up once and then kept for the lifetime of this instance.
        /// </summary>
        public string GetCurrentTheme()
        {
            return currentTheme ?? (currentTheme = _themeService.GetCurrentTheme().ID);
        }

        public IEnumerable<string> GetViewLocationFormats(string extension)
        {
            if (!locations.ContainsKey(extension))
            {
                var currentTheme = _themeService.GetCurrentTheme().ID;

                // Doubled braces survive interpolation as the literal placeholders {0}, {1} and
                // {2}.
                var themeLocation = $"/wwwroot/themes/{currentTheme}/Views/{{0}}{extension}";
                var themeAreaLocation = $"/wwwroot/themes/{currentTheme}/Views/{{2}}/{{1}}/{{0}}{extension}";
                var themeControllerLocation = $"/wwwroot/themes/{currentTheme}/Views/{{1}}/{{0}}{extension}";

                // Only ".liquid" gets a fourth fallback pattern in the shared themes folder, so
                // its list ends with "/wwwroot/themes/Shared/Views/{0}.liquid".
                if (extension == FluidViewEngine.ViewExtension)
                {
                    var sharedLocation = $"/wwwroot/themes/Shared/Views/{{0}}{extension}";
                    locations.Add(extension, new string[]
                    {
                    themeLocation,
                    themeAreaLocation,
                    themeControllerLocation,
                    sharedLocation
                    });
                }
                else
                {
                    locations.Add(extension, new string[]
                        {
                    themeLocation,
                   themeAreaLocation,
                    themeControllerLocation,
                        });
                }
            }

            return locations[extension];
        }
    }
}
