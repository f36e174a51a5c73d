namespace Core.SignServer.LibItext
{
    // PLACEHOLDER (issue C fills it)
    public class ExternalSignatureContainer
    {
    }
}
