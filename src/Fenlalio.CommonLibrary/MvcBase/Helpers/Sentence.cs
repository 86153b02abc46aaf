/*
 * An immutable wrapper around one text value.
 */
namespace Fenlalio.CommonLibrary.MvcBase.Helpers
{
    public class Sentence
    {
        public Sentence(string value)
        {
            Value = value;
        }

        public string Value { get; }
    }
}
