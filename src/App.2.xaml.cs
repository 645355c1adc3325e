using TorvaNia.ElsaTix.Services;
using TorvaNia.ElsaTix.Views;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using TorvaNia.Base;
using TorvaNia.Base.Services.Diagnostics;
using Plugin.CurrentActivity;
using TorvaNia.ElsaTix.Dagger;
using Plugin.Fingerprint;
using TorvaNia.Base.ViewModels;
using App = Android.App.Application;
using TorvaNia.Promotions.Services;
using AirshipBindings.MessageCenter;
using AirshipBindings.DCC;
using AirshipBindings.FCM;
using TorvaNia.Base.Services;
using TorvaNia.Notifications.Services;
using Plugin.Settings;
using Android.Gms.Extensions;
using Android.Gms.Tasks;
using Firebase.Messaging;

namespace TorvaNia
{
    public partial class App : Xamarin.Forms.Application
    {
        /// <summary>
        /// Subscribes this device to the FCM topic "maint". The call returns at once. The
        /// subscription finishes later on the returned task, which reports only to the three
        /// listeners attached below.
        /// </summary>
        protected void SubscribeToFCM()
        {
            var js = FirebaseMessaging.Instance.SubscribeToTopic("maint");
            js.AddOnSuccessListener(new FCMOnSuccessListener<Java.Lang.Void>(data => { }));
            js.AddOnFailureListener(new FCMOnFailureListener(ex => { }));
            js.AddOnCompleteListener(new FCMOnCompleteListener<Java.Lang.Void>(t => { }));
        }

        /// <summary>
        /// InitializeComponent loads App.xaml, so it must run before anything reads resources
        /// declared there.
        /// </summary>
        public App()
        {
            InitializeComponent();
        }
    }
}
