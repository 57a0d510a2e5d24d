/*
 * Builds the notebook's main page: a pull-to-refresh list of the user's pages, a title-bar search
 * box and close button, and eight bottom tabs that create pages, sync, share, change the PIN or
 * password, and open settings, feedback and the about page. RetrievePageItems rebuilds the shared
 * notebookItems collection from the database, decrypting titles and ordering reminder pages around
 * plain pages. The CollectionView, the search handler and the helpers for drag placeholders and
 * page moves all work on that one collection instance. Each helper re-posts itself to the main
 * thread when called from elsewhere. A move ends in PutPagenumbers, which stores the new numbers
 * and reloads the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Threading.Tasks;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.Communication;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Media;

using LorraRo;

using static Microsoft.Maui.Devices.DeviceInfo;
using static LorraRo.AppGlobal;

using MyNoteBook.Models;

namespace MyNoteBook
{
    /// <summary>
    /// The constructor registers each instance as MyGlobal.MyAppMainPage, and the nested search
    /// handler opens pages through that reference, so constructing another instance redirects it to
    /// the newer page.
    /// </summary>
    public class AppMainPage : LorraRoPage
    {
        /// <summary>
        /// Internal, so it is reachable outside the constructor. The constructor hides it when
        /// MyGlobal.ShowClosebutton is false, but it is added to the title bar either way.
        /// </summary>
        internal LorraRoButton closebook;
        private RefreshView refreshView;
        /// <summary>
        /// The single collection bound to the CollectionView and handed to the search handler. The
        /// code only mutates it in place (Clear, Insert, RemoveAt) and never assigns a new
        /// instance, because a new instance would reach neither of them. Mutations belong on the
        /// main thread; the helpers below marshal themselves there.
        /// </summary>
        internal ObservableCollection<NoteBookPageViewData> notebookItems { get; set; }

        private CollectionView notebookpagelist;
        /// <summary>
        /// Set while RetrievePageItems runs. A call that arrives during a load returns at once
        /// instead of clearing the list under the running load. It is not queued, so newer data
        /// shows only on a later call.
        /// </summary>
        private bool isRefreshing;

        public AppMainPage(IGraphicsServices graphicsServices, IDeviceServices deviceServices) : base()
        {
            // Runs ahead of every AppGlobal call below that builds icon paths, title-bar buttons
            // and alerts.
            AppGlobal.InitialiseLorraRo(this, graphicsServices, deviceServices);

            // The search handler's OnItemSelected opens pages through this global reference.
            MyGlobal.MyAppMainPage = this;

            Title = AppInfo.Name;
            TitleText = AppInfo.Name;
            // The refresh view wraps the list and supplies pull-to-refresh, with a small
            // horizontal margin.
            this.refreshView = new RefreshView { Margin = new Thickness(5, 0) };

            // Pull-to-refresh reloads the list. RetrievePageItems clears IsRefreshing when it
            // finishes, and returns at once if a load is already running; that running load then
            // clears the spinner.
            refreshView.Command = new Command(async _ =>
            {
                RetrievePageItems();
            });

            // Selection is off, so tapping a row does not set a selected item on the list itself.
            this.notebookpagelist = new CollectionView
            {
                SelectionMode = SelectionMode.None,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };


            // Vertical list with a one-unit gap between rows.
            notebookpagelist.ItemsLayout = new LinearItemsLayout(ItemsLayoutOrientation.Vertical) { ItemSpacing = 1 };



            // Shown only while notebookItems is empty, for example when the database returns no
            // pages or a null list.
            notebookpagelist.EmptyView = new ContentView
            {
                Content = new StackLayout
                {
                    Children = {
                            new Border
                            {
                                 Opacity = 0.4,
                                 Margin = 50,
                                 StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle { CornerRadius = new CornerRadius(10,10,10,10) },
                                 Padding = 0,
                                 WidthRequest = 200,
                                 HeightRequest = 200,
                                 VerticalOptions = LayoutOptions.CenterAndExpand,
                                 HorizontalOptions = LayoutOptions.CenterAndExpand,
                                 Content = new Microsoft.Maui.Controls.Image {
                                                Margin = 0,
                                                Source = "producticon.png",
                                                VerticalOptions = LayoutOptions.CenterAndExpand,
                                                HorizontalOptions = LayoutOptions.CenterAndExpand,
                                                Aspect = Aspect.AspectFit,

                                        },
                        },
                       },
                    
                }
            };


            // The collection is created once and bound here. Every later Insert, RemoveAt or Clear
            // appears in the list without rebinding.
            notebookItems = new ObservableCollection<NoteBookPageViewData>();
            notebookpagelist.ItemsSource = notebookItems;
            notebookpagelist.ItemTemplate = new DataTemplateSelector_NewsItems();
            refreshView.Content = notebookpagelist;

            // The refresh view, holding the list, becomes the page body.
            SetPageContent(this.refreshView);

            // DisplayMemberName PageTitle shows results by title. OnQueryChanged fills the results
            // from the same rows the list shows.
            MyNoteBookPageSearch searchhandler = new MyNoteBookPageSearch
            {
                Placeholder = "Enter Page Title",
                ShowsResults = true,
                DisplayMemberName = "PageTitle",
            };

            // Passes the live collection by reference, so each search sees the rows as they are at
            // that moment.
            searchhandler.AssignList(this.notebookItems);
            searchhandler.ItemTemplate = new DataTemplateMyNoteBookSearch();

            // Leaving the search box restores the normal title bar that the search button
            // replaced.
            searchhandler.Unfocused += (s,e)=>
            {
                this.DefaultTitleBar();
                
            };

            // Transparent icon-only button that swaps the title bar for the search box.
            LorraRoButton searchButton = new LorraRoButton(true, 40)
            {
                BackGroundColour = Colors.Transparent,
                ImageSource = ImageSource.FromFile(AppGlobal.GetAppIconPath("searchright.png"))
            };

            // After a 200 ms pause, clears the custom title view and installs the search handler
            // in its place. The Unfocused handler above reverses this.
            searchButton.Clicked = searchButton.Clicked + (async (s, e) =>
             {
                 await Task.Delay(200);
                 Shell.SetTitleView(this, null);
                 Shell.SetSearchHandler(this, searchhandler);
             });
            

            this.AddTitlebarIconButton(searchButton);



            closebook = new LorraRoButton(true, 40)
            {
                BackGroundColour = Colors.Transparent,
                ImageSource = ImageSource.FromFile(AppGlobal.GetAppIconPath("closebook.png"))
            };

            // Asks for confirmation before closing the app.
            closebook.Clicked = closebook.Clicked + (async (s,e)=> 
            {
                await Task.Delay(200);

                var closingMessage = new Microsoft.Maui.Controls.Label { Padding = 10, FontSize = 18, 
                    Text = "Are you sure to close MyNoteBook?"
                };

                // The callback receives the tapped button as an int, which is compared with
                // PopupResponseType values.
                AppGlobal.DisplayAlert("Close MyNoteBook", closingMessage, LorraRoTheme.Gray,
                       "Yes", "closebook.png",
                       "No", "cancel.png", "", "",
                       true, async (choice) =>
                       {
                           // Only Yes acts; any other choice does nothing in this callback.
                           if (choice == (int)PopupResponseType.Yes)
                           {
                               // The label updates and the Clear run on the main thread. The text
                               // changes every 100 ms and the rows are emptied after the second
                               // step. With the final pause the sequence takes about 500 ms before
                               // CloseApp.
                               await MainThread.InvokeOnMainThreadAsync(async () =>
                               {
                                   closingMessage.TextColor = Colors.Red;
                                   closingMessage.HorizontalTextAlignment = TextAlignment.Center;
                                   closingMessage.FontAttributes = FontAttributes.Bold;
                                   closingMessage.Text = "Closing";
                                   await Task.Delay(100);
                                   closingMessage.Text = "( Closing )";
                                   await Task.Delay(100);
                                   this.notebookItems.Clear();
                                   closingMessage.Text = "(( Closing ))";
                                   await Task.Delay(100);
                                   closingMessage.Text = "((( Closing )))";
                                   await Task.Delay(100);
                                   closingMessage.Text = "(((( Closed ))))";
                               });
                               await Task.Delay(100);
                               AppGlobal.CloseApp();
                           }
                       }, true);

            });

            // Hidden rather than left out; the button is still added to the title bar below.
            if (!MyGlobal.ShowClosebutton)
            {
                closebook.IsVisible= false;
            }

            this.AddTitlebarIconButton(closebook);


            // Tab order fixes TabIndex: New 0, Sync 1, Communique 2, Refer 3, Change PIN 4,
            // Settings 5, Feedback 6, About 7. The TabClicked branches test exactly these
            // positions, so inserting or reordering a tab means renumbering them.
            this.AddBottomTab("New", "add2.png", AppPathType.Icons);
            this.AddBottomTab("Sync", "synchronise2.png", AppPathType.Icons);
            this.AddBottomTab("Communique", "Communique.png", AppPathType.Icons);
            this.AddBottomTab("Refer", "refer.png", AppPathType.Icons);
            this.AddBottomTab("Change PIN", "key2.png", AppPathType.Icons);
            this.AddBottomTab("Settings", "settings.png", AppPathType.Icons);
            this.AddBottomTab("Feedback", "feedback.png", AppPathType.Icons);
            this.AddBottomTab("About", "producticon.png", AppPathType.Icons);

            // A single handler dispatches on TabIndex. The branches are tested in the order 0, 1,
            // 2, 4, 5, 3, 6, 7; order does not matter because each index matches only one branch.
            this.GetTabsControl.TabClicked += (async (s, e) =>
            {

                if (e.TabIndex == 0)
                {
                    await Task.Delay(500);

                    // Title input capped at 50 characters. Its text is read only when Create is
                    // pressed.
                    LorraRoEntry titleEntry = new LorraRoEntry(false, 50)
                    {
                        Text = "",
                        WidthRequest = 300,
                        MaxLength = 50
                    };

                    // The prompt label also carries the status, error and abort messages,
                    // recoloured in place.
                    Microsoft.Maui.Controls.Label titlePrompt = new Microsoft.Maui.Controls.Label { Text = "Enter page title.", FontSize= 18};

                    var stackLayout = new StackLayout();
                    stackLayout.Children.Add(titlePrompt);
                    stackLayout.Children.Add(titleEntry);

                    // Declared before the call so the callback can close the popup. The callback
                    // runs on a button press, after the await below has assigned it.
                    LorraRoPopUp alert = null;

                    alert = await AppGlobal.DisplayAlert("New Page", stackLayout, LorraRoTheme.Gray,
                        "Create", "add2.png",
                        "Cancel", "cancel.png", "", "",
                        true, async (choice) =>
                        {
                            if (choice == (int)PopupResponseType.Yes)
                            {
                                // An empty title keeps the popup open with a red prompt and puts
                                // focus back in the entry; nothing is written.
                                if (!string.IsNullOrEmpty(titleEntry.Text))
                                {
                                    titlePrompt.HorizontalOptions = LayoutOptions.FillAndExpand;
                                    titlePrompt.HorizontalTextAlignment = TextAlignment.Center;
                                    titleEntry.IsVisible = false;
                                    titlePrompt.Text = "Creating page ...";
                                    await Task.Delay(250);

                                    // The title is stored encrypted with AppGlobal.GetPassword and
                                    // decrypted again in RetrievePageItems. CreateNewPage returns
                                    // the new page id, and an empty or null result is treated as
                                    // failure.
                                    var pageid = await MyGlobal.MyDatabase.CreateNewPage(TextEncryption.Encrypt(titleEntry.Text, AppGlobal.GetPassword));

                                    if (!string.IsNullOrEmpty(pageid))
                                    {
                                        titlePrompt.TextColor = Colors.Green;
                                        titlePrompt.Text = "PAGE CREATED";
                                        // The editor is pushed first and the list reloads behind
                                        // it, so the new page is already there on return.
                                        // OnAppearing reloads again at that point.
                                        await this.Navigation.PushAsync(new PageEditor(pageid), true);
                                        RetrievePageItems();

                                        // Sync starts only for a logged-in account that has
                                        // auto-sync switched on.
                                        if(MyGlobal.IsLorraRoAccountLogged)
                                        {
                                            if (await MyGlobal.MyDatabase.IsAutoSyncEnabled())
                                            {
                                                ((AppShell)Shell.Current).StartSync();
                                            }
                                        }

                                    }
                                    else
                                    {
                                        // Failure keeps the entry hidden and shows the error until
                                        // the popup closes.
                                        titlePrompt.TextColor = Colors.Red;
                                        titlePrompt.Text = "Error! Unable to create page.";
                                    }

                                    // Whether creation succeeded or failed, the result message
                                    // stays for 250 ms before the popup closes.
                                    await Task.Delay(250);
                                    alert.ClosePopUp();
                                }
                                else
                                {
                                    titlePrompt.TextColor = Colors.Red;
                                    titlePrompt.Text = "Please enter Page Title";
                                    titleEntry.Focus();
                                }
                            }
                            else if (choice == (int)PopupResponseType.No)
                            {
                                // Cancel hides the entry, shows the aborted message for 500 ms,
                                // then closes the popup.
                                titlePrompt.TextColor = Colors.Red;
                                titlePrompt.HorizontalOptions = LayoutOptions.FillAndExpand;
                                titlePrompt.HorizontalTextAlignment = TextAlignment.Center;
                                titleEntry.IsVisible = false;
                                titlePrompt.Text = "PAGE CREATION PROCESS ABORTED";
                                await Task.Delay(500);
                                alert.ClosePopUp();
                            }
                        }, false);
                }
                else if (e.TabIndex == 1)
                {
                    // Opens the shell flyout. Under the same login and auto-sync conditions as
                    // page creation, it also starts a sync.
                    Shell.Current.FlyoutIsPresented = true;

                    if (MyGlobal.IsLorraRoAccountLogged)
                    {
                        if (await MyGlobal.MyDatabase.IsAutoSyncEnabled())
                        {
                            ((AppShell)Shell.Current).StartSync();
                        }
                    }
                }
                else if (e.TabIndex == 2)
                {
                    await Task.Delay(500);
                    // The returned task is not awaited; OpenCommunique reports its own navigation
                    // errors.
                    MainThread.InvokeOnMainThreadAsync(this.OpenCommunique);
                }
                else if (e.TabIndex == 4)
                {
                    // Reads both stored secrets. A stored PIN takes priority, the password dialog
                    // runs only when no PIN is stored, and with neither stored the tab does
                    // nothing.
                    AppDatabase db = new AppDatabase();

                    string pin = await db.GetAppPIN();

                    string pass = await db.GetAppPassword();

                    if (!string.IsNullOrEmpty(pin))
                    {
                        // First field: the existing PIN in stage one, then the new PIN in stage
                        // two. It uses a numeric keyboard and accepts at most 20 characters.
                        LorraRoEntry password = new LorraRoEntry(true, 50)
                        {
                            WidthRequest = 250,
                            ImageSource = AppGlobal.GetAppIconPath("key2.png"),
                            Ispassword = true,
                            MaxLength = 20,
                            KeyboardType = Keyboard.Numeric
                        };

                        Microsoft.Maui.Controls.Label enterpass1 = new Microsoft.Maui.Controls.Label
                        {
                            Text = "Enter PIN",
                            FontSize = 18,
                            Margin = new Thickness(0, 10, 0, 0),
                            HorizontalOptions = LayoutOptions.CenterAndExpand
                        };

                        // Confirmation field, hidden until the existing PIN has been accepted.
                        LorraRoEntry password2 = new LorraRoEntry(true, 50)
                        {
                            IsVisible = false,
                            WidthRequest = 250,
                            ImageSource = AppGlobal.GetAppIconPath("key2.png"),
                            Ispassword = true,
                            MaxLength = 20,
                            KeyboardType = Keyboard.Numeric
                        };

                        // Label for the confirmation field, shown together with it in stage two.
                        Microsoft.Maui.Controls.Label enterpass2 = new Microsoft.Maui.Controls.Label
                        {
                            IsVisible = false,
                            Text = "RE-Enter new PIN",
                            FontSize = 18,
                            Margin = new Thickness(0, 10, 0, 0),
                            HorizontalOptions = LayoutOptions.CenterAndExpand
                        };

                        // Its Text doubles as the dialog's stage. It reads Next while the existing
                        // PIN is being checked and Set PIN once that PIN has been accepted, and
                        // the click handler branches on it.
                        LorraRoButton nextButton = new LorraRoButton(false, 50)
                        {
                            Margin = 20,
                            Text = "Next",
                            ImageSource = AppGlobal.GetAppInternalDataPath(AppPathType.Icons, "forward.png"),
                            HorizontalOptions = LayoutOptions.CenterAndExpand
                        };

                        var stackLayout = new StackLayout();
                        stackLayout.Padding = 5;
                        stackLayout.BackgroundColor = Colors.AliceBlue;


                        stackLayout.Children.Add(new Microsoft.Maui.Controls.Image
                        {
                            HorizontalOptions = LayoutOptions.CenterAndExpand,
                            HeightRequest = 100,
                            Source = ImageSource.FromFile(AppGlobal.GetAppIconPath("securitylock.png"))
                        });;

                        stackLayout.Children.Add(enterpass1);
                        stackLayout.Children.Add(password);
                        stackLayout.Children.Add(enterpass2);
                        stackLayout.Children.Add(password2);
                        stackLayout.Children.Add(nextButton);

                        // Assigned by the DisplayAlert call below. The Next handler uses it to
                        // close the dialog after a successful save.
                        LorraRoPopUp alert = null;

                        // Stage one (Text Next): empty input shows a reminder, input equal to the
                        // decrypted stored PIN moves to stage two, and anything else shows an
                        // incorrect-PIN alert. Stage two (Text Set PIN): the new PIN must be
                        // non-empty, at least 6 characters and equal to the confirmation before it
                        // is saved.
                        nextButton.Clicked = nextButton.Clicked + (async (s, e1) =>
                         {

                             if (string.IsNullOrEmpty(password.Text) && nextButton.Text == "Next")
                             {
                                 // Stage-one reminder; the dialog stays at Next.
                                 AppGlobal.DisplayAlert("PIN Required", new Microsoft.Maui.Controls.Label
                                 {
                                     Margin = 5,
                                     Text = "Enter your existing pin to set new PIN.",
                                     FontSize = 18
                                 }
                                  , LorraRoTheme.Black,
                                  "OK", "",
                                  "", "", "", "",
                                  false, null);
                             }
                             else
                             {
                                 // In stage two Text is no longer Next, so this test passes
                                 // without comparing against the old PIN. In stage one the entered
                                 // text is compared with the stored value after decryption.
                                 if (password.Text == TextEncryption.Decrypt(pin, AppGlobal.GetPassword) || nextButton.Text != "Next")
                                 {
                                         if (nextButton.Text == "Set PIN")
                                         {
                                             // An empty new PIN shows an alert and puts focus back
                                             // in the first field.
                                             if (string.IsNullOrEmpty(password.Text))
                                             {
                                                if (nextButton.Text == "Set PIN")
                                                {
                                                    AppGlobal.DisplayAlert("MyNoteBook PIN", "Please enter your PIN", "Close", "close.png", AppPathType.Icons, LorraRoTheme.Black);
                                                }
                                                else
                                                {
                                                    AppGlobal.DisplayAlert("MyNoteBook PassWord", "Please enter your PassWord", "Close", "close.png", AppPathType.Icons, LorraRoTheme.Black);
                                                }
                                                
                                                password.Focus();
                                             }
                                             else if (password.Text.Length < 6)
                                             {
                                            if (nextButton.Text == "Set PIN")
                                            {
                                                AppGlobal.DisplayAlert("MyNoteBook PIN", "6 digits PIN is required", "Close", "close.png", AppPathType.Icons, LorraRoTheme.Black);
                                            }
                                            else
                                            {
                                                AppGlobal.DisplayAlert("MyNoteBook PassWord", "Minimum 6 character password is required", "Close", "close.png", AppPathType.Icons, LorraRoTheme.Black);
                                            }
                                            
                                            password.Focus();
                                             }
                                             else if (password.Text != password2.Text)
                                             {
                                            if (nextButton.Text == "Set PIN")
                                            {
                                                AppGlobal.DisplayAlert("PIN mis-matched", "Please re-enter your PIN", "Close", "close.png", AppPathType.Icons, LorraRoTheme.Black);
                                            }
                                            else
                                            {
                                                AppGlobal.DisplayAlert("PassWord mis-matched", "Please re-enter your PassWord", "Close", "close.png", AppPathType.Icons, LorraRoTheme.Black);
                                            }

                                            password2.Focus();
                                             }
                                             else
                                             {
                                                 // Stored encrypted with the same key that stage one
                                                 // uses to decrypt it for the comparison.
                                                 await db.SetAppPIN(TextEncryption.Encrypt(password.Text, AppGlobal.GetPassword));

                                                 AppGlobal.DisplayAlert("Pin Changed", "Login PIN changed successfully", "Ok", "", AppPathType.Icons, LorraRoTheme.Gray);
                                                 
                                                  // The dialog stays up 500 ms after the success
                                                  // alert, then closes.
                                                  await Task.Delay(500);
                                                 alert.ClosePopUp();
                                             }
                                             
                                         }
                                         else
                                         {
                                             // Stage switch: clears the first field for the new
                                             // PIN, shows the confirmation row and relabels the
                                             // button. The next click therefore runs the Set PIN
                                             // checks above.
                                             enterpass1.Text = "Enter new PIN";
                                             password.Text = "";
                                             nextButton.Text = "Set PIN";
                                             enterpass2.IsVisible = true;
                                             password2.IsVisible = true;
                                             nextButton.ImageSource = ImageSource.FromFile(AppGlobal.GetAppIconPath("securitylock.png"));
                                         }
                                 }
                                 else
                                 {
                                    // A wrong existing PIN leaves the dialog at stage one for
                                    // another try.
                                    AppGlobal.DisplayAlert("InCorrect PIN", new Microsoft.Maui.Controls.Label
                                    {
                                        Margin = 5,
                                        Text = "Enter your correct existing pin to set new pin.",
                                        FontSize = 18
                                    }
                                     , LorraRoTheme.Black,
                                     "OK", "",
                                     "", "", "", "",
                                     false, null);
                                 }
                             }

                         });

                        // All button texts are empty and the callback is null, so the dialog's
                        // flow runs through nextButton's handler.
                        alert = await AppGlobal.DisplayAlert("Change PIN", stackLayout,
                            LorraRoTheme.Blue, "", "", "", "", "", "", false, null);

                        // Focus goes to the first field once the dialog is shown.
                        password.Focus();

                        return;
                    }
                    else if(!string.IsNullOrEmpty(pass))
                    {
                        // The same two-stage dialog for the password, without the numeric
                        // keyboard; the stage-two button text is Set PassWord.
                        LorraRoEntry password = new LorraRoEntry(true, 50)
                        {
                            WidthRequest = 250,
                            ImageSource = AppGlobal.GetAppIconPath("key2.png"),
                            Ispassword = true,
                            MaxLength = 20
                        };

                        Microsoft.Maui.Controls.Label enterpass1 = new Microsoft.Maui.Controls.Label
                        {
                            Text = "Enter PassWord",
                            FontSize = 18,
                            Margin = new Thickness(0, 10, 0, 0),
                            HorizontalOptions = LayoutOptions.CenterAndExpand
                        };

                        LorraRoEntry password2 = new LorraRoEntry(true, 50)
                        {
                            IsVisible = false,
                            WidthRequest = 250,
                            ImageSource = AppGlobal.GetAppIconPath("key2.png"),
                            Ispassword = true,
                            MaxLength = 20
                        };

                        Microsoft.Maui.Controls.Label enterpass2 = new Microsoft.Maui.Controls.Label
                        {
                            IsVisible = false,
                            Text = "RE-Enter new PassWord",
                            FontSize = 18,
                            Margin = new Thickness(0, 10, 0, 0),
                            HorizontalOptions = LayoutOptions.CenterAndExpand
                        };

                        LorraRoButton nextButton = new LorraRoButton(false, 50)
                        {
                            Margin = 20,
                            Text = "Next",
                            ImageSource = AppGlobal.GetAppInternalDataPath(AppPathType.Icons, "forward.png"),
                            HorizontalOptions = LayoutOptions.CenterAndExpand
                        };

                        var stackLayout = new StackLayout();
                        stackLayout.Padding = 5;
                        stackLayout.BackgroundColor = Colors.AliceBlue;


                        stackLayout.Children.Add(new Microsoft.Maui.Controls.Image
                        {
                            HorizontalOptions = LayoutOptions.CenterAndExpand,
                            HeightRequest = 100,
                            Source = ImageSource.FromFile(AppGlobal.GetAppIconPath("securitylock.png"))
                        });

                        stackLayout.Children.Add(enterpass1);
                        stackLayout.Children.Add(password);
                        stackLayout.Children.Add(enterpass2);
                        stackLayout.Children.Add(password2);
                        stackLayout.Children.Add(nextButton);

                        LorraRoPopUp alert = null;

                        // Mirrors the PIN handler. Stage one compares the input with the decrypted
                        // stored password. Stage two requires 6 to 20 characters that match the
                        // confirmation before saving.
                        nextButton.Clicked = nextButton.Clicked + (async (s, e1) =>
                        {

                            if (string.IsNullOrEmpty(password.Text) && nextButton.Text == "Next")
                            {
                                AppGlobal.DisplayAlert("PassWord Required", new Microsoft.Maui.Controls.Label
                                {
                                    Margin = 5,
                                    Text = "Enter your existing password to set new password.",
                                    FontSize = 18
                                }
                                 , LorraRoTheme.Black,
                                 "OK", "",
                                 "", "", "", "",
                                 false, null);
                            }
                            else
                            {
                                // As in the PIN dialog, stage two passes this test through the
                                // button text alone.
                                if (password.Text == TextEncryption.Decrypt(pass, AppGlobal.GetPassword) || nextButton.Text != "Next")
                                {
                                    if (nextButton.Text == "Set PassWord")
                                    {
                                        if (string.IsNullOrEmpty(password.Text))
                                        {
                                            if (nextButton.Text == "Set PIN")
                                            {
                                                AppGlobal.DisplayAlert("MyNoteBook PIN", "Please enter your PIN", "Close", "close.png", AppPathType.Icons, LorraRoTheme.Black);
                                            }
                                            else
                                            {
                                                AppGlobal.DisplayAlert("MyNoteBook PassWord", "Please enter your PassWord", "Close", "close.png", AppPathType.Icons, LorraRoTheme.Black);
                                            }

                                            password.Focus();
                                        }
                                        else if (password.Text.Length < 6)
                                        {
                                            if (nextButton.Text == "Set PIN")
                                            {
                                                AppGlobal.DisplayAlert("MyNoteBook PIN", "6 digits PIN is required", "Close", "close.png", AppPathType.Icons, LorraRoTheme.Black);
                                            }
                                            else
                                            {
                                                AppGlobal.DisplayAlert("MyNoteBook PassWord", "Minimum 6 character password is required", "Close", "close.png", AppPathType.Icons, LorraRoTheme.Black);
                                            }

                                            password.Focus();
                                        }
                                        else if (password.Text != password2.Text)
                                        {
                                            if (nextButton.Text == "Set PIN")
                                            {
                                                AppGlobal.DisplayAlert("PIN mis-matched", "Please re-enter your PIN", "Close", "close.png", AppPathType.Icons, LorraRoTheme.Black);
                                            }
                                            else
                                            {
                                                AppGlobal.DisplayAlert("PassWord mis-matched", "Please re-enter your PassWord", "Close", "close.png", AppPathType.Icons, LorraRoTheme.Black);
                                            }

                                            password2.Focus();
                                        }
                                        else
                                        {
                                            // Saved through SetAppPassword, encrypted with
                                            // AppGlobal.GetPassword like the PIN.
                                            await db.SetAppPassword(TextEncryption.Encrypt(password.Text, AppGlobal.GetPassword));

                                            AppGlobal.DisplayAlert("PassWord Changed", "Login PassWord changed successfully", "Ok", "", AppPathType.Icons, LorraRoTheme.Gray);

                                            await Task.Delay(500);
                                            alert.ClosePopUp();
                                        }

                                    }
                                    else
                                    {
                                        // Stage switch to Set PassWord, as in the PIN dialog.
                                        enterpass1.Text = "Enter new PassWord";
                                        password.Text = "";
                                        nextButton.Text = "Set PassWord";
                                        enterpass2.IsVisible = true;
                                        password2.IsVisible = true;
                                        nextButton.ImageSource = ImageSource.FromFile(AppGlobal.GetAppIconPath("securitylock.png"));
                                    }
                                }
                                else
                                {
                                    // A wrong existing password leaves the dialog at stage one.
                                    AppGlobal.DisplayAlert("InCorrect PassWord", new Microsoft.Maui.Controls.Label
                                    {
                                        Margin = 5,
                                        Text = "Enter your existing correct password to set new password.",
                                        FontSize = 18
                                    }
                                     , LorraRoTheme.Black,
                                     "OK", "",
                                     "", "", "", "",
                                     false, null);
                                }
                            }

                        });

                        alert = await AppGlobal.DisplayAlert("Change Password", stackLayout,
                            LorraRoTheme.Blue, "", "", "", "", "", "", false, null);

                        password.Focus();

                        return;
                    }
                }
                else if(e.TabIndex==5)
                {
                    await Task.Delay(500);
                    // The settings page is pushed through the main thread after 500 ms;
                    // OpenSettings swallows any push error.
                    MainThread.InvokeOnMainThreadAsync(this.OpenSettings);
                }
                else if (e.TabIndex == 3)
                {

                    // Builds the share text line by line with Environment.NewLine. The request
                    // below sends the app link as Uri, with the site link plus this text as the
                    // body.
                    string message = "";

                    message = message + AppInfo.Name + Environment.NewLine;
                    message = message + "===================" + Environment.NewLine;
                    message = message + "1. Personalised notebook to record personal information & manage all your tasks." + Environment.NewLine;
                    message = message + "2. Highly secured & safe." + Environment.NewLine;
                    message = message + "3. Schedule all your personal and important tasks for timely completion." + Environment.NewLine;
                    message = message + "4. Set one time or repetitive task reminders." + Environment.NewLine;
                    message = message + "5. Get date wise ordered task list to focus on the tasks with higher priorities." + Environment.NewLine;
                    message = message + "6. Never forget the important dates for payments within due dates, renewals within due dates, etc." + Environment.NewLine;
                    message = message + "7. Share, export or search any page from your notebook." + Environment.NewLine;
                    message = message + "8. Order your pages as per your preferences." + Environment.NewLine;
                    message = message + "9. Secured cloud storage to access your data from anywhere or from any device." + Environment.NewLine ;
                    message = message + "10. All data storage and transfer are done with encryption and other techniques to ensure high level data end to end security." + Environment.NewLine;
                    message = message + Environment.NewLine;
                    message = message + "Download App Now... " + Environment.NewLine;

                    await Task.Delay(500);

                    // The share request is built and sent on the main thread, and the tab handler
                    // waits for the share sheet to complete.
                    await MainThread.InvokeOnMainThreadAsync(async () =>
                    {

                        var req = new ShareTextRequest
                        {
                            Uri = GetActiveWebSiteURL + "/Products/MyNoteBook/App",
                            Title = "My NoteBook",
                            Text = GetActiveWebSiteURL + "/Products/MyNoteBook" + "\n\n" + message,
                            Subject = "My NoteBook",
                        };

                        // Share.RequestAsync opens the platform share sheet with the title,
                        // subject and text set above.
                        await Share.RequestAsync(req);

                    });

                }
                else if (e.TabIndex == 6)
                {
                    // Any exception from the email APIs is swallowed, so a failed compose shows
                    // nothing.
                    try
                    {
                        // Devices without a mail composer get an explanatory alert instead.
                        if (Email.Default.IsComposeSupported)
                        {
                            // The subject carries the app name, version string and the user's OS;
                            // the body is left empty for the user to fill.
                            var message = new EmailMessage
                            {
                                Subject = AppInfo.Name + " Ver:" + AppInfo.VersionString + "- FeedBack" + " (" + AppGlobal.GetUserOS + ")",
                                Body = "",
                                BodyFormat = EmailBodyFormat.PlainText,
                                To = new List<string> { AppGlobal.GetEmailAddress(LorraRoEmailTypes.feedback) }
                            };

                            await Task.Delay(500);

                            await MainThread.InvokeOnMainThreadAsync(async () =>
                            {
                                await Email.Default.ComposeAsync(message);
                            });


                        }
                        else
                        {
                            AppGlobal.DisplayAlert("Email Compose", "Unable to process the request as email compose is not supported in your device.", "Ok", "", AppPathType.Icons, LorraRoTheme.Gray);
                        }
                    }
                    catch { }
                }
                else if (e.TabIndex == 7)
                {
                    // Fixed About text laid out with CRLF line breaks and tabs, handed to
                    // AboutAppPage below.
                    string body = "MyNoteBook is a personalised electronic notebook application to record personal information on smart mobile devices for quick access with high level of data security." +
                        " Like normal physical notebooks, the users can add any number of pages as per requirements." +
                        " Every page will have Page Titles and user can browse the page titles to open the required page to read and edit the same.\r\n\r\n\r\nUse this app to ... \r\n" +
                        "\r\n1.\tNote personal information & manage all your tasks." +
                        "\r\n2.\tSecure your notebook data with pin / password." +
                        "\r\n3.\tSchedule all your personal and important tasks for timely completion." +
                        "\r\n4.\tSet one time or repetitive task reminders." +
                        "\r\n5.\tGet date wise ordered task list to focus on the tasks with higher priorities." +
                        "\r\n6.\tNever forget the important dates for payments within due dates, renewals within due dates, etc." +
                        "\r\n7.\tShare, export or search any page from your notebook." +
                        "\r\n8.\tOrder your pages as per your preferences." +
                        "\r\n9.\tTo access your data from anywhere or from any device." +
                        "\r\n10.\tTo get an excellent, powerful and premium user experience." +
                        "\r\n\r\nAll data storage and transfer are done with encryption and other techniques to ensure high level data end to end security." +
                        " We recommend all our users not to share their individual user credential or password with others to protect their personal information from being known to others." +
                        "\r\n\r\nShare your valuable feedback at feedback@notebook-support.example" +
                        "\r\n\r\nLorraRo\r\n";

                    await Task.Delay(500);
                    await MainThread.InvokeOnMainThreadAsync(async () =>
                    {
                        // Pushed on the main thread after a 500 ms pause.
                        await this.Navigation.PushAsync(new AboutAppPage(body), true);
                    });
                }

            });

            // Shows the spinner for the first load, which clears it when done.
            refreshView.IsRefreshing = true;

            RetrievePageItems();

        }

        /// <summary>
        /// Numbers plain pages 1, 2, 3 in list order and writes each number to the database,
        /// awaiting each write before the next. Reminder rows keep their numbers and do not advance
        /// the count; for example rows reminder, A, B, reminder, C give A 1, B 2 and C 3. It is
        /// async void, so a caller such as MoveItem continues without waiting for the writes.
        /// </summary>
        public async void PutPagenumbers()
        {
            int pagenumber = 1;
            foreach (NoteBookPageViewData data in this.notebookItems)
            {
                if (data.REMTYPE == (int)ReminderType.None)
                {
                    data.PageNO = pagenumber;
                    await MyGlobal.MyDatabase.SetNoteBookPageNo(data.Id, data.PageNO);
                    pagenumber++;
                }
            }
            // The rows show their numbers as made, so the list is shown anew with the stored ones.
            RetrievePageItems();
        }


        /// <summary>
        /// Rebuilds notebookItems from the database. The list is cleared and each stored page
        /// becomes a NoteBookPageViewData with its title decrypted and its times in local time.
        /// Each row is inserted at a computed position: reminders due before three days from now go
        /// to the front in ascending target order, plain pages follow in retrieval order, and later
        /// reminders go after the last row with an earlier target.
        /// </summary>
        public async void RetrievePageItems()
        {
            // Guards a call that could arrive before the constructor has built the refresh view.
            if (refreshView == null)
            {
                return;
            }

            if (isRefreshing)
            {
                return;
            }

            isRefreshing = true;

            this.notebookItems.Clear();

            // A null result skips the build, so the list stays empty and the EmptyView shows.
            var allpages = await MyGlobal.MyDatabase.GetNoteBookPageList(false);

            // Running display number for plain pages. Stored PageNO values are replaced by 1, 2, 3
            // in retrieval order; only PutPagenumbers writes numbers back.
            int displaypageno = 0;

            if (allpages != null)
            {
                // The build runs on a worker thread while each Insert is awaited on the main
                // thread. Each insert finishes before the next page is placed, so the backward
                // scans that read notebookItems from the worker see every earlier row.
                await Task.Run(async () =>
                 {

                     foreach (var p in allpages)
                     {
                         // targetdateformat holds the target's day, its three-letter month in the
                         // invariant culture and, on a new line, its year.
                         NoteBookPageViewData pg = new NoteBookPageViewData
                         {
                             Id = p.Id,
                             PageTitle = TextEncryption.Decrypt(p.PageTitle, AppGlobal.GetPassword),
                             BACKIMAGE = p.BACKIMAGE,
                             CreatedTime = p.CreatedTime.ToLocalTime(),
                             FINALDT = p.FINALDT.ToLocalTime(),
                             ModifiedTime = p.ModifiedTime.ToLocalTime(),
                             PageNO = p.PageNO,
                             PageTheme = p.PageTheme,
                             REMTYPE = p.REMTYPE,
                             TARGETDT = p.TARGETDT.ToLocalTime(),
                             targetdateformat = string.Concat(p.TARGETDT.ToLocalTime().Day.ToString(), " ", p.TARGETDT.ToLocalTime().ToString("MMM", CultureInfo.InvariantCulture),
                             Environment.NewLine, p.TARGETDT.ToLocalTime().Year.ToString())
                         };


                         if (p.REMTYPE == (int)ReminderType.None)
                         {
                             pg.PageNO = displaypageno + 1;
                             displaypageno = pg.PageNO;
                         }


                         if (p.REMTYPE != (int)ReminderType.None)
                         {
                             // hours is the target minus three days from now. Between 0 and -72
                             // the target falls within the next three days, from -72 to -96 it was
                             // up to one day ago, and below -96 it is older. Zero or more means at
                             // least three days ahead, a future reminder.
                             double hours = (p.TARGETDT.ToLocalTime() - DateTime.Now.AddDays(3)).TotalHours;

                             if (hours < 0)
                             {
                                 // Each of the three bands places the page the same way. Scanning
                                 // back from the end over non-future reminders only, it stops at
                                 // the first with an earlier target and inserts after it; if none
                                 // is earlier the page goes to index 0. Example: with reminders
                                 // due in 1 and 2 days, one due in 1.5 days lands between them.
                                 if (hours < 0 && hours > -72)
                                 {
                                     int newindex = this.notebookItems.Count - 1;

                                     while (newindex >= 0)
                                     {
                                         if (this.notebookItems[newindex].REMTYPE != (int)ReminderType.None && !this.notebookItems[newindex].isfutureReminder)
                                         {
                                             if ((this.notebookItems[newindex].TARGETDT - pg.TARGETDT).TotalSeconds < 0)
                                             {
                                                 newindex = newindex + 1;
                                                 break;
                                             }
                                         }
                                         newindex = newindex - 1;
                                     }


                                     // The insert is marshalled to the main thread, and a scan
                                     // result of -1 (no earlier reminder) becomes index 0.
                                     await Device.InvokeOnMainThreadAsync(async () =>
                                     {
                                         if (newindex < 0)
                                         {
                                             newindex = 0;
                                         }

                                         pg.isfutureReminder = false;

                                         this.notebookItems.Insert(newindex, pg);
                                     });
                                 }
                                 else if (hours <= -72 && hours >= -96)
                                 {
                                     int newindex = this.notebookItems.Count - 1;

                                     while (newindex >= 0)
                                     {
                                         if (this.notebookItems[newindex].REMTYPE != (int)ReminderType.None && !this.notebookItems[newindex].isfutureReminder)
                                         {
                                             if ((this.notebookItems[newindex].TARGETDT - pg.TARGETDT).TotalSeconds < 0)
                                             {
                                                 newindex = newindex + 1;
                                                 break;
                                             }
                                         }

                                         newindex = newindex - 1;
                                     }

                                     await Device.InvokeOnMainThreadAsync(async () =>
                                     {
                                         if (newindex < 0)
                                         {
                                             newindex = 0;
                                         }

                                         pg.isfutureReminder = false;

                                         this.notebookItems.Insert(newindex, pg);
                                     });
                                 }
                                 else
                                 {
                                     int newindex = this.notebookItems.Count - 1;

                                     while (newindex >= 0)
                                     {
                                         if (this.notebookItems[newindex].REMTYPE != (int)ReminderType.None && !this.notebookItems[newindex].isfutureReminder)
                                         {
                                             if ((this.notebookItems[newindex].TARGETDT - pg.TARGETDT).TotalSeconds < 0)
                                             {
                                                 newindex = newindex + 1;
                                                 break;
                                             }
                                         }

                                         newindex = newindex - 1;
                                     }

                                     await Device.InvokeOnMainThreadAsync(async () =>
                                     {
                                         if (newindex < 0)
                                         {
                                             newindex = 0;
                                         }

                                         pg.isfutureReminder = false;

                                         this.notebookItems.Insert(newindex, pg);
                                     });
                                 }
                             }
                             else
                             {
                                 // Reminder three or more days ahead. This scan compares against
                                 // every row, plain ones included, and inserts after the first row
                                 // from the end whose target is earlier. Setting isfutureReminder
                                 // true keeps the later near-reminder and plain-page scans from
                                 // counting it.
                                 int newindex = this.notebookItems.Count - 1;

                                 while (newindex >= 0)
                                 {
                                     if ((this.notebookItems[newindex].TARGETDT - pg.TARGETDT).TotalSeconds < 0)
                                     {
                                         newindex = newindex + 1;
                                         break;
                                     }

                                     newindex = newindex - 1;
                                 }

                                 await Device.InvokeOnMainThreadAsync(async () =>
                                 {
                                     if (newindex < 0)
                                     {
                                         newindex = 0;
                                     }

                                     pg.isfutureReminder = true;

                                     this.notebookItems.Insert(newindex, pg);
                                 });
                             }
                         }
                         else
                         {

                             // Plain page: the scan walks back past trailing future reminders to
                             // the last row that is not one, and the page goes right after it.
                             // Plain pages therefore keep retrieval order and stay ahead of those
                             // future reminders; with no such row the page goes to index 0.
                             int newindex = this.notebookItems.Count - 1;

                             while (newindex >= 0)
                             {
                                 // Plain rows always carry isfutureReminder false (set below), so
                                 // this stops at the first row from the end that is not a future
                                 // reminder.
                                 if (this.notebookItems[newindex].REMTYPE == (int)ReminderType.None || !this.notebookItems[newindex].isfutureReminder)
                                 {
                                     break;
                                 }

                                 newindex = newindex - 1;
                             }

                             await Device.InvokeOnMainThreadAsync(async () =>
                             {

                                 if (newindex >= 0 && !this.notebookItems[newindex].isfutureReminder)
                                 {
                                     newindex = newindex + 1;
                                 }

                                 if (newindex < 0)
                                 {
                                     newindex = 0;
                                 }

                                 pg.isfutureReminder = false;

                                 this.notebookItems.Insert(newindex, pg);
                             });
                         }
                     }

                     return true;
                 });

            }

            // Clears the spinner and the re-entry flag, including when the page list came back
            // null.
            this.refreshView.IsRefreshing = false;
            isRefreshing = false;

            // Scrolls to the first row, running on the main thread in both branches.
            if (MainThread.IsMainThread)
            {
                this.notebookpagelist.ScrollTo(0, -1, ScrollToPosition.MakeVisible, true);
            }
            else
            {
                MainThread.InvokeOnMainThreadAsync(() =>
                {
                    this.notebookpagelist.ScrollTo(0, -1, ScrollToPosition.MakeVisible, true);
                });
            }
        }

        /// <summary>
        /// Opens a page of the list: read-only first when that setting is on, else in the editor.
        /// </summary>
        internal async Task OpenPage(string pageid)
        {
            await this.Navigation.PushAsync(MyGlobal.InitiallyPageReadOnly ? new PagePreview(pageid) : new PageEditor(pageid), true);
        }

        /// <summary>
        /// Coming back to the list (from a page that was edited, renamed or deleted) shows it anew.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // If a load is still in progress, such as the one the constructor started, this call
            // returns at once through the isRefreshing check.
            RetrievePageItems();
        }

        private void RetrieveMoreNewsItems()
        {


        }

        /// <summary>
        /// Linear search by Id that returns the row index, or -1 when no row matches. Off the main
        /// thread it re-runs itself there and awaits the result.
        /// </summary>
        internal async Task<int> GetIndex(NoteBookPageViewData item)
        {
            if (MainThread.IsMainThread)
            {
                for(int f=0;f<this.notebookItems.Count();f++)
                {
                    if(this.notebookItems[f].Id==item.Id)
                    {
                        return f;
                    }
                }
                
                return -1;
            }
            else
            {
                return await MainThread.InvokeOnMainThreadAsync(() =>
                {
                    return this.GetIndex(item);
                });

            }
        }


        /// <summary>
        /// Removes every drag placeholder row (emptydragitem). After RemoveAt the loop steps f
        /// back, so the row that slid into slot f is checked too; with placeholders at 3 and 4, the
        /// second moves to 3 and is still removed. Off the main thread the call is posted and
        /// returns before the removal happens.
        /// </summary>
        internal void ClearAllEmptyItem()
        {
            if (MainThread.IsMainThread)
            {
                for (int f = 0; f < this.notebookItems.Count(); f++)
                {
                    if (this.notebookItems[f].emptydragitem)
                    {
                        this.notebookItems.RemoveAt(f);
                        f--;
                    }
                    
                }
            }
            else
            {
                MainThread.InvokeOnMainThreadAsync(() =>
                {
                    this.ClearAllEmptyItem();
                });
            }
        }


        /// <summary>
        /// Moves the single drag placeholder to index. Negative indexes are ignored, and existing
        /// placeholders are removed first, so at most one remains. The new one goes in only if
        /// index is within the remaining rows and the row there is a plain page. Off the main
        /// thread the call is posted and returns at once.
        /// </summary>
        internal void InsertEmptyItem(int index, NoteBookPageViewData item)
        {
            if(index<0)
            {
                return;
            }

            if (MainThread.IsMainThread)
            {
                for (int f = 0; f < this.notebookItems.Count(); f++)
                {
                    if (this.notebookItems[f].emptydragitem)
                    {
                        this.notebookItems.RemoveAt(f);
                        f--;
                    }

                }

                if (index < this.notebookItems.Count())
                {
                    if (index >= 0 && index < this.notebookItems.Count())
                    {
                        // No placeholder is put at a reminder row's position; the old one has
                        // already been removed at this point.
                        if (this.notebookItems[index].REMTYPE > (int)ReminderType.None)
                        {
                            return;
                        }
                    }
                    else
                    {
                        return;
                    }

                    this.notebookItems.Insert(index, item);
                }
            }
            else
            {
                MainThread.InvokeOnMainThreadAsync(() =>
                {
                    this.InsertEmptyItem(index, item);
                });

            }
        }


        /// <summary>
        /// Removes the row at index when it lies within the list and ignores out-of-range indexes.
        /// Off the main thread the call is posted.
        /// </summary>
        internal void RemoveItemAt(int index)
        {
            if (index < 0)
            {
                return;
            }

            if (MainThread.IsMainThread)
            {

                if (index >= 0 && index < this.notebookItems.Count())
                {
                    this.notebookItems.RemoveAt(index);
                }
            }
            else
            {
                MainThread.InvokeOnMainThreadAsync(() =>
                {
                    this.RemoveItemAt(index);
                });

            }
        }



        /// <summary>
        /// Moves a plain page, found by Id, to the drop index and renumbers. index counts positions
        /// before the page is lifted out, and it may equal Count for a drop after the last row.
        /// Reminder rows with that Id are not matched, and an unknown Id changes nothing.
        /// </summary>
        internal void MoveItem(int index, string pageid)
        {
            if (index < 0 || index > this.notebookItems.Count())
            {
                return;
            }

            if (MainThread.IsMainThread)
            {

                // oldpagenumber is the first number handed out by the renumbering loop below, and
                // newindex is the row where that loop starts.
                int oldpagenumber = 0;
                int newpagenumber = 0;
                int newindex = 0;
                int oldindex = 0;
                NoteBookPageViewData movedPage = null;
                bool found = false;

                for (int f = 0; f < this.notebookItems.Count(); f++)
                {
                    if (this.notebookItems[f].REMTYPE == (int)ReminderType.None && this.notebookItems[f].Id == pageid)
                    {
                        found = true;

                        // A drop at the page's own slot or the slot right after it leaves the page
                        // where it is, so nothing is removed or renumbered.
                        if (f == index - 1 || f == index)
                        {
                            return;
                        }

                        oldpagenumber = this.notebookItems[f].PageNO;

                        movedPage = this.notebookItems[f];
 
                        this.notebookItems.RemoveAt(f);

                        oldindex = f;

                        break;
                    }
                }

                //not found removing the old item page - return bcos error
                if (!found)
                {
                    return;
                }

                // The page is out of the list here, so a drop after the last row is the count plus one.
                if (index <= this.notebookItems.Count() + 1)
                {
                    // Moving down: the removal shifted later rows up by one, so index drops by
                    // one. Example with pages P1 to P4 numbered 1 to 4 at rows 0 to 3, moving row
                    // 0 to index 3: index becomes 2, P1 takes number 4 from the row there and is
                    // inserted at 2. The order is then P2, P3, P1, P4, renumbered 1 to 4 from row
                    // 0.
                    if (oldindex < index)
                    {
                        newindex = oldindex;
                        index = index - 1;
                        if (index > 0 && index < this.notebookItems.Count())
                        {
                            // When the target slot holds the drag placeholder, the number comes
                            // from the row after it.
                            if (this.notebookItems[index].emptydragitem && index + 1 < this.notebookItems.Count())
                            {
                                newpagenumber = this.notebookItems[index + 1].PageNO;
                            }
                            else
                            {
                                newpagenumber = this.notebookItems[index].PageNO;
                            }
                        }
                    }
                    else
                    {
                        // Moving up needs no shift of index. Example with P1 to P4 numbered 1 to
                        // 4, moving row 3 to index 1: P4 takes number 2 from the row there and is
                        // inserted at 1, giving P1, P4, P2, P3. Rows from 1 on are then renumbered
                        // 2, 3, 4.
                        if (index >= 0 && index < this.notebookItems.Count())
                        {
                            newindex = index;
                            // On a placeholder, the number comes from the plain page above it, or
                            // is 1 when the row above is a reminder.
                            if (this.notebookItems[index].emptydragitem && index - 1 >= 0)
                            {
                                if (this.notebookItems[index - 1].REMTYPE == (int)ReminderType.None)
                                {
                                    newpagenumber = this.notebookItems[index - 1].PageNO;
                                }
                                else
                                {
                                    newpagenumber = 1;
                                }
                            }
                            else
                            {
                                newpagenumber = this.notebookItems[index].PageNO;
                            }

                            // The renumbering below starts at the moved page's new number.
                            oldpagenumber = newpagenumber;
                        }
                    }

                    movedPage.PageNO = newpagenumber;
                    this.notebookItems.Insert(index, movedPage);

                    // Renumbers each row from newindex on, counting up from oldpagenumber.
                    // Reminder and placeholder rows in that stretch get numbers too, but
                    // PutPagenumbers then recomputes plain pages only.
                    for (int f = newindex; f < this.notebookItems.Count(); f++)
                    {
                        this.notebookItems[f].PageNO = oldpagenumber++;
                    }
                }

                // Stores the numbers and reloads through RetrievePageItems, whose Clear also drops
                // any placeholder left in the list.
                PutPagenumbers();

            }
            else
            {
                MainThread.InvokeOnMainThreadAsync(() =>
                {
                    this.MoveItem(index, pageid);
                });

            }
        }

        #region tap and click events

        private async Task OpenCommunique()
        {
            try
            {
                await this.Navigation.PushAsync(new Communique(), true);
            }
            catch (Exception ex)
            {
                // Navigation errors show the full exception text in an alert.
                AppGlobal.DisplayAlert("Error", ex.ToString(), "Ok", "", AppPathType.Icons, LorraRoTheme.Gray);
            }

        }


        private async Task OpenSettings()
        {
            try
            {
                // Errors while pushing the settings page are swallowed.
                await this.Navigation.PushAsync(new SettingsPage(), true);
            }
            catch (Exception)
            {

            }

        }


        #endregion

        /// <summary>
        /// Shell search handler over the main page's rows; both filtering and selection work on the
        /// collection passed to AssignList.
        /// </summary>
        public class MyNoteBookPageSearch : SearchHandler
        {
            internal ObservableCollection<NoteBookPageViewData> searchItems { get; set; }
            public Type SelectedItemNavigationTarget { get; set; }

            /// <summary>
            /// Takes the live collection by reference. A non-null object of any other type throws
            /// InvalidCastException here.
            /// </summary>
            public void AssignList(object items)
            {
                searchItems = (ObservableCollection<NoteBookPageViewData>)items;
            }

            protected override void OnQueryChanged(string oldValue, string newValue)
            {
                base.OnQueryChanged(oldValue, newValue);

                // Blank or whitespace-only queries clear the results.
                if (string.IsNullOrWhiteSpace(newValue))
                {
                    ItemsSource = null;
                }
                else
                {
                    try
                    {
                        if (string.IsNullOrEmpty(newValue))
                        {
                            return;
                        }
                        // Case-insensitive substring match on PageTitle using ToLower; for
                        // example, the query NOTE matches the title My notes. ToList takes a
                        // snapshot, so later row changes show only when the query changes. Any
                        // exception, such as a null searchItems before AssignList, is caught and
                        // the previous results stay.
                        ItemsSource = (this.searchItems.Where(page => page.PageTitle.ToLower().Contains(newValue.ToLower())).ToList());
                    }
                    catch
                    {
                        //do nothing
                    }
                }

            }

            /// <summary>
            /// Opens the chosen page through MyGlobal.MyAppMainPage.OpenPage, which picks preview
            /// or editor; the selected item must be a NoteBookPageViewData.
            /// </summary>
            protected override async void OnItemSelected(object item)
            {
                base.OnItemSelected(item);
                await MyGlobal.MyAppMainPage.OpenPage(((NoteBookPageViewData)item).Id);
            }
        }
    }
}
