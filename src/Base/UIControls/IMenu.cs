/*
 * Contract for an animated menu: ShowMenu and HideMenu run asynchronously, with HideMenu able to
 * skip animation. ItemClicked acts on a chosen AppProcess, and four events mark the start and
 * finish of each show and hide.
 */
using TorvaNia.Base.Models;
using TorvaNia.Base.Services;
using TorvaNia.Base.ViewModels;
using TorvaNia.RxWebApi;
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Shapes;
using Color = Xamarin.Forms.Color;
namespace TorvaNia.Base.UIControls
{
    public interface IMenu
    {
        Task ShowMenu();
        Task HideMenu(bool isAnimate = true);
        Task ItemClicked(AppProcess item);

        void UpdateLoggedInStatus();

        bool GetIsBusy();

        event EventHandler<AnimateMenuEventArgs> BeginHide;
        event EventHandler<AnimateMenuEventArgs> FinishedHide;
        event EventHandler<AnimateMenuEventArgs> BeginShow;
        event EventHandler<AnimateMenuEventArgs> FinishedShow;
    }
}
