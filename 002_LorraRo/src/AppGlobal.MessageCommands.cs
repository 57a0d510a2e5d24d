using Newtonsoft.Json.Linq;
using System.Security.Cryptography;

namespace LorraRo;

         public static partial class AppGlobal
         {
        	                          // The notice the two handlers act on: its text, its image file, its
        	                          // popup and the server's details of that file; _data is the response
        	                          // sent back for it.
        	                          private static Label message;
        	                          private static string messagefilepath;
        	                          private static LorraRoPopUp messagealert;
        	                          private static List<string> serverfiledetails;
        	                          private static List<string> _data = new List<string>();

        	                          // The fixed actions of the second button.
        	                          private static async Task ContactSupportAction()
                                 {
        	                        if (Email.Default.IsComposeSupported)
        	                        {
        		                        await Email.Default.ComposeAsync(AppInfo.Name, "", GetEmailAddress(LorraRoEmailTypes.support));
        	                        }
}

        	                          private static async Task ReportProblemAction()
                                 {
        	                        if (Email.Default.IsComposeSupported)
        	                        {
        		                        await Email.Default.ComposeAsync("Problem report: " + AppInfo.Name, "", GetEmailAddress(LorraRoEmailTypes.complain));
        	                        }
}

        	                          // Shares (sends) this app: its store listing, else the company web site.
        	                          private static async Task ShareAppAction()
                                 {
        	                        await Share.RequestAsync(new ShareTextRequest
        	                        {
        		                        Title = AppInfo.Name,
        		                        Uri = string.IsNullOrEmpty(AppStoreURL) ? GetActiveWebSiteURL : AppStoreURL
        	                        });
}

        	                          private static async Task OpenHelpAction()
                                 {
        	                        await Browser.OpenAsync(GetActiveWebSiteURL, BrowserLaunchMode.External);
}


        	                          /// <summary>
        	                          /// Appending one trailing separator means a sibling with the
        	                          /// same prefix does not count as inside. For example,
        	                          /// "/x/Pictures2/a.jpg" is rejected for the folder
        	                          /// "/x/Pictures".
        	                          /// </summary>
        	                          private static bool IsInsideFolder(string folder, string path)
                                 {
        	                        string root = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
        	                        // GetFullPath resolves ".." segments before the comparison. A
        	                        // name like "../a.jpg" therefore ends up outside the root and
        	                        // is refused. The comparison is ordinal, so letter case must
        	                        // match exactly.
        	                        return Path.GetFullPath(path).StartsWith(root, StringComparison.Ordinal);
}

        	                          /// <summary>
        	                          /// Runs the command of the first popup button, then closes
        	                          /// the popup and reports response "1" for the message. The
        	                          /// method is async void, so an exception thrown here ends it
        	                          /// without any report being sent.
        	                          /// </summary>
        	                          public static async void ExecutionMessageCommand(List<string> data)
                                 {
        	                        // data[5] holds the first button's command type as a decimal
        	                        // integer. Convert.ToInt32 throws on non-numeric text, and any
        	                        // value outside the cases below falls through to default.
        	                        switch ((LorraRo_BroadCastMessageCommandType)Convert.ToInt32(data[5]))
        	                        {
        		                case LorraRo_BroadCastMessageCommandType.Open:
        		                case LorraRo_BroadCastMessageCommandType.Update:
        		                case LorraRo_BroadCastMessageCommandType.Visit:
        		                case LorraRo_BroadCastMessageCommandType.Connect:
        		                case LorraRo_BroadCastMessageCommandType.Buy:
        		                case LorraRo_BroadCastMessageCommandType.Sale:
        		                case LorraRo_BroadCastMessageCommandType.Show:
        		                case LorraRo_BroadCastMessageCommandType.Launch:
        		                case LorraRo_BroadCastMessageCommandType.Shop:
        		                case LorraRo_BroadCastMessageCommandType.Browse:
        		                case LorraRo_BroadCastMessageCommandType.Install:
        		                case LorraRo_BroadCastMessageCommandType.Feedback:
        		                case LorraRo_BroadCastMessageCommandType.Play:
        		                case LorraRo_BroadCastMessageCommandType.Subscribe:
        		                case LorraRo_BroadCastMessageCommandType.Like:
        		                case LorraRo_BroadCastMessageCommandType.Follow:
        		                case LorraRo_BroadCastMessageCommandType.Page:
        		                case LorraRo_BroadCastMessageCommandType.Download:
        		                case LorraRo_BroadCastMessageCommandType.Upload:
        		                case LorraRo_BroadCastMessageCommandType.LorraRo:
        		                case LorraRo_BroadCastMessageCommandType.RateUs:
        		                case LorraRo_BroadCastMessageCommandType.SupportUs:
        		                // An empty data[6] skips opening the browser, but the popup is
        		                // still closed and the response is still reported.
        		                if (!string.IsNullOrEmpty(data[6]))
        		                {
        			                        // This is fire-and-forget, so the code below does not
        			                        // wait for the browser to open.
        			                        _ = MainThread.InvokeOnMainThreadAsync(async () =>
        			                                        {
        				                                                     try
        				                                                     {
        					                                                              // Only a well-formed absolute URI is opened.
        					                                                              // Decryption or launch failures are swallowed, so
        					                                                              // they never stop the close and report steps.
        					                                                              if (Uri.IsWellFormedUriString(TextEncryption.Decrypt(data[6], AppGlobal.GetPassword), UriKind.Absolute))
        					                                                              {
        						                                                                       await Browser.OpenAsync(new Uri(TextEncryption.Decrypt(data[6], AppGlobal.GetPassword)), BrowserLaunchMode.External);
        					                                                              }
        				                                                     }
        				                                                     catch { }
        			                                        });
        		                }
        		                break;
        		                case LorraRo_BroadCastMessageCommandType.Share:
        		                case LorraRo_BroadCastMessageCommandType.Send:
        		                _ = MainThread.InvokeOnMainThreadAsync(async () =>
        		                {
        			                        // The order of these checks matters. With both data[3]
        			                        // and data[4] set, the first branch shares the file
        			                        // and the URL in data[6] is ignored. If data[3] and
        			                        // data[4] are both empty, nothing is shared.
        			                        if (!string.IsNullOrEmpty(data[3]) && !string.IsNullOrEmpty(data[4]))
        			                        {
        				                                // SHARE Text File
        				                                await Share.RequestAsync(new ShareFileRequest
        				                                {
        					                                          Title = message.Text,
        					                                          File = new ShareFile(messagefilepath)
        				                                });
        			                        }
        			                        else if (!string.IsNullOrEmpty(data[3]) && string.IsNullOrEmpty(data[4]) && !string.IsNullOrEmpty(data[6]))
        			                        {
        				                                // SHARE Url
        				                                await Share.RequestAsync(new ShareTextRequest
        				                                {
        					                                          Uri = TextEncryption.Decrypt(data[6], AppGlobal.GetPassword),
        					                                          Title = TextEncryption.Decrypt(data[2], AppGlobal.GetPassword)
        				                                });
        			                        }
        			                        else if (!string.IsNullOrEmpty(data[3]) && string.IsNullOrEmpty(data[4]) && string.IsNullOrEmpty(data[6]))
        			                        {
        				                                // SHARE Text
        				                                await Share.RequestAsync(new ShareTextRequest
        				                                {
        					                                          Text = message.Text,
        					                                          Title = TextEncryption.Decrypt(data[2], AppGlobal.GetPassword)
        				                                });
        			                        }
        			                        else if (string.IsNullOrEmpty(data[3]) && !string.IsNullOrEmpty(data[4]))
        			                        {
        				                                // SHARE File
        				                                await Share.RequestAsync(new ShareFileRequest
        				                                {
        					                                          Title = TextEncryption.Decrypt(data[2], AppGlobal.GetPassword),
        					                                          File = new ShareFile(messagefilepath)
        				                                });
        			                        }
        		                });
        		                break;
        		                case LorraRo_BroadCastMessageCommandType.Email:
        		                _ = MainThread.InvokeOnMainThreadAsync(async () =>
        		                {
        			                        if (Email.Default.IsComposeSupported)
        			                        {
        				                                // Only the first recipient is passed on. The message
        				                                // carries exactly one decrypted address in data[6].
        				                                string[] recipients = new[] { TextEncryption.Decrypt(data[6], AppGlobal.GetPassword) };

        				                                await Email.Default.ComposeAsync("", "", recipients[0]);
        			                        }
        		                });
        		                break;
        		                case LorraRo_BroadCastMessageCommandType.Reply:
        		                _ = MainThread.InvokeOnMainThreadAsync(async () =>
        		                {
        			                        if (Email.Default.IsComposeSupported)
        			                        {

        				                                // The subject repeats the displayed text with a "Re:
        				                                // " prefix, and the body is left empty for the user
        				                                // to fill in.
        				                                string subject = "Re: " + AppGlobal.message.Text;
        				                                string body = "";
        				                                string[] recipients = new[] { TextEncryption.Decrypt(data[6], AppGlobal.GetPassword) };

        				                                var message = new EmailMessage
        				                                {
        					                                          Subject = subject,
        					                                          Body = body,
        					                                          To = new List<string>(recipients)
        				                                };

        				                                await Email.Default.ComposeAsync(message);
        			                        }
        		                });
        		                break;
        		                // This case awaits directly rather than dispatching. A permission
        		                // dialog or the copy therefore finishes before the popup closes.
        		                case LorraRo_BroadCastMessageCommandType.Save:
        		                string picturesFolder = "";
        		                if (DeviceInfo.Platform == DevicePlatform.Android)
        		                {
        			                        // SAVE Picture
        			                        var result = await Permissions.CheckStatusAsync<Permissions.StorageWrite>();
        			                        if (result != PermissionStatus.Granted)
        			                        {
        				                                result = await Permissions.RequestAsync<Permissions.StorageWrite>();
        			                        }
        			                        // Returning here on a refused permission also skips
        			                        // closing the popup and reporting the response.
        			                        if (result != PermissionStatus.Granted)
        			                        {
        				                                return;
        			                        }
        		                }
        		                // The Pictures folder is read through the Android API, on Android
        		                // only; elsewhere picturesFolder stays empty and nothing is saved.
#if ANDROID
        		                picturesFolder = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryPictures).AbsolutePath;
#endif

        		                if (!string.IsNullOrEmpty(picturesFolder) && serverfiledetails != null)
        		                {
        			                        // serverfiledetails[0] is the file name from the
        			                        // server. It is combined under Pictures and then
        			                        // checked so it cannot resolve outside that folder.
        			                        string targetPath = Path.Combine(picturesFolder, serverfiledetails[0]);
        			                        // A picture of that name already there (saved before)
        			                        // is kept; File.Copy would throw on it and end the method
        			                        // before the response is reported.
        			                        if (IsInsideFolder(picturesFolder, targetPath) && !System.IO.File.Exists(targetPath))
        			                        {
        				                                System.IO.File.Copy(messagefilepath, targetPath);
        			                        }
        		                }
        		                break;

        		                default:
        		                break;
        	                        }

        	                   // This is a fixed wait. It does not await the commands dispatched
        	                   // to the main thread above, so they may still be running when the
        	                   // popup closes.
        	                   await Task.Delay(500);

        	                   // Closing the popup has to run on the main thread because it
        	                   // touches UI.
        	                   _ = MainThread.InvokeOnMainThreadAsync(() =>
        	                                    {
        		                                             messagealert.ClosePopUp();
        	                                    });
        	   // _data is shared and cleared before reuse. The fields are the message id from
        	   // data[1], the encrypted device id, the product id, and the button number.
        	   _data.Clear();
        	   _data.Add(data[1]);
        	   _data.Add(TextEncryption.Encrypt(AppGlobal.GetDeviceID(), AppGlobal.GetPassword));
        	   _data.Add(AppGlobal.GetProductID());
        	   // "1" marks the first button; ExecutionSecondMessageCommand sends "2" instead.
        	   _data.Add("1");
        	   ClientLorraRo Client = new ClientLorraRo();
        	   var _output = await Client.UpdateMessageResponse(_data);
}

        	                          /// <summary>
        	                          /// Handles the second popup button. Unlike the first, most
        	                          /// commands here run fixed app actions instead of using a
        	                          /// link or address from the message.
        	                          /// </summary>
        	                          public static async void ExecutionSecondMessageCommand(List<string> data)
                                 {
        	                        // The second button's command type sits in data[7], while the
        	                        // first button's is in data[5].
        	                        switch ((LorraRo_BroadCastMessageCommandType)Convert.ToInt32(data[7]))
        	                        {
        		                case LorraRo_BroadCastMessageCommandType.Open:
        		                case LorraRo_BroadCastMessageCommandType.Update:
        		                case LorraRo_BroadCastMessageCommandType.Visit:
        		                case LorraRo_BroadCastMessageCommandType.Connect:
        		                case LorraRo_BroadCastMessageCommandType.Buy:
        		                case LorraRo_BroadCastMessageCommandType.Sale:
        		                case LorraRo_BroadCastMessageCommandType.Show:
        		                case LorraRo_BroadCastMessageCommandType.Launch:
        		                case LorraRo_BroadCastMessageCommandType.Shop:
        		                case LorraRo_BroadCastMessageCommandType.Browse:
        		                case LorraRo_BroadCastMessageCommandType.Install:
        		                case LorraRo_BroadCastMessageCommandType.Feedback:
        		                case LorraRo_BroadCastMessageCommandType.Play:
        		                case LorraRo_BroadCastMessageCommandType.Subscribe:
        		                case LorraRo_BroadCastMessageCommandType.Like:
        		                case LorraRo_BroadCastMessageCommandType.Follow:
        		                case LorraRo_BroadCastMessageCommandType.Page:
        		                case LorraRo_BroadCastMessageCommandType.Download:
        		                case LorraRo_BroadCastMessageCommandType.Upload:
        		                case LorraRo_BroadCastMessageCommandType.LorraRo:
        		                case LorraRo_BroadCastMessageCommandType.RateUs:
        		                case LorraRo_BroadCastMessageCommandType.SupportUs:
        		                // Every link-style command maps to the same support action,
        		                // whatever link the message carries.
        		                _ = MainThread.InvokeOnMainThreadAsync(ContactSupportAction);
        		                break;
        		                case LorraRo_BroadCastMessageCommandType.Share:
        		                case LorraRo_BroadCastMessageCommandType.Send:
        		                _ = MainThread.InvokeOnMainThreadAsync(ShareAppAction);
        		                break;
        		                case LorraRo_BroadCastMessageCommandType.Email:
        		                _ = MainThread.InvokeOnMainThreadAsync(ReportProblemAction);
        		                break;
        		                case LorraRo_BroadCastMessageCommandType.Reply:
        		                _ = MainThread.InvokeOnMainThreadAsync(OpenHelpAction);
        		                break;
        		                case LorraRo_BroadCastMessageCommandType.Save:
        		                string picturesFolder = "";
        		                if (DeviceInfo.Platform == DevicePlatform.Android)
        		                {
        			                        // SAVE Picture
        			                        var result = await Permissions.CheckStatusAsync<Permissions.StorageWrite>();
        			                        if (result != PermissionStatus.Granted)
        			                        {
        				                                result = await Permissions.RequestAsync<Permissions.StorageWrite>();
        			                        }
        			                        if (result != PermissionStatus.Granted)
        			                        {
        				                                // A refused permission ends the method here, so the
        				                                // popup stays open and no response "2" is reported.
        				                                return;
        			                        }
        		                }
#if ANDROID
        		                picturesFolder = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryPictures).AbsolutePath;
#endif

        		                if (!string.IsNullOrEmpty(picturesFolder) && serverfiledetails != null)
        		                {
        			                        string targetPath = Path.Combine(picturesFolder, serverfiledetails[0]);
        			                        if (IsInsideFolder(picturesFolder, targetPath) && !System.IO.File.Exists(targetPath))
        			                        {
        				                                System.IO.File.Copy(messagefilepath, targetPath);
        			                        }
        		                }
        		                break;

        		                default:
        		                break;
        	                        }

        	                   // The actions dispatched above are not awaited. The popup may close
        	                   // while they are still running.
        	                   await Task.Delay(500);

        	                   _ = MainThread.InvokeOnMainThreadAsync(() =>
        	                                    {
        		                                             messagealert.ClosePopUp();
        	                                    });
        	   _data.Clear();
        	   _data.Add(data[1]);
        	   _data.Add(TextEncryption.Encrypt(AppGlobal.GetDeviceID(), AppGlobal.GetPassword));
        	   _data.Add(AppGlobal.GetProductID());
        	   // "2" identifies the second button to the server.
        	   _data.Add("2");
        	   ClientLorraRo Client = new ClientLorraRo();
        	   var _output = await Client.UpdateMessageResponse(_data);
}
}
