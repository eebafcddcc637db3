/*
 * Code-behind for a page that shows one ENS domain. It turns DomainName's label hash into a token
 * id, then loads the token details and the registration rules from the API in parallel, with
 * Loading set around both. A Telerik grid asks for pages of subdomains on demand, keyed by the
 * loaded token info's Id, and adds names for each row's owner and redirect addresses through one
 * batched lookup. API failures become Notify actions dispatched to the Fluxor store instead of
 * exceptions. Renewing opens a child window, and its success callback reloads the token info.
 */
using System.Numerics;
using ZenmeLin.ApiClient;
using Fluxor;
using Microsoft.AspNetCore.Components;
using ZenmeLin.BlazorWasm.Features.Frontend.Domains.Domain.Models;
using ZenmeLin.BlazorWasm.Features.Frontend.Models;
using ZenmeLin.BlazorWasm.Features.Stores;
using ZenmeLin.BlazorWasm.Features.Stores.UIActions;
using Nethereum.Contracts.Standards.ENS;
using Nethereum.Hex.HexTypes;
using Nethereum.Util;
using PinguApps.BlazorComponents.Stores;
using Telerik.Blazor;
using ZenmeLin.Web3Lib;
using Telerik.Blazor.Components;

namespace ZenmeLin.BlazorWasm.Features.Frontend.Domains.Domain;

public partial class Domain
{
    #region Parameters

    [Parameter]
    public string DomainName { get; set; }
    #endregion

    #region Properties

    private Components.RenewDomainWindow _renewDomainWindowRef { get; set; }
    private Components.RenewDomainWindow RenewDomainWindowRef => _renewDomainWindowRef;
    private TelerikGrid<SubdomainExt> _gridRef { get; set; }
    private TelerikGrid<SubdomainExt> GridRef => _gridRef;

    private BigInteger TokenId { get; set; }

    private TokenInfoExt TokenInfo { get; set; }
    private string RegistrationRules { get; set; }
    private bool Loading { get; set; }
    /// <summary>
    /// Picks a colour class from the days left: more than 28 is success, 8 to 28 is warning, 7 or
    /// fewer is danger, so 10 days gives text-warning. It reads TokenInfo directly and needs it to
    /// be loaded.
    /// </summary>
    private string DateTextClass
    {
        get
        {
            if (TokenInfo.RemainingDays > 28) return "text-success";
            else if (TokenInfo.RemainingDays > 7) return "text-warning";
            else return "text-danger";
        }
    }

    #endregion

    #region Injected Properties

    [Inject]
    private IState<MediaQueryState> _mediaQueryState { get; set; }

    [Inject]
    private IState<WalletState> _walletState { get; set; }

    [Inject]
    private IDispatcher _dispatcher { get; set; }

    [Inject]
    private IApiClient _apiClient { get; set; }

    [Inject]
    private NavigationManager _navigationManager { get; set; }

    [Inject]
    private IEthChainConfig _ethChainConfig { get; set; }

    #endregion

    /// <summary>
    /// Runs on each new DomainName, so moving from one domain page to another loads the new domain.
    /// </summary>
    protected override void OnParametersSet()
    {
        base.OnParametersSet();
        // Cleared so a failed load never leaves the previous domain on the page.
        TokenInfo = null;
        var ensUtil = new EnsUtil();
        // The label hash, read as a hex number, becomes the token id used by the token-info and
        // registration-rule lookups.
        TokenId = new HexBigInteger(ensUtil.GetLabelHash(DomainName)).Value;
        // This is not awaited, so parameter handling returns at once and the task refreshes the
        // page itself through StateHasChanged.
        GetTokenInfoAndRegistrationContract();
    }

    private async Task GetTokenInfoAndRegistrationContract()
    {
        Loading = true;
        StateHasChanged();
        var tokenInfoTask = RefreshTokenInfo();
        var getRegistrationsTask = GetRegistrationContract();
        // Both requests run at the same time, and Loading is cleared only after both have
        // finished, whether they succeeded or not.
        await Task.WhenAll(tokenInfoTask, getRegistrationsTask);
        Loading = false;
        StateHasChanged();
    }

