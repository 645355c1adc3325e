using System;
using System.Collections.Generic;

namespace TorvaNia.RxWebApi
{
    /// <summary>
    /// The device and app version a brand request comes from.
    /// </summary>
    public class BrandInfo
    {
        public Guid uidDeviceID { get; set; }
        public string vcAppVersion { get; set; }
    }

    /// <summary>
    /// The company's brand. MetaData carries the app settings (HomeController.ImportSettings);
    /// the notification flags and the contact fields below it are filled from those entries.
    /// vcForceUpgradeMessage, when set, asks the user to upgrade the app.
    /// </summary>
    public class CompanyInfo
    {
        public string nvcName { get; set; }
        public string nvcPrivacyPolicyURL { get; set; }
        public string nvcTermsOfServiceURL { get; set; }
        public string vcUpgradeURLiOS { get; set; }
        public string vcUpgradeURLAndroid { get; set; }
        public string vcForceUpgradeMessage { get; set; }
        public List<MetaData> MetaData { get; set; }
        public List<CompanyPage> Pages { get; set; }

        public bool bRxNotifications { get; set; }
        public bool bHealthNotifications { get; set; }
        public string feedbackEmail { get; set; }
        public string ratingEmail { get; set; }
        public string supportNumber { get; set; }
        public string supportNumberRaw { get; set; }
        public string supportNumberPrompt { get; set; }
        public string passwordRequirements { get; set; }
        public string hipaaUrl { get; set; }
    }

    /// <summary>
    /// One brand setting: its value is in the field that suits it (text, number or int flag).
    /// </summary>
    public class MetaData
    {
        public string vcKeyName { get; set; }
        public string vcStringValue { get; set; }
        public double fNumericValue { get; set; }
        public int bIntValue { get; set; }
    }

    /// <summary>
    /// A page of the company shown as a home banner: its title, text, image and the link it
    /// opens.
    /// </summary>
    public class CompanyPage
    {
        public string nvcTitle { get; set; }
        public string nvcDescription { get; set; }
        public string vcImageURL { get; set; }
        public string vcLinkURL { get; set; }
    }

    public class HelpInfo
    {
    }

    public class ImageInfo
    {
    }

    public class CompanyDocument
    {
    }
}
