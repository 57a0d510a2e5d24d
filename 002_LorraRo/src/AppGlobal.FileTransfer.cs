#nullable disable
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Threading;
using System.Threading.Tasks;
using System.Net.Security;
using System.Timers;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Views;

namespace LorraRo
{
    public static partial class AppGlobal
    {
        /// <summary>
        /// Downloads serverFileName as an archive into clientPath and extracts it there. It
        /// returns a LorraRo_FileTransferResultCode as an int, or -1 on any exception.
        /// </summary>
        public static async Task<int> DownloadClientFolderFromServiceServerAsync(string clientPath, string serverFileName)
        {
            try
            {
                if (!IsInternetAvailable)
                {
                    return (int)LorraRo_FileTransferResultCode.NoInternet;
                }

                var result = (int)LorraRo_FileTransferResultCode.UnknownError;

                // The client folder is emptied before the download, so a failed download leaves it
                // empty rather than holding the old contents.
                DeleteAllFolderContents(clientPath);

                var cancelTokenSource = new CancellationTokenSource();
                var cancelToken = cancelTokenSource.Token;

                int buffer = 65536; // in bytes

                // download a client folder/file from the service server to client
                ClientLorraRo clientService = new();
                // The same token goes to both attempts and is never cancelled in this method, so a
                // download cannot be aborted from here.
                result = await clientService.DownloadFileFromServiceServerAsync(serverFileName, Path.Combine(clientPath, "temp.zip"), cancelToken, buffer, (a, b) => { });
                if (result != (int)LorraRo_FileTransferResultCode.Successful)
                {
                    // The server is switched at most once per call. The second attempt's result is
                    // returned as is, even when it also fails.
                    if (await clientService.ChangeToNextAvailableServiceServer())
                    {
                        result = await clientService.DownloadFileFromServiceServerAsync(serverFileName, Path.Combine(clientPath, "temp.zip"), cancelToken, buffer, (a, b) => { });
                    }
                }
                if (result == (int)LorraRo_FileTransferResultCode.Successful)
                {
                    // Extraction happens only after a successful download. If the archive holds an
                    // entry that already exists in clientPath, ExtractToDirectory throws, and the
                    // catch returns -1, not a result code.
                    ZipFile.ExtractToDirectory(Path.Combine(clientPath, "temp.zip"), clientPath);
                    // The archive is removed only after a successful extraction. If extraction
                    // throws, temp.zip stays in clientPath until the next call empties the folder.
                    File.Delete(Path.Combine(clientPath, "temp.zip"));
                }

                // Clean Up
                cancelTokenSource = null;
                clientService = null;

                return result;
            }
            catch (Exception ex)
            {
                return -1;
            }
        }

        /// <summary>
        /// Downloads straight to clientPath with no extraction and no clearing of the folder.
        /// forceDownload is passed through. A server switch happens only when
        /// AutoChangeServerIfRequired is true. Exceptions become UnknownError.
        /// </summary>
        public static async Task<int> DownloadClientFolderFromServiceServerAsync(string clientPath, string serverFileName, bool forceDownload, bool AutoChangeServerIfRequired)
        {
            try
            {
                if (!IsInternetAvailable)
                {
                    return (int)LorraRo_FileTransferResultCode.NoInternet;
                }

                var result = (int)LorraRo_FileTransferResultCode.UnknownError;

                var cancelTokenSource = new CancellationTokenSource();
                var cancelToken = cancelTokenSource.Token;

                int buffer = 65536; // in bytes

                // download a client folder/file from Server to Desktop
                ClientLorraRo clientService = new();
                result = await clientService.DownloadFileFromServiceServerAsync(serverFileName, clientPath, cancelToken, buffer, (a, b) => { }, forceDownload);
                // Both "Successful" and "FileAlreadyExistSizeIdentical" count as success here, so
                // an identical local copy never triggers a server switch or a second download.
                if (((result != (int)LorraRo_FileTransferResultCode.Successful) && (result != (int)LorraRo_FileTransferResultCode.FileAlreadyExistSizeIdentical)) && AutoChangeServerIfRequired)
                {
                    if (await clientService.ChangeToNextAvailableServiceServer())
                    {
                        result = await clientService.DownloadFileFromServiceServerAsync(serverFileName, clientPath, cancelToken, buffer, (a, b) => { }, forceDownload);
                    }
                }

                // Clean Up
                cancelTokenSource = null;
                clientService = null;

                return result;
            }
            catch (Exception ex)
            {
                return (int)LorraRo_FileTransferResultCode.UnknownError;
            }
        }

