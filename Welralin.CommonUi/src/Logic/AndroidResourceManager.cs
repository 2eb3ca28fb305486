/*
 * Singleton holding the maps from style and color enums to Android resource ids. The
 * RegisterResources overloads pick the map by its key type and replace any map set before.
 */
using Sitana.Framework.Cs;
using System.Collections.Generic;

namespace Welralin.CommonUi.Logic
{
    public class AndroidResourceManager : Singleton<AndroidResourceManager>
    {
        private Dictionary<AndroidStylesEnum, int> _styles;
        private Dictionary<AndroidColorsEnum, int> _colors;

        /// <summary>
        /// Null until the matching RegisterResources overload is called; the stored dictionary is
        /// the caller's own instance.
        /// </summary>
        public Dictionary<AndroidStylesEnum, int> Styles
        {
            get { return _styles; }
        }

        public Dictionary<AndroidColorsEnum, int> Colors 
        {
            get { return _colors; }
        }

        public void RegisterResources(Dictionary<AndroidStylesEnum, int> stylesId)
        {
            _styles = stylesId;
        }

        public void RegisterResources(Dictionary<AndroidColorsEnum, int> colorsId)
        {
            _colors = colorsId;
        }
    }
}
