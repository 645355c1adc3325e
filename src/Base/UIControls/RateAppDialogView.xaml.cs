/*
 * Shows a dialog with three answer buttons and lets a caller await the user's choice. Set clears
 * the stored answer, makes the view visible on the UI thread and raises DialogShowed. GetAnswer
 * polls the shared Answer field every 10 ms on a background thread until a click handler writes a
 * nonzero value, then hides the view.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TorvaNia.Base.Services;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace TorvaNia.Base.UIControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RateAppDialogView : ContentView
    {
        public delegate void DialogShowedEventHandler(object source, EventArgs args);
        public event DialogShowedEventHandler DialogShowed;

        /// <summary>
        /// Zero means no answer yet, and GetAnswer keeps waiting while it stays zero.
        /// </summary>
        private int Answer = 0;

        public RateAppDialogView()
        {
            InitializeComponent();

            DialogTitle.Margin = new Thickness(0, 10, 0, 20);
            DialogButtons.Margin = new Thickness(0, 40, 0, 00);
        }

        public void Set()
        {
            Answer = 0;

            ThreadsControl.EnsureUIThread(() => IsVisible = true);
            OnDialogShowed();
        }

        public void Reset()
        {
            Answer = 0;
        }

        /// <summary>
        /// Call after Set or Reset, because a nonzero answer left from an earlier click makes this
        /// return at once.
        /// </summary>
        public async Task<int> GetAnswer()
        {
            await Task.Run(() =>
            {
                //Тут мы некоторое время ждем наступления одного из событий
                while (Answer == 0)
                    Thread.Sleep(10);
                // Visibility is changed through the UI thread because this code runs on a
                // thread-pool thread.
                ThreadsControl.EnsureUIThread(() => IsVisible = false);
            });

            return Answer;
        }

        void Yes_Clicked(object sender, EventArgs e)
        {
            Answer = (int)RateAppAnswer.YES;
        }

        void No_Clicked(object sender, EventArgs e)
        {
            Answer = (int)RateAppAnswer.NO;
        }
        void Reminder_Clicked(object sender, EventArgs e)
        {
            Answer = (int)RateAppAnswer.REMINDER;
        }
        protected virtual void OnDialogShowed()
        {
            if (DialogShowed != null)
                DialogShowed(this, EventArgs.Empty);
        }
    }
}
