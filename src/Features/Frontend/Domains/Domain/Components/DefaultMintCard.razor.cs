/*
 * Renders a subdomain-minting card for one token by building its render tree by hand. When the
 * token's price is zero and the selected wallet account is not the owner, it shows a placeholder
 * skeleton; otherwise it shows a form with a data-annotation-validated prefix field and a register
 * button wrapped in an access gate. A valid submit opens the always-rendered MintSubdomainWindow
 * with the typed prefix. When that window reports success, the model and edit context are rebuilt
 * so the form starts empty again.
 */
using System;
using System.Linq.Expressions;
using ZenmeLin.BlazorWasm.Features.Components;
using ZenmeLin.BlazorWasm.Features.Frontend.Domains.Domain.Models;
using ZenmeLin.BlazorWasm.Features.Frontend.Models;
using ZenmeLin.BlazorWasm.Features.Stores;
using ZenmeLin.Common.Enums;
using Fluxor;
using Fluxor.Blazor.Web.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Telerik.Blazor;
using Telerik.Blazor.Components;

namespace ZenmeLin.BlazorWasm.Features.Frontend.Domains.Domain.Components;

public class DefaultMintCard : FluxorComponent
{
    [Inject]
    private IState<WalletState> _walletState { get; set; }

    [Parameter, EditorRequired]
    public TokenInfoExt TokenInfo { get; set; }

    /// <summary>
    /// Always wraps the current RegisterSubdomainModel; both are replaced together so validation
    /// never runs against a stale model.
    /// </summary>
    private EditContext EditContext { get; set; }
    private RegisterSubdomainModel RegisterSubdomainModel { get; set; }

    /// <summary>
    /// Filled by the component reference capture during rendering, so it is only usable after the
    /// first render has completed.
    /// </summary>
    private MintSubdomainWindow _mintSubdomainWindowRef { get; set; }
    private MintSubdomainWindow MintSubdomainWindowRef => _mintSubdomainWindowRef;

    protected override void OnInitialized()
    {
        base.OnInitialized();
        // The model is created first because the EditContext constructor takes it as the object to
        // validate.
        RegisterSubdomainModel = new RegisterSubdomainModel();
        EditContext = new(RegisterSubdomainModel);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Owner comparison ignores case, so account "0xAB" matches owner "0xab" and the form is
        // shown even at price 0. Any nonzero price always shows the form.
        if (TokenInfo.Price == 0 && !String.Equals(_walletState.Value.SelectedAccount, TokenInfo.Owner, StringComparison.OrdinalIgnoreCase))
        {
            builder.OpenComponent<ContentSkeleton>(0);
            builder.AddAttribute(1, "Key", "DomainViewNotForSale");
            builder.AddAttribute(2, "Class", "mx-auto");
            builder.AddAttribute(3, "Width", "66%");
            builder.CloseComponent();
        }
        else
        {
            builder.OpenComponent<TelerikForm>(4);
            builder.AddAttribute(5, "EditContext", EditContext);
            // Only fires after the DataAnnotationsValidator below reports no errors for the model.
            builder.AddAttribute(6, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, RegisterSubdomain));
            builder.AddAttribute(7, "FormValidation", (RenderFragment)(validation =>
            {
                validation.OpenComponent<DataAnnotationsValidator>(8);
                validation.CloseComponent();
            }));
            builder.AddAttribute(9, "FormItems", (RenderFragment)BuildFormItems);
            // Sequence numbers jump from 9 to 33 because 10 to 32 are used inside BuildFormItems
            // and BuildPrefixInput, which keeps every frame position in this component distinct.
            builder.AddAttribute(33, "FormButtons", (RenderFragment)BuildFormButtons);
            builder.CloseComponent();
        }

