/*
 * A modal Blazor window takes a max quantity and a mint price, asks the API for the Merkle root of
 * the domain's max-quantity whitelist entries, and submits a transaction that sets mint price, max
 * mint and that root together. Its content shows one of four states, checked in this order:
 * transaction pending, awaiting the user, loading, or the input form. Once a transaction hash
 * exists, a timer is set to call Check every 10 seconds. Each call compares the server's Merkle
 * root for the token with the submitted one, and a match finalises the domain and closes the
 * window. ShowWindow resets all state and must run before each use, since it creates the model and
 * EditContext that the form binds to.
 */
#nullable disable
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;
using System.Net.Http.Json;
using System.Numerics;
using System.Text.Json;
using Blazor.Analytics;
using ZenmeLin.ApiClient;
using ZenmeLin.BlazorWasm.Features.Components;
using ZenmeLin.BlazorWasm.Features.Frontend.Manage.Wrapped.Whitelist.Models;
using ZenmeLin.BlazorWasm.Features.Stores.UIActions;
using ZenmeLin.BlazorWasm.Handlers;
using ZenmeLin.Common.Models.Api;
using ZenmeLin.Common.Models.Database;
using ZenmeLin.Common.Models.Parse;
using ZenmeLin.Web3Lib;
using Fluxor;
using Majorsoft.Blazor.Components.Timer;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Nethereum.Hex.HexConvertors.Extensions;
using Nethereum.Hex.HexTypes;
using Telerik.Blazor;
using Telerik.Blazor.Components;
using static Majorsoft.Blazor.Components.Timer.Times;

namespace ZenmeLin.BlazorWasm.Features.Frontend.Manage.Wrapped.Whitelist.Components;

/// <summary>
/// A hand-built render tree drives the window, and its state is held only in the private properties
/// below, which Save, Check and ShowWindow change.
/// </summary>
public class UploadMaxQuantityWhitelistWindow : ComponentBase
{
    /// <summary>
    /// Supplies Id for the Merkle root request, TokenId for the transaction and for polling, and
    /// Label for analytics; Check writes FinalisedWhitelistType on this same instance after a
    /// confirmed upload.
    /// </summary>
    [Parameter]
    [EditorRequired]
    public TopLevelDomain Domain { get; set; }
        
    /// <summary>
    /// Awaited by Check after the on-chain root matches, before the window hides itself.
    /// </summary>
    [Parameter]
    public EventCallback Uploaded { get; set; }

    /// <summary>
    /// Two-way bound to the TelerikWindow, so closing via its own Close action also updates this.
    /// </summary>
    private bool Visible { get; set; }
    /// <summary>
    /// True while Save is waiting on the Merkle root request; it shows the loading state only when
    /// neither of the two flags below is set.
    /// </summary>
    private bool Loading { get; set; }
    /// <summary>
    /// True while the transaction handler call is in flight; it also hides the Close action so the
    /// window cannot be dismissed mid-prompt.
    /// </summary>
    private bool TransactionWithUser { get; set; } 
    /// <summary>
    /// Non-null means a submitted, unconfirmed transaction; it selects the pending view, builds the
    /// explorer link and enables the polling timer.
    /// </summary>
    private string TransactionHash { get; set; }
        
    [Inject]
    private IAnalytics _analytics { get; set; }
        
    [Inject]
    private IEthChainConfig _ethChainConfig { get; set; }
        
    [Inject]
    private IDispatcher _dispatcher { get; set; }
        
    [Inject]
    private ITransactionHandler _transactionHandler { get; set; }
        
    [Inject]
    private IAuthenticatedApiClient _authenticatedApiClient { get; set; }
        
    /// <summary>
    /// Recreated on every ShowWindow so validation state from a previous opening does not carry
    /// over.
    /// </summary>
    private EditContext EditContext { get; set; }
    private UploadMaxQuantityWhitelistModel UploadMaxQuantityWhitelistModel { get; set; }
    /// <summary>
    /// Bytes of the root sent in the transaction, kept so Check can compare the server's root
    /// against it.
    /// </summary>
    private byte[] MerkleRoot { get; set; }

