/*
 * A Razor view engine that adds nothing to RazorViewEngine.
 */
using System.Web.Mvc;

namespace Fenlalio.CommonLibrary.MvcLib.Theming
{
    public class FenlalioThemeViewEngine : RazorViewEngine
    {
    }
}
