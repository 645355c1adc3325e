using TorvaNia.Base.i18n;
using TorvaNia.Base.Controllers;
using TorvaNia.Base.Services;
using TorvaNia.Base.UIControls;
using TorvaNia.Base.Views;
using TorvaNia.RxWebApi;

using Xamarin.Forms;

/// <summary>
/// class to do nothing but hold the list of pages
/// </summary>
public class Pages
{
    /// <summary>
    /// the signin page
    /// </summary>
    /// <returns>signin</returns>
    public Page SignIn()
    {
        // Every method in this class builds a new page instance on each call. Nothing is cached,
        // so a page's state does not carry over between calls.
        return new SignIn();
    }
    public Page Signup()
    {
        return new Signup();
    }
    /// <summary>
    /// the products page
    /// </summary>
    /// <returns>products</returns>
    public Page Products()
    {
        return new Products();
    }
    public Page ProductsDriveUp()
    {
        // Each call gives a separate instance from Products.
        return new ProductsDriveUp();
    }

    /// <summary>
    /// the rx page
    /// </summary>
    /// <returns>rx</returns>
    public Page Rx()
    {
        return new Rx();
    }
    /// <summary>
    /// the offers page
    /// </summary>
    /// <returns>offers</returns>
    public Page Offers()
    {
        return new Offers();
    }

    /// <summary>
    /// the coupons page
    /// </summary>
    /// <returns>coupons</returns>
    public Page Coupons()
    {
        return new Coupons();
    }

    /// <summary>
    /// the fast page
    /// </summary>
    /// <returns>fast</returns>
    public Page Fast()
    {
        return new Fast();
    }
    /// <summary>
    /// the Stores page
    /// </summary>
    /// <returns>the Stores</returns>
    public Page Stores()
    {
        return new Stores();
    }
    /// <summary>
    /// the settings page
    /// </summary>
    /// <returns>settings</returns>
    public Page Settings()
    {
        // Settings pages return here by building a fresh instance directly, not through this
        // method.
        return new Settings();
    }
    /// <summary>
    /// the external page
    /// </summary>
    /// <returns>external</returns>
    public Page External()
    {
        return new External();
    }

    /// <summary>
    /// the checkout page
    /// </summary>
    /// <returns>checkout</returns>
    public Page Checkout()
    {
        return new Checkout();
    }
    /// <summary>
    /// the checkout page
    /// </summary>
    /// <returns>checkout</returns>
    public Page CheckoutV2()
    {
        // CheckoutV2 is a separate page type, built independently of Checkout.
        return new CheckoutV2();
    }


    /// <summary>
    /// The account page
    /// </summary>
    /// <returns>Account</returns>
    public Page Account()
    {
        return new Account();
    }
    /// <summary>
    /// The transaction page
    /// </summary>
    /// <returns>Transaction</returns>
    public Page Transaction()
    {
        return new Transaction();
    }
    public Page RXTransfer()
    {
        return new RXTransfer();
    }

    /// <summary>
    /// the checkout page
    /// </summary>
    /// <returns>help</returns>
    public Page Help()
    {
        // Help is qualified with its Views namespace here, unlike the other pages.
        return new Views.Help();
    }
    public Page EnhanceDelivery()
    {
        return new EnhanceDelivery();
    }
    public Page DeliveryEnhanced()
    {
        return new DeliveryEnhanced();
    }
    public Page DeliveryFAQ()
    {
        return new DeliveryFAQ();
    }
    /// <summary>
    /// The account page
    /// </summary>
    /// <returns>Account</returns>
    public Page DetailsACH()
    {
        return new DetailsACH();
    }
    public Page DetailsTerms()
    {
        return new DetailsTerms();
    }
    public Page DetailsCards()
    {
        return new DetailsCards();
    }
    public Page DetailsAddCardLink()
    {
        return new DetailsAddCardLink();
    }
    public Page DetailsPayPal()
    {
        return new DetailsPayPal();
    }
    public Page DetailsDiscounts()
    {
        return new DetailsDiscounts();
    }
    public Page DetailsGiftCards()
    {
        return new DetailsGiftCards();
    }
    public Page FAQV()
    {
        return new FAQV();
    }
	public Page FAQS()
	{
		return new FAQS();
	}
    public Page AccountsFAQs()
    {
        return new AccountsFAQs();
    }
    /// <summary>
    /// The account page
    /// </summary>
    /// <returns>Account</returns>
    public Page SettingsEditPassword()
    {
        return new SettingsEditPassword();
    }
    /// <summary>
    /// The account page
    /// </summary>
    /// <returns>Account</returns>
    public Page SettingsSMSLink()
    {
        // This builds the SMS sign-up page. That page reads the signed-in account at construction,
        // so it should be created after sign-in.
        return new SettingsSMSLink();
    }
    /// <summary>
    /// The account page
    /// </summary>
    /// <returns>Account</returns>
    public Page SettingsReplacePhoto()
    {
        return new SettingsReplacePhoto();
    }
    /// <summary>
    /// The account page
    /// </summary>
    /// <returns>Account</returns>
    public Page SettingsEditAccount()
    {
        return new SettingsEditAccount();
    }
    /// <summary>
    /// The account page
    /// </summary>
    /// <returns>Account</returns>
    public Page SettingsManageUsers()
    {
        return new SettingsManageUsers();
    }

