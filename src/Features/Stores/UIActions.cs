using System.Collections.Generic;
using ZenmeLin.Common.Models.Database;
using Telerik.Blazor.Components;

namespace ZenmeLin.BlazorWasm.Features.Stores.UIActions;

    /// <param name="ThemeColor">Values : primary, secondary, dark, inverted, tertiary, success, warning, error, info or radial-gradient value </param>
    /// <param name="Text">The text message to display in the notification window.</param>
    /// <param name="Icon">The icon displayed in the notification window. The value must be a valid TelerikFontIcon or a SvgIcon instance.</param>
    /// <param name="ShowIcon">Determines whether to display an icon in the notification window.</param>
    /// <param name="Closable">Determines whether a close button in the notification window is displayed.</param>
    /// <param name="CloseAfter">Specifies the number of milliseconds after the notification will be closed. To disable the auto-close, set CloseAfter to 0.</param>
    public record Notify(string ThemeColor, string Text, string? Icon = null, bool ShowIcon = true, bool Closable = true, int CloseAfter = 15000)
    {
        /// <summary>
        /// Lets a Notify action be handed straight to Telerik as a NotificationModel, copying every
        /// field one to one.
        /// </summary>
        public static implicit operator NotificationModel(Notify action)
        {
            return new NotificationModel()
            {
                ThemeColor = action.ThemeColor,
                Text       = action.Text,
                Icon       = action.Icon,
                ShowIcon   = action.ShowIcon,
                Closable   = action.Closable,
                CloseAfter = action.CloseAfter
            };
        }
    }

    /// <summary>
    /// Stores a single Content under an explicit key, which may differ from the content's own Key.
    /// </summary>
    public record AddContent(string Key, Content Content);
    /// <summary>
    /// Each item is cached under its own Key; a later duplicate in the list overwrites an earlier
    /// one.
    /// </summary>
    public record AddContents(List<Content> Contents);
    public record Confetti();
