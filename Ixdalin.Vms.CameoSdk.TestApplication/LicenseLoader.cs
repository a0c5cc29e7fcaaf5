/*
 * Finds the open-source license texts shipped with the application and joins them into one text,
 * and reports the application's major.minor version. LoadLicenses starts in the folder that
 * contains the given binary and walks up the parent chain until it reaches a folder with a
 * "licenses" child. It then reads every .txt file below that child's "opensource" subfolder. When
 * nothing is found, the outputs hold the FilesNotFound resource text and an empty path note.
 */
namespace Ixdalin.Vms.CameoSdk.TestApplication
{
    using System;
    using System.IO;
    using System.Text;
    using System.Windows.Forms;

    using Ixdalin.Vms.CameoSdk.TestApplication.Properties;

    public static class LicenseLoader
    {
        private const string LicenseFolder = "licenses";

        private const string OpensourceSubFolder = "opensource";

        public static string GetAppVersion(out string buildVersion)
        {
            buildVersion = Application.ProductVersion;
            string[] productVersionParts = buildVersion.Split('.');

            return string.Format("{0}.{1}", productVersionParts[0], productVersionParts[1]);
        }

        public static bool LoadLicenses(string binPath, out string licensesText, out string licensesPathInfo)
        {
            // binPath is a file path; its directory is where the upward search begins.
            string projectDir = Path.GetDirectoryName(binPath);
            if (!string.IsNullOrEmpty(projectDir) && Directory.Exists(projectDir))
            {
                var currentDirectory = new DirectoryInfo(projectDir);
                return LoadLicenses(out licensesText, out licensesPathInfo, currentDirectory);
            }

            licensesPathInfo = string.Empty;
            licensesText = Resources.FilesNotFound;

            return false;
        }

        private static bool LoadLicenses(out string licensesText, out string licensesPathInfo, DirectoryInfo currentDirectory)
        {
            if (currentDirectory != null)
            {
                // A plain name used as the search pattern matches only a direct child with that
                // name.
                DirectoryInfo[] licenseFolders = currentDirectory.GetDirectories(LicenseFolder);

                // The search stops at the first level that has a licenses folder: if none of its
                // children is named opensource, compared case-sensitively, the method returns
                // false without climbing further.
                if (licenseFolders.Length > 0)
                {
                    foreach (DirectoryInfo licenceInfo in licenseFolders)
                    {
                        foreach (DirectoryInfo folderInfo in licenceInfo.GetDirectories())
                        {
                            if (folderInfo.Name.Equals(OpensourceSubFolder))
                            {
                                licensesPathInfo = string.Format(Resources.FilesCanBeFound, folderInfo.FullName);
                                var licenseTexts = new StringBuilder();

                                GetFileLicenseTexts(folderInfo.FullName, licenseTexts);
                                licensesText = licenseTexts.ToString();

                                return true;
                            }
                        }
                    }
                }
                else if (currentDirectory.Parent != null)
                {
                    // Only a level without a licenses folder passes the search on to its parent;
                    // an exception while climbing, for example denied access, is logged and ends
                    // the search with the not-found result.
                    try
                    {
                        DirectoryInfo parentDirectory = currentDirectory.Parent;
                        return LoadLicenses(out licensesText, out licensesPathInfo, parentDirectory);
                    }
                    catch (Exception ex)
                    {
                        Logger.Log(ex);
                    }
                }
            }

            licensesPathInfo = string.Empty;
            licensesText = Resources.FilesNotFound;
            return false;
        }

        private static void GetFileLicenseTexts(string licenseFolder, StringBuilder text)
        {
            // Works depth-first: a folder's .txt files come first, each followed by a separator
            // line, and then each subfolder is handled the same way.
            foreach (string fileName in Directory.GetFiles(licenseFolder, "*.txt"))
            {
                try
                {
                    text.AppendLine(File.ReadAllText(fileName, Encoding.UTF8));
                }
                catch (Exception ex)
                {
                    // An unreadable file is replaced by an error line in the text, so the
                    // remaining files are still collected.
                    text.AppendFormat(Resources.FailedToLoadFile, fileName, ex.Message);
                    text.AppendLine();
                    Logger.Log(ex);
                }

                text.AppendLine("----------------------------------------");
            }

            foreach (string folderName in Directory.GetDirectories(licenseFolder))
            {
                GetFileLicenseTexts(folderName, text);
            }
        }
    }
}
