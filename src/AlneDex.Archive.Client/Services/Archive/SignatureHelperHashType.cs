/*
 * Hash algorithms the archive service is asked for, sent by member name.
 */
namespace AlneDex.Services.Archive
{
    public enum SignatureHelperHashType
    {
        SHA256
    }
}