    /// <summary>
    /// The account page
    /// </summary>
    /// <returns>Account</returns>
    public Page SettingsManageUsersAdd()
    {
        return new SettingsManageUsersAdd();
    }
    /// <summary>
    /// The account page
    /// </summary>
    /// <returns>Account</returns>
    public Page SettingsProximity()
    {
        // The method name and the returned type differ. Callers use SettingsProximity but get a
        // SettingsManageProximity.
        return new SettingsManageProximity();
    }
    /// <summary>
    /// The account page
    /// </summary>
    /// <returns>Account</returns>
    public Page SettingsLinkedAccounts()
    {
        // This returns SettingsLinkedPharmacies under the SettingsLinkedAccounts name.
        return new SettingsLinkedPharmacies();
    }
    /// <summary>
    /// The account page
    /// </summary>
    /// <returns>Account</returns>
    public Page SettingsLinkAccount()
    {
        return new SettingsLinkAccount();
    }
    /// <summary>
    /// The account page
    /// </summary>
    /// <returns>Account</returns>
    public Page SettingsLinkConfirm()
    {
        return new SettingsLinkConfirm();
    }
    /// <summary>
    /// The account page
    /// </summary>
    /// <returns>Account</returns>
    public Page SettingsLinkedAccountInfo()
    {
        return new SettingsLinkedAccountInfo();
    }
    /// <summary>
    /// The account page
    /// </summary>
    /// <returns>Account</returns>
    public Page SettingsChooseAccount()
    {
        // This returns SettingsChoosePharmacy under the SettingsChooseAccount name.
        return new SettingsChoosePharmacy();
    }
    /// <summary>
    /// The account page
    /// </summary>
    /// <returns>Account</returns>
    public Page SettingsDevelopment()
    {
        return new SettingsDevelopment();
    }
    /// <summary>
    /// The account page
    /// </summary>
    /// <returns>Account</returns>
    public Page SettingsDevAlert()
    {
        return new SettingsDevAlert();
    }
    /// <summary>
    /// The account page
    /// </summary>
    /// <returns>Account</returns>
    public Page SettingsDevPicker()
    {
        return new SettingsDevPicker();
    }
    /// <summary>
    /// The account page
    /// </summary>
    /// <returns>Account</returns>
    public Page SettingsInfoPage()
    {
        return new SettingsInfoPage();
    }

    /// <summary>
    /// The account page
    /// </summary>
    /// <returns>Account</returns>
    public Page SettingsFingerprint()
    {
        return new SettingsFingerprint();
    }
    /// <summary>
    /// The account page
    /// </summary>
    /// <returns>Account</returns>
    public Page AccountProfile()
    {
        return new AccountProfile();
    }

    /// <summary>
    /// The account page
    /// </summary>
    /// <returns>Account</returns>
    public Page AccountClickCard2PayV1()
    {
        // The V1 page is kept as its own type next to AccountClickCard2Pay. Each method returns
        // its own type.
        return new AccountClickCard2PayV1();
    }
    /// <summary>
    /// The account page
    /// </summary>
    /// <returns>Account</returns>
    public Page AccountClickCard2Pay()
    {
        return new AccountClickCard2Pay();
    }
    /// <summary>
    /// The account page
    /// </summary>
    /// <returns>Account</returns>
    public Page NeedFilterPage()
    {
        // This returns ClickCard2PayNeedFilterListPage under the shorter NeedFilterPage name.
        return new ClickCard2PayNeedFilterListPage();
    }
    /// <summary>
    /// The account page
    /// </summary>
    /// <returns>Account</returns>
    public Page ClickCard2PayConsent()
    {
        return new ClickCard2PayConsent();
    }



}
