/*
 * Lets a manager publish a domain's labelled whitelist on chain and waits until the change is
 * visible. ShowWindow resets the form and opens a modal where the user enters a mint price. On a
 * valid submit, Save fetches the whitelist's Merkle root from the API and sends it with the price
 * through the transaction handler. Once a transaction hash comes back, a timer polls the domain's
 * on-chain root every ten seconds. Check compares that root with the one sent, and on a match it
 * marks the whitelist finalised, raises Uploaded and closes the window.
 */
using System.Linq.Expressions;
using Blazor.Analytics;
using ZenmeLin.ApiClient;
using ZenmeLin.BlazorWasm.Features.Components;
using ZenmeLin.BlazorWasm.Features.Frontend.Manage.Wrapped.Whitelist.Models;
using ZenmeLin.BlazorWasm.Features.Stores.UIActions;
using ZenmeLin.BlazorWasm.Handlers;
using ZenmeLin.Common.Models.Database;
using ZenmeLin.Web3Lib;
using Fluxor;
using Majorsoft.Blazor.Components.Timer;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Nethereum.Hex.HexConvertors.Extensions;
using Telerik.Blazor;
using Telerik.Blazor.Components;

namespace ZenmeLin.BlazorWasm.Features.Frontend.Manage.Wrapped.Whitelist.Components;

/// <summary>
/// Writes the render tree by hand. The window body shows one of four views, chosen by
/// TransactionHash, TransactionWithUser and Loading, checked in that order.
/// </summary>
public class UploadLabelledWhitelistWindow : ComponentBase
{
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
    [Parameter][EditorRequired]
    public TopLevelDomain Domain { get; set; }
    [Parameter]
    public EventCallback Uploaded { get; set; }

    private bool Visible { get; set; } = false;

    private bool Loading { get; set; } = false;

    /// <summary>
    /// True while the user is asked to confirm the transaction in their wallet. It hides the Close
    /// action so the window cannot be dismissed mid-signature.
    /// </summary>
    private bool TransactionWithUser { get; set; } = false;

    /// <summary>
    /// Set only from a successful transaction result and cleared by Check on success or by
    /// ShowWindow. While non-null, the pending view and the polling timer are active.
    /// </summary>
    private string TransactionHash { get; set; }

    private EditContext EditContext { get; set; }
    /// <summary>
    /// Created only in ShowWindow, and the form reads its Price, so ShowWindow must run before the
    /// form is shown.
    /// </summary>
    private UploadLabelledWhitelistModel UploadLabelledWhitelistModel { get; set; }