    /// <summary>
    /// Sequence numbers are fixed literals so Blazor's diffing can match frames between renders;
    /// changing the structure means keeping them unique and stable.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<TelerikWindow>(0);
        builder.AddAttribute(1, "Width", "450px");
        builder.AddAttribute(2, "Centered", true);
        builder.AddAttribute(3, "Modal", true);
        builder.AddAttribute(4, "Draggable", false);
        builder.AddAttribute(5, "Resizable", false);
        builder.AddAttribute(6, "Visible", Visible);
        builder.AddAttribute(7, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => Visible = value));
        builder.AddAttribute(8, "WindowTitle", (RenderFragment)(titleBuilder =>
        {
            titleBuilder.AddMarkupContent(9, "<h3>Upload Whitelist</h3>");
        }));
        builder.AddAttribute(10, "WindowActions", (RenderFragment)(actionsBuilder =>
        {
            actionsBuilder.OpenComponent<WindowAction>(11);
            actionsBuilder.AddAttribute(12, "Name", "Close");
            // Bound to TransactionWithUser, so the title-bar Close disappears only while the user
            // is being asked to sign.
            actionsBuilder.AddAttribute(13, "Hidden", TransactionWithUser);
            actionsBuilder.CloseComponent();
        }));
        builder.AddAttribute(14, "WindowContent", (RenderFragment)(contentBuilder =>
        {
            contentBuilder.OpenElement(15, "div");
            contentBuilder.AddAttribute(16, "class", "d-flex flex-column");

            // The order of these branches sets precedence: a hash shows the pending view even if
            // Loading or TransactionWithUser were also true.
            if (TransactionHash != null)
            {
                contentBuilder.OpenComponent<ContentSkeleton>(17);
                contentBuilder.AddAttribute(18, "Key", "ManageDomainWhitelistUploadTransactionPending");
                contentBuilder.AddAttribute(19, "Class", "mx-auto text-center");
                contentBuilder.CloseComponent();

                contentBuilder.OpenComponent<TelerikLoader>(20);
                contentBuilder.AddAttribute(21, "Size", "lg");
                contentBuilder.AddAttribute(22, "ThemeColor", "primary");
                contentBuilder.AddAttribute(23, "Type", LoaderType.ConvergingSpinner);
                contentBuilder.AddAttribute(24, "Class", "mx-auto mb-3");
                contentBuilder.CloseComponent();

                contentBuilder.OpenElement(25, "div");
                contentBuilder.AddAttribute(26, "class", "mx-auto");
                contentBuilder.OpenElement(27, "a");
                contentBuilder.AddAttribute(28, "class", "btn btn-primary");
                contentBuilder.AddAttribute(29, "role", "button");
                contentBuilder.AddAttribute(30, "target", "_blank");
                contentBuilder.AddAttribute(31, "href", _ethChainConfig.EtherscanBaseUrl + "tx/" + TransactionHash);
                contentBuilder.AddMarkupContent(32, "<i class=\"fa-duotone fa-arrow-up-right-from-square me-2\"></i>\n                        View Transaction\n                    ");
                contentBuilder.CloseElement();
                contentBuilder.CloseElement();
            }
            else if (TransactionWithUser)
            {
                contentBuilder.OpenComponent<ContentSkeleton>(33);
                contentBuilder.AddAttribute(34, "Key", "ManageDomainWhitelistUploadTransactionWithUser");
                contentBuilder.AddAttribute(35, "Class", "mx-auto text-center");
                contentBuilder.CloseComponent();

                contentBuilder.OpenComponent<TelerikLoader>(36);
                contentBuilder.AddAttribute(37, "Size", "lg");
                contentBuilder.AddAttribute(38, "ThemeColor", "primary");
                contentBuilder.AddAttribute(39, "Type", LoaderType.ConvergingSpinner);
                contentBuilder.AddAttribute(40, "Class", "mx-auto mb-3");
                contentBuilder.CloseComponent();
            }
            else if (Loading)
            {
                contentBuilder.OpenComponent<ContentSkeleton>(41);
                contentBuilder.AddAttribute(42, "Key", "ManageDomainWhitelistUploadLoading");
                contentBuilder.AddAttribute(43, "Class", "mx-auto text-center");
                contentBuilder.CloseComponent();

                contentBuilder.OpenComponent<TelerikLoader>(44);
                contentBuilder.AddAttribute(45, "Size", "lg");
                contentBuilder.AddAttribute(46, "ThemeColor", "primary");
                contentBuilder.AddAttribute(47, "Type", LoaderType.ConvergingSpinner);
                contentBuilder.AddAttribute(48, "Class", "mx-auto mb-3");
                contentBuilder.CloseComponent();
            }
            else
            {
                contentBuilder.OpenComponent<ContentSkeleton>(49);
                contentBuilder.AddAttribute(50, "Key", "ManageDomainWhitelistUploadLabelledInstructions");
                contentBuilder.AddAttribute(51, "Quantity", 3);
                contentBuilder.AddAttribute(52, "Class", "mx-auto text-center");
                contentBuilder.CloseComponent();

                contentBuilder.OpenComponent<TelerikForm>(53);
                contentBuilder.AddAttribute(54, "EditContext", EditContext);
                // Save runs only after the DataAnnotationsValidator below passes the model's
                // attributes; invalid input just shows messages.
                contentBuilder.AddAttribute(55, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, Save));
                contentBuilder.AddAttribute(56, "FormValidation", (RenderFragment)(validationBuilder =>
                {
                    validationBuilder.OpenComponent<DataAnnotationsValidator>(57);
                    validationBuilder.CloseComponent();
                }));
                contentBuilder.AddAttribute(58, "FormItems", (RenderFragment)(itemsBuilder =>
                {
                    itemsBuilder.OpenComponent<FormItem>(59);
                    itemsBuilder.AddAttribute(60, "Template", (RenderFragment)(templateBuilder =>
                    {
                        templateBuilder.OpenComponent<TelerikFloatingLabel>(61);
                        templateBuilder.AddAttribute(62, "Text", "Max Quantity");
                        templateBuilder.AddAttribute(63, "ChildContent", (RenderFragment)(labelBuilder =>
                        {
                            labelBuilder.OpenComponent<TelerikNumericTextBox<int>>(64);
                            labelBuilder.AddAttribute(65, "Format", "N0");
                            // Whole numbers of at least 1, matching the int MaxQuantity; Decimals
                            // 0 keeps fractional typing out.
                            labelBuilder.AddAttribute(66, "Min", 1);
                            labelBuilder.AddAttribute(67, "Step", 1);
                            labelBuilder.AddAttribute(68, "Decimals", 0);
                            labelBuilder.AddAttribute(69, "Value", UploadMaxQuantityWhitelistModel.MaxQuantity);
                            labelBuilder.AddAttribute(70, "ValueChanged", EventCallback.Factory.Create<int>(this, value => UploadMaxQuantityWhitelistModel.MaxQuantity = value));
                            // ValueExpression lets the EditContext identify this field, which the
                            // validation message below needs.
                            labelBuilder.AddAttribute(71, "ValueExpression", (Expression<Func<int>>)(() => UploadMaxQuantityWhitelistModel.MaxQuantity));
                            labelBuilder.CloseComponent();
                        }));
                        templateBuilder.CloseComponent();

                        templateBuilder.OpenComponent<TelerikValidationMessage<int>>(73);
                        templateBuilder.AddAttribute(74, "For", (Expression<Func<int>>)(() => UploadMaxQuantityWhitelistModel.MaxQuantity));
                        templateBuilder.CloseComponent();
                    }));
                    itemsBuilder.CloseComponent();

                    itemsBuilder.OpenComponent<FormItem>(76);
                    itemsBuilder.AddAttribute(77, "Template", (RenderFragment)(templateBuilder =>
                    {
                        templateBuilder.OpenComponent<TelerikFloatingLabel>(78);
                        templateBuilder.AddAttribute(79, "Text", "Mint Price");
                        templateBuilder.AddAttribute(80, "ChildContent", (RenderFragment)(labelBuilder =>
                        {
                            labelBuilder.OpenComponent<TelerikNumericTextBox<decimal>>(81);
                            labelBuilder.AddAttribute(82, "Placeholder", "Ξ 0.01");
                            labelBuilder.AddAttribute(83, "Format", "Ξ 0.00##");
                            // Price is limited to 0–100 in the box with up to 4 decimal places, so
                            // 0.00005 cannot be entered; the "Ξ" prefix is display formatting
                            // only.
                            labelBuilder.AddAttribute(84, "Min", 0m);
                            labelBuilder.AddAttribute(85, "Max", 100m);
                            labelBuilder.AddAttribute(86, "Step", 0.01m);
                            labelBuilder.AddAttribute(87, "Decimals", 4);
                            labelBuilder.AddAttribute(88, "Value", UploadMaxQuantityWhitelistModel.Price);
                            labelBuilder.AddAttribute(89, "ValueChanged", EventCallback.Factory.Create<decimal>(this, value => UploadMaxQuantityWhitelistModel.Price = value));
                            labelBuilder.AddAttribute(90, "ValueExpression", (Expression<Func<decimal>>)(() => UploadMaxQuantityWhitelistModel.Price));
                            labelBuilder.CloseComponent();
                        }));
                        templateBuilder.CloseComponent();

                        templateBuilder.OpenComponent<TelerikValidationMessage<decimal>>(92);
                        templateBuilder.AddAttribute(93, "For", (Expression<Func<decimal>>)(() => UploadMaxQuantityWhitelistModel.Price));
                        templateBuilder.CloseComponent();
                    }));
                    itemsBuilder.CloseComponent();
                }));
                contentBuilder.AddAttribute(94, "FormButtons", (RenderFragment)(buttonsBuilder =>
                {
                    buttonsBuilder.OpenElement(95, "div");
                    buttonsBuilder.AddAttribute(96, "class", "ms-auto");

                    buttonsBuilder.OpenComponent<TelerikButton>(97);
                    buttonsBuilder.AddAttribute(98, "Icon", "fa-duotone fa-floppy-disk fa-swap-opacity");
                    // A Submit button makes the form validate first and then raise OnValidSubmit,
                    // rather than calling Save directly.
                    buttonsBuilder.AddAttribute(99, "ButtonType", ButtonType.Submit);
                    buttonsBuilder.AddAttribute(100, "ThemeColor", "success");
                    buttonsBuilder.AddAttribute(101, "ChildContent", (RenderFragment)(textBuilder =>
                    {
                        textBuilder.AddContent(102, "Submit");
                    }));
                    buttonsBuilder.CloseComponent();

                    buttonsBuilder.OpenComponent<TelerikButton>(104);
                    // Cancel only hides the window; it does not stop a Save already running.
                    buttonsBuilder.AddAttribute(105, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
                    buttonsBuilder.AddAttribute(106, "ButtonType", ButtonType.Button);
                    buttonsBuilder.AddAttribute(107, "Icon", "fa-solid fa-square-xmark");
                    buttonsBuilder.AddAttribute(108, "ThemeColor", "error");
                    buttonsBuilder.AddAttribute(109, "ChildContent", (RenderFragment)(textBuilder =>
                    {
                        textBuilder.AddContent(110, "Cancel");
                    }));
                    buttonsBuilder.CloseComponent();

                    buttonsBuilder.CloseElement();
                }));
                contentBuilder.CloseComponent();
            }

            contentBuilder.CloseElement();
        }));
        builder.CloseComponent();

        // Rendered outside the window, so polling continues even if the window is hidden.
        builder.OpenComponent<AdvancedTimer>(112);
        builder.AddAttribute(113, "OnIntervalElapsed", EventCallback.Factory.Create<ulong>(this, Check));
        builder.AddAttribute(114, "IntervalInMilisec", 10000d);
        builder.AddAttribute(115, "AutoStart", false);
        // Enabled only while a hash exists; Check clears the hash on success, which disables the
        // timer at the next render.
        builder.AddAttribute(116, "IsEnabled", TransactionHash != null);
        // 100 occurrences at 10,000 ms each cap polling at about 1,000 seconds, roughly 16.7
        // minutes; after that no further check runs.
        builder.AddAttribute(117, "Occurring", Times.Exactly(100ul));
        builder.CloseComponent();
    }

    /// <summary>
    /// Called by the parent; StateHasChanged is needed because this runs outside the component's
    /// own event handlers, so no render would follow automatically.
    /// </summary>
    public void ShowWindow()
    {
        // A fresh model clears the quantity and price from any earlier opening.
        UploadMaxQuantityWhitelistModel = new UploadMaxQuantityWhitelistModel();
        EditContext = new EditContext(UploadMaxQuantityWhitelistModel);
        TransactionHash = null;
        Loading = false;
        TransactionWithUser = false;
        Visible = true;
        StateHasChanged();
    }

    /// <summary>
    /// Runs two awaited calls in order, the API root lookup and then the wallet transaction, and
    /// shows the matching state before each.
    /// </summary>
    private async Task Save()
    {
        // Render immediately so the form disappears before the API call.
        Loading = true;
        StateHasChanged();

        var merkleRootResult = await _authenticatedApiClient.GetMerkleRootForMaxQuantityWhitelistEntries(Domain.Id);

        if (merkleRootResult.Success)
        {
            // The API returns the root as hex; the byte form goes into the transaction and into
            // MerkleRoot for Check.
            MerkleRoot = merkleRootResult.Result.HexToByteArray();

            // Switches the view to the awaiting-user state, which outranks Loading, while the
            // handler waits on the user.
            TransactionWithUser = true;
            StateHasChanged();
                
            // The arguments are token id, price, root, then max quantity; the handler's result
            // holds the transaction hash on success.
            var whitelistUploadResult = await _transactionHandler.UpdateMintPriceMaxMintAndMerkleRoot(Domain.TokenId, UploadMaxQuantityWhitelistModel.Price, MerkleRoot, UploadMaxQuantityWhitelistModel.MaxQuantity);

            if (whitelistUploadResult.Success)
            {
                // Setting the hash leaves the pending view showing after the flags below reset,
                // and enables the timer.
                TransactionHash = whitelistUploadResult.Result;
            }
            else
            {
                // On failure the model keeps its values, so the form reappears with the user's
                // last entries.
                _dispatcher.Dispatch(new Notify("error", "Error submitting transaction: " + whitelistUploadResult.ErrorMessage));
            }
        }
        else
        {
            _dispatcher.Dispatch(new Notify("error", "Error getting merkle root: " + merkleRootResult.ErrorMessage));
        }

        // Runs on every path, so the view returns to the form after any error or goes to the
        // pending view if a hash was set.
        Loading = false;
        TransactionWithUser = false;
        StateHasChanged();
    }

    private void Cancel()
    {
        Visible = false;
    }

    /// <summary>
    /// Each timer tick lands here; the tick count argument is not read.
    /// </summary>
    private async Task Check(ulong occurence)
    {
        // Uses TokenId, whereas Save looked up the root by Domain.Id.
        var serverMerkleRoot = await _authenticatedApiClient.GetMerkleRootForDomain(Domain.TokenId);

        if (serverMerkleRoot.Success)
        {
            // Compares element by element against the submitted bytes; on a mismatch nothing
            // happens, so the next tick tries again.
            if (serverMerkleRoot.Result.SequenceEqual(MerkleRoot))
            {
                _dispatcher.Dispatch(new Notify("success", "The whitelist has been successfully uploaded!"));
                TransactionWithUser = false;
                // Clearing the hash drops the pending view and turns the timer off on the next
                // render.
                TransactionHash = null;
                // Written on the shared parameter object, so the parent sees the finalised type
                // without a reload.
                Domain.FinalisedWhitelistType = Domain.WhitelistType;
                    
                _analytics.TrackEvent("WhitelistUploaded", new
                {
                    DomainLabel = Domain.Label
                });
                    
                _dispatcher.Dispatch(new Confetti());
                    
                // Awaited so the parent's handler finishes before the window is hidden.
                await Uploaded.InvokeAsync();
                Cancel();
            }
        }
        else
        {
            // Each failed tick dispatches its own error notification, so repeated failures produce
            // repeated messages while polling continues.
            _dispatcher.Dispatch(new Notify("error", "There was an error checking the status of your transaction: " + serverMerkleRoot.ErrorMessage));
        }
    }
}
