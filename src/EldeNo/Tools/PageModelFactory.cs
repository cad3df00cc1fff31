/*
 * Builds page models. A page is created from the DalPage loaded for its code and theme, with the
 * model class chosen by that page's PageType; the start page is a login page.
 */
using LannoVex.UI;
using EldeNo.Dal;
using EldeNo.Dal.Page;
using EldeNo.Model;
using EldeNo.Model.BrarariaPage;
using EldeNo.Model.Card;
using EldeNo.Model.LoginPage;
using EldeNo.Model.WebView;
using System;

namespace EldeNo.Tools
{
    public class PageModelFactory
    {

        public static BrarariaPageModel CreateBrarariaPageModel(
            int pageId,
            string pageCode,
            AppModel parentModel,
            UITable pageTable,
            UITable sourceTable,
            int overridePageTheme,
            PageModel.PageOrientation orientation)
        {
            var dalPage = DalFactory.LoadDalPage(pageCode, overridePageTheme);

            // Card, list and web view pages each map to their own model class, all given the same
            // arguments; any other PageType throws.
            switch (dalPage.PageType)
            {
                case DalPage.BrarariaPageType.CardPage:
                    return new CardPageModel(parentModel, pageId, pageCode, dalPage, pageTable, sourceTable, orientation);
                case DalPage.BrarariaPageType.ListPage:
                    return new ListPageModel(parentModel, pageId, pageCode, dalPage, pageTable, sourceTable, orientation);
                case DalPage.BrarariaPageType.WebViewPage:
                    return new WebViewPageModel(parentModel, pageId, pageCode, dalPage, pageTable, sourceTable, orientation);
                default:
                    throw new Exception("Unknown PageType");
            }
        }

        /// <summary>
        /// Uses page id 0 and code STARTPAGE, so PageManager.Init starts generated ids at 1.
        /// </summary>
        public static PageModel CreateStartPage(AppModel parentModel, CustomConfigModel configModel)
        {
            return new LoginPageModel(parentModel, 0, "STARTPAGE", "", configModel);
        }
    }
}
