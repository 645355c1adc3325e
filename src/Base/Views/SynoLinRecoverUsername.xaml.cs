/*
 * A page that takes an email address, checks that it is non-empty and well-formed, submits a
 * username recovery request, and then moves to whatever page account validation returns. Cancel
 * and back skip the submission and navigate the same way, passing false instead of true to
 * SwitchPage. Every handler runs its work inside ShowActivityIndicator.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using TorvaNia.Base.Controllers;
using TorvaNia.Base.Services;
using TorvaNia.Base.i18n;

namespace TorvaNia.Base.Views
{
	public partial class SynoLinRecoverUsername : BasePage
	{
		/// <summary>
		/// A fixed width of 90 for XAML to bind to, since the page is the content's binding
		/// context.
		/// </summary>
		public double LabelWidth
		{
			get { return 90;}
		}

		public SynoLinRecoverUsername()
		{
			Content.BindingContext = this;
			InitializeComponent();

			TitleBar.TitleBarText = AppResources.Get("SynoLin_RecoverUsername_Title");
		}

		async void Send_Clicked(object sender, EventArgs e)
		{
			await ShowActivityIndicator(async () =>
			{
				// The empty check runs before format validation, so the two cases raise different
				// alerts.
				if(String.IsNullOrEmpty(Email.Text))
				{
					await ShowAlertAsync(AppResources.Get("SynoLin_RecoverUsername_AlertTitle"), AppResources.Get("RecoverPassword_NoInfo"));
				}
				else if(!Validator.Instance.Email.IsValid(Email.Text))
				{
					await ShowAlertAsync(AppResources.Get("SynoLin_RecoverUsername_AlertTitle"), AppResources.Get("Label_InvalidEmail"));
				}
				else
				{
					var error = await AccountController.SubmitSynoLinRecoverUsername(Email.Text);

					await ShowAlertAsync(AppResources.Get("SynoLin_RecoverUsername_AlertTitle"), AppResources.Get("SynoLin_RecoverUsername_Success"));
                    NavController.SwitchPage(await AccountController.Validate(), true);
				}
			}, AppResources.Get("SynoLin_RecoverUsername_AlertTitle"));
		}

		async void Cancel_Clicked(object sender, EventArgs e)
		{
			await ShowActivityIndicator(async () =>
			{
                NavController.SwitchPage(await AccountController.Validate(), false);
			});
		}

        protected override async Task<bool> OnBackActionAsync()
		{
			await ShowActivityIndicator( async () =>
			{	
                NavController.SwitchPage(await AccountController.Validate(), false);
            });

			// Returns true after the navigation block has been awaited.
			return true;
		}
	}
}
