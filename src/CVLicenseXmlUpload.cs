using System.IO;
using static DM2ContentIndexingMsg;

namespace CVWebControllerCommserveStandard
{
    /// <summary>Keeps an uploaded license file.</summary>
    public class CVLicenseXmlUpload
    {
        /// <summary>Saves [file] to a new file; [newPath] is its path.</summary>
        public void uploadLicenseFile(Stream file, out string newPath, out UploadFileResp resp)
        {
            newPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".xml");
            using (FileStream output = File.Create(newPath))
            {
                file.CopyTo(output);
            }
            resp = new UploadFileResp() { errorCode = 0 };
        }
    }
}
