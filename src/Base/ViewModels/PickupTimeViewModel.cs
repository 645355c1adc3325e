using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using TorvaNia.Base.Models;
using TorvaNia.RxWebApi;
using Xamarin.Forms;

namespace TorvaNia.Base.ViewModels
{
    /// <summary>
    /// The pickup time step of a refill: the times the store offers, and the one picked, which
    /// is written to Refill.PickupTime.
    /// </summary>
    public class PickupTimeViewModel : INotifyPropertyChanged
    {
        List<DateTime> times = new List<DateTime>();
        int selectedTime = -1;

        public event PropertyChangedEventHandler PropertyChanged;

        public PickupTimeViewModel(RefillModel refill)
        {
            Refill = refill;
        }

        public RefillModel Refill { get; private set; }
        public Command ContinueClicked { get; set; }
        public Command CancelClicked { get; set; }

        public List<string> PickupTimes { get; private set; } = new List<string>();

        public int SelectedTime
        {
            get { return selectedTime; }
            set
            {
                selectedTime = value;
                if (value >= 0 && value < times.Count)
                {
                    Refill.PickupTime = times[value];
                }
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Shows the store's times; the time picked before stays picked, else the first one.
        /// </summary>
        public void SetPickupInfo(CompanyStorePickupInfo info)
        {
            times = info?.PickupTimes?.ToList() ?? new List<DateTime>();
            PickupTimes = times.Select(t => t.ToString("ddd MMM d, h:mm tt")).ToList();
            OnPropertyChanged(nameof(PickupTimes));
            SelectedTime = times.Count == 0 ? -1 : Math.Max(0, times.IndexOf(Refill.PickupTime));
        }

        void OnPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
