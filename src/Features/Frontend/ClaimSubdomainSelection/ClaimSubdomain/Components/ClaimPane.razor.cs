/*
 * Renders the claim step for one selected NFT under a linked domain: a back button, the NFT card,
 * a status area and a hidden ClaimWindow that does the claim. OnParametersSet builds the form
 * model and EditContext once per mount, and numeric-only domains get their prefix filled from the
 * token id. The status area shows one of three panels, chosen from the state fields on each
 * render. A valid form submit calls Claim, which opens the ClaimWindow with the prefix, and the
 * window's ClaimSuccess string is forwarded to the parent through Complete.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;
using Nethereum.Hex.HexTypes;
using Nethereum.Web3;
using Nethereum.Web3.Accounts;
using Nethereum.Contracts.QueryHandlers.MultiCall;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Forms;
using Telerik.Blazor;
using Telerik.Blazor.Components;
using ZenmeLin.Common.Models.NftApi;
using ZenmeLin.Common.Models.Database;
using ZenmeLin.Web3Lib;
using ZenmeLin.BlazorWasm.Features.Components;
using ZenmeLin.BlazorWasm.Features.Frontend.Models;

namespace ZenmeLin.BlazorWasm.Features.Frontend.ClaimSubdomainSelection.ClaimSubdomain.Components;

public class ClaimPane : ComponentBase {
    /// <summary>
    /// Its Id.TokenId is parsed as hex to give the fixed prefix when the linked domain is
    /// numeric-only.
    /// </summary>
    [Parameter, EditorRequired]
    public NftInfo SelectedNft { get; set; }
        [Parameter, EditorRequired]
    public LinkedDomain LinkedDomain { get; set; }
    [Parameter]
    public EventCallback Back { get; set; }
    [Parameter]
    public EventCallback<string> Complete { get; set; }
    
    [Inject]
    private IEthChainConfig _ethChainConfig { get; set; }
    
    /* Subcomponents */
    private ClaimWindow _claimWindowRef { get; set; }
    /// <summary>
    /// Set by the reference capture in BuildRenderTree, so it is null until the first render has
    /// finished.
    /// </summary>
    private ClaimWindow ClaimWindowRef => _claimWindowRef;
    
    /* State */
    private bool TransactionPending { get; set; } = false;
    private bool MaxChecksExhausted { get; set; } = false;
    private string TransactionHash { get; set; }


    #region Form Variables
    private EditContext EditContext { get; set; }
    private RegisterSubdomainModel RegisterSubdomainModel { get; set; }
    #endregion


    /* Init */
    protected override void OnParametersSet()
    {
        base.OnParametersSet();
        if (RegisterSubdomainModel is not null) return;
        // Built once per mount, so a parent re-render keeps the typed prefix; going back to the NFT
        // step unmounts this pane, so the next NFT gets a fresh model.
        RegisterSubdomainModel = new RegisterSubdomainModel();
        // The EditContext wraps this same model instance, so values written by the text box's
        // ValueChanged are what validation and OnValidSubmit see.
        EditContext = new EditContext(RegisterSubdomainModel);

        // HexBigInteger reads the token id as a hex string and Value gives its decimal form. For
        // example, "0x1a" gives 26, so the prefix becomes "26". BuildFormItems then shows no
        // input, so the user cannot change this prefix.
        if (LinkedDomain.NumericOnly)
            RegisterSubdomainModel.Prefix = new HexBigInteger(SelectedNft.Id.TokenId).Value.ToString();
    }
    
    /* Claim Process */

    private void Claim()
    {
        // Reached only through OnValidSubmit. By then the pane has rendered, so the captured
        // ClaimWindow reference is set.
        ClaimWindowRef.Show(RegisterSubdomainModel.Prefix);
    }

    /* Layout */
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed literals so Blazor's diff can match frames across renders.
        // They only need to increase within each builder, and nested fragments use their own
        // builders.
        builder.OpenComponent<TelerikButton>(0);
        builder.AddAttribute(1, "ThemeColor", "info");
        builder.AddAttribute(2, "Icon", "fa-duotone fa-arrow-right-arrow-left");
        builder.AddAttribute(3, "Class", "m-1");
        // The back button is disabled while TransactionPending is true.
        builder.AddAttribute(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Back));
        builder.AddAttribute(5, "Enabled", !TransactionPending);
        builder.AddAttribute(6, "ChildContent", new RenderFragment(content =>
            content.AddMarkupContent(7, "\n\n    Switch selected NFT\n")));
        builder.CloseComponent();
        builder.AddMarkupContent(8, "\n\n");

        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "mb-2");

        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "row mx-0");
        builder.OpenElement(13, "h3");
        builder.AddMarkupContent(14, "\n            Claiming ");
        builder.AddContent(15, LinkedDomain.DomainName);
        builder.AddMarkupContent(16, " subdomain\n        ");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(17, "\n    ");

        builder.OpenElement(18, "div");
        builder.AddAttribute(19, "class", "row mx-auto");

        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "col-12 col-xxl-3 col-lg-3 col-md-4 mb-3 mx-auto");
        builder.OpenComponent<NftCard>(22);
        builder.AddAttribute(23, "Nft", SelectedNft);
        builder.AddAttribute(24, "Contracts", LinkedDomain.Contracts);
        builder.AddAttribute(25, "Class", "claim-subdomain-claim-selected-nft mx-auto");
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(26, "\n        ");

        builder.OpenElement(27, "div");
        builder.AddAttribute(28, "class", "col-12 col-xxl-9 col-lg-9 col-md-8 mb-3 mx-auto d-flex");
        builder.OpenElement(29, "div");
        builder.AddAttribute(30, "class", "mx-auto");

        // The three branches exclude each other and are checked in order. Exhausted checks win
        // even when a transaction hash is set, a hash shows progress, and otherwise the prefix
        // form is shown.
        if (MaxChecksExhausted)
        {
            builder.OpenComponent<ContentSkeleton>(31);
            builder.AddAttribute(32, "Key", "ClaimSubdomainClaimMaxChecksExhausted");
            builder.AddAttribute(33, "Class", "mx-auto");
            builder.CloseComponent();
        }
        else if (TransactionHash != null)
        {
            builder.OpenComponent<TelerikLoader>(34);
            builder.AddAttribute(35, "Size", "lg");
            builder.AddAttribute(36, "ThemeColor", "primary");
            builder.AddAttribute(37, "Type", LoaderType.ConvergingSpinner);
            builder.CloseComponent();

            builder.OpenComponent<ContentSkeleton>(38);
            builder.AddAttribute(39, "Key", "ClaimSubdomainClaimTransactionPending");
            builder.AddAttribute(40, "Width", "50%");
            builder.AddAttribute(41, "Class", "mx-auto");
            builder.CloseComponent();

            builder.OpenElement(42, "a");
            builder.AddAttribute(43, "class", "btn btn-primary");
            builder.AddAttribute(44, "role", "button");
            builder.AddAttribute(45, "target", "_blank");
            // The link is plain concatenation with no separator. A base URL such as ".../"
            // followed by "tx/" and the hash gives ".../tx/<hash>", so the base must end with a
            // slash.
            builder.AddAttribute(46, "href", _ethChainConfig.EtherscanBaseUrl + "tx/" + TransactionHash);
            builder.AddMarkupContent(47, "<i class=\"fa-duotone fa-arrow-up-right-from-square me-2\"></i>\n                        View Transaction\n                    ");
            builder.CloseElement();
        }
        else
        {
            builder.OpenComponent<TelerikForm>(48);
            builder.AddAttribute(49, "EditContext", EditContext);
            // OnValidSubmit fires only when the DataAnnotationsValidator below finds no errors on
            // RegisterSubdomainModel.
            builder.AddAttribute(50, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, Claim));
            builder.AddAttribute(51, "FormValidation", new RenderFragment(validation =>
            {
                validation.OpenComponent<DataAnnotationsValidator>(52);
                validation.CloseComponent();
            }));
            builder.AddAttribute(53, "FormItems", new RenderFragment(BuildFormItems));
            // Sequence 85 follows 53 because 54 to 84 are used inside the form-item fragments.
            builder.AddAttribute(85, "FormButtons", new RenderFragment(BuildFormButtons));
            builder.CloseComponent();
        }

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(97, "\n\n");

        // Rendered outside the state branches, so the ClaimWindow and its captured reference exist
        // whichever panel is showing.
        builder.OpenComponent<ClaimWindow>(98);
        builder.AddAttribute(99, "Nft", SelectedNft);
        builder.AddAttribute(100, "LinkedDomain", LinkedDomain);
        builder.AddAttribute(101, "ClaimSuccess", EventCallback.Factory.Create<string>(this, Complete));
        // Runs on every render and reassigns the field to the current ClaimWindow instance.
        builder.AddComponentReferenceCapture(102, reference => _claimWindowRef = (ClaimWindow)reference);
        builder.CloseComponent();
    }

    private void BuildFormItems(RenderTreeBuilder items)
    {
        // Numeric-only domains get an info text and no input, because OnParametersSet already
        // fixed the prefix. The early return also keeps the sequence numbers of the prefix field
        // out of this branch.
        if (LinkedDomain.NumericOnly)
        {
            items.OpenComponent<ContentSkeleton>(54);
            items.AddAttribute(55, "Key", "ClaimSubdomainClaimNumericOnlyInfo");
            items.AddAttribute(56, "Quantity", 2);
            items.AddAttribute(57, "Class", "mb-2");
            items.CloseComponent();
            return;
        }

        items.OpenComponent<ContentSkeleton>(58);
        items.AddAttribute(59, "Key", "ClaimSubdomainClaimNotNumericOnlyInfo");
        items.AddAttribute(60, "Quantity", 2);
        items.AddAttribute(61, "Class", "mb-2");
        items.CloseComponent();

        items.OpenComponent<FormItem>(62);
        items.AddAttribute(63, "Class", "register-subdomain-field mx-auto");
        items.AddAttribute(64, "Template", new RenderFragment(template =>
        {
            template.OpenComponent<TelerikFloatingLabel>(65);
            template.AddAttribute(66, "Text", "Prefix:");
            template.AddAttribute(67, "ChildContent", new RenderFragment(BuildPrefixInput));
            template.CloseComponent();
        }));
        items.CloseComponent();
    }

    private void BuildPrefixInput(RenderTreeBuilder input)
    {
        // The same expression is given as the text box's ValueExpression and as the validation
        // message's For. Both therefore point at one field identifier, so messages for Prefix show
        // under this input.
        Expression<Func<string>> prefixExpression = () => RegisterSubdomainModel.Prefix;

        input.OpenElement(68, "div");
        input.AddAttribute(69, "class", "input-group");

        input.OpenComponent<TelerikTextBox>(70);
        input.AddAttribute(71, "Size", "lg");
        input.AddAttribute(72, "Class", "form-control border-end-0");
        // With a 50 ms debounce, ValueChanged fires shortly after typing pauses rather than on
        // every keystroke.
        input.AddAttribute(73, "DebounceDelay", 50);
        input.AddAttribute(74, "Value", RegisterSubdomainModel.Prefix);
        // Writes straight into the model. The re-render that follows the callback rebuilds the
        // submit button and checks its Enabled state again.
        input.AddAttribute(75, "ValueChanged", EventCallback.Factory.Create<string>(this, value => RegisterSubdomainModel.Prefix = value));
        input.AddAttribute(76, "ValueExpression", prefixExpression);
        input.CloseComponent();
        input.AddMarkupContent(77, "\n                                                ");

        input.OpenElement(78, "span");
        input.AddAttribute(79, "class", "input-group-text");
        // Shows the fixed suffix after the input. For example, domain "example.eth" displays
        // ".example.eth" next to the typed prefix.
        input.AddContent(80, "." + LinkedDomain.DomainName);
        input.CloseElement();

        input.CloseElement();
        input.AddMarkupContent(81, "\n                                            ");

        input.OpenComponent<TelerikValidationMessage<string>>(82);
        input.AddAttribute(83, "For", prefixExpression);
        input.AddAttribute(84, "Class", "m-auto");
        input.CloseComponent();
    }

    private void BuildFormButtons(RenderTreeBuilder buttons)
    {
        buttons.OpenElement(86, "div");
        buttons.AddAttribute(87, "class", "row mx-auto");

        buttons.OpenComponent<TelerikButton>(88);
        buttons.AddAttribute(89, "ThemeColor", "success");
        buttons.AddAttribute(90, "Icon", "fa-duotone fa-cart-shopping");
        buttons.AddAttribute(91, "Size", "lg");
        buttons.AddAttribute(92, "ButtonType", ButtonType.Submit);
        // Validate() runs on every render of the buttons and raises validation on the EditContext,
        // so error messages can appear before the first submit. An empty prefix ("") leaves the
        // button disabled even when validation passes.
        buttons.AddAttribute(93, "Enabled", EditContext.Validate() && RegisterSubdomainModel.Prefix.Length > 0);
        buttons.AddAttribute(94, "ChildContent", new RenderFragment(content =>
        {
            content.AddMarkupContent(95, "\n                                    Claim ");
            // For example, prefix "abc" on domain "example.eth" gives the caption "Claim
            // abc.example.eth".
            content.AddContent(96, RegisterSubdomainModel.Prefix + "." + LinkedDomain.DomainName);
        }));
        buttons.CloseComponent();

        buttons.CloseElement();
    }
}
