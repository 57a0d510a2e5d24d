/*
 * Holds the choices for a first-run setup: the product feature list, whether icon, flag and text
 * editor files are downloaded, an optional list of extra files, and the page to show. The
 * constructor fixes the feature list and the three flags. The extra files and target page stay
 * null until a caller sets them.
 */
namespace LorraRo {
    public class InitialSetUpInstructions {

        private Microsoft.Maui.Controls.Shell? targetshell;
        private Microsoft.Maui.Controls.Page? targetpage;
        bool downloadimages;
        bool downloadflags;
        bool downloadeditors;
        string[] features;
        string[]? AdditionalDownloads;

        public InitialSetUpInstructions(string[] ProductFeatures,
                                 bool DownloadIconFiles,
                                 bool DownloadFlagsFiles,
                                 bool DownloadTextEditorFiles) {

            DownloadIcons = DownloadIconFiles;
            features = ProductFeatures;
            DownloadFlags = DownloadFlagsFiles;
            DownloadTextEditor = DownloadTextEditorFiles;
        }

        public bool DownloadIcons {
            get {
                return downloadimages;
            }

            set {
                downloadimages = value;
            }
        }

        public bool DownloadFlags {
            get {
                return downloadflags;
            }

            set {
                downloadflags = value;
            }
        }

        public bool DownloadTextEditor {
            get {
                return downloadeditors;
            }

            set {
                downloadeditors = value;
            }
        }

        /// <summary>
        /// Null until assigned. The caller's array is stored and returned as is, with no copy.
        /// </summary>
        public string[]? AdditionalFilesToDownload {
            get {
                return AdditionalDownloads;
            }

            set {
                AdditionalDownloads = value;
            }
        }

        /// <summary>
        /// There is no setter, so only the constructor sets this. The stored array itself is
        /// returned, so element changes are visible to every holder.
        /// </summary>
        public string[]? ProductFeatures {
            get {
                return features;
            }
        }

        public Microsoft.Maui.Controls.Page? TargetPage {
            get {
                return targetpage;
            }

            set {
                targetpage = value;
            }
        }
    }
}
