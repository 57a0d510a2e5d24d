/*
 * Hosts a TinyMCE editor in a hybrid web view for one notebook page, and handles that page's
 * bottom-tab actions: save, change the title, set a reminder, mark a task done, and delete. When
 * the page script finishes loading it sends 'loaded' through jsBridge. The C# side then reads the
 * page from MyGlobal.MyDatabase, decrypts it, unwraps links whose href holds an '@', and pushes
 * the HTML in through setcontents. Saving runs the other way: the Save tab calls getcontents, and
 * the HTML comes back through the same JavaScriptAction event, where it is encrypted and stored.
 * Reminder dates are written to the database in UTC and mirrored by a local notification whose id
 * is the page's PageNO, so later actions can cancel or replace it.
 */
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using MyNoteBook.Models;
using LorraRo;
using Plugin.LocalNotification;
using Plugin.LocalNotification.AndroidOption;
using Plugin.Fingerprint;

namespace MyNoteBook
{
    /// <summary>
    /// All behaviour is wired up in the constructor. Handlers on the web view and on the tab bar
    /// capture _pageid, the controls they act on, and, for the reminder tabs, the NoteBookPage they
    /// have just read.
    /// </summary>
    public class PageEditor : LorraRoPage
    {
        /// <summary>
        /// The single web view for this page. The JavaScriptAction handler and the Save tab both
        /// act on this instance.
        /// </summary>
        HybridWebView webView;
        /// <summary>
        /// Key of the page being edited, set once in the constructor. It is passed to each database
        /// call and used as ReturningData for the notifications scheduled here.
        /// </summary>
        string _pageid = "";
        /// <summary>
        /// pageId is the key passed to every database call on this page. The page is loaded only
        /// when the web view reports 'loaded', not in this constructor.
        /// </summary>
        public PageEditor(string pageId = "")
        {
            // Stored before any handler is attached, because the handlers read this field rather
            // than the constructor parameter.
            _pageid = pageId;
            // Page script. window.onload sizes the editor area and then sends 'loaded' over
            // jsBridge, which starts the database load in the JavaScriptAction handler.
            // getcontents sends the editor's HTML over the same bridge so it can be saved.
            // setcontents is called from C# to fill the editor. Both functions rely on a TinyMCE
            // instance registered under the id 'editor'.
            string htmlSource = "<!DOCTYPE html><html><head><script type='text/javascript'>" +
                "function ResizeContent(diff){" +
                "var div = document.getElementsByTagName('div')[0];" +
                "var textarea = document.getElementsByTagName('textarea')[0];" +
                "var mySize = window.innerHeight;" +
                "div.style.height = (mySize - diff).toString() + 'px';" +
                "textarea.style.height = (mySize - diff).toString() + 'px';" +
                "textarea.style.height = '100%';" +
                "return diff;" +
            "};" +
            "window.onresize = function(event) {" +
            "ResizeContent(0);" +
            "};" +
                "window.onload = function(event) {  " +
                "ResizeContent(0);" +
                "jsBridge.invokeAction('loaded');" +
            "};" +

            "function getcontents(){" +
                "var myContent = tinymce.get('editor').getContent(); " +
                "jsBridge.invokeAction(myContent);" +
                "return myContent;" +
            "};" +
            "function setcontents(page){" +
                "tinymce.get('editor').setContent(page);" +
                "};" +
            "</script>";

            // The body holds only the textarea with id 'editor', which is the id that
            // tinymce.get('editor') in the script above looks up.
            htmlSource += "</head><body style ='padding:0;margin:0;width: 100%; height:100%; top:0; background-color: gray;' > " +
            "<textarea class='tinymce' style='padding: 0; margin: 0;height:100%; width: 100vw;" +
            "top: 0; bottom: 0; left: 0; right: 0;-webkit-box-sizing: border-box;-moz-box-sizing: border-box; box-sizing: border-box;' id='editor' >  </textarea>";
            if (AppGlobal.GetUserOS == UserOS.Android)
            {
                // The same base path is built three times, once for each script. All three tags
                // must point inside the same Editor folder.
                htmlSource += $"<script  type='text/javascript'  src='file:///{AppGlobal.GetAppInternalDataPath(AppPathType.Editor, "")}/js/jquery.min.js' ></script>" +
                    $"<script  type='text/javascript'  src='file:///{AppGlobal.GetAppInternalDataPath(AppPathType.Editor, "")}/plugin/tinymce/tinymce.min.js' ></script>" +
                    $"<script  type='text/javascript'  src='file:///{AppGlobal.GetAppInternalDataPath(AppPathType.Editor, "")}/plugin/tinymce/init.js' ></script>";
            }
            htmlSource += "</body></html>";
            webView = new HybridWebView
            {
                Source = new HtmlWebViewSource { Html = htmlSource },
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            // One channel carries two kinds of message: the literal 'loaded' from window.onload,
            // and the editor HTML sent by getcontents. Any payload other than 'loaded' is treated
            // as page content to save.
            webView.JavaScriptAction += async (s, e) =>
            {
                // Load path. It runs only after the page script has finished loading, so
                // setcontents is already defined when it is called below.
                if (e.Payload == "loaded")
                {
                    // If no row comes back for _pageid, the editor stays empty and the title is
                    // left as it was.
                    NoteBookPage? page = await MyGlobal.MyDatabase.GetNoteBookPage(_pageid);
                    if (page != null)
                    {
                        // The title update is posted to the main thread because it changes the
                        // page's UI. The call is not awaited, so the content handling below goes
                        // on without waiting for it.
                        MainThread.InvokeOnMainThreadAsync(() =>
                        {
                            // TitleText keeps the decrypted title so it can later prefill the
                            // Change Title entry. Title is the page's displayed title.
                            base.TitleText = TextEncryption.Decrypt(page.PageTitle, AppGlobal.GetPassword);
                            base.Title = base.TitleText;
                        });
                        // ConvertToHtml turns stored plain text into HTML line breaks. Text that
                        // already holds a '<' is passed through unchanged.
                        page.PageContents = ConvertToHtml(TextEncryption.Decrypt(page.PageContents, AppGlobal.GetPassword));
                        // Raw line breaks remain here only in content ConvertToHtml left as HTML,
                        // since plain text already had its breaks turned into <br />.
                        // Environment.NewLine is removed first, then \r\n pairs, then any lone \n.
                        page.PageContents = page.PageContents.Replace(Environment.NewLine, "").Replace("\r\n", "").Replace("\n", "");
                        // The content is parsed with HtmlAgilityPack so links can be handled as
                        // nodes instead of by string matching.
                        HtmlAgilityPack.HtmlDocument doc = new HtmlAgilityPack.HtmlDocument();
                        doc.LoadHtml(page.PageContents);
                        // The XPath matches every a element that has an href attribute, at any
                        // depth. SelectNodes returns null rather than an empty collection when
                        // nothing matches, hence the null check below.
                        var nodes = doc.DocumentNode.SelectNodes("//a[@href]");
                        if (nodes != null)
                        {
                            foreach (var node in nodes)
                            {
                                // An '@' anywhere in the href marks the link for unwrapping.
                                if (node.Attributes["href"].Value.IndexOf("@") != -1)
                                {
                                    // The second argument keeps the grandchildren, so only the a
                                    // wrapper goes and its text and inner markup stay in place.
                                    // For example, a link whose text is 'note' leaves just 'note'
                                    // behind.
                                    node.ParentNode.RemoveChild(node, true);
                                }
                            }
                        }

                        // Re-serialises the whole parsed document, minus the removed wrappers,
                        // back into PageContents.
                        page.PageContents = doc.DocumentNode.OuterHtml;
                        // The cleaned HTML goes into the editor through setcontents. This depends
                        // on the newline replacements above; backslashes and double quotes are
                        // escaped for the double-quoted literal.
                        await webView.EvaluateJavaScriptAsync(new EvaluateJavaScriptAsyncRequest("setcontents(\"" + page.PageContents.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\");"));
                    }
                }
                else
                {
                    // An empty payload is not saved, but the sync check below still runs.
                    if (!string.IsNullOrEmpty(e.Payload))
                    {
                        // The HTML is encrypted with the app password before storage. If the save
                        // returns false, nothing is shown.
                        if (await MyGlobal.MyDatabase.SaveNoteBookPage(_pageid, TextEncryption.Encrypt(e.Payload, AppGlobal.GetPassword)))
                        {
                            // Shown only when SaveNoteBookPage reports true.
                            AppGlobal.DisplayAlert("Save", "Page saved successfully.", "Ok", "", AppPathType.Icons, LorraRoTheme.Black);
                        }
                    }

                    // A sync starts after any payload other than 'loaded', whether or not a save
                    // happened above.
                    if (MyGlobal.IsLorraRoAccountLogged && await MyGlobal.MyDatabase.IsAutoSyncEnabled())
                    {
                        ((AppShell)Shell.Current).StartSync();
                    }
                }

            };
            // One cell with a star row and a star column, so the web view fills the whole content
            // area.
            Grid grid = new Grid()
            {
                BackgroundColor = Colors.Yellow,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            grid.RowDefinitions.Add(new RowDefinition(GridLength.Star));
            grid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
            grid.Add(webView, 0, 0);
            // The grid becomes the body of the LorraRoPage. The tabs are added after it.
            base.SetPageContent(grid);
            // The TabClicked handler below treats indices in this order: 0 Save, 1 Change Title, 2
            // Reminder, 3 Task Completed, 4 Delete Page. Adding or moving a tab here means
            // changing those branches too.
            base.AddBottomTab("Save", "save.png", AppPathType.Icons);
            base.AddBottomTab("Change Title", "title.png", AppPathType.Icons);
            base.AddBottomTab("Reminder", "reminder.png", AppPathType.Icons);
            base.AddBottomTab("Task Completed", "taskcompleted.png", AppPathType.Icons);
            base.AddBottomTab("Delete Page", "delete.png", AppPathType.Icons);
            // Dispatches on TabIndex. Each branch stands alone and may open its own popup. An
            // index outside 0 to 4 does nothing.
            this.GetTabsControl.TabClicked += async (s, e) =>
            {
                // Save does not write the content directly. getcontents sends the HTML back
                // through jsBridge, and the JavaScriptAction handler above stores it.
                if (e.TabIndex == 0)
                {
                    var javaScriptRequest = new EvaluateJavaScriptAsyncRequest("getcontents();");
                    // The value returned by the script is ignored. Only the bridge message it
                    // sends matters.
                    await webView.EvaluateJavaScriptAsync(javaScriptRequest);
                }
                else if (e.TabIndex == 1)
                {
                    // Waits half a second before building the title popup.
                    await Task.Delay(500);
                    // Prefilled with the current title. MaxLength limits a new title to 50
                    // characters.
                    LorraRoEntry titleEntry = new LorraRoEntry(false, 50) { Text = base.TitleText, WidthRequest = 300, MaxLength = 50 };
                    Label titlePrompt = new Label() { Text = "Change page titleEntry.", FontSize = 18, };
                    // Declared as null first so the callback passed to DisplayAlert can refer to
                    // it. C# does not allow a local to be read inside its own initializer. By the
                    // time the user chooses, the variable holds the popup that was returned.
                    LorraRoPopUp? alert = null;
                    alert = await AppGlobal.DisplayAlert("Change Page Title", new StackLayout() { Children = { titlePrompt, titleEntry } },
                        LorraRoTheme.Black, "Change", "titleEntry.png", "Cancel", "cancel.png", "", "", true, async (choice) =>
                        {
                            // The choice arrives as an int and is compared with PopupResponseType
                            // values. Any other value does nothing.
                            if (choice == (int)PopupResponseType.Yes)
                            {
                                // Only an empty string is refused. A title made only of spaces
                                // passes this check.
                                if (!string.IsNullOrEmpty(titleEntry.Text))
                                {
                                    // Hides the entry and centres the status text while the change
                                    // runs.
                                    titlePrompt.HorizontalOptions = LayoutOptions.FillAndExpand;
                                    titlePrompt.HorizontalTextAlignment = TextAlignment.Center;
                                    titleEntry.IsVisible = false;
                                    titlePrompt.Text = "Changing titleEntry ...";
                                    await Task.Delay(250);
                                    // The title is stored encrypted with the app password, like
                                    // the page contents.
                                    if (await MyGlobal.MyDatabase.ChangeNoteBookPageTitle(_pageid, TextEncryption.Encrypt(titleEntry.Text, AppGlobal.GetPassword)))
                                    {
                                        titlePrompt.TextColor = Colors.Green;
                                        titlePrompt.Text = "Page Title Changed";
                                        // The displayed title and TitleText are changed only after
                                        // the database reports success, so a failed change leaves
                                        // them matching the stored title.
                                        base.Title = titleEntry.Text;
                                        base.TitleText = titleEntry.Text;
                                        // A sync runs only after a successful rename.
                                        if (MyGlobal.IsLorraRoAccountLogged && await MyGlobal.MyDatabase.IsAutoSyncEnabled())
                                        {
                                            ((AppShell)Shell.Current).StartSync();
                                        }
                                    }
                                    else
                                    {
                                        // On failure the popup still closes after the short pause
                                        // below, so the user has to open Change Title again to
                                        // retry.
                                        titlePrompt.TextColor = Colors.Red;
                                        titlePrompt.Text = "Error! Unable to change page titleEntry.";
                                    }
                                    // Leaves the result on screen for a quarter second before the
                                    // popup closes.
                                    await Task.Delay(250);
                                    alert.ClosePopUp();
                                }
                                else
                                {
                                    // The popup stays open here, so the user can type a title and
                                    // press Change again.
                                    titlePrompt.TextColor = Colors.Red;
                                    titlePrompt.Text = "Please titleEntry cannot be empty.";
                                    titleEntry.Focus();
                                }
                            }
                            else if (choice == (int)PopupResponseType.No)
                            {
                                // Cancel shows an abort message for half a second and then closes
                                // the popup.
                                titlePrompt.TextColor = Colors.Red;
                                titlePrompt.HorizontalOptions = LayoutOptions.FillAndExpand;
                                titlePrompt.HorizontalTextAlignment = TextAlignment.Center;
                                titleEntry.IsVisible = false;
                                titlePrompt.Text = "PROCESS ABORTED";
                                await Task.Delay(500);
                                alert.ClosePopUp();
                            }
                        }, false);
                }
                else if (e.TabIndex == 2)
                {
                    // Records whether a reminder existed before this popup opened, so that Save
                    // cancels the old notification before scheduling another.
                    bool isAlarmAlreadyPresent = false;
                    StackLayout sl = new StackLayout()
                    {
                        Orientation = StackOrientation.Vertical,
                        Padding = 10,

                    };
                    Label reminderTypeLabel = new Label()
                    {
                        FontSize = 18,
                        Text = "Reminder Type:",
                        HorizontalOptions = LayoutOptions.StartAndExpand
                    };
                    Picker reminderTypePicker = new Picker()
                    {
                        FontSize = 18,
                        HorizontalOptions = LayoutOptions.FillAndExpand
                    };
                    // The picker is new, so clearing it only ensures the list holds exactly the
                    // enum names added next.
                    reminderTypePicker.Items.Clear();
                    // The picker entries are the enum names, and the code below treats
                    // SelectedIndex as a ReminderType value. That holds only while the enum's
                    // values run consecutively from 0.
                    foreach (string name in typeof(ReminderType).GetEnumNames())
                    {
                        reminderTypePicker.Items.Add(name);
                    }
                    Label targetLabel = new Label()
                    {
                        FontSize = 18,
                        Text = "Target Date & Time",
                        HorizontalOptions = LayoutOptions.StartAndExpand
                    };
                    Label finalLabel = new Label()
                    {
                        FontSize = 18,
                        Text = "Final Date",
                        HorizontalOptions = LayoutOptions.StartAndExpand
                    };
                    // Both date pickers default to today. Stored dates, if any, replace these
                    // below.
                    DatePicker targetdate = new DatePicker()
                    {
                        Date = DateTime.Now,
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        FontSize = 18
                    };
                    DatePicker finaldate = new DatePicker()
                    {
                        Date = DateTime.Now,
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        FontSize = 18
                    };
                    // Holds only the time of day. On save, the final date reuses this same time.
                    TimePicker targettime = new TimePicker()
                    {
                        Time = new TimeSpan(DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second),
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        FontSize = 18,
                    };
                    // Enables only the inputs the chosen type uses: None uses none, OneTime uses
                    // the target date and time, and the recurring types also use the final date.
                    // The handler is attached before SelectedIndex is set below, so the stored
                    // type's enabled state is applied when the popup opens.
                    reminderTypePicker.SelectedIndexChanged += async (sender, args) =>
                    {
                        if (reminderTypePicker.SelectedIndex == (int)ReminderType.None)
                        {
                            targetdate.IsEnabled = false;
                            finaldate.IsEnabled = false;
                            targettime.IsEnabled = false;
                        }
                        else if (reminderTypePicker.SelectedIndex == (int)ReminderType.OneTime)
                        {
                            finaldate.IsEnabled = false;
                            targetdate.IsEnabled = true;
                            targettime.IsEnabled = true;
                        }
                        else
                        {
                            finaldate.IsEnabled = true;
                            targetdate.IsEnabled = true;
                            targettime.IsEnabled = true;
                        }
                    };
                    // Reads the page's current reminder settings. The Save callback also uses
                    // mypage, for its PageNO.
                    NoteBookPage? mypage = await MyGlobal.MyDatabase.GetNoteBookPage(_pageid);
                    // Setting the index fires the handler above and enables or disables the date
                    // and time pickers to match.
                    reminderTypePicker.SelectedIndex = mypage.REMTYPE;
                    // Any type above None counts as an existing reminder.
                    if (reminderTypePicker.SelectedIndex > (int)ReminderType.None)
                    {
                        isAlarmAlreadyPresent = true;
                    }
                    // Stored dates are converted to local time for the pickers, because Save
                    // writes them in UTC.
                    DateTime? targetDT = mypage.TARGETDT;
                    DateTime? finalDT = mypage.FINALDT;
                    if (targetDT != null)
                    {
                        // A year before 2000 is treated as no date set, and the picker keeps
                        // today.
                        if (targetDT.Value.Year >= 2000)
                        {
                            // The date part goes to the DatePicker and the time of day to the
                            // TimePicker.
                            targetdate.Date = new DateTime(targetDT.Value.ToLocalTime().Year, targetDT.Value.ToLocalTime().Month, targetDT.Value.ToLocalTime().Day);
                            targettime.Time = new TimeSpan(targetDT.Value.ToLocalTime().Hour, targetDT.Value.ToLocalTime().Minute, targetDT.Value.ToLocalTime().Second);
                        }
                    }
                    if (finalDT != null)
                    {
                        if (finalDT.Value.Year >= 2000)
                        {
                            // Only the date of the final date is used. Its time of day is rebuilt
                            // from targettime on save.
                            finaldate.Date = new DateTime(finalDT.Value.ToLocalTime().Year, finalDT.Value.ToLocalTime().Month, finalDT.Value.ToLocalTime().Day);
                        }
                    }
                    sl.Children.Add(reminderTypeLabel);
                    sl.Children.Add(reminderTypePicker);
                    sl.Children.Add(targetLabel);
                    sl.Children.Add(targetdate);
                    sl.Children.Add(targettime);
                    sl.Children.Add(finalLabel);
                    sl.Children.Add(finaldate);
                    // Declared before the call for the same reason as in the title popup: the
                    // callback has to close this popup.
                    LorraRoPopUp? alert = null;
                    alert = await AppGlobal.DisplayAlert("Set Reminder", sl,
                        LorraRoTheme.Black, "Save", "alarm.png", "Cancel", "close.png", "", "", true,
                        async (choice) =>
                        {
                            // Any choice other than Yes only closes the popup, in the else branch
                            // below.
                            if (choice == (int)PopupResponseType.Yes)
                            {
                                // Combines the picked date and time of day into one local
                                // DateTime.
                                DateTime targetTime = new DateTime(targetdate.Date.Value.Year, targetdate.Date.Value.Month, targetdate.Date.Value.Day, targettime.Time.Value.Hours, targettime.Time.Value.Minutes, targettime.Time.Value.Seconds);
                                // The final date takes the target's time of day. For example,
                                // target 10 Mar 09:30 and final date 31 Mar give 31 Mar 09:30.
                                DateTime finalTime = new DateTime(finaldate.Date.Value.Year, finaldate.Date.Value.Month, finaldate.Date.Value.Day, targettime.Time.Value.Hours, targettime.Time.Value.Minutes, targettime.Time.Value.Seconds);
                                // A target time already in the past is refused and the popup stays
                                // open; None (its dates disabled) clears even an overdue reminder.
                                if (reminderTypePicker.SelectedIndex > (int)ReminderType.None && (targetTime - DateTime.Now).TotalSeconds < 0)
                                {
                                    AppGlobal.DisplayAlert("Task Alert", "InValid target date mentioned.", "Ok", "", AppPathType.Icons, LorraRoTheme.Red);
                                    return;
                                }
                                // A final earlier than the target is raised to the target. This
                                // covers OneTime, whose disabled final date still shows today:
                                // target tomorrow 09:00 with final today 09:00 becomes final
                                // tomorrow 09:00.
                                if (targetTime > finalTime)
                                {
                                    finalTime = targetTime;
                                }
                                else
                                {
                                    // The final date is checked against now only when it is not
                                    // earlier than the target, and not for None.
                                    if (reminderTypePicker.SelectedIndex > (int)ReminderType.None && (finalTime - DateTime.Now).TotalSeconds < 0)
                                    {
                                        AppGlobal.DisplayAlert("Task Alert", "InValid final date mentioned.", "Ok", "", AppPathType.Icons, LorraRoTheme.Red);
                                        return;
                                    }
                                }
                                // Both times are stored in UTC. If SetReminder returns false,
                                // scheduling is skipped and the popup simply closes.
                                if (await MyGlobal.MyDatabase.SetReminder(_pageid, reminderTypePicker.SelectedIndex, targetTime.ToUniversalTime(), finalTime.ToUniversalTime()))
                                {
                                    // The sync starts before notification handling, so it runs
                                    // even if the permission check below stops the handler.
                                    if (MyGlobal.IsLorraRoAccountLogged && await MyGlobal.MyDatabase.IsAutoSyncEnabled())
                                    {
                                        ((AppShell)Shell.Current).StartSync();
                                    }
                                    // Android needs the post-notifications permission. If it is
                                    // still not granted after asking, the handler returns before
                                    // any notification is cancelled or scheduled.
                                    if (DeviceInfo.Platform == DevicePlatform.Android)
                                    {
                                        var status = await Permissions.CheckStatusAsync<Permissions.PostNotifications>();
                                        if (status != PermissionStatus.Granted)
                                        {
                                            status = await Permissions.RequestAsync<Permissions.PostNotifications>();
                                        }
                                        if (status != PermissionStatus.Granted)
                                        {
                                            return;
                                        }
                                    }
                                    // Removes the previous reminder's notification, which uses the
                                    // same id, PageNO.
                                    if (isAlarmAlreadyPresent)
                                    {
                                        LocalNotificationCenter.Current.Cancel(mypage.PageNO);
                                    }
                                    // With task alerts switched off, the reminder stays saved in
                                    // the database but no notification is scheduled. The None type
                                    // schedules none either. The notification id is PageNO, so
                                    // other cancels on this page find it, and ReturningData
                                    // carries _pageid.
                                    if (reminderTypePicker.SelectedIndex > (int)ReminderType.None && await MyGlobal.MyDatabase.IsTaskAlertEnabled())
                                    {
                                        // NotifyTime works out to targetTime: now plus the seconds
                                        // left until targetTime.
                                        var request = new NotificationRequest
                                        {
                                            NotificationId = mypage.PageNO,
                                            ReturningData = _pageid,
                                            Title = "MyNoteBook - Task Reminder",
                                            Description = base.Title,
                                            CategoryType = NotificationCategoryType.Reminder,
                                            Schedule = new NotificationRequestSchedule
                                            {
                                                NotifyTime = DateTime.Now.AddSeconds((targetTime - DateTime.Now).TotalSeconds)
                                            },
                                            Android = new AndroidOptions
                                            {
                                                IconLargeName = new AndroidIcon("producticon.png"),
                                                IconSmallName = new AndroidIcon("producticon_small.png")
                                            }
                                        };
                                        // A false result from Show only brings up an error
                                        // message. The saved reminder stays in the database.
                                        if (!await LocalNotificationCenter.Current.Show(request))
                                        {
                                            AppGlobal.DisplayAlert("Reminder alert", "Error occurred while creating reminder.", "Close", "", AppPathType.Icons, LorraRoTheme.Black);
                                        }
                                    }
                                }
                                // The invalid-date returns above skip this line, which keeps the
                                // popup open for the user to correct the dates.
                                if (alert != null)
                                {
                                    alert.ClosePopUp();
                                }
                            }
                            else
                            {
                                if (alert != null)
                                {
                                    alert.ClosePopUp();
                                }
                            }
                        }, false);
                }
                else if (e.TabIndex == 3)
                {
                    // The whole branch is wrapped, so any exception, for instance from a database
                    // call, ends the tap without a message.
                    try
                    {
                        NoteBookPage? mypage = await MyGlobal.MyDatabase.GetNoteBookPage(_pageid);
                        // A page with no task gets a message, and nothing else changes.
                        if (mypage.REMTYPE == (int)ReminderType.None)
                        {
                            AppGlobal.DisplayAlert("Normal Page", "You have not assigned task in this page.", "Ok", "", AppPathType.Icons, LorraRoTheme.Black);
                            return;
                        }
                        // task tracks the outcome. Cases that finish the task set it to None, and
                        // the code after the switch then schedules no new notification.
                        ReminderType task = (ReminderType)mypage.REMTYPE;
                        // Completed by a next-date dialog once the user confirms the date.
                        TaskCompletionSource picked = new TaskCompletionSource();
                        // Each recurring case advances TARGETDT by its interval and compares it
                        // with FINALDT, both held in UTC.
                        switch (task)
                        {
                            // OneTime keeps its dates and only drops the type to None. Its
                            // notification is cancelled after the switch and nothing replaces it.
                            case ReminderType.OneTime:
                                await MyGlobal.MyDatabase.SetReminder(_pageid, (int)ReminderType.None, mypage.TARGETDT, mypage.FINALDT);
                                task = ReminderType.None;
                                AppGlobal.DisplayAlert("OneTime Task", "Your one time task is marked as completed.", "OK", "ok.png", AppPathType.Icons, LorraRoTheme.Black);
                                break;
                            // Daily saves the next day at once. It has no date dialog and no
                            // last-occurrence rule.
                            case ReminderType.Daily:
                                // Example: target 10 Mar 08:00 and final 10 Mar 00:00. The next
                                // target is 11 Mar 08:00, which is past the final, so the task
                                // completes.
                                mypage.TARGETDT = mypage.TARGETDT.AddDays(1);
                                if (mypage.TARGETDT > mypage.FINALDT)
                                {
                                    await MyGlobal.MyDatabase.SetReminder(_pageid, (int)ReminderType.None, mypage.TARGETDT, mypage.FINALDT);
                                    task = ReminderType.None;
                                    AppGlobal.DisplayAlert("Daily Task", "Your daily task is finally marked as completed.", "OK", "ok.png", AppPathType.Icons, LorraRoTheme.Black);
                                }
                                else
                                {
                                    // Keeps the type and stores the new target. The message shows
                                    // that date in local time.
                                    await MyGlobal.MyDatabase.SetReminder(_pageid, mypage.REMTYPE, mypage.TARGETDT, mypage.FINALDT);
                                    AppGlobal.DisplayAlert("Daily Task", "Your next date for this task is set on " + mypage.TARGETDT.ToLocalTime().ToString("dddd, dd MMMM yyyy"), "OK", "ok.png", AppPathType.Icons, LorraRoTheme.Black);
                                }
                                break;
                            // Fortnightly: when the step passes FINALDT, one last occurrence on
                            // FINALDT is still allowed if FINALDT is in the future and the
                            // overshoot is at most 4 days. Otherwise the task completes.
                            case ReminderType.Fortnightly:
                                // Steps 14 days from the stored target, not from today.
                                mypage.TARGETDT = mypage.TARGETDT.AddDays(14);
                                if (mypage.TARGETDT > mypage.FINALDT)
                                {
                                    // Example: target 20 Jun plus 14 days is 4 Jul, with final 1
                                    // Jul. That is 3 days over and the final is still ahead, so
                                    // the target becomes 1 Jul. With final 25 Jun the overshoot is
                                    // 9 days, and the task completes.
                                    if (mypage.FINALDT > DateTime.Now.ToUniversalTime() && (mypage.TARGETDT - mypage.FINALDT).TotalDays <= 4)
                                    {
                                        // The target takes FINALDT's time of day as well as its
                                        // date. It lives only in memory until Yes in the dialog
                                        // saves it.
                                        mypage.TARGETDT = mypage.FINALDT;
                                    }
                                    else
                                    {
                                        // Completion path: type None is saved together with the
                                        // advanced target.
                                        await MyGlobal.MyDatabase.SetReminder(_pageid, (int)ReminderType.None, mypage.TARGETDT, mypage.FINALDT);
                                        task = ReminderType.None;
                                        AppGlobal.DisplayAlert("Fortnightly Task", "Your fortnightly task is finally marked as completed.", "OK", "ok.png", AppPathType.Icons, LorraRoTheme.Black);
                                        // The sync and the cancel happen here because the return
                                        // below skips the shared steps after the switch.
                                        if (MyGlobal.IsLorraRoAccountLogged && await MyGlobal.MyDatabase.IsAutoSyncEnabled())
                                        {
                                            ((AppShell)Shell.Current).StartSync();
                                        }
                                        // Removes any pending notification for this page, since
                                        // the cancel after the switch will not run.
                                        LocalNotificationCenter.Current.Cancel(mypage.PageNO);
                                        return;
                                    }
                                }
                                // The picker allows dates from now up to FINALDT and starts on the
                                // advanced target in local time.
                                DatePicker targetdate = new DatePicker()
                                {
                                    MinimumDate = DateTime.Now,
                                    MaximumDate = mypage.FINALDT,
                                    Date = mypage.TARGETDT.ToLocalTime(),
                                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                                    FontSize = 18
                                };
                                StackLayout sl = new StackLayout()
                                {
                                    Padding = 10,
                                    Children = { new Label() { FontSize = 18, Text = "Set your next date for this task " }, targetdate }
                                };
                                // The code after the switch waits for this dialog, so the
                                // notification is scheduled for the date the user confirms.
                                AppGlobal.DisplayAlert("Fortnightly Task", sl, LorraRoTheme.Black, "Ok", "ok.png", "", "", "", "", false, async (choice) =>
                                {
                                    // Only Yes saves. Any other choice leaves the database
                                    // unchanged, while mypage.TARGETDT keeps the advanced date
                                    // that the notification step after the switch uses.
                                    if (choice == (int)PopupResponseType.Yes)
                                    {
                                        // The picked date plus the old target's local time of day.
                                        // For example, target 4 Jul 09:30 and picked 6 Jul give 6
                                        // Jul 09:30.
                                        DateTime newdate = new DateTime(targetdate.Date.Value.Year, targetdate.Date.Value.Month, targetdate.Date.Value.Day,
                                            mypage.TARGETDT.ToLocalTime().Hour, mypage.TARGETDT.ToLocalTime().Minute, mypage.TARGETDT.ToLocalTime().Second);
                                        // Saved in UTC. FINALDT is passed through unchanged.
                                        await MyGlobal.MyDatabase.SetReminder(_pageid, mypage.REMTYPE, newdate.ToUniversalTime(), mypage.FINALDT);
                                        // Updates the in-memory target, so the notification after
                                        // the switch fires on the confirmed date.
                                        mypage.TARGETDT = newdate.ToUniversalTime();
                                        AppGlobal.DisplayAlert("Fortnightly Task", "Your next date for this task is set on " + newdate.ToString("dddd, dd MMMM yyyy"), "OK", "ok.png", AppPathType.Icons, LorraRoTheme.Black);
                                    }
                                    // Runs whatever the choice, so the await after the switch
                                    // resumes. TrySetResult also does not throw if the task was
                                    // already completed.
                                    picked.TrySetResult();
                                }, true);
                                break;
                            // Monthly follows the same flow as Fortnightly with a one-month step.
                            case ReminderType.Monthly:
                                // Monthly moves to the same day of the next month (31 Jan to 28 Feb).
                                mypage.TARGETDT = mypage.TARGETDT.AddMonths(1);
                                // Example: target 28 Jun becomes 28 Jul, with final 25 Jul. That
                                // is 3 days over, so the target becomes 25 Jul.
                                if (mypage.TARGETDT > mypage.FINALDT)
                                {
                                    if (mypage.FINALDT > DateTime.Now.ToUniversalTime() && (mypage.TARGETDT - mypage.FINALDT).TotalDays <= 4)
                                    {
                                        mypage.TARGETDT = mypage.FINALDT;
                                    }
                                    else
                                    {
                                        // Completion path: type None is saved together with the
                                        // advanced target.
                                        await MyGlobal.MyDatabase.SetReminder(_pageid, (int)ReminderType.None, mypage.TARGETDT, mypage.FINALDT);
                                        task = ReminderType.None;
                                        AppGlobal.DisplayAlert("Monthly Task", "Your monthly task is finally marked as completed.", "OK", "ok.png", AppPathType.Icons, LorraRoTheme.Black);
                                        // Sync and cancel are done here because the return below
                                        // skips the shared steps after the switch.
                                        if (MyGlobal.IsLorraRoAccountLogged && await MyGlobal.MyDatabase.IsAutoSyncEnabled())
                                        {
                                            ((AppShell)Shell.Current).StartSync();
                                        }
                                        LocalNotificationCenter.Current.Cancel(mypage.PageNO);
                                        return;
                                    }
                                }
                                // Same date range as the Fortnightly picker: from now up to
                                // FINALDT.
                                DatePicker targetdate1 = new DatePicker()
                                {
                                    MinimumDate = DateTime.Now,
                                    MaximumDate = mypage.FINALDT,
                                    Date = mypage.TARGETDT.ToLocalTime(),
                                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                                    FontSize = 18
                                };
                                StackLayout sl1 = new StackLayout()
                                {
                                    Padding = 10,
                                    Children = { new Label() { FontSize = 18, Text = "Set your next date for this task " }, targetdate1 }
                                };
                                // Not awaited. picked carries the dialog's end to the code after
                                // the switch.
                                AppGlobal.DisplayAlert("Monthly Task", sl1, LorraRoTheme.Black, "Ok", "ok.png", "", "", "", "", false, async (choice) =>
                                {
                                    if (choice == (int)PopupResponseType.Yes)
                                    {
                                        // Same time-of-day rule as the Fortnightly dialog.
                                        DateTime newdate = new DateTime(targetdate1.Date.Value.Year, targetdate1.Date.Value.Month, targetdate1.Date.Value.Day,
                                            mypage.TARGETDT.ToLocalTime().Hour, mypage.TARGETDT.ToLocalTime().Minute, mypage.TARGETDT.ToLocalTime().Second);
                                        // Stored in UTC, with the type and FINALDT unchanged.
                                        await MyGlobal.MyDatabase.SetReminder(_pageid, mypage.REMTYPE, newdate.ToUniversalTime(), mypage.FINALDT);
                                        mypage.TARGETDT = newdate.ToUniversalTime();
                                        AppGlobal.DisplayAlert("Monthly Task", "Your next date for this task is set on " + newdate.ToString("dddd, dd MMMM yyyy"), "OK", "ok.png", AppPathType.Icons, LorraRoTheme.Black);
                                    }
                                    // Releases the await after the switch for any choice.
                                    picked.TrySetResult();
                                }, true);
                                break;
                            // BiMonthly repeats the Monthly flow. A 31 Dec target moves to the
                            // last day of February.
                            case ReminderType.BiMonthly:
                                // BiMonthly moves two months on, HalfYearly (below) six.
                                mypage.TARGETDT = mypage.TARGETDT.AddMonths(2);
                                if (mypage.TARGETDT > mypage.FINALDT)
                                {
                                    // Example in a non-leap year: target 1 Jan becomes 1 Mar, with
                                    // final 27 Feb. That is 2 days over, so the target becomes 27
                                    // Feb.
                                    if (mypage.FINALDT > DateTime.Now.ToUniversalTime() && (mypage.TARGETDT - mypage.FINALDT).TotalDays <= 4)
                                    {
                                        mypage.TARGETDT = mypage.FINALDT;
                                    }
                                    else
                                    {
                                        // Completion path: type None is saved together with the
                                        // advanced target.
                                        await MyGlobal.MyDatabase.SetReminder(_pageid, (int)ReminderType.None, mypage.TARGETDT, mypage.FINALDT);
                                        task = ReminderType.None;
                                        AppGlobal.DisplayAlert("BiMonthly Task", "Your BiMonthly task is finally marked as completed.", "OK", "ok.png", AppPathType.Icons, LorraRoTheme.Black);
                                        // Sync and cancel are done here because the return below
                                        // skips the shared steps after the switch.
                                        if (MyGlobal.IsLorraRoAccountLogged && await MyGlobal.MyDatabase.IsAutoSyncEnabled())
                                        {
                                            ((AppShell)Shell.Current).StartSync();
                                        }
                                        LocalNotificationCenter.Current.Cancel(mypage.PageNO);
                                        return;
                                    }
                                }
                                // The picker allows dates from now up to FINALDT and starts on the
                                // advanced target.
                                DatePicker targetdate2 = new DatePicker()
                                {
                                    MinimumDate = DateTime.Now,
                                    MaximumDate = mypage.FINALDT,
                                    Date = mypage.TARGETDT.ToLocalTime(),
                                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                                    FontSize = 18
                                };
                                StackLayout sl2 = new StackLayout()
                                {
                                    Padding = 10,
                                    Children = { new Label() { FontSize = 18, Text = "Set your next date for this task " }, targetdate2 }
                                };
                                // Not awaited. Its callback completes picked.
                                AppGlobal.DisplayAlert("BiMonthly Task", sl2, LorraRoTheme.Black, "Ok", "ok.png", "", "", "", "", false, async (choice) =>
                                {
                                    if (choice == (int)PopupResponseType.Yes)
                                    {
                                        // Picked date plus the old target's local time of day.
                                        DateTime newdate = new DateTime(targetdate2.Date.Value.Year, targetdate2.Date.Value.Month, targetdate2.Date.Value.Day,
                                            mypage.TARGETDT.ToLocalTime().Hour, mypage.TARGETDT.ToLocalTime().Minute, mypage.TARGETDT.ToLocalTime().Second);
                                        await MyGlobal.MyDatabase.SetReminder(_pageid, mypage.REMTYPE, newdate.ToUniversalTime(), mypage.FINALDT);
                                        // Keeps the in-memory target in step with what was saved,
                                        // for the scheduling after the switch.
                                        mypage.TARGETDT = newdate.ToUniversalTime();
                                        AppGlobal.DisplayAlert("BiMonthly Task", "Your next date for this task is set on " + newdate.ToString("dddd, dd MMMM yyyy"), "OK", "ok.png", AppPathType.Icons, LorraRoTheme.Black);
                                    }
                                    // Releases the await after the switch for any choice.
                                    picked.TrySetResult();
                                }, true);
                                break;
                            case ReminderType.HalfYearly:
                                // For example, a 31 Aug target moves to the last day of February.
                                mypage.TARGETDT = mypage.TARGETDT.AddMonths(6);
                                if (mypage.TARGETDT > mypage.FINALDT)
                                {
                                    // An overshoot of up to 4 days past a future FINALDT still
                                    // gives one last occurrence on FINALDT.
                                    if (mypage.FINALDT > DateTime.Now.ToUniversalTime() && (mypage.TARGETDT - mypage.FINALDT).TotalDays <= 4)
                                    {
                                        mypage.TARGETDT = mypage.FINALDT;
                                    }
                                    else
                                    {
                                        // Completion path: type None is saved together with the
                                        // advanced target.
                                        await MyGlobal.MyDatabase.SetReminder(_pageid, (int)ReminderType.None, mypage.TARGETDT, mypage.FINALDT);
                                        task = ReminderType.None;
                                        AppGlobal.DisplayAlert("Half-Yearly Task", "Your Half-Yearly task is finally marked as completed.", "OK", "ok.png", AppPathType.Icons, LorraRoTheme.Black);
                                        // Sync and cancel are done here because the return below
                                        // skips the shared steps after the switch.
                                        if (MyGlobal.IsLorraRoAccountLogged && await MyGlobal.MyDatabase.IsAutoSyncEnabled())
                                        {
                                            ((AppShell)Shell.Current).StartSync();
                                        }
                                        LocalNotificationCenter.Current.Cancel(mypage.PageNO);
                                        return;
                                    }
                                }
                                // The picker allows dates from now up to FINALDT and starts on the
                                // advanced target.
                                DatePicker targetdate3 = new DatePicker()
                                {
                                    MinimumDate = DateTime.Now,
                                    MaximumDate = mypage.FINALDT,
                                    Date = mypage.TARGETDT.ToLocalTime(),
                                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                                    FontSize = 18
                                };
                                StackLayout sl3 = new StackLayout()
                                {
                                    Padding = 10,
                                    Children = { new Label() { FontSize = 18, Text = "Set your next date for this task " }, targetdate3 }
                                };
                                // Not awaited. Its callback completes picked.
                                AppGlobal.DisplayAlert("Half-Yearly Task", sl3, LorraRoTheme.Black, "Ok", "ok.png", "", "", "", "", false, async (choice) =>
                                {
                                    if (choice == (int)PopupResponseType.Yes)
                                    {
                                        // Picked date plus the old target's local time of day.
                                        DateTime newdate = new DateTime(targetdate3.Date.Value.Year, targetdate3.Date.Value.Month, targetdate3.Date.Value.Day,
                                            mypage.TARGETDT.ToLocalTime().Hour, mypage.TARGETDT.ToLocalTime().Minute, mypage.TARGETDT.ToLocalTime().Second);
                                        await MyGlobal.MyDatabase.SetReminder(_pageid, mypage.REMTYPE, newdate.ToUniversalTime(), mypage.FINALDT);
                                        // Keeps the in-memory target in step with what was saved.
                                        mypage.TARGETDT = newdate.ToUniversalTime();
                                        AppGlobal.DisplayAlert("Half-Yearly Task", "Your next date for this task is set on " + newdate.ToString("dddd, dd MMMM yyyy"), "OK", "ok.png", AppPathType.Icons, LorraRoTheme.Black);
                                    }
                                    // Releases the await after the switch for any choice.
                                    picked.TrySetResult();
                                }, true);
                                break;
                            // Weekly uses the same rules with a 7-day step.
                            case ReminderType.Weekly:
                                mypage.TARGETDT = mypage.TARGETDT.AddDays(7);
                                if (mypage.TARGETDT > mypage.FINALDT)
                                {
                                    // Example: target 1 Jul plus 7 days is 8 Jul, with final 5
                                    // Jul. That is 3 days over, so the target becomes 5 Jul.
                                    if (mypage.FINALDT > DateTime.Now.ToUniversalTime() && (mypage.TARGETDT - mypage.FINALDT).TotalDays <= 4)
                                    {
                                        mypage.TARGETDT = mypage.FINALDT;
                                    }
                                    else
                                    {
                                        // Completion path: type None is saved together with the
                                        // advanced target.
                                        await MyGlobal.MyDatabase.SetReminder(_pageid, (int)ReminderType.None, mypage.TARGETDT, mypage.FINALDT);
                                        task = ReminderType.None;
                                        AppGlobal.DisplayAlert("Weekly Task", "Your Weekly task is finally marked as completed.", "OK", "ok.png", AppPathType.Icons, LorraRoTheme.Black);
                                        // Sync and cancel are done here because the return below
                                        // skips the shared steps after the switch.
                                        if (MyGlobal.IsLorraRoAccountLogged && await MyGlobal.MyDatabase.IsAutoSyncEnabled())
                                        {
                                            ((AppShell)Shell.Current).StartSync();
                                        }
                                        LocalNotificationCenter.Current.Cancel(mypage.PageNO);
                                        return;
                                    }
                                }
                                // The picker allows dates from now up to FINALDT and starts on the
                                // advanced target.
                                DatePicker targetdate4 = new DatePicker()
                                {
                                    MinimumDate = DateTime.Now,
                                    MaximumDate = mypage.FINALDT,
                                    Date = mypage.TARGETDT.ToLocalTime(),
                                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                                    FontSize = 18
                                };
                                StackLayout sl4 = new StackLayout()
                                {
                                    Padding = 10,
                                    Children = { new Label() { FontSize = 18, Text = "Set your next date for this task " }, targetdate4 }
                                };
                                // Not awaited. Its callback completes picked.
                                AppGlobal.DisplayAlert("Weekly Task", sl4, LorraRoTheme.Black, "Ok", "ok.png", "", "", "", "", false, async (choice) =>
                                {
                                    if (choice == (int)PopupResponseType.Yes)
                                    {
                                        // Picked date plus the old target's local time of day.
                                        DateTime newdate = new DateTime(targetdate4.Date.Value.Year, targetdate4.Date.Value.Month, targetdate4.Date.Value.Day,
                                            mypage.TARGETDT.ToLocalTime().Hour, mypage.TARGETDT.ToLocalTime().Minute, mypage.TARGETDT.ToLocalTime().Second);
                                        await MyGlobal.MyDatabase.SetReminder(_pageid, mypage.REMTYPE, newdate.ToUniversalTime(), mypage.FINALDT);
                                        // Keeps the in-memory target in step with what was saved.
                                        mypage.TARGETDT = newdate.ToUniversalTime();
                                        AppGlobal.DisplayAlert("Weekly Task", "Your next date for this task is set on " + newdate.ToString("dddd, dd MMMM yyyy"), "OK", "ok.png", AppPathType.Icons, LorraRoTheme.Black);
                                    }
                                    // Releases the await after the switch for any choice.
                                    picked.TrySetResult();
                                }, true);
                                break;
                            // Yearly uses the same rules with a one-year step. A 29 Feb target
                            // moves to 28 Feb.
                            case ReminderType.Yearly:
                                mypage.TARGETDT = mypage.TARGETDT.AddYears(1);
                                if (mypage.TARGETDT > mypage.FINALDT)
                                {
                                    // The same 4-day window applies: a next target at most 4 days
                                    // past a future FINALDT is pulled back onto it.
                                    if (mypage.FINALDT > DateTime.Now.ToUniversalTime() && (mypage.TARGETDT - mypage.FINALDT).TotalDays <= 4)
                                    {
                                        mypage.TARGETDT = mypage.FINALDT;
                                    }
                                    else
                                    {
                                        // Completion path: type None is saved together with the
                                        // advanced target.
                                        await MyGlobal.MyDatabase.SetReminder(_pageid, (int)ReminderType.None, mypage.TARGETDT, mypage.FINALDT);
                                        task = ReminderType.None;
                                        AppGlobal.DisplayAlert("Yearly Task", "Your yearly task is finally marked as completed.", "OK", "ok.png", AppPathType.Icons, LorraRoTheme.Black);
                                        // Sync and cancel are done here because the return below
                                        // skips the shared steps after the switch.
                                        if (MyGlobal.IsLorraRoAccountLogged && await MyGlobal.MyDatabase.IsAutoSyncEnabled())
                                        {
                                            ((AppShell)Shell.Current).StartSync();
                                        }
                                        LocalNotificationCenter.Current.Cancel(mypage.PageNO);
                                        return;
                                    }
                                }
                                // The picker allows dates from now up to FINALDT and starts on the
                                // advanced target.
                                DatePicker targetdate5 = new DatePicker()
                                {
                                    MinimumDate = DateTime.Now,
                                    MaximumDate = mypage.FINALDT,
                                    Date = mypage.TARGETDT.ToLocalTime(),
                                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                                    FontSize = 18
                                };
                                StackLayout sl5 = new StackLayout()
                                {
                                    Padding = 10,
                                    Children = { new Label() { FontSize = 18, Text = "Set your next date for this task " }, targetdate5 }
                                };
                                // Not awaited. Its callback completes picked.
                                AppGlobal.DisplayAlert("Yearly Task", sl5, LorraRoTheme.Black, "Ok", "ok.png", "", "", "", "", false, async (choice) =>
                                {
                                    if (choice == (int)PopupResponseType.Yes)
                                    {
                                        // Picked date plus the old target's local time of day.
                                        DateTime newdate = new DateTime(targetdate5.Date.Value.Year, targetdate5.Date.Value.Month, targetdate5.Date.Value.Day,
                                            mypage.TARGETDT.ToLocalTime().Hour, mypage.TARGETDT.ToLocalTime().Minute, mypage.TARGETDT.ToLocalTime().Second);
                                        await MyGlobal.MyDatabase.SetReminder(_pageid, mypage.REMTYPE, newdate.ToUniversalTime(), mypage.FINALDT);
                                        // Keeps the in-memory target in step with what was saved.
                                        mypage.TARGETDT = newdate.ToUniversalTime();
                                        AppGlobal.DisplayAlert("Yearly Task", "Your next date for this task is set on " + newdate.ToString("dddd, dd MMMM yyyy"), "OK", "ok.png", AppPathType.Icons, LorraRoTheme.Black);
                                    }
                                    // Releases the await after the switch for any choice.
                                    picked.TrySetResult();
                                }, true);
                                break;
                        }
                        // A recurring task (Weekly and up) goes on with the date picked in its
                        // dialog; this sync runs for every case that did not return early.
                        if (task > ReminderType.Daily)
                        {
                            // Waits for the next-date dialog to close. Any type above Daily that
                            // reaches this line must have shown a dialog that completes picked, or
                            // this await never finishes.
                            await picked.Task;
                        }
                        // Shared sync for the cases that did not return early.
                        if (MyGlobal.IsLorraRoAccountLogged && await MyGlobal.MyDatabase.IsAutoSyncEnabled())
                        {
                            ((AppShell)Shell.Current).StartSync();
                        }

                        // The same permission gate as in the reminder popup. Without the
                        // permission, the cancel and scheduling below are skipped.
                        if (DeviceInfo.Platform == DevicePlatform.Android)
                        {
                            var status = await Permissions.CheckStatusAsync<Permissions.PostNotifications>();
                            if (status != PermissionStatus.Granted)
                            {
                                status = await Permissions.RequestAsync<Permissions.PostNotifications>();
                            }
                            if (status != PermissionStatus.Granted)
                            {
                                return;
                            }
                        }
                        // Clears the previous occurrence's notification in every case that reaches
                        // here, including OneTime and a finished Daily task, which schedule
                        // nothing new.
                        LocalNotificationCenter.Current.Cancel(mypage.PageNO);
                        if (task > ReminderType.None)
                        {
                            // Only a target still in the future gets a notification. For example,
                            // a Daily task marked done two days late moves one day on, which is
                            // still in the past, so nothing is scheduled.
                            if ((mypage.TARGETDT.ToLocalTime() - DateTime.Now).TotalSeconds > 0)
                            {
                                // Uses the same id, PageNO, as the reminder popup, so the next
                                // completion, reminder change or deletion can cancel it.
                                var request = new NotificationRequest
                                {
                                    NotificationId = mypage.PageNO,
                                    ReturningData = _pageid,
                                    Title = "MyNoteBook - Task Reminder",
                                    Description = base.Title,
                                    CategoryType = NotificationCategoryType.Reminder,
                                    Schedule = new NotificationRequestSchedule
                                    {
                                        NotifyTime = DateTime.Now.AddSeconds((mypage.TARGETDT.ToLocalTime() - DateTime.Now).TotalSeconds)
                                    },
                                    Android = new AndroidOptions
                                    {
                                        IconLargeName = new AndroidIcon("producticon.png")
                                    }
                                };
                                // A false result from Show only brings up an error message. The
                                // dates saved above stay.
                                if (!await LocalNotificationCenter.Current.Show(request))
                                {
                                    AppGlobal.DisplayAlert("Reminder alert", "Error occurred while creating reminder.", "Close", "", AppPathType.Icons, LorraRoTheme.Black);
                                }
                            }
                        }

                    }
                    catch
                    {
                    }
                }
                else if (e.TabIndex == 4)
                {
                    // Waits half a second before showing the confirmation popup.
                    await Task.Delay(500);
                    // The message names the page by its current Title.
                    AppGlobal.DisplayAlert("Delete Page", new Label()
                    {
                        Margin = 5,
                        Text = "Are you sure to delete page - " + base.Title,
                        FontSize = 18
                    }, LorraRoTheme.Black, "Delete", "delete.png", "Cancel", "cancel.png", "", "", false, async (choice) =>
                    {
                        // Any other choice simply leaves the page as it is.
                        if (choice == (int)PopupResponseType.Yes)
                        {
                            // Read before deleting, so PageNO and REMTYPE are still available for
                            // cancelling the notification afterwards.
                            NoteBookPage? mypage = await MyGlobal.MyDatabase.GetNoteBookPage(_pageid);
                            // If the delete fails, nothing else happens: the editor stays open and
                            // no message is shown.
                            if (await MyGlobal.MyDatabase.DeleteNoteBookPage(_pageid))
                            {
                                // A deleted reminder notifies no more.
                                if (mypage?.REMTYPE > (int)ReminderType.None)
                                {
                                    LocalNotificationCenter.Current.Cancel(mypage.PageNO);
                                }
                                // Takes this editor off the navigation stack, because its page no
                                // longer exists.
                                Navigation.RemovePage(this);
                                // The sync runs after the page has been removed, so the deletion
                                // is included.
                                if (MyGlobal.IsLorraRoAccountLogged && await MyGlobal.MyDatabase.IsAutoSyncEnabled())
                                {
                                    ((AppShell)Shell.Current).StartSync();
                                }
                            }
                        }
                    }, true);
                }
            };
        }
        /// <summary>
        /// Prepares decrypted stored text for TinyMCE. Text containing any '&lt;' is treated as
        /// HTML and returned as it is. Otherwise each line break becomes &lt;br /&gt;, so 'a'
        /// newline 'b' becomes 'a&lt;br /&gt;b'.
        /// </summary>
        string ConvertToHtml(string text)
        {
            // A single '<' anywhere in the text is enough to skip the conversion.
            if (text.IndexOf("<") != -1)
            {
                return text;
            }
            // Environment.NewLine is replaced first. On a platform where it is \r\n, such a pair
            // becomes one break rather than two.
            return text.Replace(Environment.NewLine, "<br />").Replace("\r", "<br />").Replace("\n", "<br />");
        }
    }
}
