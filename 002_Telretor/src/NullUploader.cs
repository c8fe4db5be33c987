/*
 * Uploader whose UploadFile sends nothing and always reports failure. The constructor passes
 * "Null" to the base class and ignores its serviceName argument.
 */
using System.Collections.Generic;

public class NullUploader : BaseUploader
{
    public NullUploader(Http http, string creationName, List<ArchiveEntry[]> plates, string[]plateNames,
                       float partSize, string token, string serviceName) :
        base(http, creationName, plates, plateNames, partSize, token, "Null")
    {}

    protected override bool UploadFile(Http httpConn, byte[] data, string fileName, System.Func<int, bool>retryFunc) {
        return false;
    }
}
