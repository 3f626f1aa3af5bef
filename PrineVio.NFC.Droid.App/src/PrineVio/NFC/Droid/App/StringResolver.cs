namespace PrineVio.NFC.Droid.App
{
    /// <summary>
    /// Resolves the app's hidden strings by id. No string table ships with this build, so it decodes
    /// nothing: an id resolves to an opaque token, its decimal text behind one fixed letter, so that
    /// no token reads as a number or as a command's name.
    /// </summary>
    internal static class StringResolver
    {
        internal static string Decode(int id)
        {
            return "S" + id;
        }
    }
}