        // Rendered outside the if/else so the window and its captured reference exist whichever
        // branch was taken.
        builder.OpenComponent<MintSubdomainWindow>(59);
        builder.AddAttribute(60, "TokenInfo", TokenInfo);
        builder.AddAttribute(61, "RegistrationSuccess", EventCallback.Factory.Create(this, OnRegistrationSuccess));
        builder.AddComponentReferenceCapture(62, reference => _mintSubdomainWindowRef = (MintSubdomainWindow)reference);
        builder.CloseComponent();
    }

    private void BuildFormItems(RenderTreeBuilder builder)
    {
        builder.OpenComponent<FormItem>(10);
        builder.AddAttribute(11, "Class", "register-subdomain-field mx-auto");
        builder.AddAttribute(12, "Template", (RenderFragment)(template =>
        {
            template.OpenComponent<TelerikFloatingLabel>(13);
            template.AddAttribute(14, "Text", "Prefix:");
            template.AddAttribute(15, "ChildContent", (RenderFragment)BuildPrefixInput);
            template.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void BuildPrefixInput(RenderTreeBuilder builder)
    {
        builder.OpenElement(16, "div");
        builder.AddAttribute(17, "class", "input-group");

        builder.OpenComponent<TelerikTextBox>(18);
        builder.AddAttribute(19, "Size", "lg");
        builder.AddAttribute(20, "Class", "form-control border-end-0");
        builder.AddAttribute(21, "DebounceDelay", 50);
        builder.AddAttribute(22, "Value", RegisterSubdomainModel.Prefix);
        // ValueChanged writes the typed text into the model, while ValueExpression tells the form
        // which model field this input belongs to for validation.
        builder.AddAttribute(23, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { RegisterSubdomainModel.Prefix = value; }));
        builder.AddAttribute(24, "ValueExpression", (Expression<Func<string>>)(() => RegisterSubdomainModel.Prefix));
        builder.CloseComponent();

        builder.AddMarkupContent(25, "\n");
        builder.OpenElement(26, "span");
        builder.AddAttribute(27, "class", "input-group-text");
        // Shows the fixed suffix after the input, e.g. Domain "foo" gives ".foo.eth".
        builder.AddContent(28, "." + TokenInfo.Domain + ".eth");
        builder.CloseElement();

        builder.CloseElement();

        builder.AddMarkupContent(29, "\n");
        builder.OpenComponent<TelerikValidationMessage<string>>(30);
        // Points at the same Prefix field as the text box so only errors for that field appear
        // here.
        builder.AddAttribute(31, "For", (Expression<Func<string>>)(() => RegisterSubdomainModel.Prefix));
        builder.AddAttribute(32, "class", "m-auto");
        builder.CloseComponent();
    }

    private void BuildFormButtons(RenderTreeBuilder builder)
    {
        builder.OpenElement(34, "div");
        builder.AddAttribute(35, "class", "row mx-auto");

        builder.OpenComponent<AccessLevelGate>(36);
        builder.AddAttribute(37, "RequiredFlags", AccessLevel.WalletConnected);
        builder.AddAttribute(38, "RequiresCorrectChain", true);
        builder.AddAttribute(39, "Content", (RenderFragment)(content =>
        {
            content.OpenComponent<TelerikButton>(40);
            content.AddAttribute(41, "ThemeColor", "success");
            content.AddAttribute(42, "Icon", "fa-duotone fa-cart-shopping");
            content.AddAttribute(43, "Size", "lg");
            content.AddAttribute(44, "ButtonType", ButtonType.Submit);
            // Evaluated on every render: Validate runs all validators and refreshes messages, and
            // the length check keeps the button disabled for an empty prefix even if validation
            // passes.
            content.AddAttribute(45, "Enabled", EditContext.Validate() && RegisterSubdomainModel.Prefix.Length > 0);
            content.AddAttribute(46, "ChildContent", (RenderFragment)(label =>
            {
                label.AddMarkupContent(47, "\n    Register ");
                // Previews the full name, e.g. prefix "abc" with Domain "foo" reads "abc.foo.eth".
                label.AddContent(48, RegisterSubdomainModel.Prefix + "." + TokenInfo.Domain + ".eth");
            }));
            content.CloseComponent();
        }));
        builder.AddAttribute(49, "UnsignedContent", (RenderFragment)(content =>
            content.AddMarkupContent(50, "<p>Sign the message in your wallet to complete wallet connection.</p>")));
        builder.AddAttribute(51, "AwaitingAuthenticationContent", (RenderFragment)(content =>
            content.AddMarkupContent(52, "<p>We are just authenticating you, it should only take a moment...</p>")));
        builder.AddAttribute(53, "NotConnectedContent", (RenderFragment)(content =>
        {
            content.OpenComponent<ConnectButton>(54);
            content.AddAttribute(55, "ButtonClass", "mx-auto");
            content.CloseComponent();
        }));
        // A wrong chain shows the same connect button as having no wallet connected.
        builder.AddAttribute(56, "WrongChainContent", (RenderFragment)(content =>
        {
            content.OpenComponent<ConnectButton>(57);
            content.AddAttribute(58, "ButtonClass", "mx-auto");
            content.CloseComponent();
        }));
        builder.CloseComponent();

        builder.CloseElement();
    }

    private void RegisterSubdomain()
    {
        // Rechecks the access level at submit time, so the window opens only when the
        // wallet-connected flag is set.
        if (_walletState.Value.AccessLevel.HasFlag(AccessLevel.WalletConnected))
        {
            this.MintSubdomainWindowRef.Show(RegisterSubdomainModel.Prefix);
        }
    }

    private void OnRegistrationSuccess()
    {
        // A fresh model and EditContext clear the prefix and any earlier validation messages, and
        // StateHasChanged redraws the form empty.
        RegisterSubdomainModel = new RegisterSubdomainModel();
        EditContext = new(RegisterSubdomainModel);
        StateHasChanged();
    }
}