        /// <summary>
        /// Uploads a file as the current user's profile image. The result list carries a status
        /// code string in element 0, and this method adds its own codes on early exit.
        /// </summary>
        public static async Task<List<string>> UploadFileToServiceServerAsync(string UploadableFileNameWithPath, bool AutoChangeServerIfRequired)
        {
            List<string> result = new List<string>();
            try
            {
                if (!IsInternetAvailable)
                {
                    result.Add("-32");  // -32 = LorraRo_FileTransferResultCode.NoInternet
                    return result;
                }

                AppDatabase db = new AppDatabase();
                var appUserID = await db.GetUserID();
                if (string.IsNullOrEmpty(appUserID))
                {
                    result.Add("-2");   // Invalid input attempt. Please check the provided input. // 1000014
                    return result;
                }

                // The stored user ID is kept encrypted, and the decrypted value "-1" marks a user
                // with no server record.
                appUserID = TextEncryption.Decrypt(appUserID, GetPassword);

                if (appUserID.Equals("-1"))
                {
                    result.Add("-3");   // No related records present in the LorraRo DataBase.
                    return result;
                }

                // Server supported output
                // result[0]        ="1" Successful
                //                  ="-1" File already exists
                //                  ="-8" NoFileToDownload
                //                  ="-9" FilePathTooLong
                //                  ="-10" UnknownError

                var cancelTokenSource = new CancellationTokenSource();
                var cancelToken = cancelTokenSource.Token;

                int buffer = 65536; // in bytes

                // upload to server
                ClientLorraRo serverService = new();
                result = await serverService.UploadFileToServiceServerAsync(UploadableFileNameWithPath, LorraRo_ServerFileCategory.ProfileImage, appUserID, cancelToken, buffer, (senderobj, args) => { });
                // result[0] is read without a count check, so the server call must always return
                // at least one element.
                if (!result[0].Equals("1") && AutoChangeServerIfRequired)
                {
                    if (await serverService.ChangeToNextAvailableServiceServer())
                    {
                        result = await serverService.UploadFileToServiceServerAsync(UploadableFileNameWithPath, LorraRo_ServerFileCategory.ProfileImage, appUserID, cancelToken, buffer, (senderobj, args) => { });
                    }
                }

                // Clean Up
                appUserID = null;
                cancelTokenSource = null;
                serverService = null;

                return result;
            }
            catch (Exception ex)
            {
				// Any exception is shown to the user in a popup before "-11" is returned, so this
				// method never rethrows.
				AppGlobal.DisplayAlert("AppGlobal Upload", ex.ToString(), "Ok", "", AppPathType.Icons, LorraRoTheme.Blue);
                result.Add("-11");  // -11 = LorraRo_FileTransferResultCode.UnknownError
                return result;
            }
        }

        /// <summary>
        /// Shows a single-button popup on the main page's dispatcher. Nothing is shown when
        /// AppMainPage is null, and the call returns before the popup closes.
        /// </summary>
        public static void DisplayMsg(string title, string text, LorraRoButton button1 = null)
        {
            LorraRoPopUp alert = new LorraRoPopUp(title, text, "Okay");

            AppMainPage?.Dispatcher.Dispatch(() =>
            {
                // The popup task is not awaited, so Focus runs right after the popup is requested,
                // not after it closes.
                var result1 = AppMainPage.ShowPopupAsync(alert);
                button1?.Focus();
            });
        }

        /// <summary>
        /// UserAction receives 0 for the left button, 1 for the right and 2 for the center. The
        /// popup closes itself only when AutoCloseOnButtonAction is true.
        /// </summary>
        public static void DisplayMsg(string title, string text, string buttonLeft, string buttonRight, Action<int> UserAction, bool AutoCloseOnButtonAction, LorraRoButton button1 = null)
        {
            LorraRoPopUp alert = new LorraRoPopUp(title, text, buttonLeft, buttonRight);

            alert.buttonLeft.Tapped += async (s, e) =>
            {
                if (UserAction != null)
                {
                    UserAction(0); // user clicks left button       
                }
                // Because of this delay, the popup closes about half a second after UserAction
                // returns.
                await Task.Delay(500); // this is used because, if popup for server connection creation error then
                                       // user_control perform action afterserver connections is retried 2 time delay is used to let the server reconnected
                if (AutoCloseOnButtonAction)
                {
                    alert.ClosePopUp();
                }
            };
            alert.buttonRight.Tapped += async (s, e) =>
            {
                if (UserAction != null)
                {
                    UserAction(1); // user clicks right button       
                }
                await Task.Delay(500); // this is used because, if popup for server connection creation error then
                                       // user_control perform action afterserver connections is retried 2 time delay is used to let the server reconnected
                if (AutoCloseOnButtonAction)
                {
                    alert.ClosePopUp();
                }
            };
            alert.buttonCenter.Tapped += async (s, e) =>
            {
                if (UserAction != null)
                {
                    UserAction(2); // user clicks center button       
                }
                await Task.Delay(500); // this is used because, if popup for server connection creation error then
                                       // user_control perform action afterserver connections is retried 2 time delay is used to let the server reconnected
                if (AutoCloseOnButtonAction)
                {
                    alert.ClosePopUp();
                }
            };
			
            AppMainPage?.Dispatcher.Dispatch(() =>
            {
                var result1 = AppMainPage.ShowPopupAsync(alert);
                button1?.Focus();
            });
        }

        /// <summary>
        /// The only button is a waiting button, and it always closes the popup after the delay.
        /// FocusButton must not be null, since it is used without a null check.
        /// </summary>
        public static void DisplayMsg_WithOnlyWaitingButton(string title, string text, LorraRoButton FocusButton)
        {
            LorraRoPopUp alert = new LorraRoPopUp(title, text);

            alert.ZStackWaitingPickerButton1.Tapped += async (s, e) =>
            {
                await Task.Delay(500); // this is used because, if popup for server connection creation error then
                                       // user_control perform action afterserver connections is retried 2 time delay is used to let the server reconnected
                alert.ClosePopUp();
            };

            AppMainPage?.Dispatcher.Dispatch(() =>
            {
                var result1 = AppMainPage.ShowPopupAsync(alert);
                FocusButton.Focus();
            });
        }
    }
}
