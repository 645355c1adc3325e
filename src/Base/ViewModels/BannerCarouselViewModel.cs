/*
 * Pages stays null until GetHomeBannerItemList has been awaited. The method starts from the pages
 * cached in HomeController.CompanyInfo. When refresh is on, it asks the web API for them again and
 * keeps the cached list if the call fails, throws, or returns no data. Each page is then copied
 * into a HomeBannerItem.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TorvaNia.Base.Controllers;
using TorvaNia.Base.Services.Diagnostics;
using TorvaNia.Configs;
using TorvaNia.RxWebApi;
using Xamarin.Forms;

namespace TorvaNia.Base.ViewModels
{
    /// <summary>
    /// One banner of the home page carousel.
    /// </summary>
    public class HomeBannerItem
    {
        public string ImageTitle { get; set; }
        public ImageSource ImageSource { get; set; }
        public string ImageDesc { get; set; }
        public string ImageLink { get; set; }
    }

    /// <summary>
    /// The home banners: the company's pages, as they came with the brand, or fetched again
    /// (Company.GetCompanyPages) when refresh is asked for.
    /// </summary>
    public class BannerCarouselViewModel
    {
        /// <summary>
        /// Fixed at construction. It decides whether every call goes to the network.
        /// </summary>
        private readonly bool Refresh;

        public List<HomeBannerItem> Pages { get; private set; }

        public BannerCarouselViewModel(bool refresh)
        {
            Refresh = refresh;
        }

        public async Task GetHomeBannerItemList()
        {
            List<CompanyPage> pages = HomeController.CompanyInfo?.Pages;
            if (Refresh)
            {
                try
                {
                    // When no IWebApi is registered, the mockup answers instead.
                    var webApi = DependencyService.Get<IWebApi>() ?? new RxWebApi.Mockup.WebApiMockup();
                    var result = await webApi.Company.GetCompanyPages(AppConfigs.BrandInfo);
                    // An empty list from the server still replaces the cache. Only an error flag
                    // or null data keep the cached list.
                    if (result.error == false && result.data != null)
                        pages = result.data;
                }
                catch (Exception e)
                {
                    // The exception is logged and swallowed, so the banners fall back to the
                    // cached pages.
                    Analytics.LogException(e, "GetHomeBannerItemList");
                }
            }

            // A null source becomes an empty list, so Pages is never null after the call. The
            // image URL string converts implicitly to an ImageSource.
            Pages = (pages ?? new List<CompanyPage>()).Select(p => new HomeBannerItem
            {
                ImageTitle = p.nvcTitle,
                ImageDesc = p.nvcDescription,
                ImageSource = p.vcImageURL,
                ImageLink = p.vcLinkURL,
            }).ToList();
        }
    }
}