    private async Task RefreshTokenInfo()
    {
        var result = await _apiClient.GetTokenInfos(tokenIds: new List<BigInteger>() { TokenId });

        if (result.Success)
        {
            // Only the entry whose Domain equals DomainName counts. SingleOrDefault throws if more
            // than one entry matches, and no match leaves TokenInfo null.
            var tokenInfo = result.Result.SingleOrDefault(x => x.Domain == DomainName);

            if (tokenInfo is null)
            {
                _dispatcher.Dispatch(new Notify(
                    "warning",
                    "There was an issue loading details for the domain",
                    CloseAfter: 15000));
            }
            else
            {
                var ensResult = await _apiClient.GetAddressEnsOrPrettyNames(addresses: new List<string>() { tokenInfo.Owner });

                if (ensResult.Success)
                {
                    TokenInfo = new TokenInfoExt(tokenInfo, ensResult.Result[tokenInfo.Owner]);
                }    
                else
                {
                    // If the owner's name lookup fails, the token is still shown, just without a
                    // resolved owner name.
                    TokenInfo = new TokenInfoExt(tokenInfo);
                }
            }
        }
        else
        {
            _dispatcher.Dispatch(new Notify(
                "error",
                $"There was an issue loading details for the domain: {result.ErrorMessage}",
                CloseAfter: 15000));
        }
    }

    private async Task GetRegistrationContract()
    {
        var result = await _apiClient.GetDomainsRegistrationRules(TokenId);
        if (result.Success)
        {
            RegistrationRules = result.Result!;
        }
        else
        {
            _dispatcher.Dispatch(
                new Notify(
                    "error",
                    $"There was an issue loading registration rules for the domain: {result.ErrorMessage}",
                    CloseAfter: 15000));
        }
    }

    private string BuildTweetLink()
    {
        // %23 is the URL-encoded '#', so the hashtag survives in the query string.
        var header = "Check out this %23ENS domain I found on SELTETEC Tools! You can register your own subdomains of XXX.eth here!"
                .Replace("XXX", DomainName);

        // NavigationManager.BaseUri ends with a slash, so domains/ is appended directly.
        return $"https://twitter.com/intent/tweet?url={_navigationManager.BaseUri}domains/{DomainName}&via=seltetec_eth&text={header}";
    }

    private void Renew()
    {
        RenewDomainWindowRef.Show();
    }

    /// <summary>
    /// A renewal refreshes only the token details; the registration rules and the grid are not
    /// reloaded.
    /// </summary>
    private async Task OnExtensionSuccess()
    {
        await RefreshTokenInfo();
    }

    #region Grid

    List<int?> PageSizes = new List<int?>() { 5, 10, 25, 50 };
    private int PageSize { get; set; } = 10;
    /// <summary>
    /// This is the grid's read handler. It uses TokenInfo's Id rather than TokenId, so it needs the
    /// token info to be loaded first.
    /// </summary>
    private async Task GetSubdomains(GridReadEventArgs args)
    {
        var result = await _apiClient.GetPagedSubdomainsForTopLevelDomain(args.Request, TokenInfo!.Id);

        if (result.Success)
        {
            args.Data = await TransformPagedSubdomains(result.Result);
            // Count is passed to the grid's pager as the total number of rows.
            args.Total = result.Result.Count;
        }
        else
        {
            _dispatcher.Dispatch(new Notify(
                "error",
                $"There was an issue retrieving subdomains for this domain: {result.ErrorMessage}",
                CloseAfter: 15000)
            );
        }
    }

    private async Task<List<SubdomainExt>?> TransformPagedSubdomains(Common.Models.Database.DataSourceResponse<Common.Models.Database.Subdomain> pagedSubdomains)
    {
        if (pagedSubdomains.Results is null)
        {
            // A response with no results gives the grid null data.
            return null;
        }

        var owners =  pagedSubdomains.Results.Select(x => x.Owner).Where(x => x is not null);
        var redirects = pagedSubdomains.Results.Select(x => x.RedirectAddress).Where(x => x is not null);
        // Nulls are filtered out and Union removes duplicates, so an address that is both an owner
        // and a redirect is looked up only once.
        var addresses = owners.Union(redirects).Cast<string>().ToList();

        var ensResult = await _apiClient.GetAddressEnsOrPrettyNames(addresses: addresses);

        if (ensResult.Success)
        {
            // "NAN" stands in for a missing address so GetValueOrDefault never gets a null key,
            // and such a row gets no name; for example, a subdomain without a redirect has no
            // redirect name.
            return pagedSubdomains.Results.ConvertAll(x => new SubdomainExt(x, ensResult.Result.GetValueOrDefault(x.Owner ?? "NAN"), ensResult.Result.GetValueOrDefault(x.RedirectAddress ?? "NAN")));
        }
        else
        {
            // If the name lookup fails, the rows are still shown, without any names.
            return pagedSubdomains.Results.ConvertAll(x => new SubdomainExt(x));
        }
    }

    private void RefreshGrid() 
    {
        // Rebind makes the grid call GetSubdomains again with its current state.
        GridRef.Rebind();
    }

    private async Task ResetState() 
    {
        // Passing null resets the grid's state, such as paging, sorting and filters, to its
        // defaults.
        await GridRef.SetStateAsync(null);
    }

    #endregion
}
