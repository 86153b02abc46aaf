/*
 * A marker interface with no members.
 */
namespace Fenlalio.CommonLibrary.MvcLib.StaticContent
{
    public interface IStaticContentHelper
    {
    }
}
