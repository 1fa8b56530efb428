/*
 * Builds a page that loads the promotion from the service and lists the three modules it can
 * describe. For each module it shows the sections, one button per feature, and a button to request
 * that module. Load clears and rebuilds everything, showing a spinner meanwhile and an error line
 * with a retry button if the call throws. Feature buttons open a popup for the feature's URL.
 * Request buttons open a request popup, whose TrialRequestSent event closes it and thanks the
 * user.
 */
using System;
using Common.Controls;
using Common.Extensions;
using Common.Utilities;
using Field.ModuleFreeBIM.Views.Popups;
using Field.Service;
using Field.Services;
using Xamarin.Forms;

namespace Field.ModuleFreeBIM.Views
{
    /// <summary>
    /// The upgrade tab: the features of each module (design, construction, facility management)
    /// from the server's promotion, each feature showing its picture or video, and a request for
    /// a trial of the module.
    /// </summary>
    public class UpgradePage : ExtendedContentPage
    {
        private readonly StackLayout Modules;
        private readonly ActivityIndicator BusyIndicator;
        private readonly Label StatusLabel;
        private readonly Button RetryButton;

        public UpgradePage()
        {
            Modules = new StackLayout { Spacing = 15 };
            BusyIndicator = new ActivityIndicator();
            StatusLabel = new Label { HorizontalTextAlignment = TextAlignment.Center, IsVisible = false };
            RetryButton = new Button { Text = L.T("Try again"), IsVisible = false };
            // Retry reruns the whole Load, which first clears any modules left from the last
            // attempt.
            RetryButton.Clicked += (s, e) => Load();

            Content = new ScrollView
            {
                Content = new StackLayout
                {
                    Padding = new Thickness(15),
                    Children = { BusyIndicator, StatusLabel, RetryButton, Modules }
                }
            };

            Load();
        }

        /// <summary>
        /// This is async void, called from the constructor and a click handler. Every exception is
        /// caught here because no task exists to carry one back to the caller.
        /// </summary>
        private async void Load()
        {
            Modules.Children.Clear();
            // Hides the error state of an earlier failed attempt before trying again.
            StatusLabel.IsVisible = RetryButton.IsVisible = false;
            BusyIndicator.IsVisible = BusyIndicator.IsRunning = true;
            try
            {
                var promotion = (await WS.Field.GetFreeBimPromotionAsync()).Value;
                // A null promotion, or a null page for a module, adds nothing for that module. A
                // successful call can therefore leave the list empty with no message.
                AddModule(L.T("Design"), promotion?.DesignPage, APP_FreeBimPromotionRequestModuleEnum.Design);
                AddModule(L.T("Construction"), promotion?.ConstructionPage, APP_FreeBimPromotionRequestModuleEnum.Construction);
                AddModule(L.T("Facility management"), promotion?.FacilityManagementPage, APP_FreeBimPromotionRequestModuleEnum.FacilityManagement);
            }
            catch (Exception e)
            {
                CalbedexUtil.ReportError(e);
                // Modules added before the exception stay on screen above this error text.
                StatusLabel.Text = L.T("An error occurred");
                StatusLabel.IsVisible = RetryButton.IsVisible = true;
            }
            finally
            {
                BusyIndicator.IsVisible = BusyIndicator.IsRunning = false;
            }
        }

        private void AddModule(string name, APP_FreeBimPromotionPage page, APP_FreeBimPromotionRequestModuleEnum module)
        {
            if (page == null)
            {
                return;
            }

            Modules.Children.Add(new Label { Text = name, FontAttributes = FontAttributes.Bold, FontSize = 20 });
            // Null Sections or Features lists count as empty, so a module may show only its title
            // and its request button.
            foreach (var section in page.Sections ?? new System.Collections.Generic.List<APP_FreeBimPromotionSection>())
            {
                Modules.Children.Add(new Label { Text = section.Name, TextColor = Color.Gray });
                foreach (var feature in section.Features ?? new System.Collections.Generic.List<APP_FreeBimPromotionFeature>())
                {
                    var featureButton = new Button { Text = feature.Name };
                    // Each closure captures its own feature, because foreach gives a fresh loop
                    // variable on every pass.
                    featureButton.Clicked += (s, e) => ShowFeature(feature);
                    Modules.Children.Add(featureButton);
                }
            }

            var requestButton = new Button { Text = string.Format(L.T("Request {0}"), name) };
            requestButton.Clicked += (s, e) => RequestUpgrade(module);
            Modules.Children.Add(requestButton);
        }

        private async void ShowFeature(APP_FreeBimPromotionFeature feature)
        {
            // A feature without a picture or video has nothing more to show.
            if (string.IsNullOrWhiteSpace(feature.Url))
            {
                return;
            }

            await Navigation.PushPopupAsyncFixed(new UpgradeDetailPopupPage(feature.Url, feature.Name));
        }

        private async void RequestUpgrade(APP_FreeBimPromotionRequestModuleEnum module)
        {
            var page = new UpgradeRequestPopupPage(module);
            // A handler is subscribed for each popup. The handler removes itself through the
            // sender, so it runs once and the popup stops referencing this page.
            page.TrialRequestSent += UpgradeRequestPopupPage_TrialRequestSent;
            await Navigation.PushPopupAsyncFixed(page);
        }

        private async void UpgradeRequestPopupPage_TrialRequestSent(object sender, EventArgs e)
        {
            ((UpgradeRequestPopupPage)sender).TrialRequestSent -= UpgradeRequestPopupPage_TrialRequestSent;
            // Pops the request popup first, then shows the thank-you alert on this page.
            await Navigation.PopPopupAsyncFixed();
            await DisplayAlert(L.T("Thank you"), L.T("We will contact you soon."), L.T("OK"));
        }
    }
}
