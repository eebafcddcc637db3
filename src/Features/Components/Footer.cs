using System.Linq;
using ZenmeLin.Web3Lib;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace ZenmeLin.BlazorWasm.Features.Components
{
    public class Footer : ComponentBase
    {
        private const string SocialButtonClass = "btn btn-dark rounded-circle mx-2 d-flex justify-content-center align-items-center social-btn";
        private const string MenuLinkClass = "d-inline-block fw-bold text-white text-decoration-none";

        /// <summary>
        /// Each pair becomes one menu cell, shown in array order.
        /// </summary>
        private static readonly (string Href, string Text)[] MenuLinks =
        {
            ("/domains", "Domains"),
            ("/wrap", "Wrap Domain"),
            ("/linked/link-ens", "Link Ens"),
            ("/linked/claim", "Claim Subdomain"),
            ("/manage/wrapped", "Manage Wrapped Domains"),
            ("/manage/subdomains", "Manage Subdomains"),
            ("/faq", "FAQ"),
            ("/terms", "Terms"),
            ("/privacy", "Privacy")
        };

        private static readonly string LogoMarkup =
            "<a href=\"/\" class=\"d-inline-block\" id=\"logo-link\"><img src=\"/img/logo-transparent.png\" class=\"img-fluid\" width=\"150\"></a>\n";

        /// <summary>
        /// Built once when the type initializes. Join puts a newline between cells, so the nine
        /// links give nine cells and eight separators.
        /// </summary>
        private static readonly string MenuMarkup =
            "<div class=\"row justify-content-center align-items-center\" id=\"menu-links\">" +
            string.Join("\n", MenuLinks.Select(link =>
                $"<div class=\"col-6 col-md-3 col-xl-auto menu-link-container\"><a class=\"{MenuLinkClass}\" href=\"{link.Href}\">\n{link.Text}\n</a></div>")) +
            "</div>\n";

        private static readonly string SocialMarkup =
            $"<a class=\"{SocialButtonClass}\" role=\"button\" href=\"https://twitter.com/sample_handle\" target=\"_blank\"><i class=\"fa-brands fa-twitter c-twitter-logo\"></i></a>\n" +
            $"<a class=\"{SocialButtonClass}\" role=\"button\" href=\"https://discord.gg/exampleinvite\" target=\"_blank\"><i class=\"fa-brands fa-discord c-discord-logo\"></i></a>\n";

        private static readonly string BadgeMarkup =
            "<div class=\"mt-3\">" +
            "<a class=\"cp\"><img onclick=\"logBadgeClick()\" id=\"badge-button\" style=\"width:240px;height:53px\" src=\"https://static.alchemyapi.io/images/marketing/badge.png\" alt=\"Alchemy Supercharged\"></a>\n" +
            "<a class=\"cp\"><img onclick=\"logBadgeClick()\" style=\"width:318px;height:53px\" src=\"https://static.alchemyapi.io/images/marketing/alchemy-wagbi-badge-dark.png\" alt=\"Alchemy Supercharged\"></a>" +
            "</div>";

        /// <summary>
        /// Supplies the explorer base URL and the three addresses linked below, so it must be
        /// injected before the first render.
        /// </summary>
        [Inject] private IEthChainConfig _ethChainConfig { get; set; }

        /// <summary>
        /// Sequence numbers are fixed literals so the diff can match frames across renders. They
        /// must stay unique within each parent, and every Open must be paired with a Close in
        /// reverse order.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "footer");
            builder.AddAttribute(1, "class", "text-center text-white bg-primary");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "container");

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "text-center");
            builder.AddAttribute(6, "id", "upper-content");
            builder.AddMarkupContent(7, LogoMarkup);
            builder.AddMarkupContent(8, MenuMarkup);

            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "d-flex justify-content-center");
            builder.AddAttribute(11, "id", "socials-container");
            builder.AddMarkupContent(12, SocialMarkup);
            AddEtherscanLink(builder, 13, _ethChainConfig.ContractAddress);
            builder.AddMarkupContent(14, "\n");
            AddEtherscanLink(builder, 15, _ethChainConfig.GenericMapper);
            builder.AddMarkupContent(16, "\n");
            AddEtherscanLink(builder, 17, _ethChainConfig.WhitelistRegistrationRules);
            // Closes socials-container. The next two closes end upper-content and then the
            // container, leaving the footer open for the lower section.
            builder.CloseElement();

            builder.AddMarkupContent(18, "\n\n");
            builder.AddMarkupContent(19, BadgeMarkup);
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(20, "\n\n");
            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "class", "text-center bg-primary bg-gradient");
            builder.OpenElement(23, "section");
            builder.AddAttribute(24, "id", "lower-content");
            builder.OpenComponent<ContentSkeleton>(25);
            builder.AddAttribute(26, "Key", "FooterCopyright");
            builder.AddAttribute(27, "Width", "25%");
            builder.AddAttribute(28, "Class", "mx-auto");
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// The region gives this helper its own sequence space, so all three calls can reuse the
        /// numbers 0 to 5 without clashing with the parent's numbers.
        /// </summary>
        private void AddEtherscanLink(RenderTreeBuilder builder, int sequence, string address)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "a");
            builder.AddAttribute(1, "class", SocialButtonClass);
            builder.AddAttribute(2, "role", "button");
            builder.AddAttribute(3, "href", _ethChainConfig.EtherscanBaseUrl + "address/" + address);
            builder.AddAttribute(4, "target", "_blank");
            builder.AddMarkupContent(5, "<i class=\"fak fa-etherscan\"></i>");
            builder.CloseElement();
            builder.CloseRegion();
        }
    }
}
