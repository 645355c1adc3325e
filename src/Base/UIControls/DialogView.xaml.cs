/*
 * A reusable in-page dialog with yes/no buttons. One of the Set methods fills in the title, the
 * message content, the button labels and an optional icon or extra button, makes the view visible
 * and raises DialogShowed. A caller then awaits GetAnswer, which waits on a background thread
 * until a click handler sets the shared Answer field, then hides the view. Every Set method and
 * Reset clear Answer and ThirdButtonClicked, so each showing starts unanswered. SetWithThirdButton
 * adds a button to the button grid, and Reset takes it away again, so Reset must run before the
 * view is reused with only two buttons.
 */
using TorvaNia.Base.i18n;
using TorvaNia.Base.Services;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static TorvaNia.Base.Services.ThreadsControl;

namespace TorvaNia.Base.UIControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DialogView : ContentView
    {
        /// <summary>
        /// Null means no button has been pressed yet, and GetAnswer keeps waiting while it is null.
        /// Yes sets it to true; both No and the third button set it to false.
        /// </summary>
        bool? Answer = null;
        /// <summary>
        /// Tells a false answer from the third button apart from a false answer from No.
        /// </summary>
        bool ThirdButtonClicked = false;
        public bool ThirdButtonWasClicked => ThirdButtonClicked;
        public delegate void DialogShowedEventHandler(object source, EventArgs args);
        /// <summary>
        /// Raised at the end of every Set method, after the change to visible has been requested.
        /// </summary>
        public event DialogShowedEventHandler DialogShowed;

        public DialogView()
        {
            InitializeComponent();
            DialogTitle.Margin = new Thickness(0, 10, 0, 20);
            DialogButtons.Margin = new Thickness(0, 40, 0, 0);
        }


        /// <summary>
        /// A null or empty label falls back to the literal "Yes" or "No", so leftover text from an
        /// earlier showing is always overwritten.
        /// </summary>
        public void Set(string title, View messageView, string yesBtnTitle = null, string noBtnTitle = null)
        {
            Answer = null;
            ThirdButtonClicked = false;
            DialogTitle.Text = title;
            DialogMessageView.Content = messageView;
            if (!String.IsNullOrEmpty(yesBtnTitle))
            {
                YesBtn.Text = yesBtnTitle;
            }
            else
            {
                YesBtn.Text = "Yes";
            }
            if (!String.IsNullOrEmpty(noBtnTitle))
            {
                NoBtn.Text = noBtnTitle;
            }
            else
            {
                NoBtn.Text = "No";
            }
            // Only the visibility change is routed through EnsureUIThread; the text and content
            // assignments above run on the calling thread.
            ThreadsControl.EnsureUIThread(new Action(
               () =>
               {
                    // This changes the Visible prop.
                    IsVisible = true;
               }
            ));
            OnDialogShowed();
        }

        /// <summary>
        /// Same flow as Set, but it also shows an image icon 50 units high and exposes it to
        /// accessibility tools under the name "Dialog icon".
        /// </summary>
        public void SetWithIcon(string title, View messageView, string imageSource, string yesBtnTitle = null, string noBtnTitle = null)
        {
            Answer = null;
            ThirdButtonClicked = false;
            DialogTitle.Text = title;
            DialogMessageView.Content = messageView;
            DialogIcon.Source = imageSource;
            DialogIcon.IsVisible = true;
            DialogIcon.HeightRequest = 50;
            DialogIcon.SetValue(AutomationProperties.NameProperty, "Dialog icon");
            DialogIcon.SetValue(AutomationProperties.HelpTextProperty, "Dialog icon");
            DialogIcon.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
            if (!String.IsNullOrEmpty(yesBtnTitle))
            {
                YesBtn.Text = yesBtnTitle;
            }
            else
            {
                YesBtn.Text = "Yes";
            }
            if (!String.IsNullOrEmpty(noBtnTitle))
            {
                NoBtn.Text = noBtnTitle;
            }
            else
            {
                NoBtn.Text = "No";
            }
            ThreadsControl.EnsureUIThread(new Action(
               () =>
               {
                    // This changes the Visible prop.
                    IsVisible = true;
               }
            ));
            OnDialogShowed();
        }
        /// <summary>
        /// fontIconStyle is a key into Application.Current.Resources and must name a Style, because
        /// the looked-up value is cast to Style. fontIconSource becomes the label's text, which is
        /// the glyph drawn with that style's font.
        /// </summary>
        public void SetWithFontIcon(string title, View messageView, string fontIconSource, string fontIconStyle, string yesBtnTitle = null, string noBtnTitle = null)
        {
            Answer = null;
            ThirdButtonClicked = false;
            DialogTitle.Text = title;
            DialogMessageView.Content = messageView;
            DialogFontIcon.Style = (Style)Application.Current.Resources[fontIconStyle];
            DialogFontIcon.Text = fontIconSource;
            DialogFontIcon.IsVisible = true;
            DialogFontIcon.SetValue(AutomationProperties.NameProperty, "Dialog icon");
            DialogFontIcon.SetValue(AutomationProperties.HelpTextProperty, "Dialog icon");
            DialogFontIcon.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
            if (!String.IsNullOrEmpty(yesBtnTitle))
            {
                YesBtn.Text = yesBtnTitle;
            }
            else
            {
                YesBtn.Text = "Yes";
            }
            if (!String.IsNullOrEmpty(noBtnTitle))
            {
                NoBtn.Text = noBtnTitle;
            }
            else
            {
                NoBtn.Text = "No";
            }
            ThreadsControl.EnsureUIThread(new Action(
               () =>
               {
                    // This changes the Visible prop.
                    IsVisible = true;
               }
            ));
            OnDialogShowed();
        }
        public void SetWithThirdButton(string title, View messageView, string thirdBtnTitle, string yesBtnTitle = null, string noBtnTitle = null)
        {
            Answer = null;
            ThirdButtonClicked = false;
            DialogTitle.Text = title;
            DialogMessageView.Content = messageView;

            if (!String.IsNullOrEmpty(yesBtnTitle))
            {
                YesBtn.Text = yesBtnTitle;
            }
            else
            {
                YesBtn.Text = "Yes";
            }
            if (!String.IsNullOrEmpty(noBtnTitle))
            {
                NoBtn.Text = noBtnTitle;
            }
            else
            {
                NoBtn.Text = "No";
            }

            // The extra button takes row 0 across both columns, and Yes and No move down to row 1,
            // so the layout becomes one wide button above the two-button row.
            Button thirdBtn = new Button()
            {
                Text = thirdBtnTitle,
                Style = (Style)Application.Current.Resources["WhiteButton"]
            };
            thirdBtn.SetValue(AutomationProperties.NameProperty, thirdBtnTitle);
            thirdBtn.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
            thirdBtn.SetValue(Grid.RowProperty, 0);
            thirdBtn.SetValue(Grid.ColumnProperty, 0);
            thirdBtn.SetValue(Grid.ColumnSpanProperty, 2);
            YesBtn.SetValue(Grid.RowProperty, 1);
            NoBtn.SetValue(Grid.RowProperty, 1);
            // The click sets Answer to false so GetAnswer returns; callers read
            // ThirdButtonWasClicked to tell it apart from No.
            thirdBtn.Clicked += new EventHandler((sender, e) =>
            {
                Answer = false;
                ThirdButtonClicked = true;
            });
            // Appended as the grid's third child, which is the count and index that Reset checks
            // before removing it.
            DialogButtons.Children.Add(thirdBtn);
            ThreadsControl.EnsureUIThread(new Action(
               () =>
               {
                    // This changes the Visible prop.
                    IsVisible = true;
               }
            ));
            OnDialogShowed();
        }

        /// <summary>
        /// Clears the answer state. If exactly three buttons are present, it removes the one at
        /// index 2 (the added button) and puts Yes and No back in row 0.
        /// </summary>
        public void Reset()
        {
            Answer = null;
            ThirdButtonClicked = false;
            if(DialogButtons.Children.Count == 3)
            {
                DialogButtons.Children.RemoveAt(2);
                YesBtn.SetValue(Grid.RowProperty, 0);
                NoBtn.SetValue(Grid.RowProperty, 0);
            }
        }

        /// <summary>
        /// Polls Answer every 10 ms on a thread-pool thread, so the UI thread stays free to deliver
        /// button clicks. Once a click sets the answer, it hides the view on the UI thread and
        /// returns the value. If no button is ever pressed, the task never completes.
        /// </summary>
        public async Task<Boolean> GetAnswer()
        {
            await Task.Run(() =>
            {
                while (Answer == null)
                {
                    System.Threading.Thread.Sleep(10);
                }
                ThreadsControl.EnsureUIThread(new Action(() =>
                {
                    // This changes the Visible prop.
                    IsVisible = false;
                }));
            });

            // The loop above exits only after Answer has a value, so the cast is reached with true
            // or false.
            return (Boolean)Answer;
        }

        private void Yes_Clicked(object sender, EventArgs e)
        {
            Answer = true;

        }

        private void No_Clicked(object sender, EventArgs e)
        {
            Answer = false;
        }

        /// <summary>
        /// Virtual so a subclass can add behaviour when the dialog is shown; the null-conditional
        /// call makes having no subscribers harmless.
        /// </summary>
        protected virtual void OnDialogShowed()
        {
            DialogShowed?.Invoke(this, EventArgs.Empty);
        }
    }
}