    /// <summary>
    /// The root sent in the last transaction, kept as bytes so Check can compare it with the
    /// domain's on-chain root.
    /// </summary>
    private byte[] MerkleRoot { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed per source position so the renderer can match frames between
        // renders; new elements need fresh, unique numbers.
        builder.OpenComponent<TelerikWindow>(0);
        builder.AddAttribute(1, "Width", "450px");
        builder.AddAttribute(2, "Centered", true);
        builder.AddAttribute(3, "Modal", true);
        builder.AddAttribute(4, "Draggable", false);
        builder.AddAttribute(5, "Resizable", false);
        builder.AddAttribute(6, "Visible", Visible);
        // Keeps Visible in step when the window closes itself, for example through the Close
        // action, so a later render does not reopen it.
        builder.AddAttribute(7, "VisibleChanged", EventCallback.Factory.Create<bool>(this, visible => Visible = visible));
        builder.AddAttribute(8, "WindowTitle", (RenderFragment)(titleBuilder =>
        {
            titleBuilder.AddMarkupContent(9, "<h3>Upload Whitelist</h3>");
        }));
        builder.AddAttribute(10, "WindowActions", (RenderFragment)(actionsBuilder =>
        {
            actionsBuilder.OpenComponent<WindowAction>(11);
            actionsBuilder.AddAttribute(12, "Name", "Close");
            actionsBuilder.AddAttribute(13, "Hidden", TransactionWithUser);
            actionsBuilder.CloseComponent();
        }));
        builder.AddAttribute(14, "WindowContent", (RenderFragment)(contentBuilder =>
        {
            contentBuilder.OpenElement(15, "div");
            contentBuilder.AddAttribute(16, "class", "d-flex flex-column");
            // Pending view: the transaction was submitted and a link to it on the block explorer
            // is shown while the timer polls. It wins over the other views, because Save clears
            // TransactionWithUser and Loading after setting the hash.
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
                // The explorer path is the configured base URL followed by "tx/" and the hash, so
                // the base URL is expected to end with a separator.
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
                // Save runs only after DataAnnotationsValidator passes on the model.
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
                        templateBuilder.AddAttribute(62, "Text", "Mint Price");
                        templateBuilder.AddAttribute(63, "ChildContent", (RenderFragment)(labelBuilder =>
                        {
                            labelBuilder.OpenComponent<TelerikNumericTextBox<decimal>>(64);
                            labelBuilder.AddAttribute(65, "Placeholder", "Ξ 0.01");
                            // Shows two to four decimals: 0.5 appears as "Ξ 0.50" and 0.0125 as "Ξ
                            // 0.0125".
                            labelBuilder.AddAttribute(66, "Format", "Ξ 0.00##");
                            labelBuilder.AddAttribute(67, "Min", 0m);
                            labelBuilder.AddAttribute(68, "Max", 100m);
                            labelBuilder.AddAttribute(69, "Step", 0.01m);
                            labelBuilder.AddAttribute(70, "Decimals", 4);
                            labelBuilder.AddAttribute(71, "Value", UploadLabelledWhitelistModel.Price);
                            // Writes straight into the model, and ValueExpression below points the
                            // validator and TelerikValidationMessage at the same Price property.
                            labelBuilder.AddAttribute(72, "ValueChanged", EventCallback.Factory.Create<decimal>(this, price => UploadLabelledWhitelistModel.Price = price));
                            labelBuilder.AddAttribute(73, "ValueExpression", (Expression<Func<decimal>>)(() => UploadLabelledWhitelistModel.Price));
                            labelBuilder.CloseComponent();
                        }));
                        templateBuilder.CloseComponent();
                        templateBuilder.AddMarkupContent(74, "\n                                ");
                        templateBuilder.OpenComponent<TelerikValidationMessage<decimal>>(75);
                        templateBuilder.AddAttribute(76, "For", (Expression<Func<decimal>>)(() => UploadLabelledWhitelistModel.Price));
                        templateBuilder.CloseComponent();
                    }));
                    itemsBuilder.CloseComponent();
                }));
                contentBuilder.AddAttribute(77, "FormButtons", (RenderFragment)(buttonsBuilder =>
                {
                    buttonsBuilder.OpenElement(78, "div");
                    buttonsBuilder.AddAttribute(79, "class", "ms-auto");
                    buttonsBuilder.OpenComponent<TelerikButton>(80);
                    buttonsBuilder.AddAttribute(81, "Icon", "fa-duotone fa-floppy-disk fa-swap-opacity");
                    buttonsBuilder.AddAttribute(82, "ButtonType", ButtonType.Submit);
                    buttonsBuilder.AddAttribute(83, "ThemeColor", "success");
                    buttonsBuilder.AddAttribute(84, "ChildContent", (RenderFragment)(submitBuilder =>
                    {
                        submitBuilder.AddContent(85, "Submit");
                    }));
                    buttonsBuilder.CloseComponent();
                    buttonsBuilder.AddMarkupContent(86, "\n                            ");
                    buttonsBuilder.OpenComponent<TelerikButton>(87);
                    buttonsBuilder.AddAttribute(88, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
                    buttonsBuilder.AddAttribute(89, "ButtonType", ButtonType.Button);
                    buttonsBuilder.AddAttribute(90, "Icon", "fa-solid fa-square-xmark");
                    buttonsBuilder.AddAttribute(91, "ThemeColor", "error");
                    buttonsBuilder.AddAttribute(92, "ChildContent", (RenderFragment)(cancelBuilder =>
                    {
                        cancelBuilder.AddContent(93, "Cancel");
                    }));
                    buttonsBuilder.CloseComponent();
                    buttonsBuilder.CloseElement();
                }));
                contentBuilder.CloseComponent();
            }
            contentBuilder.CloseElement();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(94, "\n\n");
        // Polls for confirmation instead of waiting on the transaction itself, and counts success
        // only once the on-chain root matches.
        builder.OpenComponent<AdvancedTimer>(95);
        builder.AddAttribute(96, "OnIntervalElapsed", EventCallback.Factory.Create<ulong>(this, Check));
        builder.AddAttribute(97, "IntervalInMilisec", 10000d);
        builder.AddAttribute(98, "AutoStart", false);
        // Bound to TransactionHash, so polling is on only between a successful submit and a
        // confirmed match. Clearing the hash turns it off on the next render.
        builder.AddAttribute(99, "IsEnabled", TransactionHash != null);
        // Set to 100 occurrences at 10 000 ms each, which is about 16.7 minutes of checks.
        builder.AddAttribute(100, "Occurring", Times.Exactly(100));
        builder.CloseComponent();
    }

    /// <summary>
    /// Public entry point for the parent. It gives each opening a fresh model and EditContext, so
    /// old validation state and price are dropped. It also clears any leftover transaction state so
    /// the form view shows.
    /// </summary>
    public void ShowWindow()
    {
        UploadLabelledWhitelistModel = new UploadLabelledWhitelistModel();
        EditContext = new EditContext(UploadLabelledWhitelistModel);
        TransactionHash = null;
        Loading = false;
        TransactionWithUser = false;
        Visible = true;
        StateHasChanged();
    }

    /// <summary>
    /// Each await is preceded by a StateHasChanged, so the view moves from loading to wallet before
    /// the slow calls finish. Both flags are reset at the end on every path. On failure this brings
    /// back the form with a notification; on success the hash shows the pending view.
    /// </summary>
    private async Task Save()
    {
        Loading = true;
        StateHasChanged();

        // Uses the domain's database Id here, while the transaction and Check use its TokenId.
        var merkleRootResult = await _authenticatedApiClient.GetMerkleRootForLabelledWhitelistEntries(Domain.Id);

        if (merkleRootResult.Success)
        {
            // Kept so Check can compare the on-chain root later. The transaction below decodes the
            // hex again rather than reusing this array.
            MerkleRoot = merkleRootResult.Result.HexToByteArray();
            TransactionWithUser = true;
            StateHasChanged();

            var transactionResult = await _transactionHandler.UpdateMintPriceMaxMintAndMerkleRoot(Domain.TokenId, UploadLabelledWhitelistModel.Price, merkleRootResult.Result.HexToByteArray(), 1);

            if (transactionResult.Success)
            {
                TransactionHash = transactionResult.Result;
            }
            else
            {
                // On failure TransactionHash stays null, so the timer stays off and the form
                // returns, letting the user submit again.
                _dispatcher.Dispatch(new Notify("error", $"Error submitting transaction: {transactionResult.ErrorMessage}"));
            }
        }
        else
        {
            _dispatcher.Dispatch(new Notify("error", $"Error getting merkle root: {merkleRootResult.ErrorMessage}"));
        }

        Loading = false;
        TransactionWithUser = false;
        StateHasChanged();
    }

    /// <summary>
    /// Needs no StateHasChanged, because it runs through EventCallbacks created with this
    /// component. Blazor re-renders the component after such a handler, whether from the Cancel
    /// button or from Check.
    /// </summary>
    private void Cancel()
    {
        Visible = false;
    }

    /// <summary>
    /// Timer callback; the occurrence count is ignored. A root that does not match yet does
    /// nothing, so polling carries on until a match or the timer runs out.
    /// </summary>
    private async Task Check(ulong occurence)
    {
        // Reads the root by TokenId, the same key the transaction was sent with, so a match means
        // the update took effect.
        var merkleRootResult = await _authenticatedApiClient.GetMerkleRootForDomain(Domain.TokenId);

        if (merkleRootResult.Success)
        {
            // Compares byte by byte with the root saved in Save.
            if (merkleRootResult.Result.SequenceEqual(MerkleRoot))
            {
                _dispatcher.Dispatch(new Notify("success", "The whitelist has been successfully uploaded!"));
                TransactionWithUser = false;
                // Clearing the hash disables the timer and drops the pending view before the
                // window closes.
                TransactionHash = null;
                // Mutates the Domain instance passed in as a parameter, so the parent sees the
                // finalised type on the same object without reloading.
                Domain.FinalisedWhitelistType = Domain.WhitelistType;
                _analytics.TrackEvent("WhitelistUploaded", new { Domain.Label });
                _dispatcher.Dispatch(new Confetti());
                // Awaited before closing, so the parent's handler finishes before the window
                // hides.
                await Uploaded.InvokeAsync();
                Cancel();
            }
        }
        else
        {
            // A failed check does not stop the timer, so this notification can repeat on every
            // tick while the API keeps failing.
            _dispatcher.Dispatch(new Notify("error", $"There was an error checking the status of your transaction: {merkleRootResult.ErrorMessage}"));
        }
    }
}
