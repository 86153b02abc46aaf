/*
 * Fixed user-facing texts for document errors, each wrapped in a Sentence.
 */
namespace Fenlalio.CommonLibrary.MvcBase.Helpers
{
    public static class CommonLibrarySentences
    {
        public static class DocumentsMessages
        {
            public static readonly Sentence ErrorDialogTitle = new Sentence("Error");

            public static readonly Sentence DocumentNotFound = new Sentence("The requested document was not found.");
        }
    }
}
