/*
 * Shows the management controls for one subdomain. It decides whether the reverse-record action is
 * offered, opens the redirect, reverse-resolve and image windows through component references, and
 * applies a newly chosen image before telling the parent its size may have changed. The wallet's
 * selected account, read from Fluxor state, feeds the reverse-record check.
 */
using Fluxor;
using Microsoft.AspNetCore.Components;
using ZenmeLin.ApiClient;
using ZenmeLin.BlazorWasm.Features.Stores;
using System;
using System.Threading.Tasks;

namespace ZenmeLin.BlazorWasm.Features.Frontend.Manage.Subdomains.Components
{
    public partial class ManageTable
    {
        [Parameter, EditorRequired]
        public Frontend.Models.SubdomainExt Subdomain { get; set; }

        [Parameter, EditorRequired]
        public string CurrentReverseRecord { get; set; }

        [Parameter, EditorRequired]
        public EventCallback<string> NewReverseRecord { get; set; }

        [Parameter]
        public EventCallback SizeChanged { get; set; }


        [Inject]
        private IDispatcher _dispatcher { get; set; }
        [Inject]
        private IApiClient _apiClient { get; set; }
        [Inject]
        private IState<WalletState> _walletState { get; set; }

        /// <summary>
        /// Enabled only when this subdomain isn't already the reverse record (compared
        /// case-insensitively) and, if it redirects, only when it redirects to the selected wallet
        /// account; a subdomain redirected to some other address stays disabled.
        /// </summary>
        private bool EnableReverseRecordButton => !string.Equals(Subdomain.FullDomain, CurrentReverseRecord, StringComparison.OrdinalIgnoreCase) && (!Subdomain.IsRedirected || string.Equals(Subdomain.RedirectAddress, _walletState.Value.SelectedAccount, StringComparison.OrdinalIgnoreCase));
        private RedirectWindow? _redirectWindowRef { get; set; }
        /// <summary>
        /// The ! does no null check, so calling Open through an unassigned reference throws
        /// NullReferenceException.
        /// </summary>
        private RedirectWindow RedirectWindowRef
        {
            get => _redirectWindowRef!;
        }

        private ReverseResolveWindow? _reverseResolveWindowRef { get; set; }
        private ReverseResolveWindow ReverseResolveWindowRef
        {
            get => _reverseResolveWindowRef!;
        }

        private SetImageUriWindow? _setImageUriWindowRef { get; set; }
        private SetImageUriWindow SetImageUriWindowRef
        {
            get => _setImageUriWindowRef!;
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();
        }

        private void OpenRedirectWindow()
        {
            RedirectWindowRef.Open();
        }

        private void OpenReverseRecordWindow()
        {
            ReverseResolveWindowRef.Open();
        }

        private void OpenSetImageUriWindow()
        {
            SetImageUriWindowRef.Open();
        }

        private async Task OnImageSet(string newImage)
        {
            // A null image falls back to a fixed default image instead of clearing the field.
            if (newImage is null)
                Subdomain.ImageUri = "https://ipfs.io/ipfs/QmYWSU93qnqDvAwHGEpJbEEghGa7w7RbsYo9mYYroQnr1D";
            else
                Subdomain.ImageUri = newImage;
            // Re-render first so the new image is in place before the parent reacts to
            // SizeChanged.
            StateHasChanged();
            await SizeChanged.InvokeAsync();
        }
    }
}
