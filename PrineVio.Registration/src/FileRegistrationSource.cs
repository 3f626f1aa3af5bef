using System.IO;
using System.Linq;

/// <summary>
/// Registration source that keeps its payload in a single file under the application path. The file
/// name comes from a looked-up resource string.
/// </summary>
internal sealed class FileRegistrationSource : RegistrationSource
{
    protected override string ReadStoredData()
    {
        // A missing file yields an empty string, which LoadRegistration treats as no stored
        // registration.
        string empty = string.Empty;
        string path = System.IO.Path.Combine(bodyPath, StringResources.Lookup(329953619));
        if (System.IO.File.Exists(path))
        {
            empty = File.ReadAllText(path);
        }
        return empty;
    }

    #region Private Members

    private readonly string bodyPath;
    #endregion

    #region Constructors

    /// <summary>Initializes a new instance of the <see cref="FileRegistrationSource"/> class.</summary>
    /// <param name="systemId">The system identifier.</param>
    /// <param name="installationId">The installation identifier.</param>
    /// <param name="handheldUid">The handheld uid.</param>
    /// <param name="applicationPath">The application path.</param>
    /// <param name="securityManager">The security manager.</param>
    public FileRegistrationSource(string systemId, string installationId, string handheldUid, string applicationPath, ICipher securityManager)
      : base(securityManager, systemId, installationId, handheldUid)
    {
        bodyPath = applicationPath;
    }
    #endregion

    #region Protected Methods

    #region Private Methods

    /// <summary>Writes the registration payload.</summary>
    /// <param name="encryptedData">The encrypted data.</param>
    internal override void WriteStoredData(string encryptedData)
    {
        // Blank payloads are never written, so an existing file is not overwritten with empty
        // content.
        if (!string.IsNullOrWhiteSpace(encryptedData))
        {
            File.WriteAllText(System.IO.Path.Combine(bodyPath, StringResources.Lookup(329953619)), encryptedData);
        }
    }
    #endregion

    #endregion

}
